/*
 * Draws a clock window that sleeps on each timer tick to the next whole UTC second and redraws
 * UTC, JST and mos fields and signed offsets from launch, AOS and LOS. Settings are loaded from
 * XML in the constructor and saved by save_aos_los_time after AOS or LOS edits and on close. On
 * the operation tab, refresh_operation_mode may start a worker running consult_gsas, which chains
 * GSAS.Post, GSAS.Extract and PassInfo.Parse and stores the new AOS and LOS under the shared
 * static mutex.
 */
using System;
using System.Xml;
using System.Windows;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;


namespace CuteClock
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Pairs consult_gsas's write of aos_utc, los_utc and renew_all with the whole
		/// operation-tab redraw in timer1_Tick.
		/// </summary>
		private static Mutex mut = new Mutex();
		/// <summary>
		/// The whole UTC second the next redraw waits for; it starts as DateTime.MinValue, so the
		/// first tick does not sleep.
		/// </summary>
		private DateTime next;
		// True at start, so the first tick draws every field.
		private bool renew_all = true;
		/// <summary>
		/// Set by URL edits; makes the next refresh_operation_mode start a fetch, and that fetch
		/// skips the random delay.
		/// </summary>
		private bool update_immediately = false;
		private Random random = new Random();
		/// <summary>
		/// Fixed offsets added to UTC, with no daylight-saving rule.
		/// </summary>
		private TimeSpan jst_offset = new TimeSpan(9, 0, 0);
		private TimeSpan mos_offset = new TimeSpan(3, 0, 0);
		private DateTime launch_utc, aos_utc, los_utc;
		private double gs_latitude, gs_longitude, gs_height;
		private String xmlfilename = "CuteClock.xml";
		/// <summary>
		/// Saved in place of the box text while the URL error label is shown.
		/// </summary>
		private String gs_url_initial;

		public Form1(string gsas_url)
		{
			InitializeComponent();

			// Settings are read back in the order save_aos_los_time writes them; whatever the
			// file lacks keeps these defaults.
			launch_utc = aos_utc = los_utc = DateTime.UtcNow;
			gs_url_initial = gsas_url;
			// Loading stops at the first missing element or unparsable value, so later elements
			// keep their defaults even when present.
			try {
				XmlDocument doc = new XmlDocument();
				doc.Load(xmlfilename);
				XmlElement list = doc.DocumentElement;
				launch_utc = DateTime.Parse(list["launch_utc"].InnerText);
				aos_utc = DateTime.Parse(list["aos_utc"].InnerText);
				los_utc = DateTime.Parse(list["los_utc"].InnerText);
				gs_latitude = Convert.ToDouble(list["gs_latitude"].InnerText);
				gs_longitude = Convert.ToDouble(list["gs_longitude"].InnerText);
				gs_height = Convert.ToDouble(list["gs_height"].InnerText);
				radioButtonAutoUpdateON.Checked = Convert.ToBoolean(list["autoupdate"].InnerText);
				gs_url_initial = list["gs_url"].InnerText;
			} catch (Exception) {
			}
			radioButtonAutoUpdateOFF.Checked = !radioButtonAutoUpdateON.Checked;
			numericUpDownLon.Value = (decimal)gs_longitude;
			numericUpDownLat.Value = (decimal)gs_latitude;
			numericUpDownHgt.Value = (decimal)gs_height;
			// Setting the box raises TextChanged, so the first tick fetches at once.
			textGsasUrl.Text = gs_url_initial;
		}

		[STAThread]
		static void Main(string[] args)
		{
			String gsas_url;
			if (args.Length == 0) {
				gsas_url = "http://gsas.example/jsr/servlet/gsdc.calculateOrbit";
				gsas_url = "http://gsas.example:8080/Orbit/OrbitalCalcuration";
			} else {
				gsas_url = args[0];
			}
			Application.Run(new Form1(gsas_url));
		}

		/// <summary>
		/// Drives the clock tab: sleeps until next plus 10 ms, truncates to the second, and
		/// rewrites a higher field only when the one below reads "00" or renew_all is set; from
		/// 12:59:59 to 13:00:00 seconds and minutes both read "00", so hour and date are rewritten.
		/// </summary>
		public void wait_and_step_forward()
		{
			TimeSpan interval;

			interval = next.Subtract(DateTime.UtcNow);

			if (interval > TimeSpan.Zero) {
				Thread.Sleep((int)(interval.TotalMilliseconds + 10));
			}

			DateTime now = DateTime.UtcNow;
			// The "s" round trip drops milliseconds, keeping the labels and next on whole seconds.
			now = DateTime.Parse(now.ToString("s"));
			labelUtcSec.Text = now.ToString("ss");
			if (labelUtcSec.Text == "00" || renew_all){
				labelUtcMin.Text = now.ToString("mm");
				if (labelUtcMin.Text == "00" || renew_all){
					labelUtcHr.Text = now.ToString("HH");
					labelUtcDay.Text = now.ToString("dd");
					labelUtcMon.Text = now.ToString("MM");
					labelUtcYr.Text = now.ToString("yyyy");
				}
			}

			DateTime jst = now + jst_offset;
			labelJstSec.Text = jst.ToString("ss");
			if (labelJstSec.Text == "00" || renew_all){
				labelJstMin.Text = jst.ToString("mm");
				if (labelJstMin.Text == "00" || renew_all){
					labelJstHr.Text = jst.ToString("HH");
					labelJstDay.Text = jst.ToString("dd");
					labelJstMon.Text = jst.ToString("MM");
					labelJstYr.Text = jst.ToString("yyyy");
				}
			}

			DateTime mos = now + mos_offset;
			labelMosSec.Text = mos.ToString("ss");
			if (labelMosSec.Text == "00" || renew_all){
				labelMosMin.Text = mos.ToString("mm");
				if (labelMosMin.Text == "00" || renew_all){
					labelMosHr.Text = mos.ToString("HH");
					labelMosDay.Text = mos.ToString("dd");
					labelMosMon.Text = mos.ToString("MM");
					labelMosYr.Text = mos.ToString("yyyy");
				}
			}

			TimeSpan elp = now - launch_utc;

			bool plus = TimeSpan.Compare(elp, TimeSpan.Zero) >= 0;

			// Every component of a negative TimeSpan is negative, so Abs gives the digits and the
			// sign goes to the day label: with launch 90 s ahead, elp is -00:01:30, Seconds -30
			// gives "30", Minutes -1 gives "01", Days 0 gives "L-".
			labelElpSec.Text = System.Math.Abs(elp.Seconds).ToString("d02");
			// Counting down, seconds pass from "00" to "59", so "59" also triggers the minute
			// redraw; counting up the trigger is "00".
			if (labelElpSec.Text == "59" || labelElpSec.Text == "00" || renew_all){
				labelElpMin.Text = (System.Math.Abs(elp.Minutes)).ToString("d02");
				if (labelElpMin.Text == "59" || labelElpMin.Text == "00" || renew_all){
					labelElpHr.Text = (System.Math.Abs(elp.Hours)).ToString("d02");
					if (elp.Days == 0) {
						if (plus) {
							labelElpDay.Text = "L+";
						} else {
							labelElpDay.Text = "L-";
						}
					} else if (plus) {
						labelElpDay.Text = "L+" + (System.Math.Abs(elp.Days)).ToString("d");
					} else {
						labelElpDay.Text = "L-" + (System.Math.Abs(elp.Days)).ToString("d");
					}
				}
			}
	
			next = System.DateTime.Parse(now.ToString("s"));
			next = next.AddSeconds(1);
		}

		/// <summary>
		/// Stopped while the handler sleeps and redraws and restarted after, so the next interval
		/// counts from the end of this tick.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			timer1.Enabled = false;

			// Index 0 is the operation tab and 1 the clock tab; on any other tab nothing is drawn
			// and renew_all stays set.
			if (tabControl1.SelectedIndex == 0) {
				mut.WaitOne();
				// Passing and clearing renew_all inside the mutex means a renew_all set by
				// consult_gsas is either used by this redraw or left for the next one.
				refresh_operation_mode(renew_all);
				renew_all = false;
				mut.ReleaseMutex();
			} else if (tabControl1.SelectedIndex == 1) {
				wait_and_step_forward();
				renew_all = false;
			}

			timer1.Enabled = true;
		}

		/// <summary>
		/// Same wait, truncation and carry rules as wait_and_step_forward, with "+" after AOS or
		/// LOS and "-" before; it may start a fetch thread and always returns false.
		/// </summary>
		public bool refresh_operation_mode(bool refresh_all)
		{
			TimeSpan interval, res;
			bool plus, los_plus;

			interval = next.Subtract(DateTime.UtcNow);

			if (interval > TimeSpan.Zero) {
				Thread.Sleep((int)(interval.TotalMilliseconds + 10));
			}

			DateTime now = DateTime.UtcNow;
			now = DateTime.Parse(now.ToString("s"));

			labelUtcSecOp.Text = now.ToString("ss");
			if (labelUtcSecOp.Text == "00" || refresh_all){
				labelUtcMinOp.Text = now.ToString("mm");
				if (labelUtcMinOp.Text == "00" || refresh_all){
					labelUtcHrOp.Text = now.ToString("HH");
					labelUtcDayOp.Text = now.ToString("dd");
					labelUtcMonOp.Text = now.ToString("MM");
					labelUtcYrOp.Text = now.ToString("yyyy");
				}
			}

			DateTime jst = now + jst_offset;
			labelJstSecOp.Text = jst.ToString("ss");
			if (labelJstSecOp.Text == "00" || refresh_all){
				labelJstMinOp.Text = jst.ToString("mm");
				if (labelJstMinOp.Text == "00" || refresh_all){
					labelJstHrOp.Text = jst.ToString("HH");
					labelJstDayOp.Text = jst.ToString("dd");
					labelJstMonOp.Text = jst.ToString("MM");
					labelJstYrOp.Text = jst.ToString("yyyy");
				}
			}

			res = now - aos_utc;

			plus = TimeSpan.Compare(res, TimeSpan.Zero) >= 0;

			labelAosSecOp.Text = System.Math.Abs(res.Seconds).ToString("d02");
			if (labelAosSecOp.Text == "59" || labelAosSecOp.Text == "00" || refresh_all){
				labelAosMinOp.Text = (System.Math.Abs(res.Minutes)).ToString("d02");
				if (labelAosMinOp.Text == "59" || labelAosMinOp.Text == "00" || refresh_all){
					labelAosHrOp.Text = (System.Math.Abs(res.Hours)).ToString("d02");
					if (res.Days == 0) {
						if (plus) {
							labelAosDayOp.Text = "+";
						} else {
							labelAosDayOp.Text = "-";
						}
					} else if (plus) {
						labelAosDayOp.Text = "+" + (System.Math.Abs(res.Days)).ToString("d");
					} else {
						labelAosDayOp.Text = "-" + (System.Math.Abs(res.Days)).ToString("d");
					}
				}
			}
			labelAos.Text = aos_utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "(JST)";
			res = now - los_utc;

			los_plus = TimeSpan.Compare(res, TimeSpan.Zero) >= 0;

			labelLosSecOp.Text = System.Math.Abs(res.Seconds).ToString("d02");
			if (labelLosSecOp.Text == "59" || labelLosSecOp.Text == "00" || refresh_all){
				labelLosMinOp.Text = System.Math.Abs(res.Minutes).ToString("d02");
				if (labelLosMinOp.Text == "59" || labelLosMinOp.Text == "00" || refresh_all){
					labelLosHrOp.Text = (System.Math.Abs(res.Hours)).ToString("d02");
					if (res.Days == 0) {
						if (los_plus) {
							labelLosDayOp.Text = "+";
						} else {
							labelLosDayOp.Text = "-";
						}
					} else if (los_plus) {
						labelLosDayOp.Text = "+" + (System.Math.Abs(res.Days)).ToString("d");
					} else {
						labelLosDayOp.Text = "-" + (System.Math.Abs(res.Days)).ToString("d");
					}
				}
			}
			labelLos.Text = los_utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "(JST)";

			next = System.DateTime.Parse(now.ToString("s"));
			next = next.AddSeconds(1);

			Thread th;
			// A fetch starts after a URL edit; at second 0 of each minute when AOS and LOS are
			// both past, or AOS is after LOS; or at second 0 of each tenth minute when both are
			// ahead. Example: at 10:20:00 before an 11:00 pass, the last clause holds.
			if (update_immediately 
			    || (plus && los_plus && now.Second == 0)
			    || (aos_utc > los_utc	&& now.Second == 0)
			    || (!plus && !los_plus && now.Minute % 10 == 0 && now.Second == 0)) {
			    
				th = new Thread(consult_gsas);
				th.Start();
			}
			return false;
		}
		
		/// <summary>
		/// aos_utc goes to the Form2 dialog as local time and comes back through ToUniversalTime;
		/// the forced full redraw then runs before the save.
		/// </summary>
		private void change_aos(object sender, System.EventArgs e)
		{
			Form2 f2 = new Form2();
			f2.DT = this.aos_utc.ToLocalTime();
			f2.ShowDialog();
			aos_utc = f2.DT.ToUniversalTime();

			refresh_operation_mode(true);
			save_aos_los_time();
		}

		private void change_los(object sender, System.EventArgs e)
		{
			Form2 f2 = new Form2();
			f2.DT = this.los_utc.ToLocalTime();
			f2.ShowDialog();
			los_utc = f2.DT.ToUniversalTime();

			refresh_operation_mode(true);
			save_aos_los_time();
		}


		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			save_aos_los_time();
		}

		/// <summary>
		/// Rewrites the whole file in the order the constructor reads; times use the "s" format and
		/// numbers the current culture, and errors are swallowed.
		/// </summary>
		public void save_aos_los_time()
		{
			try {

				XmlTextWriter writer = new XmlTextWriter(
					xmlfilename, Encoding.UTF8);
				writer.WriteStartDocument(true);
				writer.WriteStartElement("list");
				writer.WriteElementString("launch_utc", launch_utc.ToString("s"));
				writer.WriteElementString("aos_utc", aos_utc.ToString("s"));
				writer.WriteElementString("los_utc", los_utc.ToString("s"));
				writer.WriteElementString("gs_latitude", gs_latitude.ToString());
				writer.WriteElementString("gs_longitude", gs_longitude.ToString());
				writer.WriteElementString("gs_height", gs_height.ToString());
				writer.WriteElementString("autoupdate", radioButtonAutoUpdateON.Checked.ToString());
				// The URL box text is saved only while no URL error is shown; otherwise
				// gs_url_initial is kept.
				if (labelErrorInvalidURL.Visible == false) {
					writer.WriteElementString("gs_url", textGsasUrl.Text);
				} else {
					writer.WriteElementString("gs_url", gs_url_initial);
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Close();

			} catch (Exception){
			}

		}

		/// <summary>
		/// Runs on a worker thread: unless auto-update is off, it waits a random 0 to under 100 000
		/// ms (NextDouble 0.25 gives 25 000), or not at all after a URL edit, then fetches and
		/// stores the first pass.
		/// </summary>
		public void consult_gsas()
		{

		    if (radioButtonAutoUpdateOFF.Checked) {
   				return;
   			}

			int millisec;
   
   			if (update_immediately) {
   				millisec = 0;
   				update_immediately = false;
   			} else {
   				millisec = (int) (random.NextDouble () * 100.0 * 1000);
   			}
			System.Threading.Thread.Sleep (millisec);
   
			// The box's text is read on the window's thread, as a control's window may only be used
			// there.
			string gsas_url = (string)Invoke(new Func<string>(delegate { return textGsasUrl.Text; }));
			string post_result;
			post_result = GSAS.Post(gsas_url,
						gs_longitude, gs_latitude, gs_height);

			// A null reply means Post failed; the error label stays until a later fetch succeeds.
			// The label is shown on the window's thread: under Mono, one shown from this worker
			// is never painted.
			Invoke(new MethodInvoker(delegate { labelErrorInvalidURL.Visible = (post_result == null); }));
			if (post_result == null) {
				return;
			}

   			string []datalines;

   			GSAS.Extract(post_result, out datalines);

			if (datalines == null || datalines.Length <= 0) {
   				return;
			}
			
   			PassInfo pi = new PassInfo();
   			// Only the first row is used; a row that fails to parse leaves the stored pass
   			// unchanged.
   			if (pi.Parse(datalines[0]) == false) {
				return;
   			}

			// The parsed times are stored as they stand, with utc_offset not applied.
			mut.WaitOne();
			aos_utc = pi.aos_time;
			los_utc = pi.los_time;
			renew_all = true;
			mut.ReleaseMutex();
		}

		/// <summary>
		/// Takes the station position from the spin boxes and starts a fetch at once, still subject
		/// to the auto-update switch and random delay. If a conversion throws, a message is shown
		/// and the boxes are reset to the stored values.
		/// </summary>
		private void buttonGSlocation_Click(object sender, System.EventArgs e)
		{
			try {
				gs_longitude = Convert.ToDouble(numericUpDownLon.Value);
				gs_latitude = Convert.ToDouble(numericUpDownLat.Value);
				gs_height = Convert.ToDouble(numericUpDownHgt.Value);
				Thread th;
				th = new Thread(consult_gsas);
				th.Start();
			}
			catch {
				MessageBox.Show("Invalid values. Input again", "Error");
				numericUpDownLon.Text = gs_longitude.ToString();
				numericUpDownLat.Text = gs_latitude.ToString();
				numericUpDownHgt.Text = gs_height.ToString();
			}
		}

		private void textGsasUrl_TextChanged(object sender, System.EventArgs e)
		{
			update_immediately = true;
		}

	}

}
