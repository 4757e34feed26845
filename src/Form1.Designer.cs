using System.Drawing;
using System.Windows.Forms;

namespace CuteClock
{
	partial class Form1
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Timer timer1;
		private TabControl tabControl1;
		private Label labelUtcYrOp, labelUtcMonOp, labelUtcDayOp, labelUtcHrOp, labelUtcMinOp, labelUtcSecOp;
		private Label labelJstYrOp, labelJstMonOp, labelJstDayOp, labelJstHrOp, labelJstMinOp, labelJstSecOp;
		private Label labelAos, labelAosDayOp, labelAosHrOp, labelAosMinOp, labelAosSecOp;
		private Label labelLos, labelLosDayOp, labelLosHrOp, labelLosMinOp, labelLosSecOp;
		private Label labelUtcYr, labelUtcMon, labelUtcDay, labelUtcHr, labelUtcMin, labelUtcSec;
		private Label labelJstYr, labelJstMon, labelJstDay, labelJstHr, labelJstMin, labelJstSec;
		private Label labelMosYr, labelMosMon, labelMosDay, labelMosHr, labelMosMin, labelMosSec;
		private Label labelElpDay, labelElpHr, labelElpMin, labelElpSec;
		private TextBox textGsasUrl;
		private Label labelErrorInvalidURL;
		private RadioButton radioButtonAutoUpdateON, radioButtonAutoUpdateOFF;
		private NumericUpDown numericUpDownLon, numericUpDownLat, numericUpDownHgt;
		private Button buttonGSlocation;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			Label[] f;
			components = new System.ComponentModel.Container();
			Font = new Font(FontFamily.GenericSansSerif, 12F);
			ClientSize = new Size(520, 320);
			Text = "CuteClock";

			tabControl1 = new TabControl();
			tabControl1.SetBounds(5, 5, 510, 190);
			TabPage op = new TabPage("Operation");
			TabPage clock = new TabPage("Clock");
			tabControl1.TabPages.Add(op);
			tabControl1.TabPages.Add(clock);
			Controls.Add(tabControl1);

			f = add_fields(op, "UTC", 60, 15, "-- ::");
			labelUtcYrOp = f[0]; labelUtcMonOp = f[1]; labelUtcDayOp = f[2]; labelUtcHrOp = f[3]; labelUtcMinOp = f[4]; labelUtcSecOp = f[5];
			f = add_fields(op, "JST", 60, 50, "-- ::");
			labelJstYrOp = f[0]; labelJstMonOp = f[1]; labelJstDayOp = f[2]; labelJstHrOp = f[3]; labelJstMinOp = f[4]; labelJstSecOp = f[5];
			labelAos = add_label(op, "", 60, 85, 230);
			f = add_fields(op, "AOS", 290, 85, " ::");
			labelAosDayOp = f[0]; labelAosHrOp = f[1]; labelAosMinOp = f[2]; labelAosSecOp = f[3];
			labelLos = add_label(op, "", 60, 120, 230);
			f = add_fields(op, "LOS", 290, 120, " ::");
			labelLosDayOp = f[0]; labelLosHrOp = f[1]; labelLosMinOp = f[2]; labelLosSecOp = f[3];

			f = add_fields(clock, "UTC", 60, 15, "-- ::");
			labelUtcYr = f[0]; labelUtcMon = f[1]; labelUtcDay = f[2]; labelUtcHr = f[3]; labelUtcMin = f[4]; labelUtcSec = f[5];
			f = add_fields(clock, "JST", 60, 50, "-- ::");
			labelJstYr = f[0]; labelJstMon = f[1]; labelJstDay = f[2]; labelJstHr = f[3]; labelJstMin = f[4]; labelJstSec = f[5];
			f = add_fields(clock, "MOS", 60, 85, "-- ::");
			labelMosYr = f[0]; labelMosMon = f[1]; labelMosDay = f[2]; labelMosHr = f[3]; labelMosMin = f[4]; labelMosSec = f[5];
			f = add_fields(clock, "", 60, 120, " ::");
			labelElpDay = f[0]; labelElpHr = f[1]; labelElpMin = f[2]; labelElpSec = f[3];

			// The server and station controls stand outside the pages, so they show on both tabs.
			add_label(this, "URL", 10, 205, 50);
			textGsasUrl = new TextBox();
			textGsasUrl.SetBounds(60, 202, 450, 26);
			Controls.Add(textGsasUrl);
			labelErrorInvalidURL = add_label(this, "Invalid URL", 60, 230, 150);
			labelErrorInvalidURL.ForeColor = Color.Red;
			labelErrorInvalidURL.Visible = false;
			radioButtonAutoUpdateON = new RadioButton();
			radioButtonAutoUpdateON.Text = "Auto update ON";
			radioButtonAutoUpdateON.SetBounds(210, 230, 170, 26);
			radioButtonAutoUpdateON.Checked = true;
			radioButtonAutoUpdateOFF = new RadioButton();
			radioButtonAutoUpdateOFF.Text = "OFF";
			radioButtonAutoUpdateOFF.SetBounds(390, 230, 80, 26);
			Controls.Add(radioButtonAutoUpdateON);
			Controls.Add(radioButtonAutoUpdateOFF);
			add_label(this, "Lon/Lat [deg] Hgt [m]", 10, 262, 500);
			numericUpDownLon = add_number(10, -180, 180, 4);
			numericUpDownLat = add_number(140, -90, 90, 4);
			numericUpDownHgt = add_number(270, -1000, 10000, 1);
			buttonGSlocation = new Button();
			buttonGSlocation.Text = "Set";
			buttonGSlocation.SetBounds(400, 285, 110, 28);
			Controls.Add(buttonGSlocation);

			timer1 = new System.Windows.Forms.Timer(components);
			// Each tick sleeps to the next whole second, so a short interval is enough.
			timer1.Interval = 100;
			timer1.Enabled = true;
			timer1.Tick += new System.EventHandler(timer1_Tick);
			// A page that was hidden may hold stale fields: the first tick on it draws all.
			tabControl1.SelectedIndexChanged += delegate { renew_all = true; };
			Closing += new System.ComponentModel.CancelEventHandler(Form1_Closing);
			labelAos.Click += new System.EventHandler(change_aos);
			labelLos.Click += new System.EventHandler(change_los);
			buttonGSlocation.Click += new System.EventHandler(buttonGSlocation_Click);
			textGsasUrl.TextChanged += new System.EventHandler(textGsasUrl_TextChanged);
		}

		private Label add_label(Control parent, string text, int x, int y, int width)
		{
			Label label = new Label();
			label.Text = text;
			label.SetBounds(x, y, width, 26);
			parent.Controls.Add(label);
			return label;
		}

		// A caption, then one field for each separator and one more, e.g. "-- ::" gives
		// yyyy-MM-dd HH:mm:ss; the first field is wider, for the year or the signed day count.
		private Label[] add_fields(Control parent, string caption, int x, int y, string separators)
		{
			add_label(parent, caption, 10, y, 50);
			Label[] fields = new Label[separators.Length + 1];
			for (int i = 0; i < fields.Length; i++) {
				int width = (i == 0) ? 60 : 30;
				fields[i] = add_label(parent, "", x, y, width);
				x += width;
				if (i < separators.Length) {
					add_label(parent, separators.Substring(i, 1), x, y, 12);
					x += 12;
				}
			}
			return fields;
		}

		private NumericUpDown add_number(int x, decimal minimum, decimal maximum, int decimals)
		{
			NumericUpDown box = new NumericUpDown();
			box.Minimum = minimum;
			box.Maximum = maximum;
			box.DecimalPlaces = decimals;
			box.SetBounds(x, 285, 120, 28);
			Controls.Add(box);
			return box;
		}
	}
}
