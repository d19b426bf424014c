// Stand-in for SecurityLibrary, the maker's licence library (served by no registry; see README).
// Every licence, activation and registration check refuses. Key and value prompts are a plain
// input box that returns what the user typed, or LookupString349 (the failure the callers show no
// message for) when cancelled; the library's default-value argument is not used. Yes/no prompts
// return the user's choice.
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Strings;

namespace SecurityLibrary
{
    public static class LicenseChecker
    {
        public static bool B(string section, string id) => false;

        public static bool a(string section, string id) => false;

        public static string A(string section, string key, string defaultValue) => Prompt(section, key)[0];

        public static string A(string section, string key, string defaultValue, out string second)
        {
            string[] values = Prompt(section, key, key + " 2");
            second = values[1];
            return values[0];
        }

        public static string A(string section, string key, string defaultValue, out string second, out string third)
        {
            string[] values = Prompt(section, key, key + " 2", key + " 3");
            second = values[1];
            third = values[2];
            return values[0];
        }

        public static bool A(string section, string message, string detail, string question) => Ask(section, string.Join(Environment.NewLine, message, detail, question));

        public static string a(string section, string key, string defaultValue, out string second) => A(section, key, defaultValue, out second);

        internal static bool Ask(string caption, string message) => MessageBox.Show(message, caption, MessageBoxButtons.YesNo) == DialogResult.Yes;

        /// <summary>One text box for each label; a cancel gives LookupString349 for every value.</summary>
        internal static string[] Prompt(string caption, params string[] labels)
        {
            using (Form form = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(320, 50 * labels.Length + 45) })
            {
                TextBox[] boxes = new TextBox[labels.Length];
                for (int i = 0; i < labels.Length; i++)
                {
                    form.Controls.Add(new Label { Text = labels[i], Location = new Point(10, 10 + 50 * i), AutoSize = true });
                    boxes[i] = new TextBox { Location = new Point(10, 28 + 50 * i), Width = 300 };
                    form.Controls.Add(boxes[i]);
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 50 * labels.Length + 10) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 50 * labels.Length + 10) };
                form.Controls.AddRange(new Control[] { ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                bool accepted = form.ShowDialog() == DialogResult.OK;
                return Array.ConvertAll(boxes, box => accepted ? box.Text : StringTable.LookupString349());
            }
        }
    }

    public class UserProfile
    {
        /// <summary>Height of the label's text wrapped to the given width.</summary>
        public static int MeasureHeight(Label label, int width) => TextRenderer.MeasureText(label.Text, label.Font, new Size(width, 0), TextFormatFlags.WordBreak).Height;

        public bool B(string section, string id) => false;

        public bool a(string section, string id) => false;

        public bool CheckData(string section, string id) => false;

        public bool CheckDevice(string section, string id) => false;

        public bool CheckKey(string section, string id) => false;

        public bool IsDeviceRegistered(string section, string id) => false;

        public bool IsLicenseValid(string section, string id) => false;

        public bool Validate(string section, string id) => false;

        public bool Confirm(string section, string message) => LicenseChecker.Ask(section, message);

        public string A(string section, string key, string defaultValue) => LicenseChecker.A(section, key, defaultValue);

        public string Evaluate(string section, string key, string defaultValue) => LicenseChecker.A(section, key, defaultValue);

        public string Evaluate(string section, string key, string defaultValue, out string second) => LicenseChecker.A(section, key, defaultValue, out second);

        public string GetAlternateKey(string section, string key, string defaultValue, out string second) => LicenseChecker.A(section, key, defaultValue, out second);

        public string GetKey(string section, string key, string defaultValue) => LicenseChecker.A(section, key, defaultValue);

        public string GetKey(string section, string key, string defaultValue, out string second) => LicenseChecker.A(section, key, defaultValue, out second);

        public string GetKey(string section, string key, string defaultValue, out string second, out string third) => LicenseChecker.A(section, key, defaultValue, out second, out third);

        public string QueryData(string section, string key) => LicenseChecker.A(section, key, null);

        public string QueryData(string section, string key, string defaultValue) => LicenseChecker.A(section, key, defaultValue);

        public string ReadKey(string section, string key, string defaultValue) => LicenseChecker.A(section, key, defaultValue);

        public string ReadKey(string section, string key, string defaultValue, out string second) => LicenseChecker.A(section, key, defaultValue, out second);

        public string ReadValue(string section, string key) => LicenseChecker.A(section, key, null);

        public string ReadValue(string section, string key, string defaultValue) => LicenseChecker.A(section, key, defaultValue);
    }

    public class DataStore
    {
        /// <summary>A cancelled prompt sets isError.</summary>
        public string ReadValue(string section, string key, string defaultValue, out bool isError)
        {
            string[] values = LicenseChecker.Prompt(section, key);
            isError = values[0] == StringTable.LookupString349();
            return values[0];
        }
    }
}
