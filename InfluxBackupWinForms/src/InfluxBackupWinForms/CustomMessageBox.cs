using System.Drawing;
using System.Windows.Forms;

namespace InfluxBackupWinForms
{
    /// <summary>
    /// The program's own message box: the text, then OK, or Yes and No.
    /// </summary>
    public static class CustomMessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            using (var form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.Padding = new Padding(20);

                Label label = new Label() { Dock = DockStyle.Fill, Text = text };
                var panel = new FlowLayoutPanel() { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true, WrapContents = false };
                bool yesNo = buttons == MessageBoxButtons.YesNo;
                Button buttonOk = new Button() { Text = yesNo ? "Yes" : "OK", DialogResult = yesNo ? DialogResult.Yes : DialogResult.OK };
                panel.Controls.Add(buttonOk);
                if (yesNo)
                {
                    Button buttonNo = new Button() { Text = "No", DialogResult = DialogResult.No };
                    panel.Controls.Add(buttonNo);
                    form.CancelButton = buttonNo;
                }

                form.Controls.Add(label); form.Controls.Add(panel);
                // Sized here and not by AutoSize, which under Mono neither wraps the label nor grows
                // the form: the text wrapped at 420 pixels, the padding and the row of buttons.
                Size textSize = label.GetPreferredSize(new Size(420, 0));
                form.ClientSize = new Size(System.Math.Max(textSize.Width, panel.PreferredSize.Width) + 40, textSize.Height + 40 + panel.PreferredSize.Height);
                form.AcceptButton = buttonOk;
                return form.ShowDialog();
            }
        }
    }
}
