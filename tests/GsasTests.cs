/*
 * Runs Form1 against a local server.js process that answers pass predictions over HTTP, and also
 * checks GSAS.Post, GSAS.Extract and PassInfo.Parse directly. StandIn starts that process once per
 * test class. Each GsasTests test writes past AOS and LOS with save, swaps the form's random for
 * one that never waits, shows the form and pumps until aos_utc moves. It then asks the same server
 * itself through first_pass and expects the form to agree. ReplyTests need no server and check the
 * parsing on fixed text.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;
using static CuteClock.Tests.Form1Tests;

namespace CuteClock.Tests
{
	// Runs the orbit server's stand-in, stubs/gsas/server.js, on 127.0.0.1 while the tests need it.
	public class StandIn : IDisposable
	{
		public readonly string Url;
		readonly Process node;

		public StandIn()
		{
			// Port 0 lets the system pick a free port, which is read and released so that node can
			// bind it.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			string root = Directory.GetCurrentDirectory();
			// Walks up from the working directory to the first folder that holds
			// stubs/gsas/server.js.
			while (!File.Exists(Path.Combine(root, "stubs/gsas/server.js"))) {
				root = Path.GetDirectoryName(root);
			}
			// node must be on the PATH; the port goes to the script as its first argument.
			ProcessStartInfo start = new ProcessStartInfo("node", "stubs/gsas/server.js " + port);
			start.WorkingDirectory = root;
			start.UseShellExecute = false;
			// Output is redirected so that the constructor can block on the first line before any
			// test sends a request.
			start.RedirectStandardOutput = true;
			node = Process.Start(start);
			// It says "listening" once it takes requests.
			node.StandardOutput.ReadLine();
			Url = "http://127.0.0.1:" + port + "/Orbit/OrbitalCalcuration";
		}

		public void Dispose()
		{
			// Kill ends the process once the class's last test is done.
			node.Kill();
		}
	}

	/// <summary>
	/// IClassFixture gives all tests of this class one server, built before the first test and
	/// disposed after the last.
	/// </summary>
	public class GsasTests : IClassFixture<StandIn>
	{
		// Takes the place of the random 0-100 s wait before a fetch.
		class NoWait : Random
		{
			/// <summary>
			/// Zero makes any wait scaled by it zero, so a fetch begins on an early tick.
			/// </summary>
			public override double NextDouble()
			{
				return 0;
			}
		}

		readonly string url;
		/// <summary>
		/// xUnit builds a new instance for each test, so past is one day before each test's start,
		/// to the whole second; an aos_utc that differs from it shows that a fetch landed.
		/// </summary>
		readonly DateTime past = second_now().AddDays(-1);

		public GsasTests(StandIn server)
		{
			url = server.Url;
		}

		// The first pass that the stand-in predicts for a station, read as consult_gsas reads it.
		PassInfo first_pass(double longitude, double latitude, double height)
		{
			// The parse is asserted, so a reply with no readable pass fails here and not later in
			// a comparison.
			string[] rows;
			GSAS.Extract(GSAS.Post(url, longitude, latitude, height), out rows);
			PassInfo pass = new PassInfo();
			Assert.True(pass.Parse(rows[0]));
			return pass;
		}

		// Shows the window against the stand-in, with auto update on or off, and AOS and LOS past.
		Form1 start(bool autoupdate, string gsas_url)
		{
			// The caller owns the form and disposes it. random is replaced after construction and
			// before Show, since ticks run only once messages are pumped.
			save(past, past, past, autoupdate, gsas_url);
			Form1 form = new Form1(gsas_url);
			set(form, "random", new NoWait());
			form.Show();
			return form;
		}

		[Fact]
		public void auto_update_takes_aos_and_los_from_the_first_predicted_pass()
		{
			using (Form1 form = start(true, url)) {
				pump(() => get<DateTime>(form, "aos_utc") != past, 5);
				// Station 0, 0, 0 is the one the form asks about, since nothing set its boxes.
				PassInfo pass = first_pass(0, 0, 0);
				// The first pass must not have started yet.
				Assert.InRange(pass.aos_time, DateTime.UtcNow, pass.los_time);
				Assert.Equal(pass.aos_time, get<DateTime>(form, "aos_utc"));
				Assert.Equal(pass.los_time, get<DateTime>(form, "los_utc"));
				string shown = pass.aos_time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "(JST)";
				pump(() => text(form, "labelAos") == shown, 2);
				Assert.Equal(shown, text(form, "labelAos"));
			}
		}

		[Fact]
		public void auto_update_off_asks_nothing()
		{
			using (Form1 form = start(false, DeadUrl)) {
				// done is always false, so this waits the full three seconds for a fetch that must
				// not come.
				pump(() => false, 3);
				Assert.False(get<Label>(form, "labelErrorInvalidURL").Visible);
				Assert.Equal(past, get<DateTime>(form, "aos_utc"));
			}
		}

		[Fact]
		public void a_new_station_brings_that_places_next_pass()
		{
			using (Form1 form = start(true, url)) {
				pump(() => get<DateTime>(form, "aos_utc") != past, 5);
				// This value is kept to show that the Set click brings a new pass and not the same
				// one again.
				DateTime at_zero = get<DateTime>(form, "aos_utc");
				get<NumericUpDown>(form, "numericUpDownLon").Value = 139.5m;
				get<NumericUpDown>(form, "numericUpDownLat").Value = 35.6m;
				get<NumericUpDown>(form, "numericUpDownHgt").Value = 50m;
				// The fetch thread writes numbers with a comma as the decimal separator.
				CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
				try {
					get<Button>(form, "buttonGSlocation").PerformClick();
					pump(() => get<DateTime>(form, "aos_utc") != at_zero, 5);
				} finally {
					// The culture is reset in finally so that later tests, in this class or
					// others, run with the default culture.
					CultureInfo.DefaultThreadCurrentCulture = null;
				}
				PassInfo pass = first_pass(139.5, 35.6, 50);
				// If both stations had the same first pass, the wait above would prove nothing.
				Assert.NotEqual(at_zero, pass.aos_time);
				Assert.Equal(pass.aos_time, get<DateTime>(form, "aos_utc"));
				Assert.Equal(pass.los_time, get<DateTime>(form, "los_utc"));
			}
		}

		[Fact]
		public void a_dead_url_shows_the_error_and_keeps_the_initial_url_until_a_good_reply()
		{
			using (Form1 form = start(true, url)) {
				Label error = get<Label>(form, "labelErrorInvalidURL");
				TextBox box = get<TextBox>(form, "textGsasUrl");
				// Typing raises TextChanged; with auto update on, the form tries the URL and shows
				// the error when it fails.
				box.Text = DeadUrl;
				pump(() => error.Visible, 3);
				Assert.True(error.Visible);
				form.save_aos_los_time();
				// The file keeps the last URL that answered, not the dead one in the box.
				Assert.Equal(url, saved("gs_url"));

				box.Text = url;
				// Both conditions must hold: the error hides and a fresh pass replaces the past
				// AOS.
				pump(() => !error.Visible && get<DateTime>(form, "aos_utc") != past, 3);
				Assert.False(error.Visible);
				Assert.Equal(first_pass(0, 0, 0).aos_time, get<DateTime>(form, "aos_utc"));
			}
		}
	}

	public class ReplyTests
	{
		/// <summary>
		/// After the date and a bracketed tag, a row holds several times and numbers; only the
		/// first time (AOS) and the third (LOS) are checked. Times come back as written whatever
		/// the tag says, and a LOS that is earlier on the clock than AOS moves to the next day.
		/// </summary>
		[Theory]
		[InlineData("2026/12/15 (UTC+0) 06:16:31 06:25:10 06:34:02 00:17:31 033 110 152 41.2",
			"2026-12-15 06:16:31", "2026-12-15 06:34:02")]
		// No space between the date and "(".
		[InlineData("2026/12/15(UTC+0) 06:16:31 06:25:10 06:34:02 00:17:31 033 110 152 41.2",
			"2026-12-15 06:16:31", "2026-12-15 06:34:02")]
		// A pass over midnight: the times after it belong to the next day.
		[InlineData("2026/12/31 (JST+9) 23:58:00 00:03:00 00:08:10 00:10:10 350 020 080 12.0",
			"2026-12-31 23:58:00", "2027-01-01 00:08:10")]
		public void parse_reads_aos_and_los(string row, string aos, string los)
		{
			PassInfo pass = new PassInfo();
			Assert.True(pass.Parse(row));
			Assert.Equal(DateTime.Parse(aos), pass.aos_time);
			Assert.Equal(DateTime.Parse(los), pass.los_time);
		}

		[Fact]
		public void parse_refuses_a_row_it_cannot_read()
		{
			// A row that is not a pass returns false and throws nothing.
			Assert.False(new PassInfo().Parse("No pass within 24 hours"));
		}

		[Fact]
		public void extract_takes_each_row_before_a_br()
		{
			string[] rows;
			// Rows are the text before each br inside the marker div, so the newline after the
			// last br makes no row.
			Assert.True(GSAS.Extract("<html><body>\n<div id='orbitalprediction'>\nrow one<br>row two<br>\n</div>\n</body></html>", out rows));
			Assert.Equal(new[] { "row one", "row two" }, rows);
		}

		[Fact]
		public void extract_fails_without_the_prediction_marker()
		{
			string[] rows;
			Assert.False(GSAS.Extract("<html><body><div>Server error</div></body></html>", out rows));
			// On failure rows is null, so callers must check the result before they index it.
			Assert.Null(rows);
		}
	}
}
