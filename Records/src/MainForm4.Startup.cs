using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Strings;
using IxreRex;
using Newtonsoft.Json.Linq;
using UsageTimerLibrary;

namespace Records
{
    // Start-up and screen members that OnFormLoad and the job handlers call.
    public partial class MainForm4
    {
        /// <summary>
        /// First step of OnFormLoad: default paths, the menu font and the usage-time trial.
        /// </summary>
        private void Init()
        {
            InitDefaultPaths();
            SetMenuFont();
            // The trial disables the job tabs once ItemLimit seconds of use are counted, or at
            // once when the marker file exists.
            usageFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nameof(usageFilePath));
            usageTimer = new UsageTimerEnabled(mainTabs, ItemLimit, usageFilePath);
            // The constructor starts counting; StartUsageTimer starts it again when no key is found.
            usageTimer.Stop();
            LoadConnectionProfiles();
        }

        /// <summary>
        /// Fills connectionProfiles from SftpProfiles.json beside the program: one entry per device
        /// family, in the order of the families below, with the SFTP user, password and remote
        /// folder. User and password are kept encrypted, as ApplyConnectionProfile decrypts them.
        /// </summary>
        private void LoadConnectionProfiles()
        {
            string[] families = { StringTable.LookupString388(), StringTable.LookupString392(), StringTable.LookupString396(), StringTable.LookupString400(), StringTable.LookupString403() };
            JArray entries = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SftpProfiles.json")));
            for (int i = 0; i < families.Length && i < entries.Count; i++)
            {
                connectionProfiles[families[i]] = (AesCrypto.Encrypt((string)entries[i]["user"]), AesCrypto.Encrypt((string)entries[i]["password"]), (string)entries[i]["folder"]);
            }
        }

        /// <summary>
        /// Last steps of OnFormLoad: tool tips, the poll timer, the USB licence key and the trial
        /// count.
        /// </summary>
        private void InitializeForm()
        {
            InitToolTip();
            StartPollTimer();
            bool keyFound = false;
            try
            {
                if (StartLicenseKey() == 0)
                {
                    keyFound = ReadLicense().Item2;
                }
            }
            catch (DllNotFoundException)
            {
                // Without the key driver (ICPUSBKP3.dll) there is no key.
            }
            if (!keyFound)
            {
                StartUsageTimer();
            }
        }

        /// <summary>
        /// Grid events are attached once the grid has its columns, so building it raises none.
        /// </summary>
        private void WireEvents()
        {
            // The handler reads the clicked box's state before the click and the other boxes'
            // uncommitted EditedFormattedValue, and sets box values itself, so it runs on the
            // click: on CellValueChanged each of its writes would call it again.
            ResultsGrid.CellContentClick += OnCellValueChanged;
            ResultsGrid.CellMouseDoubleClick += OnCellMouseDoubleClick;
            languageBox.SelectedIndexChanged += OnLanguageSelected;
            // The clicked row and column are kept for CopyRowToClipboard; a header click copies
            // nothing.
            ResultsGrid.CellMouseClick += (sender, e) =>
            {
                if (e.RowIndex >= 0)
                {
                    selectedColumn = e.RowIndex;
                    hiddenColumnIndex = e.ColumnIndex;
                    CopyRowToClipboard(sender, e);
                }
            };
        }

        /// <summary>
        /// The language chosen by its display name is saved and applied as PopulateLanguages
        /// applies the detected one. LoadLanguageTexts sets the box to the same name again.
        /// </summary>
        private void OnLanguageSelected(object sender, EventArgs e)
        {
            string code = LanguageManager.FindLanguageCode(languageBox.Text);
            if (code != null && code != DialogTarget)
            {
                LanguageManager.SaveLanguage(code);
                DialogTarget = code;
                LanguageManager.DefaultLanguageCode = code;
                ApplyLanguage(code);
            }
        }

        private void InitialDataGridView()
        {
            // AddOrUpdateDevice counts the trailing new row while a scan fills the grid;
            // CompleteScan turns it off.
            ResultsGrid.AllowUserToAddRows = true;
            ResultsGrid.AllowUserToDeleteRows = false;
            ResultsGrid.RowHeadersVisible = false;
            ResultsGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            for (int column = 1; column < ResultsGrid.ColumnCount; column++)
            {
                ResultsGrid.Columns[column].ReadOnly = true;
            }
        }

        private void SetDGVStyle()
        {
            ResultsGrid.BackgroundColor = Color.WhiteSmoke;
            ResultsGrid.BorderStyle = BorderStyle.None;
            ResultsGrid.AlternatingRowsDefaultCellStyle.BackColor = Color.Gainsboro;
            ResultsGrid.DefaultCellStyle.SelectionBackColor = Color.SteelBlue;
            ResultsGrid.ColumnHeadersHeight = 32;
            ResultsGrid.RowTemplate.Height = 28;
        }

        /// <summary>
        /// Captions start as the control names (InitializeComponent); an entry of the current
        /// language under that name replaces them. LoadLanguageTexts later sets its own captions.
        /// </summary>
        private void Translate()
        {
            Text = LanguageManager.Translate(Name);
            foreach (TabPage page in mainTabs.TabPages)
            {
                page.Text = LanguageManager.Translate(page.Name);
            }
        }

        /// <summary>
        /// Fills the primary label set of the language next to the secondary one that
        /// LoadLanguageTexts reads.
        /// </summary>
        private bool ApplyTranslations(string languageKey)
        {
            channelState.FillPrimaryStrings(languageKey);
            return channelState.PrimaryLoaded;
        }

        private void RestoreHiddenColumns()
        {
            foreach (int column in hiddenColumns)
            {
                ResultsGrid.Columns[column].Visible = true;
            }
            hiddenColumns.Clear();
        }

        private void ShowMessage(string message, string detail)
        {
            Shell.NoticeForm dialog = new Shell.NoticeForm { Message = message, Title = detail };
            dialog.ShowDialog(this);
        }

        /// <summary>
        /// Multi-file picker: the chosen paths go to OutputDirectory joined with '#'.
        /// </summary>
        private void BrowseFiles(string filter)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = filter, Multiselect = true })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    OutputDirectory = string.Join("#", dialog.FileNames);
                    fileNameBox.Text = OutputDirectory;
                    IsActive = true;
                }
                else
                {
                    IsActive = false;
                }
            }
        }

        /// <summary>
        /// Asks for the certificate lifetime in days, at most what RenewalSchedule allows today
        /// (five years with extended validity). A cancel gives 0.
        /// </summary>
        private int ShowOptionsDialog(bool extendedValidity)
        {
            int limit = extendedValidity ? (DateTime.UtcNow.AddYears(5) - DateTime.UtcNow).Days : RenewalSchedule.GetLimitForDate(DateTime.UtcNow);
            using (Form dialog = new Form { Text = Text, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ClientSize = new Size(260, 80) })
            {
                NumericUpDown days = new NumericUpDown { Minimum = 1, Maximum = limit, Value = limit, Location = new Point(10, 10), Width = 240 };
                Button ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(90, 45) };
                Button cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(175, 45) };
                dialog.Controls.AddRange(new Control[] { days, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                return dialog.ShowDialog(this) == DialogResult.OK ? (int)days.Value : 0;
            }
        }

        /// <summary>
        /// Matches fileQueue entries "row$column$value" of the row at Position in the status
        /// column (FillStatusColumn).
        /// </summary>
        public class PairContainsFilter
        {
            public MainForm4 Owner;
            public int Position;

            public bool ContainsBothTokens(string entry)
            {
                string[] parts = entry.Split('$');
                return parts[0] == Position.ToString() && parts[1] == Owner.eighthColumnIndex.ToString();
            }

            public bool ContainsBothParts(string entry)
            {
                return ContainsBothTokens(entry);
            }
        }

        /// <summary>
        /// Grid state around a discovery scan (ScanNetworkLoop), run on the UI thread.
        /// </summary>
        public class GridResetter
        {
            public MainForm4 Owner;
            public bool IsReset;

            public void ResetGrid()
            {
                // AddOrUpdateDevice needs the trailing new row again, which the last CompleteScan
                // turned off.
                Owner.ResultsGrid.AllowUserToAddRows = true;
                Owner.ResultsGrid.Enabled = false;
            }

            public void ApplyState()
            {
                Owner.CompleteScan();
                // Undoes the DisableControls of OnScanClicked.
                Owner.EnableControls();
            }
        }

        /// <summary>
        /// Hands one parsed discovery reply to the grid on the UI thread.
        /// </summary>
        public class ItemsRefresher
        {
            public MainForm4 Owner;
            public System.Collections.Generic.List<string> Items;

            public void RefreshItems()
            {
                Owner.AddOrUpdateDevice(Items);
            }
        }

        public class TextSetter
        {
            public MainForm4 Owner;
            public string Text;

            public void ShowText()
            {
                Owner.ShowStatus(Text);
            }
        }
    }
}
