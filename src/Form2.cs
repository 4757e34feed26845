using System;
using System.Windows.Forms;

namespace CuteClock
{
	/// <summary>
	/// Dialog that edits the local date and time of AOS or LOS.
	/// </summary>
	public class Form2 : System.Windows.Forms.Form
	{
		private DateTimePicker dateTimePicker1;
		private Button buttonOK;

		public Form2()
		{
			dateTimePicker1 = new DateTimePicker();
			dateTimePicker1.Format = DateTimePickerFormat.Custom;
			dateTimePicker1.CustomFormat = "yyyy-MM-dd HH:mm:ss";
			dateTimePicker1.ShowUpDown = true;
			dateTimePicker1.SetBounds(10, 10, 220, 26);
			buttonOK = new Button();
			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.SetBounds(240, 10, 60, 26);
			Controls.Add(dateTimePicker1);
			Controls.Add(buttonOK);
			AcceptButton = buttonOK;
			ClientSize = new System.Drawing.Size(310, 46);
			Text = "AOS/LOS";
		}

		// The local time shown for editing, read back after ShowDialog.
		public DateTime DT
		{
			get { return dateTimePicker1.Value; }
			set { dateTimePicker1.Value = value; }
		}
	}
}
