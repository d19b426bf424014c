using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using App.Strings;
using EZ_UAQ_Utility_Framework4_7.Properties;

namespace Records
{
    /// <summary>
    /// Sets the two daily push times of the scheduled collection (Settings PushFirstTime and
    /// PushSecondTime), in the format MainForm4.OnTimerTick compares with.
    /// </summary>
    public class SchedulerForm : Form
    {
        private string language;
        private DateTimePicker firstTimePicker;
        private DateTimePicker secondTimePicker;
        private Button okButton;
        private Button cancelButton;

        public SchedulerForm()
        {
            firstTimePicker = new DateTimePicker { Name = "firstTimePicker", Format = DateTimePickerFormat.Time, ShowUpDown = true, Location = new Point(10, 10), Width = 200 };
            secondTimePicker = new DateTimePicker { Name = "secondTimePicker", Format = DateTimePickerFormat.Time, ShowUpDown = true, Location = new Point(10, 45), Width = 200 };
            okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(55, 85) };
            cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(135, 85) };
            Controls.AddRange(new Control[] { firstTimePicker, secondTimePicker, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(220, 120);
            StartPosition = FormStartPosition.CenterParent;
            Name = "SchedulerForm";
            Text = Name;
            Load += OnLoad;
            FormClosing += OnClosing;
            Theme.HookFormLoad(this);
        }

        /// <summary>The language code of the calling form, for the caption.</summary>
        public void ReceiveData(string value) { language = value; }

        private void OnLoad(object sender, EventArgs e)
        {
            Text = LanguageManager.TranslateFrom(language, Name);
            firstTimePicker.Value = ReadTime(Settings.Default.PushFirstTime);
            secondTimePicker.Value = ReadTime(Settings.Default.PushSecondTime);
        }

        private static DateTime ReadTime(string text)
        {
            DateTime time;
            return DateTime.TryParseExact(text, StringTable.LookupString165(), CultureInfo.CurrentCulture, DateTimeStyles.None, out time) ? time : DateTime.Now;
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                Settings.Default.PushFirstTime = firstTimePicker.Value.ToString(StringTable.LookupString165());
                Settings.Default.PushSecondTime = secondTimePicker.Value.ToString(StringTable.LookupString165());
                Settings.Default.Save();
            }
        }
    }
}
