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
    /// PushSecondTime), in the format MainForm4.OnTimerTick compares with, and the rest of the
    /// schedule that MainForm4.ValidateSchedule reads: which slots and days are on, mail and/or web
    /// notice, the mail recipient, sender and password (kept encrypted) and the web notice's
    /// address and path. Each check box and text box is kept in the setting of its name.
    /// </summary>
    public class SchedulerForm : Form
    {
        private string language;
        private DateTimePicker firstTimePicker;
        private DateTimePicker secondTimePicker;
        private Button okButton;
        private Button cancelButton;
        private CheckBox[] checkBoxes;
        private TextBox[] textBoxes;

        public SchedulerForm()
        {
            firstTimePicker = new DateTimePicker { Name = "firstTimePicker", Format = DateTimePickerFormat.Time, ShowUpDown = true, Location = new Point(160, 10), Width = 200 };
            secondTimePicker = new DateTimePicker { Name = "secondTimePicker", Format = DateTimePickerFormat.Time, ShowUpDown = true, Location = new Point(160, 45), Width = 200 };
            okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(385, 400) };
            cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(465, 400) };
            Controls.AddRange(new Control[] { firstTimePicker, secondTimePicker, okButton, cancelButton });
            string[] flags = { "FirstSlotEnabled", "SecondSlotEnabled", "MondayEnabled", "TuesdayEnabled", "WednesdayEnabled", "ThursdayEnabled", "FridayEnabled", "SaturdayEnabled", "SundayEnabled", "MailNotifyEnabled", "WebRequestEnabled" };
            checkBoxes = new CheckBox[flags.Length];
            for (int i = 0; i < flags.Length; i++)
            {
                // The two slots beside their times, then the days four to a row, then the channels.
                Point location = i < 2 ? new Point(10, 10 + 35 * i) : i < 9 ? new Point(10 + 135 * ((i - 2) % 4), 85 + 30 * ((i - 2) / 4)) : new Point(10 + 180 * (i - 9), 155);
                checkBoxes[i] = new CheckBox { Name = flags[i], Location = location, Width = i < 2 ? 150 : i < 9 ? 135 : 180 };
            }
            string[] texts = { "MailRecipient", "MailSender", "MailPassword", "AddressKey", "ValueKey" };
            textBoxes = new TextBox[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                Controls.Add(new Label { Name = texts[i], Location = new Point(10, 198 + 35 * i), Width = 140 });
                textBoxes[i] = new TextBox { Name = texts[i] + "Box", Location = new Point(160, 195 + 35 * i), Width = 300, UseSystemPasswordChar = texts[i] == "MailPassword" };
            }
            Controls.AddRange(checkBoxes);
            Controls.AddRange(textBoxes);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(560, 440);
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
            foreach (Control control in Controls)
            {
                if (control is CheckBox || control is Label)
                {
                    control.Text = LanguageManager.TranslateFrom(language, control.Name);
                }
            }
            foreach (CheckBox box in checkBoxes)
            {
                box.Checked = (bool)Settings.Default[box.Name];
            }
            foreach (TextBox box in textBoxes)
            {
                box.Text = (string)Settings.Default[box.Name.Substring(0, box.Name.Length - 3)];
            }
            if (textBoxes[2].Text.Length > 0)
            {
                textBoxes[2].Text = PasswordKey().Decrypt(textBoxes[2].Text);
            }
        }

        /// <summary>
        /// The stored mail password's key, which MainForm4 decrypts it with (DecryptSetting): this
        /// machine's name, the mail port and the user's name.
        /// </summary>
        internal static AesEncryptionDynamic PasswordKey()
        {
            return new AesEncryptionDynamic(Environment.MachineName, 587, Environment.UserName);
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
                foreach (CheckBox box in checkBoxes)
                {
                    Settings.Default[box.Name] = box.Checked;
                }
                foreach (TextBox box in textBoxes)
                {
                    Settings.Default[box.Name.Substring(0, box.Name.Length - 3)] = box == textBoxes[2] && box.Text.Length > 0 ? PasswordKey().Encrypt(box.Text) : box.Text;
                }
                Settings.Default.Save();
            }
        }
    }
}
