/*
 * Holds one predicted pass parsed from a row of text; Parse fills the fields in order and returns
 * false at the first failure, keeping the fields already set.
 */
using System;

namespace CuteClock
{
	public class PassInfo
	{
		public DateTime date;

		public double utc_offset;

		// AOS
		public DateTime aos_time;

		// Maximum Elevation
		public DateTime mel_time;

		// LOS
		public DateTime los_time;

		// Duration
		public TimeSpan duration;

		// AOS Azimuth direction
		public int aos_az;

		// MEL Azimuth direction
		public int mel_az;

		// LOS Azimuth direction
		public int los_az;

		// Maximum Elevation angle (degree)
		public double el_max;

		public bool Parse(string data)
		{
			try {
				int pos1 = data.IndexOf("(");
				string d = data.Substring(0, pos1);
				date = DateTime.Parse(d);

				int pos2 = data.IndexOf(")");
				string t1 = data.Substring(pos1 + 4, pos2 - (pos1 + 4));
				utc_offset = Convert.ToDouble(t1);

				// After ')' the row is read by fixed columns: three 8-character times at 0, 9 and
				// 18, duration at 27, azimuths at 36, 40 and 44, elevation from 48.
				data = data.Substring(pos2 + 1).Trim();
				aos_time = DateTime.Parse(d + " " + data.Substring(0, 8));
				mel_time = DateTime.Parse(d + " " + data.Substring(9, 8));
				// A time earlier than the one before it has crossed midnight: AOS 23:58:00 and MEL
				// 00:03:00 move MEL to the next day.
				if (mel_time < aos_time) {
					mel_time = mel_time.AddDays(1);
				}
				los_time = DateTime.Parse(d + " " + data.Substring(18, 8));
				if (los_time < mel_time) {
					los_time = los_time.AddDays(1);
				}
			
				duration = TimeSpan.Parse(data.Substring(27, 8));
				aos_az = Convert.ToInt16(data.Substring(36,3));
				mel_az = Convert.ToInt16(data.Substring(40,3));
				los_az = Convert.ToInt16(data.Substring(44,3));
				el_max = Convert.ToDouble(data.Substring(48), System.Globalization.CultureInfo.InvariantCulture);
			}
			catch {
				return false;
			}
			
			return true;
		}
	}
}
