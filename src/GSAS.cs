/*
 * Posts the ground-station position to an orbit-prediction web service as a form and pulls pass
 * rows out of the HTML it returns. Post returns the body decoded as Shift-JIS, or null after
 * writing any exception's message to the console. Extract takes that body, and Form1.consult_gsas
 * calls them in that order.
 */
using System;
using System.IO;
using System.Net;
using System.Text;


namespace CuteClock
{
	/// <summary>
	/// Summary description for GSAS.
	/// </summary>
	public class GSAS
	{
		public GSAS()
		{
		}

		public static string Post(string gsas_url,
			double longitude, double latitude, double height)
		{
			Stream stream = null;
			StreamReader reader = null;

			try {
				WebRequest req = System.Net.WebRequest.Create(gsas_url);
				
				req.Method = "POST";
				// Timeout is in milliseconds, so this allows about 16.7 minutes.
				req.Timeout = 1000000;
				req.Proxy = System.Net.WebProxy.GetDefaultProxy();
				req.ContentType="application/x-www-form-urlencoded";
				// Fixed form fields for the orbit service; only the station longitude, latitude
				// and altitude vary, and they are written with a '.' decimal point in any culture.
				string param = 
					"checkboxSatDB=checkbox&selectSatellite=1&textfieldNASA2-line1=FO-29+++&textfieldNASA2-line2=1+24278U+96046B+++02325.94311667++.00000045++00000-0++78468-4+0++5528&textfieldNASA2-line3=2+24278++98.5274+124.2487+0351611++86.2540+277.8715+13.52864681309328&textfieldSatName=AO-13&textfieldCatalogNum=19216&textfieldEpochTime=94311.77313192&textfieldElementSet=994&textfieldInclination=57.6728&textfieldRAAN=221.5174&textfieldEccentricity=0.7242728&textfieldArgOfPerigee=354.2960&textfieldMeanAnomaly=0.7033&textfieldMeanMotion=2.09727084&textfieldDecayRate=-5.78e-06&textfieldEpochRev=4902&radiobuttonTime=0&textfieldTimeYear=2003&textfieldTimeMonth=7&textfieldTimeDay=6&textfieldTimeHour=21&textfieldTimeMinute=36&textfieldTimeSecond=47&OrbitPrediction=1&opCalcRange=24&AutoReload=0&textfieldRefreshInterval=30&radiobuttonTimeDirection=1&textfieldTimeStep2=&radiobuttonTimeStep=0&resolution=0&Grid=1&OrbitLine=1&textfieldLocationName=Belvolor" + "&textfieldLocationLongitude=" + longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&textfieldLocationLatitude=" + latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&textfieldLocationAltitude=" + height.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&textfieldLocationGMT=0&submit=Set";


				Stream reqStream = req.GetRequestStream();

				StreamWriter writer = new StreamWriter(reqStream);
				writer.Write(param);
				// Closing the writer flushes the body and closes the request stream, which has to
				// happen before GetResponse.
				writer.Close();
		
				// Create POST response
				WebResponse res = req.GetResponse();
				
				stream = res.GetResponseStream();
				reader = new StreamReader(stream, System.Text.Encoding.GetEncoding("SHIFT-JIS"));
				return reader.ReadToEnd();
			} catch (Exception e) {
				System.Console.WriteLine(e.Message);
			} finally {
				if (null != reader) reader.Close();
				if (null != stream) stream.Close();
			}

			return null;
		}
		
		
		/// <summary>
		/// Takes the text from the first orbitalprediction div to the next "&lt;/div&gt;", skips
		/// the rest of the div's opening line and splits the next line on '&lt;' and '&gt;',
		/// keeping even-indexed pieces, the text outside tags. Example: "A&lt;br&gt;B&lt;br&gt;"
		/// splits into five pieces, 5/2 is 2, and j = 0, 2 gives "A" and "B". A missing div makes
		/// Substring throw, so datalines is null and false is returned.
		/// </summary>
		public static bool Extract(string source, out string[] datalines)
		{
			int s, e;
			
			try {
				s = source.IndexOf("<div id='orbitalprediction'>");
				e = source.IndexOf("</div>", s + 1);
				string pre = source.Substring(s, e - s);
				
				StringReader sr = new StringReader(pre);
				sr.ReadLine();
				string line = sr.ReadLine();
				string[] sep = line.Split(new char[] {'<', '>'});
				datalines = new string[sep.Length / 2];
				for (int i = 0, j = 0; i < datalines.Length; i++, j += 2) {
					datalines[i] = sep[j];
				}
				
			} catch {
				datalines = null;
				return false;
			}
			return true;
		}
		

	}

}
