using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using EZ_UAQ_Utility_Framework4_7.Properties;
using System.Diagnostics;
using SecurityLibrary;
using Ionic.Zip;
using Ionic.Zlib;
using ICSharpCode.SharpZipLib.Tar;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using System.Diagnostics.Eventing.Reader;
using App.Strings;
using Shell;

namespace Records
{
    public partial class MainForm4 : Form
    {
        private bool ExportXmlDocument(string path)
        {
            bool result = false;
            try
            {
                XmlDocument document = new XmlDocument();

                XmlElement root = document.CreateElement(StringTable.LookupString1498());
                document.AppendChild(root);

                XmlElement element = this.CreateTextElement(document, StringTable.LookupString1499(), StringTable.LookupString365());
                root.AppendChild(element);

                string xml = document.OuterXml;

                // path is used as a prefix, and the suffix is appended directly rather than
                // through Path.Combine. On failure the method shows and logs the message and
                // returns false.
                File.WriteAllText(path + StringTable.LookupString1500(), xml);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return result;
        }
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private string EncryptText(string key, int mode, string iv, string text)
        {
            // A new encryption object is built on every call, from the given key, mode and IV.
            AesEncryptionDynamic encryption = new AesEncryptionDynamic(key, mode, iv);
            return encryption.Encrypt(text);

        }

        private void HandleCtrlLeftClick(object sender, MouseEventArgs e)
        {
            if (ModifierKeys == Keys.Control && e.Button == MouseButtons.Left)
            {
                string code = Evaluator.GetKey(StringTable.LookupString1501(), StringTable.LookupString1502(), StringTable.LookupString23());
                string first = this.EncryptText(StringTable.LookupString248(), 7, StringTable.LookupString249(), code);
                string second = this.EncryptText(StringTable.LookupString248(), 5, StringTable.LookupString249(), code);
                // The key passes when either its mode-7 or its mode-5 encryption, using the same
                // key and IV, matches the stored value. On a pass, the timer is reset and saved
                // before it is stopped, so the saved state holds the reset value.
                if (first == StringTable.LookupString1503() || second == StringTable.LookupString1504())
                {
                    File.Delete(usageFilePath);
                    usageTimer.Reset();
                    this.SaveUsageState();
                    usageTimer.Stop();
                    this.ShowMessage(LanguageManager.TranslateWithFallbacks(StringTable.LookupString1505(), StringTable.LookupString1506(), StringTable.LookupString1507(), StringTable.LookupString1508()), StringTable.LookupString23());
                    Settings.Default.ShowTimeZeo = false;
                    Settings.Default.Save();
                }
                else
                {
                    this.ShowMessage(LanguageManager.TranslateWithFallbacks(StringTable.LookupString1509(), StringTable.LookupString1510(), StringTable.LookupString1511(), StringTable.LookupString1512()), StringTable.LookupString23());
                }
            }
        }
        private void SuppressKeyPress(object sender, KeyPressEventArgs e)
        {
            // Every key press is marked handled, so the box accepts no typed input.
            e.Handled = true;
        }
        private void HandleKeyDownCopy(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C)
            {
                // Copies the whole text, not the selection. Clipboard.SetText throws
                // ArgumentNullException when the text is null or empty.
                Clipboard.SetText(textBox01.Text);
            }
        }
        private void ClearFlagAndStart(object sender, EventArgs e)
        {
            // isBusy is cleared first because StartProcessing can pass it to the selection dialog
            // through SetBusy.
            isBusy = false;
            StartProcessing();
        }

        private void WaitForCompletion2()
        {
            List<string> items = new List<string>();
        do
            {
                // Polls without waiting until the selection is ready or aborted. The list handed
                // to the dialog is always empty here.
                if (isSelectionReady == true)
                {
                    this.ShowSelectionDialog(currentDeviceType, items, workingFolder + StringTable.LookupString885());
                    TopMost = false;
                    return;
                }
            } while (isSelectionAborted != true);


        }

        private void StartProcessing()
        {
            Thread syncThread = new Thread(SyncSelectedRows);
            syncThread.Start();
            string profile = StringTable.LookupString1005();
            ApplyProfileByCode(profile);
            string action = DetectRequiredAction();
            if (action == StringTable.LookupString365())
            {
                // This branch is reached only when exactly one row is checked, so the first
                // pending key is the one examined.
                if (PendingItemKeys[0].IndexOf(StringTable.LookupString989()) >= 0)
                {
                    ConversionResult = Evaluator.GetKey(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348());
                    // Any of these three results ends the step. Only the first two also show the
                    // error message; the third stops silently.
                    if (ConversionResult != StringTable.LookupString12() && ConversionResult != StringTable.LookupString23() && ConversionResult != StringTable.LookupString349())
                    {
                        Thread fileThread = new Thread(new ParameterizedThreadStart(DispatchFileAction));
                        fileThread.Start(StringTable.LookupString1005());
                        CurrentSessionId = this.GetDeviceType(profile);
                        AppendLog(hostList[0] + StartFlagSuffix);

                        Thread extractThread = new Thread(ExtractUpdatePackage);
                        extractThread.Start();
                    }
                    else
                    {
                        if (ConversionResult != StringTable.LookupString349())
                        {
                            this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
                        }
                    }
                }
                else if (PendingItemKeys[0].IndexOf(StringTable.LookupString1513()) >= 0)
                {
                    string mode = this.GetUploadMode();
                    if (mode == StringTable.LookupString662())
                    {
                        RunWithOutputFile(profile);
                    }
                    else
                    if (mode == StringTable.LookupString1008())
                    {
                        RunPackageStep(profile);
                    }
                    else if (mode == StringTable.LookupString1009())
                    {
                        this.ShowMessage(failureMessage, StringTable.LookupString23());
                    }
                }
                else
                {
                    this.ShowMessage(SecondaryFilePath + StringTable.LookupString1514(), StringTable.LookupString23());
                }


            }
            else
            if (action == StringTable.LookupString369())
            {
                this.ShowMessage(PendingFilePath, StringTable.LookupString23());
                this.EnableTransferControls();
            }
            else
            {
                this.ShowMessage(noSelectionMessage, StringTable.LookupString23());
                this.EnableTransferControls();
            }
        }

        private void RunWithOutputFile(string profile)
        {
            string certificate;
            ConversionResult = Evaluator.GetKey(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348(), out certificate);
            if (ConversionResult != StringTable.LookupString12() && ConversionResult != StringTable.LookupString23() && ConversionResult != StringTable.LookupString349())
            { 
                if (string.IsNullOrEmpty(certificate) == false)
                {
                    certificatePem = certificate;
                    ProcessAllItems(profile);
                }
                else
                {
                    this.ShowMessage(noTitleMessageKey, StringTable.LookupString23());
                }
            }
            else
            {
                if (ConversionResult != StringTable.LookupString349())
                {
                    this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
                }
            }
        }
        private void RunPackageStep(string profile)
        {
            ConversionResult = Evaluator.GetKey(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348());
            if (ConversionResult != StringTable.LookupString12() && ConversionResult != StringTable.LookupString23() && ConversionResult != StringTable.LookupString349())
            {
                ProcessAllItems(profile);
            }
            else
            {
                if (ConversionResult != StringTable.LookupString349())
                {
                    this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
                }
            }
        }

        private void ProcessAllItems(string profile)
        {
            this.DisableTransferControls();
            this.RunOnUiThread(profile);
            CurrentSessionId = this.GetDeviceType(profile);
            for (int index = 0; index < hostList.Count(); index++)
            {
                // PendingItemKeys (the device type of each row) is indexed by host position.
                currentDeviceType = PendingItemKeys[index];
                CurrentItemName = hostList[index];
                this.WriteLog(CurrentSessionId, PendingItemKeys[index], hostList[index], StringTable.LookupString356());
                string request = profile + StringTable.LookupString71() + ConversionResult;
                // The three threads for each host are started without waiting. RunFileTasks,
                // ConnectToServer and FinishProcessing may therefore overlap, within one host and
                // across hosts.
                Thread taskThread = new Thread(RunFileTasks);
                taskThread.Start();
                AppendLog(CurrentItemName + StartFlagSuffix);
                Thread connectThread = new Thread(new ParameterizedThreadStart(this.ConnectToServer));
                connectThread.Start(request);
                AppendLog(CurrentItemName + DoneFlagSuffix);
                Thread finishThread = new Thread(FinishProcessing);
                finishThread.Start();
            }
        }
        private void RunFileTasks()
        {
            // The working folder is deleted and recreated so each run starts empty. The subfolders
            // are created after the base folder.
            DeleteDirectory(workingFolder);
            EnsureDirectoryExists(workingFolder);
            EnsureDirectoryExists(workingFolder + StringTable.LookupString1515());
            EnsureDirectoryExists(workingFolder + StringTable.LookupString885());
            EnsureDirectoryExists(workingFolder + StringTable.LookupString1516());
        }
        private void ExtractUpdatePackage()
        {
            string baseFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString1517());

            string prefixedFolder = StringTable.LookupString1518() + baseFolder;
            // The prefixed folder is emptied the same way before each extraction.
            DeleteDirectory(prefixedFolder);
            EnsureDirectoryExists(prefixedFolder);
            string extractFolder = baseFolder + StringTable.LookupString1519();
            EnsureDirectoryExists(extractFolder);
            string sourceFolder = baseFolder + StringTable.LookupString1120() + PendingItemKeys[0] + StringTable.LookupString1118() + hostList[0] + StringTable.LookupString1124();
            string backupName = StringTable.LookupString1520() + hostList[0];
            string backupArchive = baseFolder + StringTable.LookupString1120() + backupName + StringTable.LookupString825();
            string zipPath = sourceFolder + StringTable.LookupString1120() + PendingItemKeys[0] + StringTable.LookupString1118() + hostList[0] + StringTable.LookupString1521();
            OutputDirectory = baseFolder;
            StartDownloads();
            FinishSending();
            // This check runs after StartDownloads and FinishSending have returned.
            if (Directory.Exists(sourceFolder))
            {
                string[] files = Directory.GetFiles(sourceFolder);
                // Only the first file in the source folder is treated as the downloaded archive.
                // An empty folder makes files[0] throw IndexOutOfRangeException.
                string tarPath = this.ExtractZipArchive(files[0]);

                DeleteFile(files[0]);
                ExtractTarArchive(tarPath, extractFolder);
                DeleteFile(tarPath);
                string settingsFolder = extractFolder + StringTable.LookupString1522();
                List<string> entries = CollectXmlEntries(settingsFolder);
                // After this loop, currentDeviceType holds the type of the last host. That is the
                // type the selection dialog receives.
                for (int index = 0; index < hostList.Count(); index++)
                {
                    currentDeviceType = PendingItemKeys[index];
                }
                // This runs on a worker thread; the dialog and the form's Hide and Show belong to
                // the UI thread (under Mono a window opened from another thread never shows).
                bool confirmed = (bool)this.Invoke(new Func<bool>(() => this.ShowSelectionDialog(currentDeviceType, entries, settingsFolder)));
                TopMost = false;
                if (confirmed == true)
                {
                    // Only a confirmed selection is repacked. The extracted folder is tarred, the
                    // tar is zipped with the key as its password, the tar is deleted, and then the
                    // zip is sent back.
                    this.CreateTarBackup(backupName, extractFolder);
                    this.CreateZipArchive(true, backupArchive, zipPath);
                    // The intermediate archive is removed once it has been put inside the zip.
                    DeleteFile(backupArchive);
                    OutputDirectory = zipPath;
                    StartFinalDownloads();
                }
            }
            else
            {
                this.ShowMessage(missingFolderMessage, StringTable.LookupString23());
            }

        }

        private bool CreateZipArchive(bool usePassword, string sourceFile, string zipPath)
        {
            try
            {
                using (ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    if (usePassword)
                    {
                        // The password must be set before AddFile, because DotNetZip applies it to
                        // entries added after it is set. ConversionResult must already hold a key
                        // from an earlier GetKey call.
                        zip.Password = ConversionResult;
                    }
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed;
                    // The second argument sets the entry's folder path inside the archive.
                    zip.AddFile(sourceFile, StringTable.LookupString23());
                    zip.Save(zipPath);
                }
                // Returns false on any failure and shows the exception message. The archive file
                // may then be missing or partial.
                return true;
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                return false;
            }
        }
        private static void ExtractTarArchive(string tarPath, string targetFolder)
        {

            Directory.CreateDirectory(targetFolder);
            string basePath = Path.GetFullPath(targetFolder);
            // The trailing separator keeps the prefix test exact. "C:\out\" does not match
            // "C:\out2\file", but a bare "C:\out" would.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            using (
                Stream fileStream = File.OpenRead(tarPath)
            )
            {
                using (
                    TarInputStream tarStream = new TarInputStream(fileStream)
                )
                {
                    TarEntry entry;

                    while ((entry = tarStream.GetNextEntry()) != null)
                    {
                        // The entry name is joined to the target folder and fully resolved, so
                        // ".." segments are collapsed before the containment test below.
                        string fullPath = Path.GetFullPath(Path.Combine(targetFolder, entry.Name));
                        // An entry is kept only if its resolved path starts with the target folder
                        // plus a trailing separator, or resolves to that folder itself. Any other
                        // entry is skipped and nothing is written for it.
                        if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(fullPath + Path.DirectorySeparatorChar, basePath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        // Folders and files are created under this prefixed form of the resolved
                        // path. ExtractUpdatePackage uses the same prefix for its working folder.
                        string prefixedPath = StringTable.LookupString1518() + fullPath;

                        if (entry.IsDirectory)
                        {
                            Directory.CreateDirectory(prefixedPath);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(prefixedPath));
                        using (FileStream output = File.Create(prefixedPath))
                        {
                            // CopyEntryContents copies only the current entry's bytes. The next
                            // GetNextEntry call moves past the rest of the entry.
                            tarStream.CopyEntryContents(output);
                        }
                    }
                    return;
                }
            }

        }


        private bool ShowSelectionDialog(string deviceType, List<string> items, string folder)
        {
            bool confirmed = false;
            // For this type, an empty list shows a message and no dialog is opened. The other two
            // types open the dialog even with no items. Any other type returns false without
            // showing a dialog.
            if (deviceType.IndexOf(StringTable.LookupString989()) >= 0)
            {
                if (items.Count() > 0)
                {
                    this.Hide();
                    SelectionDialog dialog = new SelectionDialog();
                    dialog.SetTarget(DialogTarget);
                    dialog.SetDeviceType(deviceType);
                    dialog.SetItems(items);
                    dialog.SetFolder(folder);
                    dialog.ShowDialog();
                    confirmed = dialog.GetResult();
                    WaitingLabel.Visible = false;
                    StatusLabel.Visible = false;
                    Show();
                }
                else
                {
                    this.ShowMessage(emptyListMessage, StringTable.LookupString23());
                }
            }
            else
            if (deviceType.IndexOf(StringTable.LookupString1513()) >= 0 || deviceType.IndexOf(StringTable.LookupString1523()) >= 0)
            {
                this.Hide();
                SelectionDialog dialog = new SelectionDialog();
                dialog.SetTarget(DialogTarget);
                dialog.SetDeviceType(deviceType);
                dialog.SetItems(items);
                dialog.SetFolder(folder);
                dialog.SetBusy(isBusy);
                dialog.SetCertificate(certificatePem);
                dialog.ShowDialog();
                confirmed = dialog.GetResult();
                WaitingLabel.Visible = false;
                StatusLabel.Visible = false;
                Show();


            }
            // Turning TopMost on and then off brings the form to the front after Show without
            // leaving it pinned above other windows.
            TopMost = true;
            TopMost = false;
            return confirmed;
        }
         

        private void StartDownloads()
        {
            Thread syncThread = new Thread(SyncSelectedRows);
            syncThread.Start();
            string request = StringTable.LookupString1524() + ConversionResult;
            this.DisableTransferControls();
            isListening = false;
            CurrentSessionId = GetDeviceType(request);
            for (int index = 0; index < hostList.Count(); index++)
            {
                CurrentItemName = hostList[index];
                this.WriteLog(CurrentSessionId, PendingItemKeys[index], hostList[index], StringTable.LookupString356());
                ThreadPool.QueueUserWorkItem(ConnectToServer, request);
                AppendLog(CurrentItemName + DoneFlagSuffix);

                // Each host's request is queued to the thread pool with a 500 ms pause between
                // hosts. For 4 hosts, the loop takes about 2 s before returning.
                Thread.Sleep(500);
            }
        }
        private void StartFinalDownloads()
        {
            Thread syncThread = new Thread(SyncSelectedRows);
            syncThread.Start();
            string request = StringTable.LookupString354() + ConversionResult;
            Thread fileThread = new Thread(new ParameterizedThreadStart(this.DispatchFileAction));
            fileThread.Start(StringTable.LookupString357());
            this.DisableTransferControls();
            isListening = false;
            CurrentSessionId = this.GetDeviceType(request);
            for (int index = 0; index < hostList.Count(); index++)
            {
                CurrentItemName = hostList[index];
                this.WriteLog(CurrentSessionId, PendingItemKeys[index], hostList[index], StringTable.LookupString356());
                ThreadPool.QueueUserWorkItem(ConnectToServer, request);
                Thread.Sleep(500);
            }
        }

        private string DetectRequiredAction()
        {
            string action = StringTable.LookupString12();
            ClearQueues();
            int checkedCount = 0;
            checkedCount = CollectCheckedRows();
            // Exactly one checked row yields a single-device action. More than one yields the
            // multi-row result, and zero keeps the initial value.
            if (checkedCount == 1)
            {
                foreach (string key in PendingItemKeys)
                {
                    // The markers are tested in this order, so a key matching several of them
                    // takes the profile of the first match.
                    if (key.IndexOf(StringTable.LookupString1012()) >= 0 || key.IndexOf(StringTable.LookupString1013()) >= 0 || key.IndexOf(StringTable.LookupString1014()) >= 0)
                    {
                        action = StringTable.LookupString365();
                        ApplyConnectionProfile(StringTable.LookupString388());
                    }
                    else if (key.IndexOf(StringTable.LookupString1015()) >= 0)
                    {
                        action = StringTable.LookupString365();
                        ApplyConnectionProfile(StringTable.LookupString392());
                    }
                    else if (key.IndexOf(StringTable.LookupString396()) >= 0)
                    {
                        action = StringTable.LookupString365();
                        ApplyConnectionProfile(StringTable.LookupString396());
                    }
                    else if (key.IndexOf(StringTable.LookupString400()) >= 0)
                    {
                        action = StringTable.LookupString365();
                        ApplyConnectionProfile(StringTable.LookupString400());
                    }
                    else if (key.IndexOf(StringTable.LookupString403()) >= 0)
                    {
                        action = StringTable.LookupString365();
                        ApplyConnectionProfile(StringTable.LookupString403());
                    }
                }
            }
            else if (checkedCount > 1)
            {
                action = StringTable.LookupString369();
            }
            else
            {
                action = StringTable.LookupString12();
            }

            return action;
        }


        private List<string> CollectXmlEntries(string folder)
        {
            List<string> entries = new List<string>();
            
            if (!Directory.Exists(folder))
            {
                return entries;
            }

            // Returns an empty list when the folder is missing or no file matches the pattern.
            string[] files = Directory.GetFiles(folder, StringTable.LookupString1525());
            
            if (files.Length == 0)
            {
                return entries;
            }

            string summary = StringTable.LookupString23();

            foreach (string file in files)
            {
                try
                {
                    // A file that fails to load or parse is skipped silently, and the remaining
                    // files are still read.
                    List<string> values = XDocument.Load(file)
                                                .Descendants(StringTable.LookupString1328())
                                                .Select(b=>b.Value)
                                                .ToList();

                    if (values.Any())
                    {
                        string header = LanguageManager.TranslateWithFallbacks(StringTable.LookupString1526(), StringTable.LookupString1527(), StringTable.LookupString1528(), StringTable.LookupString1529()) + Path.GetFileName(file);
                        summary = summary + header + StringTable.LookupString38();
                        string lines = StringTable.LookupString23();
                        foreach (string value in values)
                        {
                            lines = lines + StringTable.LookupString12() + value + StringTable.LookupString38();
                            entries.Add(value);
                        }
                        summary += lines;
                    }
                }
                catch (Exception)
                {
                   
                }
            }

            return entries;
        }

        private void RefreshOnEvent(object sender, EventArgs e)
        {
            ToggleSchedule();
        }


        private void CleanupPaths(string baseFolder, string firstFolder, string secondFolder)
        {
            DeleteDirectory(firstFolder);
            DeleteDirectory(secondFolder);
            RetryUntilSuccess(firstFolder);
            RetryUntilSuccess(secondFolder);
        }
        private void PrepareAndRunUpdate(string sourceFolder, string outputFolder)
        {
            string secureFolder = Path.Combine(sourceFolder, StringTable.LookupString1530());

            DeleteDirectory(secureFolder);

            RetryUntilSuccess(secureFolder);

            OutputDirectory = secureFolder;

            ApplyProfileByCode(StringTable.LookupString1048());

            pendingResults.Clear();

            receivedResults.Clear();
            string request = StringTable.LookupString1531() + ConversionResult;
            RunOnUiThread(StringTable.LookupString1048());
            isListening = false;
            for (int index = 0; index < hostList.Count(); index++)
            {
                CurrentItemName = hostList[index];
                AppendLog(CurrentItemName + StartFlagSuffix);
                ThreadPool.QueueUserWorkItem(ConnectToServer, request);
                AppendLog(CurrentItemName + DoneFlagSuffix);
                // Hosts are queued 50 ms apart, and this loop does not wait for any of them to
                // finish.
                Thread.Sleep(50);
            }

            List<string> paths = new List<string>();
            paths.Add(secureFolder);
            paths.Add(outputFolder);

            Thread manifestThread = new Thread(new ParameterizedThreadStart(this.WaitAndWriteManifest));
            manifestThread.Start(paths);
            // Join makes PrepareAndRunUpdate return only after the summary attempt has finished.
            // Callers can then read isManifestWritten straight away.
            manifestThread.Join();

        }

        private void WaitAndWriteManifest(object state)
        {
            List<string> paths = state as List<string>;

            // This loop has no wait between checks. It ends once CompletedCount equals the host
            // count, and the counter is reset afterwards so the next batch starts from zero.
            do { } while (hostList.Count() != CompletedCount);
            WriteManifestJson(paths);
            CompletedCount = 0;

        }
        public void WriteManifestJson(List<string> paths)
        {
            JObject manifest = new JObject();

            try
            {
                // paths[0] holds one subfolder per device, and paths[1] is where the summary goes.
                // Each subfolder name becomes a top-level key. For example, subfolders "A" and "B"
                // that both have a result file give {"A": ..., "B": ...}, and a subfolder without
                // one is left out.
                foreach (string directory in Directory.GetDirectories(paths[0]))
                {
                    string name = Path.GetFileName(directory);
                    string resultFile = Path.Combine(directory, StringTable.LookupString1532());
                    if (File.Exists(resultFile))
                    {
                        try
                        {
                            JToken content = JToken.Parse(File.ReadAllText(resultFile));
                            manifest.Add(name, content);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(StringTable.LookupString1533() + name + StringTable.LookupString1534() + ex.Message);
                            // A result file that fails to parse is left out of the summary. This
                            // flag is set to true again once the summary file is written, so one
                            // bad file does not stop the run.
                            isManifestWritten = false;
                        }
                    }
                }

                string json = manifest.ToString(Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(Path.Combine(paths[1], StringTable.LookupString1535()), json, Encoding.UTF8);

                isManifestWritten = true;

            }
            catch (Exception)
            {
                isManifestWritten = false;
            }

        }

        private bool CopyToTarget(string sourceFolder, string targetFolder)
        {
            bool copied = false;
            SelectFile(StringTable.LookupString1411());
            if (IsActive == true)
            {
                // When the kind matches, OutputDirectory itself is the file copied. Otherwise a
                // fixed file under sourceFolder is copied.
                if (serialPortInfo.ConvertWorkbook(OutputDirectory) == StringTable.LookupString1536())
                {
                    copied = CopyFileToDirectory(targetFolder, OutputDirectory);
                }
                else
                {
                    copied = CopyFileToDirectory(targetFolder, sourceFolder + StringTable.LookupString1537());
                }
            }
            else
            {
                this.ShowMessage(caption11, StringTable.LookupString23());
                return copied;
            }
            return copied;
        }


        public void OpenFileInShell(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = path,
                        UseShellExecute = true
                    };
                    Process.Start(startInfo);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(StringTable.LookupString1538() + ex.Message);
                }
            }
            else
            {
                Console.WriteLine(StringTable.LookupString1539());
            }
        }
        public Form ShowJsonViewer(string path)
        {
            if (!File.Exists(path))
            {
                MessageBox.Show(
                    LanguageManager.TranslateWithFallbacks(StringTable.LookupString1540(), StringTable.LookupString1541(), StringTable.LookupString1542(), StringTable.LookupString1543()),
                    LanguageManager.TranslateWithFallbacks(StringTable.LookupString1544(), StringTable.LookupString1545(), StringTable.LookupString1546(), StringTable.LookupString1547()),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                // Returns null when the file is missing or is not valid JSON. Otherwise the viewer
                // is shown modeless and returned to the caller.
                return null;
            }
            try
            {
                // The file is parsed and re-indented, so it is displayed indented whatever its
                // stored layout.
                string json = JToken.Parse(File.ReadAllText(path)).ToString(Newtonsoft.Json.Formatting.Indented);
                Form viewer = new Form
                {
                    Text = LanguageManager.TranslateWithFallbacks(StringTable.LookupString1548(), StringTable.LookupString1549(), StringTable.LookupString1550(), StringTable.LookupString1551()) + StringTable.LookupString379() + Path.GetFileName(path),
                    Size = new Size(600, 500),
                    StartPosition = FormStartPosition.CenterParent
                };
                TextBox textBox = new TextBox
                {
                    Multiline = true,
                    ScrollBars = ScrollBars.Both,
                    Dock = DockStyle.Fill,
                    Text = json,
                    ReadOnly = true,
                    Font = new Font(StringTable.LookupString1552(), 10),
                    BackColor = Color.White
                };
                viewer.Controls.Add(textBox);
                viewer.Show();
                return viewer;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                     LanguageManager.TranslateWithFallbacks(StringTable.LookupString1553(), StringTable.LookupString1554(), StringTable.LookupString1555(), StringTable.LookupString1556()) + ex.Message,
                    LanguageManager.TranslateWithFallbacks(StringTable.LookupString1544(), StringTable.LookupString1545(), StringTable.LookupString1546(), StringTable.LookupString1547()),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                return null;
            }
        }



        /// <summary>
        /// Starts an executable in the given working directory and runs an action when it exits.
        /// </summary>
        /// <param name="workingDirectory">Working directory of the process</param>
        /// <param name="executablePath">Path of the executable</param>
        /// <param name="onExitedAction">Action run when the process exits</param> 
        public void StartProcessAndNotify(string workingDirectory, string executablePath, Action onExitedAction)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = executablePath,
                WorkingDirectory = workingDirectory,
                Arguments = StringTable.LookupString1557(),
                UseShellExecute = false,
                CreateNoWindow = false
            };

            try
            {
                Process process = new Process
                {
                    StartInfo = startInfo,
                    EnableRaisingEvents = true
                };
                // EnableRaisingEvents must be true for Exited to fire. Without a
                // SynchronizingObject, the handler runs on a thread-pool thread, not the UI
                // thread.
                process.Exited += (sender, e) =>
                {
                    onExitedAction?.Invoke();
                };

                // Start failures are written to the console only, and the caller is not told.
                if (process.Start()) { Console.WriteLine(StringTable.LookupString1558()); }
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.LookupString1559() + ex.Message);
            }
        }

    private void HandleStageResult(bool success, string folder, string profile)
        {

            // Both Confirm and Validate must pass. Either refusal sets the same status, logs
            // finishPath and clears updateVersion.
            if (Evaluator.Confirm(StringTable.LookupString140(), LanguageManager.TranslateWithFallbacks(StringTable.LookupString1560(), StringTable.LookupString1561(), StringTable.LookupString1562(), StringTable.LookupString1563())))
            {
                if (Evaluator.Validate(StringTable.LookupString140(), DeviceId))
                {
                    ApplyProfileByCode(profile);
                    RunOnUiThread(profile);


                    this.DisableTransferControls();

                    IsDataLoaded = false;

                    string request = profile + StringTable.LookupString71() + ConversionResult;
                    CurrentSessionId = Recorder.ResolveCategory(profile);

                    string listFileName = StringTable.LookupString1564();
                    string listFile = Path.Combine(folder, listFileName);


                    for (int index = 0; index < hostList.Count(); index++)
                    {
                        // success is reassigned for each host, so the update is applied only for
                        // hosts whose tar was created. Every host's tar is built from the same
                        // list file and is written next to it under a per-host name.
                        success = CreateTarPackage(StringTable.LookupString1565() + hostList[index], listFile);
                        if (success == true)
                        {
                            ApplyUpdate(success, index, request);
                        }
                    }
                }
                else
                {
                    LastStatus = StringTable.LookupString651();
                    AppendLog(finishPath);
                    updateVersion = StringTable.LookupString23();
                }
            }
            else
            {
                LastStatus = StringTable.LookupString651();
                AppendLog(finishPath);
                updateVersion = StringTable.LookupString23();
            }
        }
        private void ResetForVersion(string version)
        {
            ApplyProfileByCode(StringTable.LookupString1081());

            pendingResults.Clear();
            receivedResults.Clear();

            string request = StringTable.LookupString1566() + ConversionResult + StringTable.LookupString71() + version;
            RunOnUiThread(StringTable.LookupString1081());
            isListening = false;

            for (int index = 0; index < hostList.Count(); index++)
            {
                CurrentItemName = hostList[index];
                AppendLog(CurrentItemName + StartFlagSuffix);
                AppendLog(CurrentItemName + DoneFlagSuffix);
                // Here ConnectToServer is called directly, so hosts are handled one after another
                // on the calling thread.
                ConnectToServer(request);

            }
        }


        private void ApplyUpdateStep(string itemName, string baseFolder, string executablePath, string targetFolder, string secondFolder)
        {
            SetupApplier setup = new SetupApplier();
            setup.Owner = this;
            setup.FirstOption = baseFolder;
            setup.SecondOption = secondFolder;

            // Definitions are parsed and keyed by Name on every call. A duplicate Name makes
            // ToDictionary throw, and an unknown item returns before anything is copied or
            // started.
            if (!itemDefinitions.Select(b => DelimitedValueSet.Parse(b)).ToList().ToDictionary(b => b.Name, b => b).TryGetValue(itemName, out DelimitedValueSet definition))
            {
                // The controls that ContinueUpdate disabled are enabled again, as on its own stop.
                LastStatus = StringTable.LookupString651();
                new Thread(FinishProcessing).Start();
                return;
            }
            setup.HasSecondOption = definition.HasValue(StringTable.LookupString1567());
            setup.HasFirstOption = definition.HasValue(StringTable.LookupString1568());

            // Only items whose definition carries at least one of the two values are copied and
            // run.
            if (setup.HasFirstOption || setup.HasSecondOption)
            {
                setup.Option = StringTable.LookupString1036();
                Thread.Sleep(1000);
                setup.Flag = this.CopyToTarget(setup.FirstOption, targetFolder);
                // The counter must be zero before PrepareAndRunUpdate, because its summary thread
                // waits for it to reach the host count.
                CompletedCount = 0;
                if (setup.Flag == true)
                {
                    Thread syncThread = new Thread(SyncSelectedRows);
                    syncThread.Start();
                    PrepareAndRunUpdate(setup.FirstOption, targetFolder);

                    // isManifestWritten was set by WriteManifestJson in the thread joined inside
                    // PrepareAndRunUpdate. The helper tool is started only when the summary file
                    // was written.
                    if (isManifestWritten == true)
                    {
                        CompletedCount = 0;
                        RunOnUiThread(StringTable.LookupString1079());
                        ApplyProfileByCode(StringTable.LookupString1079());
                        AppendLog(StartFlagSuffix);
                        ControlBox = true;
                        StartProcessAndNotify(setup.FirstOption, executablePath, setup.InvokeSetup);
                    }
                }
                else
                {
                    LastStatus = StringTable.LookupString651();
                }
            }
            else
            {
                this.ShowMessage(unsupportedTypeMessage, StringTable.LookupString23());
                LastStatus = StringTable.LookupString651();
            }

            // FinishProcessing starts on every path that gets past the definition lookup,
            // including the failure branches.
            Thread finishThread = new Thread(FinishProcessing);
            finishThread.Start();
        }

        private void PickAndCopyFile(string baseFolder)
        {
            if (Evaluator.Confirm(StringTable.LookupString140(), LanguageManager.TranslateWithFallbacks(StringTable.LookupString1569(), StringTable.LookupString1570(), StringTable.LookupString1571(), StringTable.LookupString1572())))
            {

                using (DialogHelpers.FolderPicker picker = new DialogHelpers.FolderPicker())
                {
                    if(picker.Show())
                    {
                        OutputDirectory = picker.FileName;
                        string fileName = PendingItemKeys[0] + StringTable.LookupString1118() + hostList[0] + StringTable.LookupString1573();
                        string sourceFile = Path.Combine(baseFolder, StringTable.LookupString1574());
                        if (CopyFileWithName(OutputDirectory, sourceFile, fileName))
                        {
                            ShowMessage(caption02, StringTable.LookupString23());
                        }
                        else
                        {
                            this.ShowMessage(caption03, StringTable.LookupString23());
                        }
                    }
                }
            }
            LastStatus = StringTable.LookupString651();
        }
        private bool CopyFileWithName(string targetFolder, string sourceFile, string newName = null)
        {
            bool copied = false;
            try
            {
                string extension = Path.GetExtension(sourceFile);
                string fileName;
                // With no new name the source file name is kept; otherwise the source extension is
                // appended. For example, newName "dev_A" with source "x.tar" gives "dev_A.tar".
                if (string.IsNullOrEmpty(newName))
                {
                    fileName = Path.GetFileName(sourceFile);
                }
                else
                {
                    fileName = newName + extension;
                }
                string targetPath = Path.Combine(targetFolder, fileName);
                // An existing file with the same name in the target is overwritten. Failures are
                // written to the console and reported only through the false return.
                File.Copy(sourceFile, targetPath, true);
                copied = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.LookupString1575() + ex.Message);
            }
            return copied;
        }

        private void ResetState()
        {
            updateTarget = StringTable.LookupString23();
            ConversionResult = StringTable.LookupString23();
            isUpdatePrepared = false;
            LastStatus = StringTable.LookupString23();
            itemDefinitions.Clear();
            Fr = false;
            dv.Clear();
            isManifestWritten = false;

        }
        private void OnUpdateClicked(object sender, EventArgs e)
        {

            isBusy = false;
            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            string firstFolder = Path.Combine(baseFolder, StringTable.LookupString1576());
            string toolName = StringTable.LookupString1577();
            string secondFolder = Path.Combine(baseFolder, StringTable.LookupString1578());
            string toolPath = Path.Combine(baseFolder, toolName);
            RunInstallerAndWait(toolPath);


            // Cleanup runs only after the installer process has exited, because
            // RunInstallerAndWait blocks until then.
            CleanupPaths(baseFolder, firstFolder, secondFolder);

            updateVersion = StringTable.LookupString880();
            Thread syncThread = new Thread(SyncSelectedRows);
            syncThread.Start();
            string action = DetectRequiredAction();
            if (action == StringTable.LookupString365())
            {
                string mode = GetUploadMode();
                if (mode == StringTable.LookupString662())
                {
                    HandleFirstPhase(baseFolder, toolPath, firstFolder, secondFolder);
                }
                else if (mode == StringTable.LookupString1008())
                {
                    HandleSecondPhase(baseFolder, toolPath, firstFolder, secondFolder);
                }
                else if (mode == StringTable.LookupString1009())
                {
                    this.ShowMessage(failureMessage, StringTable.LookupString23());
                }
            }
            else

            if (action == StringTable.LookupString369())
            {
                this.ShowMessage(PendingFilePath, StringTable.LookupString23());
                this.EnableTransferControls();
            }
            else
            {
                this.ShowMessage(noSelectionMessage, StringTable.LookupString23());
                this.EnableTransferControls();
                // IsActive is cleared only when no row is checked.
                IsActive = false;
            }
        }
        private void ContinueUpdate(string baseFolder, string toolPath, string firstFolder, string secondFolder)
        {
            this.DisableTransferControls();
            // isUpdatePrepared is read only after ResetForVersion has sent its request to every
            // host.
            ResetForVersion(updateVersion);

            if (isUpdatePrepared == true)
            {
                CompletedCount = 0;
                // Only the first host's name is used to look up the definition.
                ApplyUpdateStep(hostList[0], baseFolder, toolPath, firstFolder, secondFolder);
            }
            else
            {
                LastStatus = StringTable.LookupString651();
                Thread finishThread = new Thread(FinishProcessing);
                finishThread.Start();
            }
        }
        private void HandleFirstPhase(string baseFolder, string toolPath, string firstFolder, string secondFolder)
        {
            string target, certificate;
            ConversionResult = Evaluator.GetKey(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348(), out target, out certificate);
            if (ConversionResult != StringTable.LookupString12() && ConversionResult != StringTable.LookupString23() && ConversionResult != StringTable.LookupString349())
            {
                // The target is stored only if it equals neither of the two no-value results.
                if (target != StringTable.LookupString12() && target != StringTable.LookupString23())
                {
                    updateTarget = target;
                    // Without a certificate the run stops here with a message, and updateTarget
                    // stays set.
                    if (string.IsNullOrEmpty(certificate) == false)
                    {
                        certificatePem = certificate;
                        ContinueUpdate(baseFolder, toolPath, firstFolder, secondFolder);
                    }
                    else
                    {
                        this.ShowMessage(noTitleMessageKey, StringTable.LookupString23());
                    }
                }
                else
                {
                    this.ShowMessage(PendingTag, StringTable.LookupString23());
                }
            }
            else
            {
                if (ConversionResult != StringTable.LookupString349())
                {
                    this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
                    // updateVersion is cleared only in the failure case that shows a message.
                    updateVersion = StringTable.LookupString23();
                }
            }


        }
        private void HandleSecondPhase(string baseFolder, string toolPath, string firstFolder, string secondFolder)
        {
            string target;
            ConversionResult = Evaluator.GetAlternateKey(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348(), out target);
            if (ConversionResult != StringTable.LookupString12() && ConversionResult != StringTable.LookupString23() && ConversionResult != StringTable.LookupString349())
            {
                if (target != StringTable.LookupString12() && target != StringTable.LookupString23())
                {
                    updateTarget = target;
                    ContinueUpdate(baseFolder, toolPath, firstFolder, secondFolder);
                }
                else
                {
                    this.ShowMessage(PendingTag, StringTable.LookupString23());
                }
            }
            else
            {
                if (ConversionResult != StringTable.LookupString349())
                {
                    this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
                }
            }
        }

        private bool CreateTarPackage(string packageName, string sourceFile)
        {
            bool created = false;

            // A missing source file returns false before any tar is created, and the export fields
            // below keep their old values.
            if (!File.Exists(sourceFile))
            {
                return false;
            }

            string directory = System.IO.Path.GetDirectoryName(sourceFile);
            string tarName = packageName + StringTable.LookupString825();
            string tarPath = Path.Combine(directory, tarName);


            using (FileStream stream = new FileStream(tarPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (TarArchive archive = TarArchive.CreateOutputTarArchive(stream))
                {
                    TarEntry entry = TarEntry.CreateEntryFromFile(sourceFile);
                    // The entry is named with the file name alone, so the archive holds no folder
                    // path.
                    entry.Name = Path.GetFileName(sourceFile);
                    archive.WriteEntry(entry, false);


                    created = true;
                }
            }

            // From here on, OutputDirectory points at the tar file rather than a folder.
            OutputDirectory = tarPath;
            lastExportPath = tarName;
            shouldExportOnFinish = true;
            return created;
        }
        public void RunInstallerAndWait(string path)
        {
            // WaitForExit blocks the calling thread until the started process ends. A start that
            // fails is written to the console, as in StartProcessAndNotify, and the update goes on.
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = StringTable.LookupString1579(),
                    Arguments = StringTable.LookupString1580() + path + StringTable.LookupString1581(),
                    UseShellExecute = false,
                    CreateNoWindow = true
                }).WaitForExit();
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.LookupString1559() + ex.Message);
            }
        }
        private bool CopyFileToDirectory(string targetFolder, string sourceFile)
        {
            bool copied = false;
            try
            {
                string fileName = Path.GetFileName(sourceFile);
                string targetPath = Path.Combine(targetFolder, fileName);
                File.Copy(sourceFile, targetPath, true);
                copied = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.LookupString1575() + ex.Message);
            }
            return copied;

        }


    }
}
