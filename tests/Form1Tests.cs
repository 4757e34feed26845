/*
 * Drives Form1 through its private fields, found by reflection, and through its real settings
 * file, CuteClock.xml in the working directory. Each test first writes that file with save, then
 * builds a fresh form that reads it. It shows the form and pumps messages until the timer has
 * filled the labels, then parses the labels back into times and compares them with spans it
 * computes itself. The helpers are internal so that GsasTests can import them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Every test shares the window system and CuteClock.xml in the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CuteClock.Tests
{
	public class Form1Tests
	{
		// Nothing listens here: a request to it fails at once.
		internal const string DeadUrl = "http://127.0.0.1:1/Orbit/OrbitalCalcuration";

		/// <summary>
		/// A misspelt name makes GetField return null, so the test fails at once with a
		/// NullReferenceException instead of reading a wrong field.
		/// </summary>
		internal static T get<T>(Form1 form, string name)
		{
			return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		internal static void set(Form1 form, string name, object value)
		{
			typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);
		}

		internal static string text(Form1 form, string label)
		{
			return get<Label>(form, label).Text;
		}

		// Runs the window's messages, and so its ticks, until done or the time is out.
		internal static void pump(Func<bool> done, double seconds)
		{
			// On timeout it returns quietly and the callers assert afterwards, so a late tick
			// shows up as a failed Assert; the Sleep keeps the loop from spinning between
			// messages.
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!done() && DateTime.UtcNow < end) {
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		// The whole second now, as save_aos_los_time writes it.
		internal static DateTime second_now()
		{
			// Format "s" drops the fraction, e.g. 12:00:05.730 becomes 12:00:05, so a time read
			// back from the file compares equal to it.
			return DateTime.Parse(DateTime.UtcNow.ToString("s"));
		}

		// Writes CuteClock.xml through the program's own save, as a run that ended so.
		internal static void save(DateTime launch, DateTime aos, DateTime los, bool autoupdate, string url)
		{
			// Deleting first means the form built below starts without an earlier test's settings.
			File.Delete("CuteClock.xml");
			using (Form1 form = new Form1(url)) {
				set(form, "launch_utc", launch);
				set(form, "aos_utc", aos);
				set(form, "los_utc", los);
				// The auto update choice is saved too, so it is set before saving.
				get<RadioButton>(form, "radioButtonAutoUpdateON").Checked = autoupdate;
				form.save_aos_los_time();
			}
		}

		internal static string saved(string element)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load("CuteClock.xml");
			// The indexer returns the first child of the root with that name; a missing element
			// makes it null, and the call throws.
			return doc.DocumentElement[element].InnerText;
		}

		// The date and time that a row of six fields shows, e.g. labelUtcYrOp to labelUtcSecOp.
		static DateTime shown(Form1 form, string zone, string page)
		{
			// Page is "Op" for the operation tab or empty for the clock tab, e.g. labelUtcHrOp or
			// labelUtcHr; the joined text has the form yyyy-MM-dd HH:mm:ss.
			string l = "label" + zone;
			return DateTime.Parse(text(form, l + "Yr" + page) + "-" + text(form, l + "Mon" + page) + "-"
				+ text(form, l + "Day" + page) + " " + text(form, l + "Hr" + page) + ":"
				+ text(form, l + "Min" + page) + ":" + text(form, l + "Sec" + page));
		}

		static string clock(TimeSpan span)
		{
			// Only hours, minutes and seconds are shown, as absolute values, because the sign and
			// day count live in a separate label; e.g. a span of -1.03:04:30 gives "03:04:30".
			return Math.Abs(span.Hours).ToString("d02") + ":" + Math.Abs(span.Minutes).ToString("d02") + ":"
				+ Math.Abs(span.Seconds).ToString("d02");
		}

		[Theory]
		[InlineData("2.03:04:30", "L+2")]
		[InlineData("-1.03:04:30", "L-1")]
		[InlineData("-03:04:30", "L-")]
		public void clock_tab_shows_utc_jst_mos_and_time_since_launch(string elapsed, string day_label)
		{
			// Subtracting a negative span puts launch in the future. Traced: "2.03:04:30" gives
			// L+2, "-1.03:04:30" gives L-1, and "-03:04:30", which is less than a day ahead, gives
			// L- with no digit.
			DateTime launch = second_now() - TimeSpan.Parse(elapsed);
			// AOS and LOS only need valid values here, since the clock tab has no fields for them.
			save(launch, launch, launch, false, DeadUrl);
			using (Form1 form = new Form1(DeadUrl)) {
				form.Show();
				// The program starts on the operation tab; the clock tab must draw in full when chosen.
				pump(() => text(form, "labelUtcYrOp") != "", 3);
				// This page's labels stay empty until it is chosen, so the next pump waits on
				// labelUtcYr and not on labelUtcYrOp.
				get<TabControl>(form, "tabControl1").SelectedIndex = 1;
				pump(() => text(form, "labelUtcYr") != "", 3);

				DateTime now = shown(form, "Utc", "");
				// Two seconds of slack cover the tick that drew the labels and the pumping after
				// it.
				Assert.InRange(now, DateTime.UtcNow.AddSeconds(-2), DateTime.UtcNow);
				// JST and MOS are checked as fixed offsets of nine and three hours from the UTC
				// that is shown.
				Assert.Equal(now.AddHours(9), shown(form, "Jst", ""));
				Assert.Equal(now.AddHours(3), shown(form, "Mos", ""));
				Assert.Equal(day_label, text(form, "labelElpDay"));
				// The span is taken from the shown UTC and not from the live clock, so a second
				// turning over during the asserts cannot break the match.
				Assert.Equal(clock(now - launch),
					text(form, "labelElpHr") + ":" + text(form, "labelElpMin") + ":" + text(form, "labelElpSec"));
			}
		}

		[Fact]
		public void operation_tab_counts_down_to_aos_and_up_from_los()
		{
			DateTime start = second_now();
			// AOS is 1.02:03:30 ahead, so now - aos stays about -1.02:03:30 even a few seconds
			// later, and the day label reads "-1".
			DateTime aos = start.AddDays(1).AddHours(2).AddMinutes(3).AddSeconds(30);
			// LOS is 5 min 6 s in the past, which is under a day, so its day label is a bare "+".
			DateTime los = start.AddMinutes(-5).AddSeconds(-6);
			save(start, aos, los, false, DeadUrl);
			using (Form1 form = new Form1(DeadUrl)) {
				form.Show();
				pump(() => text(form, "labelUtcYrOp") != "", 3);

				DateTime now = shown(form, "Utc", "Op");
				Assert.InRange(now, DateTime.UtcNow.AddSeconds(-2), DateTime.UtcNow);
				Assert.Equal(now.AddHours(9), shown(form, "Jst", "Op"));
				// The pass time is shown in local time to the second, followed by "(JST)".
				Assert.Equal(aos.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "(JST)", text(form, "labelAos"));
				Assert.Equal("-1", text(form, "labelAosDayOp"));
				Assert.Equal(clock(now - aos),
					text(form, "labelAosHrOp") + ":" + text(form, "labelAosMinOp") + ":" + text(form, "labelAosSecOp"));
				Assert.Equal(los.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "(JST)", text(form, "labelLos"));
				Assert.Equal("+", text(form, "labelLosDayOp"));
				Assert.Equal(clock(now - los),
					text(form, "labelLosHrOp") + ":" + text(form, "labelLosMinOp") + ":" + text(form, "labelLosSecOp"));
			}
		}

		[Theory]
		[InlineData("labelAos", "aos_utc", "labelAosDayOp")]
		[InlineData("labelLos", "los_utc", "labelLosDayOp")]
		public void clicking_a_pass_time_sets_it_through_form2(string label, string element, string day_label)
		{
			DateTime start = second_now();
			save(start, start, start, false, DeadUrl);
			// It is three days and an hour ahead, so now - chosen is about -3.01:00:00 and the day
			// label reads "-3".
			DateTime chosen = start.AddDays(3).AddHours(1);
			using (Form1 form = new Form1(DeadUrl))
			using (System.Windows.Forms.Timer user = new System.Windows.Forms.Timer()) {
				form.Show();
				pump(() => text(form, "labelUtcYrOp") != "", 3);
				// Plays the user in the dialog: sets the time and presses OK.
				user.Interval = 200;
				user.Tick += delegate {
					foreach (Form open in Application.OpenForms) {
						Form2 f2 = open as Form2;
						if (f2 != null) {
							// It is stopped first so that a later tick cannot press OK on another
							// Form2.
							user.Stop();
							// DT takes local time, which is why the label and the file then show
							// the same moment.
							f2.DT = chosen.ToLocalTime();
							f2.AcceptButton.PerformClick();
							return;
						}
					}
				};
				user.Start();
				// Label has no PerformClick, so this invokes the protected OnClick, which raises
				// Click and runs change_aos or change_los.
				typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(get<Label>(form, label), new object[] { EventArgs.Empty });

				Assert.Equal(chosen.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "(JST)", text(form, label));
				Assert.Equal("-3", text(form, day_label));
				// The choice reaches the file at once, as UTC in "s" form, without the form being
				// closed.
				Assert.Equal(chosen.ToString("s"), saved(element));
			}
		}

		[Fact]
		public void settings_are_saved_on_closing_and_read_at_the_next_start()
		{
			DateTime launch = second_now().AddDays(-100);
			// The file is saved with auto update on, so finding it OFF later shows that the
			// closing save replaced it.
			save(launch, launch.AddDays(1), launch.AddDays(2), true, DeadUrl);
			// The constructor's URL is "first", the typed one is "second" and the next start's is
			// "third"; only "second" must survive.
			using (Form1 form = new Form1("http://127.0.0.1:1/first")) {
				form.Show();
				get<RadioButton>(form, "radioButtonAutoUpdateOFF").Checked = true;
				get<NumericUpDown>(form, "numericUpDownLon").Value = 139.5m;
				get<NumericUpDown>(form, "numericUpDownLat").Value = 35.25m;
				get<NumericUpDown>(form, "numericUpDownHgt").Value = 40m;
				get<Button>(form, "buttonGSlocation").PerformClick();
				get<TextBox>(form, "textGsasUrl").Text = "http://127.0.0.1:1/second";
				// Close raises Closing, which runs Form1_Closing before the form is disposed.
				form.Close();
			}
			// This form is never shown, so the constructor alone must read the file, and its own
			// URL argument loses to the saved one.
			using (Form1 form = new Form1("http://127.0.0.1:1/third")) {
				Assert.Equal(launch, get<DateTime>(form, "launch_utc"));
				Assert.Equal(launch.AddDays(1), get<DateTime>(form, "aos_utc"));
				Assert.Equal(launch.AddDays(2), get<DateTime>(form, "los_utc"));
				Assert.True(get<RadioButton>(form, "radioButtonAutoUpdateOFF").Checked);
				Assert.False(get<RadioButton>(form, "radioButtonAutoUpdateON").Checked);
				Assert.Equal(139.5m, get<NumericUpDown>(form, "numericUpDownLon").Value);
				Assert.Equal(35.25m, get<NumericUpDown>(form, "numericUpDownLat").Value);
				Assert.Equal(40m, get<NumericUpDown>(form, "numericUpDownHgt").Value);
				Assert.Equal("http://127.0.0.1:1/second", get<TextBox>(form, "textGsasUrl").Text);
			}
		}
	}
}
