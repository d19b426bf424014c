using System;
using System.Windows.Forms;

namespace InfluxBackupWinForms
{
    /// <summary>
    /// Asks for the daily time (hours and minutes) of the scheduled backup.
    /// </summary>
    public class DateTimeUI : Form
    {
        private readonly DateTimePicker picker;

        public DateTimeUI()
        {
            Text = "Schedule";
            Width = 260; Height = 140;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;

            picker = new DateTimePicker() { Left = 20, Top = 20, Width = 100, Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true };
            Button buttonOk = new Button() { Text = "OK", Left = 140, Width = 80, Top = 20, DialogResult = DialogResult.OK };
            Controls.Add(picker); Controls.Add(buttonOk);
            AcceptButton = buttonOk;
        }

        /// <summary>
        /// The chosen time of day.
        /// </summary>
        public DateTime DateTime
        {
            get { return picker.Value; }
        }
    }
}
