/*
 * Restores backed-up files in one of two modes: two data files copied into two fixed folders, or a
 * password-protected archive extracted into place. The browse handlers fill the path boxes,
 * disable the other mode's group and enable the create button once that mode's inputs are chosen,
 * while the reset handler makes both modes available again. On load, the merged language data
 * supplies the button, group and message texts for the current language, so SetProfile must be
 * called before the form loads to take effect. The create click picks a mode from the filled boxes
 * and reports the outcome in a modal notice dialog.
 */
using Newtonsoft.Json.Linq;
using Ionic.Zip;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Strings;
using Shell;
using SecurityLibrary;

namespace Records
{
    public partial class InstallerForm : Form
    {
        /// <summary>
        /// Merged language data, indexed first by language key and then by text key; filled by
        /// LoadSettings and read by SetText.
        /// </summary>
        private JObject procdata;
        /// <summary>
        /// Unset until SetProfile is called; LoadSettings replaces any value the language data does
        /// not contain with a fixed default key.
        /// </summary>
        private string CurrentLanguage;
        /// <summary>
        /// All four message texts are filled in SetText, so they stay null until the form has
        /// loaded.
        /// </summary>
        private string completedMessage;
        private string failedMessage;
        private string invalidFileMessage;
        private string noticeMessage;
        /// <summary>
        /// Set by the two data-file browse handlers when their dialogs return a file; those
        /// handlers enable the create button only when both flags are true.
        /// </summary>
        private bool zipSelected = false;
        private bool cmpSelected = false;
        private IContainer components;

        DataStore dataStore = new DataStore();

        /// <summary>
        /// Replaced in RestoreSecurityBackup by the value read from the data store before Unzip
        /// uses it.
        /// </summary>
        private string zipPassword = StringTable.LookupString23();

        /// <summary>
        /// Target folder for the first data file; RestoreDatafilesBackup deletes, recreates and
        /// fills it.
        /// </summary>
        private string pathCmp = StringTable.LookupString116();

        /// <summary>
        /// Target folder for the second data file; both restore paths also set it hidden.
        /// </summary>
        private string pathRCP = StringTable.LookupString117();

        public InstallerForm()
        {
            // Must run first, because the buttons passed to Theme exist only after it.
            InitializeComponent();
            Theme.HookFormLoad(this);
            Theme.MarkButtonNoIcon(btn_FileRefCmp);
            Theme.MarkButtonNoIcon(btn_FileRef);
            Theme.MarkButtonNoIcon(btn_FileRefPass);
        }
        private void FormRecover_Load(object sender, EventArgs e)
        {
            Icon = AppIcon.GetIcon();
            // Must precede SetText, which reads procdata and CurrentLanguage.
            LoadSettings();

            SetText();
        }

        public void LoadSettings()
        {
            procdata = LanguageManager.GetMergedLanguages();

            if (!LanguageManager.HasLanguage(CurrentLanguage))
            {
                CurrentLanguage = StringTable.LookupString17();
            }
        }

        /// <summary>
        /// Only stores the key; texts are applied in the load handler, so a call after loading
        /// changes nothing on screen.
        /// </summary>
        public void SetProfile(string language)
        {
            CurrentLanguage = language;
        }

        public string GetProfile()
        {
            return CurrentLanguage;
        }

        private void SetText()
        {
            // The JObject indexer gives null for a missing key, so ToString would throw if an
            // entry were absent from the language data.
            btn_Create.Text = procdata[CurrentLanguage][StringTable.LookupString118()].ToString();
            btn_AllSelectorUnselect.Text = procdata[CurrentLanguage][StringTable.LookupString119()].ToString();

            grp_RepairZip.Text = procdata[CurrentLanguage][StringTable.LookupString120()].ToString();
            grp_PassZip.Text = procdata[CurrentLanguage][StringTable.LookupString121()].ToString();

            completedMessage = procdata[CurrentLanguage][StringTable.LookupString122()].ToString();
            failedMessage = procdata[CurrentLanguage][StringTable.LookupString123()].ToString();
            invalidFileMessage = procdata[CurrentLanguage][StringTable.LookupString124()].ToString();
            noticeMessage = procdata[CurrentLanguage][StringTable.LookupString125()].ToString();
        }

        #region   //他の箇所でも使われている部分
        //show zip file dialog directory
        private bool GetFile(string fileZip, TextBox txtBox)
        {
            // Returns true and puts the chosen path in the box when the user confirms; on cancel
            // it clears the box and returns false.
            bool returnButton = false;
            OpenFileDialog openFileZip = new OpenFileDialog();
            openFileZip.Filter = fileZip;
            if (openFileZip.ShowDialog() == DialogResult.OK)
            {
                string filePath = openFileZip.FileName;
                txtBox.Text = filePath;
                returnButton = true;
            }
            else
            {
                txtBox.Text = string.Empty;
                returnButton = false;
            }

            openFileZip.Dispose();
            return returnButton;
        }

        private void GetChecked_Changed(object sender, EventArgs e)
        {
            bool showDialog = GetFile(StringTable.LookupString133(), txtSelectedZIPPath);

            // On cancel the flag keeps any earlier value and the archive group is left as it was.
            if (showDialog)
            {
                grp_PassZip.Enabled = false;

                zipSelected = showDialog;
            }

            // Example: choosing the first file sets zipSelected but leaves create disabled;
            // choosing the second then sets cmpSelected and enables it, in either order.
            if (cmpSelected && zipSelected)
            {
                btn_Create.Enabled = true;
            }
        }

        private void GetChecked_ChangedCmp(object sender, EventArgs e)
        {
            bool showDialog = GetFile(StringTable.LookupString134(), txtCMPPath);

            if (showDialog)
            {
                grp_PassZip.Enabled = false;

                cmpSelected = showDialog;
            }

            if (cmpSelected && zipSelected)
            {
                btn_Create.Enabled = true;
            }
        }

        private void GetChecked_ChangedPass(object sender, EventArgs e)
        {
            // One file is enough for the archive mode, so create is enabled at once and the
            // data-file group is disabled.
            if (GetFile(StringTable.LookupString135(), txtSelectedPassZIPPath))
            {
                grp_RepairZip.Enabled = false;
                btn_Create.Enabled = true;
            }
        }

        /// <summary>
        /// The data file plus second file pair takes precedence: when both paths are filled, the
        /// archive path is ignored. If reading or copying the files fails, the failure message is
        /// shown instead of the completion message.
        /// </summary>
        private void CreateBackup_Click(object sender, EventArgs e)
        {
            // Only IO and access exceptions are caught here; any other exception from the restore
            // propagates out of the handler.
            if (!string.IsNullOrEmpty(txtSelectedZIPPath.Text) && !string.IsNullOrEmpty(txtCMPPath.Text))
            {
                try
                {
                    RestoreDatafilesBackup(txtSelectedZIPPath.Text, txtCMPPath.Text);
                }
                catch (IOException)
                {
                    // The form stays open after a failure so another file can be chosen.
                    MessageForm(failedMessage, StringTable.LookupString23());
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    MessageForm(failedMessage, StringTable.LookupString23());
                    return;
                }
                MessageForm(completedMessage, StringTable.LookupString23());
                Close();
                return;
            }
            // If neither mode has all its inputs, the click does nothing.
            if (!string.IsNullOrEmpty(txtSelectedPassZIPPath.Text))
            {
                // A path without this fixed substring gets the invalid-file message and nothing is
                // deleted.
                if (txtSelectedPassZIPPath.Text.IndexOf(StringTable.LookupString136()) >= 0)
                {
                    if (RestoreSecurityBackup(txtSelectedPassZIPPath.Text))
                    {
                        MessageForm(completedMessage, StringTable.LookupString23());
                        Close();
                        return;
                    }
                    MessageForm(failedMessage, StringTable.LookupString23());
                    return;
                }
                MessageForm(invalidFileMessage, StringTable.LookupString23());
            }
        }

        private void MessageForm(string str1, string str2)
        {
            // The second argument becomes the dialog title; every caller here passes the same
            // table entry.
            NoticeForm dialog = new NoticeForm { Message = str1, Title = str2 };
            dialog.ShowDialog(this);
        }

        private void RestoreDatafilesBackup(string zipFile, string cmpFile)
        {
            // Both sources are opened first, so an unreadable file stops the restore before
            // anything is deleted.
            using (File.OpenRead(zipFile)) { }
            using (File.OpenRead(cmpFile)) { }
            // Deleting before recreating removes old contents of both targets; if a copy then
            // throws, the folders keep only what was copied so far and the caller shows the
            // failure message.
            DeleteFolder(pathCmp);
            DeleteFolder(pathRCP);
            WaitForDirectory(pathCmp);
            WaitForDirectory(pathRCP);
            // Hiding comes after recreation because a new folder does not have the Hidden
            // attribute.
            HideFolder(pathRCP);
            // Each file is copied under a fixed name from the string table, replacing any file
            // already there.
            CopyFiles(zipFile, pathCmp, StringTable.LookupString137());
            CopyFiles(cmpFile, pathRCP, StringTable.LookupString138());
        }

        /// <summary>
        /// TryCreateDirectory as shown either returns true or throws, so the loop body runs once
        /// and a creation error propagates to the caller.
        /// </summary>
        public void WaitForDirectory(string path)
        {
            do
            {
            } while (!TryCreateDirectory(path));
        }

        public bool TryCreateDirectory(string path)
        {
            bool retVal = false;

            string createPath = path.ToString();
            if (Directory.Exists(createPath))
            {
                retVal = true;
            }
            else
            {
                Directory.CreateDirectory(createPath);
                retVal = true;
            }
            return retVal;
        }

        private bool RestoreSecurityBackup(string filepath)
        {
            bool retVal = false;
            bool isError;
            // On a read error or a blank value, nothing is deleted and false is returned.
            zipPassword = dataStore.ReadValue(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString23(), out isError);
            if (!isError && !string.IsNullOrWhiteSpace(zipPassword))
            {
                // This folder is cleared and recreated, while extraction goes to a separate table
                // path.
                DeleteFolder(StringTable.LookupString141());
                WaitForDirectory(StringTable.LookupString141());
                retVal = Unzip(filepath, StringTable.LookupString142());
                // Runs whether or not extraction succeeded.
                HideFolder(pathRCP);
            }
            return retVal;
        }

        bool Unzip(string filepath, string extractPath)
        {
            bool retVal = false;

            try
            {
                string zipfile = filepath;
                string pass = zipPassword;

                // Existing files at the target are replaced without prompting.
                ZipExtractor.ExtractAll(zipfile, extractPath, ExtractExistingFileAction.OverwriteSilently, pass);

                retVal = true;
            }
            catch (Exception ex)
            {
                // The exception text is shown here, and the caller then shows the failure message
                // as a second dialog.
                MessageForm(ex.Message, StringTable.LookupString23());
                retVal = false;
            }
            return retVal;
        }

        private void HideFolder(string path)
        {
            if (Directory.Exists(path))
            {
                // ORs in the Hidden bit so the folder keeps its other attributes.
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
            }
        }

        public void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                // The recursive flag removes the contents too; without it a non-empty folder would
                // throw.
                Directory.Delete(path, true);
            }
        }

        void CopyFiles(string filepath, string destPath, string filename)
        {
            string newFileName = filename;
            string destinationPath = Path.Combine(destPath, newFileName);
            // The overwrite flag lets a restore replace a file copied by an earlier run.
            File.Copy(filepath, destinationPath, true); //copy file from backup zip to system dir
        }
        #endregion

        /// <summary>
        /// Outset style on each side; callers pass light colors for left and top and dark ones for
        /// right and bottom, giving a raised look.
        /// </summary>
        private void DrawButtonBorder(Button button, PaintEventArgs e, int leftWidth, Color leftColor, int topWidth, Color topColor, int rightWidth, Color rightColor, int bottomWidth, Color bottomColor)
        {
            ControlPaint.DrawBorder(e.Graphics, button.ClientRectangle,
                leftColor, leftWidth, ButtonBorderStyle.Outset,
                topColor, topWidth, ButtonBorderStyle.Outset,
                rightColor, rightWidth, ButtonBorderStyle.Outset,
                bottomColor, bottomWidth, ButtonBorderStyle.Outset);
        }

        private void btn_Create_Paint(object sender, PaintEventArgs e)
        {
            // Four-pixel sides with the same colors are used on all five buttons.
            DrawButtonBorder(btn_Create, e, 4, Color.GhostWhite, 4, Color.GhostWhite, 4, Color.DarkGray, 4, Color.DarkGray);
        }

        private void btn_AllSelectorUnselect_Click(object sender, EventArgs e)
        {
            // Makes both modes available, clears all three paths and disables create.
            grp_PassZip.Enabled = true;
            grp_RepairZip.Enabled = true;
            txtSelectedZIPPath.Text = string.Empty;
            txtCMPPath.Text = string.Empty;
            txtSelectedPassZIPPath.Text = string.Empty;
            btn_Create.Enabled = false;
        }

        private void btn_AllSelectorUnselect_Paint(object sender, PaintEventArgs e)
        {
            DrawButtonBorder(btn_AllSelectorUnselect, e, 4, Color.GhostWhite, 4, Color.GhostWhite, 4, Color.DarkGray, 4, Color.DarkGray);
        }

        private void btn_FileRef_Paint(object sender, PaintEventArgs e)
        {
            DrawButtonBorder(btn_FileRef, e, 4, Color.GhostWhite, 4, Color.GhostWhite, 4, Color.DarkGray, 4, Color.DarkGray);
        }

        private void btn_FileRefCmp_Paint(object sender, PaintEventArgs e)
        {
            DrawButtonBorder(btn_FileRefCmp, e, 4, Color.GhostWhite, 4, Color.GhostWhite, 4, Color.DarkGray, 4, Color.DarkGray);
        }

        private void btn_FileRefPass_Paint(object sender, PaintEventArgs e)
        {
            DrawButtonBorder(btn_FileRefPass, e, 4, Color.GhostWhite, 4, Color.GhostWhite, 4, Color.DarkGray, 4, Color.DarkGray);
        }
    }
}
