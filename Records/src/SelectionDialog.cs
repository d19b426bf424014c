using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using App.Strings;

namespace Records
{
    /// <summary>
    /// Lists the point ids found in a device's settings package (MainForm4.CollectXmlEntries).
    /// Confirming removes the unticked points from the package's XML files before it is
    /// repacked; cancelling leaves the folder as it is.
    /// </summary>
    public class SelectionDialog : Form
    {
        private string target;
        private string deviceType;
        private string folder;
        private string certificate;
        private bool result;
        private CheckedListBox itemList;
        private TextBox infoBox;
        private Button okButton;
        private Button cancelButton;

        public SelectionDialog()
        {
            itemList = new CheckedListBox { Name = "itemList", Dock = DockStyle.Fill, CheckOnClick = true };
            infoBox = new TextBox { Name = "infoBox", Dock = DockStyle.Top, ReadOnly = true, Multiline = true, Height = 60 };
            okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 32 };
            buttonPanel.Controls.Add(okButton);
            buttonPanel.Controls.Add(cancelButton);
            Controls.Add(itemList);
            Controls.Add(infoBox);
            Controls.Add(buttonPanel);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(480, 420);
            StartPosition = FormStartPosition.CenterScreen;
            Name = "SelectionDialog";
            Text = Name;
            Load += (sender, e) => infoBox.Text = string.Join(Environment.NewLine, new[] { target, deviceType, folder, certificate }.Where(text => !string.IsNullOrEmpty(text)));
            FormClosing += OnClosing;
            Theme.HookFormLoad(this);
        }

        public void SetTarget(string value) { target = value; }

        public void SetDeviceType(string value) { deviceType = value; }

        public void SetFolder(string value) { folder = value; }

        public void SetCertificate(string value) { certificate = value; }

        /// <summary>While busy the selection can't be confirmed.</summary>
        public void SetBusy(bool value) { okButton.Enabled = !value; }

        public void SetItems(List<string> items)
        {
            itemList.Items.Clear();
            foreach (string item in items)
            {
                itemList.Items.Add(item, true);
            }
        }

        public bool GetResult() { return result; }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            result = DialogResult == DialogResult.OK;
            if (!result || !Directory.Exists(folder))
            {
                return;
            }
            HashSet<string> removed = new HashSet<string>(Enumerable.Range(0, itemList.Items.Count).Where(index => !itemList.GetItemChecked(index)).Select(index => itemList.Items[index].ToString()));
            foreach (string file in Directory.GetFiles(folder, StringTable.LookupString1525()))
            {
                XDocument document = XDocument.Load(file);
                List<XElement> points = document.Descendants(StringTable.LookupString1328()).Where(id => removed.Contains(id.Value)).ToList();
                if (points.Count > 0)
                {
                    points.ForEach(id => id.Parent.Remove());
                    document.Save(file);
                }
            }
        }
    }
}
