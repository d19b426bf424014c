/*
 * Pulls device folders over SFTP into a local output tree, writes device data from JSON files into
 * spreadsheet rows, tracks client sockets through status cells of ResultsGrid, and packs or copies
 * output folders. A sync call clears the shared remoteFiles and remoteDirectories queues, lists
 * the remote root into them and creates the local target folder. It then either walks the
 * subfolders breadth first or downloads the flat file queue; each download pass empties the file
 * queue, and the scan of the next folder refills it. Results travel as strings: LookupString365()
 * when nothing failed, LookupString369() when a download failed, and LookupString367() or
 * LookupString918() for the connection and empty-listing cases, which UpdateStatusCell turns into
 * captions. Socket handlers first call SelectRowByAddress, which sets statusRowIndex and
 * statusColumnIndex for the status writes that follow.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Renci.SshNet;
using static App.Strings.StringTable;

namespace Records {
    public partial class MainForm4 : Form {
        /// <summary>
        /// Writes one sheet row per item of every group in the JSON file at groupPath, starting at
        /// rowIndex, and returns the index to continue from. Items come from
        /// LoadDeviceObject(devicePath, groupName). Columns 3 and 4 are filled only when the
        /// register file has a property with the same key as the item; otherwise the row keeps
        /// three cells. Example: with rowIndex 1 and three items, rows 1 to 3 are written and 5 is
        /// returned.
        /// </summary>
        private int WriteRowsFromJson(int rowIndex, NPOI.SS.UserModel.ISheet sheet, string groupPath, string devicePath, string registerPath) {
            foreach(KeyValuePair<string, Newtonsoft.Json.Linq.JToken> group in Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(groupPath))) {
                string groupName = group.Key;
                foreach(KeyValuePair<string, Newtonsoft.Json.Linq.JToken> item in LoadDeviceObject(devicePath, groupName)) {
                    NPOI.SS.UserModel.IRow row = sheet.CreateRow(rowIndex);
                    string itemName = item.Key;
                    // Columns 0 and 1 both take the same property of the item; if that property is
                    // missing, ToString throws a NullReferenceException.
                    row.CreateCell(0).SetCellValue(item.Value[LookupString440()].ToString());
                    row.CreateCell(1).SetCellValue(item.Value[LookupString440()].ToString());
                    row.CreateCell(2).SetCellValue(groupName);
                    // The register file is read and parsed anew for each item row, and all of its
                    // top-level properties are compared by key with the item.
                    foreach(KeyValuePair<string, Newtonsoft.Json.Linq.JToken> register in Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(registerPath))) {
                        string registerName = register.Key;
                        if(itemName == registerName) {
                            // Convert.ToInt32 receives the JToken as an object: a missing property
                            // gives null, which becomes 0, while a non-numeric text value throws.
                            row.CreateCell(3).SetCellValue(Convert.ToInt32(register.Value[LookupString1138()]));
                            row.CreateCell(4).SetCellValue(Convert.ToInt32(register.Value[LookupString444()]));
                        }
                    }
                    rowIndex++;
                }
            }
            // The extra increment leaves one blank row after the block before the next writer
            // continues.
            rowIndex++;
            return rowIndex;
        }

        /// <summary>
        /// Writes the seven header cells and then one detail row per device, reading both JSON
        /// files from BasePath, which SyncFromServer sets to its download folder. The workbook is
        /// returned as passed in, paired with the next free row index from WriteDetailRows.
        /// </summary>
        private (NPOI.SS.UserModel.IWorkbook, int) BuildWorkbook(NPOI.SS.UserModel.IWorkbook workbook, NPOI.SS.UserModel.ISheet sheet, NPOI.SS.UserModel.IRow headerRow, int rowIndex) {
            List<string> headers = new List<string>() { LookupString440(), LookupString1197(), LookupString441(), LookupString442(), LookupString443(), LookupString444(), LookupString445() };
            string mainPath = BasePath + LookupString1148();
            string detailPath = BasePath + LookupString1149();
            string mainText = File.ReadAllText(mainPath);
            Newtonsoft.Json.Linq.JObject.Parse(mainText);
            this.WriteHeaderCells(headerRow, workbook, headers);
            // The property named by LookupString1150() must be a JSON object. Any other token type
            // fails the cast, and a missing property yields null, which makes the foreach in
            // WriteDetailRows throw.
            Newtonsoft.Json.Linq.JObject devices = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(mainText)[LookupString1150()];
            rowIndex = this.WriteDetailRows(rowIndex, sheet, devices, detailPath);
            return (workbook, rowIndex);
        }

        /// <summary>
        /// Writes one row per top-level property of devices. Columns 0 and 1 repeat the device's
        /// own value, and columns 2 to 6 come from the object that LoadDeviceObject finds for the
        /// device's key in the detail file. The seven columns line up with the seven headers that
        /// BuildWorkbook writes.
        /// </summary>
        private int WriteDetailRows(int rowIndex, NPOI.SS.UserModel.ISheet sheet, Newtonsoft.Json.Linq.JObject devices, string detailPath) {
            foreach(KeyValuePair<string, Newtonsoft.Json.Linq.JToken> device in devices) {
                NPOI.SS.UserModel.IRow row = sheet.CreateRow(rowIndex);
                string deviceName = device.Key;
                row.CreateCell(0).SetCellValue(device.Value[LookupString440()].ToString());
                row.CreateCell(1).SetCellValue(device.Value[LookupString440()].ToString());
                Newtonsoft.Json.Linq.JObject detail = LoadDeviceObject(detailPath, deviceName);
                // Column 2 is text and throws if its property is missing; columns 3 to 6 go
                // through Convert.ToInt32, where a missing property becomes 0.
                row.CreateCell(2).SetCellValue(detail[LookupString441()].ToString());
                row.CreateCell(3).SetCellValue(Convert.ToInt32(detail[LookupString442()]));
                row.CreateCell(4).SetCellValue(Convert.ToInt32(detail[LookupString1138()]));
                row.CreateCell(5).SetCellValue(Convert.ToInt32(detail[LookupString444()]));
                row.CreateCell(6).SetCellValue(Convert.ToInt32(detail[LookupString445()]));
                rowIndex++;
            }
            // Leaves a blank row after the last device, as WriteRowsFromJson does.
            rowIndex++;
            return rowIndex;
        }

        /// <summary>
        /// Removes path with all its contents. A missing folder is not an error, and I/O or
        /// permission failures are logged instead of thrown; other exception types still reach the
        /// caller.
        /// </summary>
        public void DeleteDirectory(string path) {
            if(!Directory.Exists(path)) { return; }
            try {
                Directory.Delete(path, true);
            } catch(IOException ioException) {
                LogError(LookupString1199() + path + LookupString1200() + ioException.Message);
            } catch(UnauthorizedAccessException accessException) {
                LogError(LookupString1201() + path + LookupString1200() + accessException.Message);
            }
        }

        /// <summary>
        /// Deletes path if it is present; any failure is both shown to the user and logged, never
        /// thrown.
        /// </summary>
        private void DeleteFile(string path) {
            try {
                if(File.Exists(path)) { File.Delete(path); }
            } catch(Exception ex) {
                ShowMessage(ex.Message, LookupString23());
                LogError(ex.Message);
            }
        }

        /// <summary>
        /// Downloads the remote root of host into a folder under OutputDirectory, named from the
        /// mapped key of CurrentItemName. Only entries that pass the name filter in
        /// ScanRemoteDirectory are fetched. It returns LookupString367() when the connection fails
        /// and LookupString918() when the filter leaves nothing. Otherwise it returns the
        /// LookupString369() or LookupString365() result of the download step.
        /// </summary>
        public string SyncFromServer(string host) {
            // The queues are shared fields that the scan appends to, so leftovers from an earlier
            // run must be cleared first.
            remoteFiles.Clear();
            remoteDirectories.Clear();
            SftpClient client = new SftpClient(host, broadcastPort, sftpUserName, sftpPassword);
            bool connected = ConnectSftp(client);
            string result = LookupString369();
            if(connected) {
                // The scan returns LookupString12() only when it queued nothing. A listing error
                // is rethrown, so in that case this method is left by exception before the
                // disconnect below.
                if(ScanRemoteDirectory(client, remoteRootPath) != LookupString12()) {
                    string itemKey = FindMappedValue(CurrentItemName);
                    string targetPath = OutputDirectory + LookupString633() + itemKey + LookupString1118() + CurrentItemName + LookupString1202();
                    localTargetPath = targetPath;
                    // BasePath also changes, so BuildWorkbook later reads its JSON files from this
                    // download folder.
                    BasePath = targetPath;
                    // The target folder must exist before any file is written into it; this call
                    // blocks until it does.
                    RetryUntilSuccess(localTargetPath);
                    // When subfolders are present, DownloadPending also fetches the root's queued
                    // files in its first pass; DownloadQueuedFiles alone is used only for a flat
                    // root.
                    if(remoteDirectories.Count > 0) {
                        result = DownloadPending(host, client, localTargetPath, remoteRootPath);
                    } else if(remoteFiles.Count > 0) {
                        result = DownloadQueuedFiles(host, client, localTargetPath, remoteRootPath);
                    }
                } else {
                    result = LookupString918();
                }
            } else { result = LookupString367(); }
            this.DisconnectSftp(client);
            return result;
        }

        /// <summary>
        /// Walks the queued remote subfolders breadth first. Each pass downloads the files queued
        /// for the current folder and removes that folder from remoteDirectories. It then takes the
        /// next queued folder, creates its local copy and scans it, which queues that folder's
        /// files for the next pass and appends its subfolders. Example: with root folders A and B,
        /// where A holds C, the queue goes from [A, B] to [A, B, A joined with C] after scanning A,
        /// then to [B, A joined with C] once A's files are in.
        /// </summary>
        public string DownloadPending(string host, SftpClient client, string localPath, string remotePath) {
            string result = LookupString369();
            int failures = 0;
            // currentDirectory starts as LookupString23(). The first pass works on the root, and
            // the Remove below then only drops an entry equal to that value.
            string currentDirectory = LookupString23();
            string currentRemotePath = remotePath;
            string currentLocalPath = localPath;
            while(true) {
                result = this.DownloadQueuedFiles(host, client, currentLocalPath, currentRemotePath);
                remoteDirectories.Remove(currentDirectory);
                // Failures are counted per pass. DownloadQueuedFiles returns the failure value
                // only when at least one of its files failed, and an empty queue counts as
                // success.
                if(result == LookupString369()) { failures++; }
                if(remoteDirectories.Count == 0) { break; }
                currentDirectory = remoteDirectories[0].ToString();
                currentRemotePath = remotePath + LookupString1120() + remoteDirectories[0]?.ToString();
                currentLocalPath = localPath + LookupString633() + remoteDirectories[0]?.ToString();
                // A folder name that resolves outside localPath, such as one holding a
                // parent-folder step, is counted as a failure. The continue then runs a pass with
                // the file queue already emptied, which downloads nothing and removes the rejected
                // folder from the queue.
                if(!IsPathInside(localPath, currentLocalPath)) {
                    failures++;
                    continue;
                }
                RetryUntilSuccess(currentLocalPath);
                int queued = remoteDirectories.Count;
                // The scan's return value is not used here; a listing error still throws and ends
                // the walk.
                this.ScanRemoteDirectory(client, currentRemotePath);
                // The folders of a subfolder are queued under their path from the root, which the
                // joins above expect (as DownloadDirectoryTree does).
                for(int index = queued; index < remoteDirectories.Count; index++) { remoteDirectories[index] = currentDirectory + LookupString1120() + remoteDirectories[index]; }
            }
            if(failures > 0) { result = LookupString369(); } else { result = LookupString365(); }
            return result;
        }

        private void CopyRowToClipboard(object sender, MouseEventArgs e) {
            // selectedColumn is used as the row index. With hiddenColumnIndex above 0, only that
            // cell is copied. Otherwise columns from 1 on are joined, each followed by
            // LookupString95(), the last one included. A null cell counts as empty text, and an
            // empty single cell leaves the clipboard as it is (SetText refuses empty text).
            if(hiddenColumnIndex > 0 && selectedColumn >= 0) { string cell = Convert.ToString(ResultsGrid.Rows[selectedColumn].Cells[hiddenColumnIndex].Value); if(cell.Length > 0) { Clipboard.SetText(cell); } return; }
            string text = LookupString23();
            for(int column = 1; column < ResultsGrid.ColumnCount; column++) { text = text + Convert.ToString(ResultsGrid.Rows[selectedColumn].Cells[column].Value) + LookupString95(); }
            Clipboard.SetText(text);
        }

        /// <summary>
        /// Shows MainForm2 modally with this form as its owner, blocking until the dialog closes.
        /// </summary>
        private void OpenSettingsDialog(object sender, EventArgs e) {
            MainForm2 dialog = new MainForm2();
            dialog.ShowDialog(this);
        }

        /// <summary>
        /// Lists remotePath and queues only entries whose names contain one of the listed
        /// substrings or equal one of two exact names, leaving out LookupString371() and
        /// LookupString372(). Files go to remoteFiles as the name, LookupString71() and the size in
        /// bytes; folders go to remoteDirectories by bare name. Returns LookupString12() when
        /// nothing was queued. Otherwise the value follows the last queued entry: LookupString369()
        /// after a file, LookupString365() after a folder.
        /// </summary>
        public String ScanRemoteDirectory(SftpClient client, string remotePath) {
            string result = LookupString12();
            try {
                foreach(Renci.SshNet.Sftp.SftpFile file in client.ListDirectory(remotePath, null)) {
                    string name = file.Name;
                    bool isDirectory = file.IsDirectory;
                    if(name.IndexOf(LookupString433()) >= 0 || name.IndexOf(LookupString436()) >= 0 || name.IndexOf(LookupString1203()) >= 0 || name.IndexOf(LookupString1204()) >= 0 || name.IndexOf(LookupString437()) >= 0 || name.IndexOf(LookupString1205()) >= 0 || name.IndexOf(LookupString1206()) >= 0 || name == LookupString1207() || name.IndexOf(LookupString1208()) >= 0 || name == LookupString1209()) {
                        if(name != LookupString371() && name != LookupString372()) {
                            if(isDirectory == false) {
                                long size = file.Length;
                                // The download methods later split this entry on '$', taking the
                                // first part as the file name and the second as the expected size.
                                string entry = name + LookupString71() + size.ToString();
                                remoteFiles.Add(entry);
                                result = LookupString369();
                            } else {
                                result = LookupString365();
                                remoteDirectories.Add(name);
                            }
                        }
                    }
                }
                return result;
            } catch(System.Exception ex) {
                this.LogError(ex.Message);
                // Any listing error is logged and rethrown as a new exception carrying the full
                // text of the original.
                throw new System.Exception(string.Format(LookupString373() + ex));
            }
        }

        /// <summary>
        /// Downloads every entry in remoteFiles from remotePath into localPath. An entry that does
        /// not split into at least two parts is skipped without being counted. Each file gets one
        /// checked download, then up to three more through DownloadWithRetries, so it is tried at
        /// most four times before it counts as failed.
        /// </summary>
        public string DownloadQueuedFiles(string host, Renci.SshNet.SftpClient client, string localPath, string remotePath) {
            string result = LookupString369();
            int failures = 0;
            foreach(object entry in remoteFiles) {
                string entryText = entry.ToString();
                string[] parts = entryText.Split('$');
                if(parts.Length > 1) {
                    string fileName = parts[0];
                    string expectedSize = parts[1];
                    string localFile = localPath + LookupString633() + fileName;
                    // A name that would land outside localPath is refused and counted as a
                    // failure.
                    if(!IsPathInside(localPath, localFile)) {
                        failures++;
                        continue;
                    }
                    string remoteFile = remotePath + LookupString1120() + fileName;
                    if(!DownloadFileAndVerify(client, localFile, remoteFile, expectedSize)) {
                        // The host and DeviceSheetLabel are logged once for each file that needs
                        // retries.
                        AppendLog(host + DeviceSheetLabel);
                        if(!DownloadWithRetries(client, localFile, remoteFile, expectedSize)) {
                            failures++;
                        }
                    }
                }
            }
            // The queue is emptied whatever the outcome, so the next pass of a folder walk sees
            // only the files its own scan added.
            remoteFiles.Clear();
            if(failures > 0) { result = LookupString369(); } else { result = LookupString365(); }
            return result;
        }

        /// <summary>
        /// Lets the user choose a folder. OutputDirectory changes, and true is returned, only when
        /// the picker reports a choice.
        /// </summary>
        public bool LoadSavedSession() {
            bool selected = false;
            using(DialogHelpers.FolderPicker picker = new DialogHelpers.FolderPicker()) {
                if(picker.Show()) {
                    OutputDirectory = picker.FileName;
                    selected = true;
                }
            }
            return selected;
        }

        private void OnStartClick(object sender, EventArgs e) {
            StartSession();
        }

        /// <summary>
        /// Starts a run for the checked rows. SyncSelectedRows starts as soon as any row is
        /// checked, before the key check, so it runs even when the transfer threads do not follow.
        /// When the key check passes and ConversionResult is none of three rejected values, the
        /// controls are disabled and RunThreadedTransfer and FinishProcessing start on their own
        /// threads. With no checked rows, only caption30 is shown.
        /// </summary>
        private void StartSession() {
            isBusy = false;
            string profileCode = LookupString1003();
            ApplyProfileByCode(profileCode);
            ClearQueues();
            if(CollectCheckedRows() > 0) {
                Thread syncThread = new Thread(new ThreadStart(SyncSelectedRows));
                syncThread.Start();

                bool hasKey = Evaluator.CheckData(LookupString140(), licenseKeyField);
                if(hasKey) {
                    ConversionResult = Evaluator.QueryData(LookupString139(), LookupString140(), LookupString348());
                    if(ConversionResult != LookupString12() && ConversionResult != LookupString23() && ConversionResult != LookupString349()) {
                        RunOnUiThread(profileCode);
                        // The transfer thread gets the profile code and the conversion result in
                        // one string joined by LookupString71(); the retry paths pass the profile
                        // code alone.
                        string argument = profileCode + LookupString71() + ConversionResult;
                        DisableControls();
                        DisableTransferControls();
                        ResetSessionState();
                        Thread transferThread = new Thread(new ParameterizedThreadStart(RunThreadedTransfer));
                        transferThread.Start(argument);
                        Thread finishThread = new Thread(new ThreadStart(FinishProcessing));
                        finishThread.Start();
                    } else {
                        // A LookupString349() result is rejected silently; the other two rejected
                        // values show ProcessErrorText.
                        if(ConversionResult != LookupString349()) {
                            ShowMessage(ProcessErrorText, LookupString23());
                        }
                    }
                }
            } else {
                ShowMessage(caption30, LookupString23());
            }
        }

        /// <summary>
        /// Removes a client from clientSockets, closes it and marks its grid row with caption31.
        /// The remote end point is read before Shutdown and Close, because a closed socket no
        /// longer exposes it. The text before the first ':' is the address that SelectRowByAddress
        /// matches; that call also sets the status cell written below.
        /// </summary>
        public void MarkClientDisconnected(Socket socket) {
            string endPoint = socket.RemoteEndPoint.ToString();
            clientSockets.Remove(socket);
            socket.Shutdown(SocketShutdown.Both);
            socket.Disconnect(false);
            socket.Close();
            string address = endPoint.Split(':')[0];
            SelectRowByAddress(address);
            ResultsGrid.Rows[statusRowIndex].Cells[statusColumnIndex].Value = caption31;
            // Each closed client sets the pending flag and adds one to CompletedCount.
            hasPendingItem = true;
            CompletedCount++;
        }

        /// <summary>
        /// Same steps as MarkClientDisconnected, with caption32 as the status text.
        /// </summary>
        public void MarkClientClosed(Socket socket) {
            string endPoint = socket.RemoteEndPoint.ToString();
            clientSockets.Remove(socket);
            socket.Shutdown(SocketShutdown.Both);
            socket.Disconnect(false);
            socket.Close();
            string address = endPoint.Split(':')[0];
            SelectRowByAddress(address);
            ResultsGrid.Rows[statusRowIndex].Cells[statusColumnIndex].Value = caption32;
            hasPendingItem = true;
            CompletedCount++;
        }

        /// <summary>
        /// Restarts a run after refreshing state, but only while IsActive is true. GetUploadMode
        /// picks the branch: HandleSyncResult first queries a certificate, ProcessSyncResult does
        /// not, a third value only shows failureMessage, and any other value does nothing.
        /// </summary>
        private void OnRetryClick(object sender, EventArgs e) {
            isBusy = false;
            RefreshFromStore();
            if(IsActive == true) {
                string profileCode = LookupString996();
                ApplyProfileByCode(profileCode);
                string transferMode = DetermineTransferMode();
                string uploadMode = GetUploadMode();
                if(uploadMode == LookupString662()) {
                    HandleSyncResult(transferMode, profileCode);
                } else if(uploadMode == LookupString1008()) {
                    ProcessSyncResult(transferMode, profileCode);
                } else if(uploadMode == LookupString1009()) {
                    ShowMessage(failureMessage, LookupString23());
                }
            }
        }

        /// <summary>
        /// When transferMode is LookupString365() and Evaluator returns a non-empty certificate,
        /// the same thread sequence as StartSession runs. The 500 ms sleep gives SyncSelectedRows a
        /// head start before ResetSessionState and the transfer threads; nothing else orders them.
        /// An empty certificate only shows noTitleMessageKey. Any other transfer mode clears
        /// IsActive, shows a message and re-enables the transfer controls.
        /// </summary>
        private void HandleSyncResult(string transferMode, string profileCode) {
            if(transferMode == LookupString365()) {
                certificatePem = Evaluator.QueryData(LookupString662(), LookupString140());
                if(!string.IsNullOrEmpty(certificatePem)) {
                    RunOnUiThread(profileCode);
                    DisableTransferControls();
                    Thread syncThread = new Thread(new ThreadStart(SyncSelectedRows));
                    syncThread.Start();
                    System.Threading.Thread.Sleep(500);
                    ResetSessionState();
                    Thread transferThread = new Thread(new ParameterizedThreadStart(RunThreadedTransfer));
                    transferThread.Start(profileCode);
                    Thread finishThread = new Thread(new ThreadStart(FinishProcessing));
                    finishThread.Start();
                } else {
                    ShowMessage(noTitleMessageKey, LookupString23());
                }
            } else if(transferMode == LookupString369()) {
                IsActive = false;
                ShowMessage(caption10, LookupString23());
                EnableTransferControls();
            } else {
                IsActive = false;
                ShowMessage(caption28, LookupString23());
                EnableTransferControls();
            }
        }

        /// <summary>
        /// Same flow as HandleSyncResult but without the certificate query, and IsActive is left as
        /// it is on failure.
        /// </summary>
        private void ProcessSyncResult(string transferMode, string profileCode) {
            if(transferMode == LookupString365()) {
                RunOnUiThread(profileCode);
                DisableTransferControls();
                Thread syncThread = new Thread(new ThreadStart(SyncSelectedRows));
                syncThread.Start();
                System.Threading.Thread.Sleep(500);
                ResetSessionState();
                Thread transferThread = new Thread(new ParameterizedThreadStart(RunThreadedTransfer));
                transferThread.Start(profileCode);
                Thread finishThread = new Thread(new ThreadStart(FinishProcessing));
                finishThread.Start();
            } else if(transferMode == LookupString369()) {
                ShowMessage(caption10, LookupString23());
                EnableTransferControls();
            } else {
                ShowMessage(caption28, LookupString23());
                EnableTransferControls();
            }
        }

        /// <summary>
        /// Handles one accepted client. It sends mode and runs SyncWithServer for the client's
        /// address on the calling thread. On success it sends reply and sets isListening, which
        /// later makes CloseClientConnection write caption09. Any other result closes the socket
        /// and writes a status caption through FinishClientSession.
        /// </summary>
        public void HandleClientConnected(Socket socket, string mode = null, string reply = null) {
            this.SendMessage(socket, mode);
            string address = socket.RemoteEndPoint.ToString().Split(':')[0];
            AppendLog(address + connectedLogText);
            string result = SyncWithServer(address, mode);
            if(result == LookupString365()) {
                AppendLog(address + syncedLogText);
                SendMessage(socket, reply);
                isListening = true;
            } else { FinishClientSession(socket, result); }
        }

        /// <summary>
        /// CloseSocket2 runs first because it selects the client's row, setting the status row and
        /// column that UpdateStatusCell writes to.
        /// </summary>
        public void FinishClientSession(Socket socket, string result) {
            CloseSocket2(socket);
            ResetSessionState();
            CompletedCount++;
            UpdateStatusCell(result);
        }

        /// <summary>
        /// LookupString367() comes from a failed SFTP connection and LookupString918() from a
        /// listing with nothing queued. Every other result, including the download failure value,
        /// shows caption18.
        /// </summary>
        public void UpdateStatusCell(string result) {
            if(result == LookupString367()) {
                ResultsGrid.Rows[statusRowIndex].Cells[statusColumnIndex].Value = caption21;
            } else if(result == LookupString918()) {
                ResultsGrid.Rows[statusRowIndex].Cells[statusColumnIndex].Value = caption24;
            } else {
                ResultsGrid.Rows[statusRowIndex].Cells[statusColumnIndex].Value = caption18;
            }
        }

        /// <summary>
        /// Maps mode to the suffix of the local folder name built in SyncWithServer; null or an
        /// unknown mode gives LookupString23().
        /// </summary>
        private string MapStatusLabel(string mode = null) {
            string label = LookupString23();
            if(mode == LookupString881()) {
                return label = LookupString1210();
            } else if(mode == LookupString1211()) {
                return label = LookupString1212();
            } else if(mode == LookupString1121()) {
                return label = LookupString1124();
            }
            return label;
        }

        /// <summary>
        /// Same flow as SyncFromServer, except that every listed entry is queued, the folder suffix
        /// comes from mode, and BasePath is left unchanged. The folder is named after host.
        /// Each device's reply runs it on a thread of its own, and the walk fills the shared
        /// remoteFiles and remoteDirectories, so two devices' walks run one after the other.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public string SyncWithServer(string host, string mode = null) {
            remoteFiles.Clear();
            remoteDirectories.Clear();
            SftpClient client = CreateSftpClient(host);
            bool connected = ConnectSftp(client);
            string result = LookupString369();
            if(connected) {
                // ListRemoteFiles2 queues every entry, not only the names that ScanRemoteDirectory
                // accepts.
                if(ListRemoteFiles2(client, remoteRootPath) != LookupString12()) {
                    // Here the mapped key is looked up by the client address, where SyncFromServer
                    // uses CurrentItemName.
                    string itemKey = FindMappedValue(host);
                    string targetPath = OutputDirectory + LookupString633() + itemKey + LookupString1118() + host + MapStatusLabel(mode);
                    localTargetPath = targetPath;
                    RetryUntilSuccess(localTargetPath);
                    if(remoteDirectories.Count > 0) {
                        result = DownloadDirectoryTree(host, client, localTargetPath, remoteRootPath);
                    } else if(remoteFiles.Count > 0) {
                        result = DownloadQueue(host, client, localTargetPath, remoteRootPath);
                    }
                } else {
                    result = LookupString918();
                }
            } else {
                result = LookupString367();
            }
            DisconnectSftp(client);
            return result;
        }

        /// <summary>
        /// Same steps and results as DownloadQueuedFiles; this copy is used on the SyncWithServer
        /// path.
        /// </summary>
        public string DownloadQueue(string host, SftpClient client, string localPath, string remotePath) {
            string result = LookupString369();
            int failures = 0;
            foreach(object entry in remoteFiles) {
                string entryText = entry.ToString();
                string[] parts = entryText.Split('$');
                if(parts.Length > 1) {
                    string fileName = parts[0];
                    string expectedSize = parts[1];
                    string localFile = localPath + LookupString633() + fileName;
                    if(!IsPathInside(localPath, localFile)) {
                        failures++;
                        continue;
                    }
                    string remoteFile = remotePath + LookupString1120() + fileName;
                    if(!DownloadFileAndVerify(client, localFile, remoteFile, expectedSize)) {
                        AppendLog(host + DeviceSheetLabel);
                        if(!DownloadWithRetries(client, localFile, remoteFile, expectedSize)) {
                            failures++;
                        }
                    }
                }
            }
            remoteFiles.Clear();
            if(failures > 0) { result = LookupString369(); } else { result = LookupString365(); }
            return result;
        }

        /// <summary>
        /// Makes three more attempts at one file. Before each attempt it calls ConnectSftp again
        /// and deletes any local copy left by the previous try. The loop stops at the first
        /// verified download. After the third failure, any leftover file is deleted and false is
        /// returned.
        /// </summary>
        public bool DownloadWithRetries(SftpClient client, string localFile, string remoteFile, string expectedSize) {
            bool downloaded = false;
            for(int attempt = 0; attempt < 3; attempt++) {
                ConnectSftp(client);
                if(File.Exists(localFile)) {
                    File.Delete(localFile);
                }
                downloaded = DownloadFileAndVerify(client, localFile, remoteFile, expectedSize);
                if(downloaded) { break; }
                if(attempt == 2 && File.Exists(localFile)) { File.Delete(localFile); }
            }
            return downloaded;
        }

        /// <summary>
        /// Lists remotePath like ScanRemoteDirectory but without the name filter: every entry
        /// except LookupString371() and LookupString372() is queued, and the return value follows
        /// the same rules.
        /// </summary>
        public string ListRemoteFiles2(SftpClient client, string remotePath) {
            string result = LookupString12();
            try {
                foreach(Renci.SshNet.Sftp.SftpFile file in client.ListDirectory(remotePath, null)) {
                    string name = file.Name;
                    bool isDirectory = file.IsDirectory;
                    if(name != LookupString371() && name != LookupString372()) {
                        if(isDirectory == false) {
                            long size = file.Length;
                            string entry = name + LookupString71() + size.ToString();
                            remoteFiles.Add(entry);
                            result = LookupString369();
                        } else {
                            result = LookupString365();
                            remoteDirectories.Add(name);
                        }
                    }
                }
                return result;
            } catch(System.Exception ex) {
                LogError(ex.Message);
                throw new System.Exception(string.Format(LookupString373() + ex));
            }
        }

        /// <summary>
        /// Breadth-first walk for the SyncWithServer path. Queue handling, skipping of folders that
        /// resolve outside localPath, and results are the same as in DownloadPending, but each
        /// subfolder is scanned with the unfiltered ListRemoteFiles2.
        /// </summary>
        public string DownloadDirectoryTree(string host, Renci.SshNet.SftpClient client, string localPath, string remotePath) {
            string result = LookupString369();
            int failures = 0;
            string currentDirectory = LookupString23();
            string currentRemotePath = remotePath;
            string currentLocalPath = localPath;
            while(true) {
                result = DownloadQueue(host, client, currentLocalPath, currentRemotePath);
                remoteDirectories.Remove(currentDirectory);
                if(result == LookupString369()) { failures++; }
                if(remoteDirectories.Count == 0) {
                    break;
                }
                currentDirectory = remoteDirectories[0].ToString();
                currentRemotePath = remotePath + LookupString1120() + remoteDirectories[0]?.ToString();
                currentLocalPath = localPath + LookupString633() + remoteDirectories[0]?.ToString();
                if(!IsPathInside(localPath, currentLocalPath)) {
                    failures++;
                    continue;
                }
                RetryUntilSuccess(currentLocalPath);
                int queued = remoteDirectories.Count;
                ListRemoteFiles2(client, currentRemotePath);
                // The folders of a subfolder are queued under their path from the root, which the
                // joins above expect.
                for(int index = queued; index < remoteDirectories.Count; index++) { remoteDirectories[index] = currentDirectory + LookupString1120() + remoteDirectories[index]; }
            }
            if(failures > 0) { result = LookupString369(); } else { result = LookupString365(); }
            return result;
        }

        /// <summary>
        /// Tells whether path resolves to a place below baseFolder. Both are made absolute, which
        /// resolves parent-folder steps, and the base gets exactly one trailing separator. That way
        /// a base of C:\out\dev does not match C:\out\dev2\x. The comparison ignores case, the base
        /// folder itself does not count as inside, and a path that cannot be resolved gives false.
        /// </summary>
        private static bool IsPathInside(string baseFolder, string path) {
            try {
                string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            } catch(Exception) {
                return false;
            }
        }

        /// <summary>
        /// Returns the PendingItemKeys entry at the same index as name in hostList. The loop does
        /// not stop at a match, so with duplicates the last match wins; no match returns
        /// LookupString23().
        /// </summary>
        public string FindMappedValue(string name) {
            string value = LookupString23();
            string host = LookupString23();
            for(int index = 0; index < hostList.Count(); index++) {
                host = hostList[index];
                if(name == host) { value = PendingItemKeys[index]; }
            }
            return value;
        }

        /// <summary>
        /// Blocks until EnsureDirectoryExists reports true for path, writing each attempt to the
        /// console. There is no attempt limit and no pause between attempts.
        /// </summary>
        public void RetryUntilSuccess(string path) {
            bool created = false;
            do {
                created = EnsureDirectoryExists(path);
                System.Console.WriteLine(created.ToString() + LookupString290() + path);
            } while(created != true);
        }

        /// <summary>
        /// Closes a client like MarkClientDisconnected. The row is selected and given caption09
        /// only when isListening is set, which HandleClientConnected does after a successful sync.
        /// The flags are then reset and CompletedCount grows.
        /// </summary>
        public void CloseClientConnection(Socket socket) {
            string endPoint = socket.RemoteEndPoint.ToString();
            clientSockets.Remove(socket);
            socket.Shutdown(SocketShutdown.Both);
            socket.Disconnect(false);
            socket.Close();
            if(isListening) {
                string address = endPoint.Split(':')[0];
                SelectRowByAddress(address);
                ResultsGrid.Rows[statusRowIndex].Cells[statusColumnIndex].Value = caption09;
            }
            ResetSessionState();
            CompletedCount++;
        }

        /// <summary>
        /// Clears isListening, so a later CloseClientConnection writes no status, and sets
        /// hasPendingItem.
        /// </summary>
        public void ResetSessionState() {
            isListening = false;
            hasPendingItem = true;
        }

        /// <summary>
        /// Selects the client's row before closing, since the address comes from the remote end
        /// point. Unlike the other close paths, it writes no status and leaves CompletedCount to
        /// the caller.
        /// </summary>
        public void CloseSocket2(Socket socket) {
            string address = socket.RemoteEndPoint.ToString().Split(':')[0];
            SelectRowByAddress(address);
            clientSockets.Remove(socket);
            socket.Shutdown(SocketShutdown.Both);
            socket.Disconnect(false);
            socket.Close();
        }

        /// <summary>
        /// Finds address in hostList and sets statusRowIndex and statusColumnIndex from the
        /// matching keyList entry. At the first match it appends a record through Recorder with the
        /// host's key: the first record of a run is tagged LookupString1213() and later ones
        /// LookupString659(). An address not in hostList appends nothing and falls back to index 0.
        /// </summary>
        public void SelectRowByAddress(string address) {
            ExcludedFilter filter = new ExcludedFilter();
            int matchIndex = 0;
            string target = address.ToString();
            for(int index = 0; index < hostList.Count(); index++) {
                if(target == hostList[index]) {
                    matchIndex = index;
                    if(isFirstRecord) {
                        LastRunTimestamp = System.DateTime.Now.ToString(LookupString355());
                        Recorder.AppendRecord(CurrentSessionId, PendingItemKeys[index], hostList[index], LookupString1213(), OperatorName, LastRunTimestamp);
                        isFirstRecord = false;
                        break;
                    } else {
                        LastRunTimestamp = System.DateTime.Now.ToString(LookupString355());
                        Recorder.AppendRecord(CurrentSessionId, PendingItemKeys[index], hostList[index], LookupString659(), OperatorName, LastRunTimestamp);
                        break;
                    }
                }
            }
            // keyList entries are comma-separated. The first part that filter.IsNotExcluded
            // accepts is split on '$' into a row and a column, so "3$5" selects row 3, column 5.
            // Having no accepted part throws at matches[0], and non-numeric text throws in
            // int.Parse.
            string[] entries = keyList[matchIndex].Split(',');
            filter.Excluded = LookupString23();
            var matches = entries.Where(new Func<string, bool>(filter.IsNotExcluded)).ToArray();
            string[] position = matches[0].Split('$');
            int rowIndex = int.Parse(position[0]);
            int columnIndex = int.Parse(position[1]);
            statusRowIndex = rowIndex;
            statusColumnIndex = columnIndex;
        }

        /// <summary>
        /// Empties the seven collections that hold row and column data.
        /// </summary>
        private void ClearLists() {
            BitwiseColumns.Clear();
            BitwiseRows.Clear();
            BitwiseDetails.Clear();
            NameIdRows.Clear();
            AllRows.Clear();
            FunctionItemHeaders.Clear();
            FunctionItemNames.Clear();
        }

        /// <summary>
        /// Both accepted modes create the same fourteen paths, each through RetryUntilSuccess,
        /// which blocks until the folder exists; any other mode does nothing.
        /// </summary>
        private void ProcessTaskList(string mode) {
            if(mode == LookupString84()) {
                foreach(string path in new List<string>() { LookupString930(), LookupString1214(), LookupString1215(), LookupString1216(), LookupString1217(), LookupString1218(), LookupString1219(), LookupString1220(), LookupString1221(), LookupString1222(), LookupString1223(), LookupString1224(), LookupString1225(), LookupString1226() }) {
                    RetryUntilSuccess(path);
                }
            } else if(mode == LookupString1227()) {
                foreach(string path in new List<string>() { LookupString930(), LookupString1214(), LookupString1215(), LookupString1216(), LookupString1217(), LookupString1218(), LookupString1219(), LookupString1220(), LookupString1221(), LookupString1222(), LookupString1223(), LookupString1224(), LookupString1225(), LookupString1226() }) {
                    RetryUntilSuccess(path);
                }
            }
        }

        /// <summary>
        /// Writes a tar of sourceDirectory into a file inside that folder's LookupString372()
        /// subfolder, then points OutputDirectory at the archive and flags it for export on finish.
        /// These fields are set once the stream and archive open, whatever WriteTarEntries returns.
        /// Exceptions raised while opening the file are not caught here.
        /// </summary>
        private bool CreateTarBackup(string archiveName, string sourceDirectory) {
            bool created = false;
            string archiveDirectory = System.IO.Path.Combine(sourceDirectory, LookupString372());
            string archiveFileName = archiveName + LookupString825();
            string archivePath = System.IO.Path.Combine(archiveDirectory, archiveFileName);
            if(!System.IO.Directory.Exists(sourceDirectory)) {
                System.IO.Directory.CreateDirectory(sourceDirectory);
            }

            using(FileStream stream = new FileStream(archivePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
                using(ICSharpCode.SharpZipLib.Tar.TarArchive archive = ICSharpCode.SharpZipLib.Tar.TarArchive.CreateOutputTarArchive(stream)) {
                    // The archive path is passed in so the tree walk skips the file being written,
                    // which lies inside the tree.
                    created = WriteTarEntries(archive, sourceDirectory, true, archivePath, sourceDirectory);
                    OutputDirectory = archivePath;
                    lastExportPath = archiveFileName;
                    shouldExportOnFinish = true;
                }
            }
            return created;
        }

        /// <summary>
        /// Adds the files of directory, then each subfolder as a directory entry followed by its
        /// contents, naming entries relative to rootDirectory with '/' separators. Example: root
        /// C:\src and file C:\src\a\b.txt give the entry a/b.txt. An exception is logged and shown
        /// and makes that call return false. A false from any subfolder makes the caller return
        /// false too, though it still goes on with the remaining subfolders.
        /// </summary>
        private bool WriteTarEntries(ICSharpCode.SharpZipLib.Tar.TarArchive archive, string directory, bool recursive, string archivePath, string rootDirectory) {
            bool succeeded = true;
            try {
                foreach(string filePath in Directory.GetFiles(directory)) {
                    if(!filePath.Equals(archivePath, StringComparison.OrdinalIgnoreCase)) {
                        // A file that GetFiles listed but that no longer exists is reported on the
                        // console and skipped.
                        if(!File.Exists(filePath)) {
                            Console.WriteLine(LookupString1228() + filePath);
                            continue;
                        }

                        string entryName = filePath.Substring(rootDirectory.Length).TrimStart(System.IO.Path.DirectorySeparatorChar);
                        entryName = entryName.Replace(System.IO.Path.DirectorySeparatorChar, '/');
                        ICSharpCode.SharpZipLib.Tar.TarEntry fileEntry = ICSharpCode.SharpZipLib.Tar.TarEntry.CreateEntryFromFile(filePath);
                        fileEntry.Name = entryName.Replace(System.IO.Path.DirectorySeparatorChar, '/');
                        archive.WriteEntry(fileEntry, true);
                    }
                }

                if(recursive) {
                    foreach(string subDirectory in Directory.GetDirectories(directory)) {
                        ICSharpCode.SharpZipLib.Tar.TarEntry directoryEntry = ICSharpCode.SharpZipLib.Tar.TarEntry.CreateTarEntry(subDirectory.Substring(rootDirectory.Length).TrimStart(System.IO.Path.DirectorySeparatorChar).Replace(System.IO.Path.DirectorySeparatorChar, '/') + LookupString1120());
                        // Written without recursion, since the call below adds the folder's
                        // contents itself.
                        archive.WriteEntry(directoryEntry, false);

                        if(!WriteTarEntries(archive, subDirectory, true, archivePath, rootDirectory)) {
                            succeeded = false;
                        }
                    }
                }
            } catch(Exception ex) {
                LogError(ex.Message);
                ShowMessage(ex.Message, LookupString23());
                succeeded = false;
            }
            return succeeded;
        }

        /// <summary>
        /// Zips sourceDirectory into the application's base folder with the fastest compression and
        /// points OutputDirectory at the result. A file of the same name inside sourceDirectory is
        /// deleted first. Every exception type is logged and shown the same way and returns false.
        /// </summary>
        private bool CreateZipBackup(string archiveName, string sourceDirectory) {
            bool created = false;
            try {
                string baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
                string archivePath;
                string archiveFileName = archiveName + LookupString824();

                DeleteFileIfExists(sourceDirectory + LookupString1120() + archiveFileName);

                using(Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile()) {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed; /*壓縮模式*/
                    archivePath = baseDirectory + LookupString1120() + archiveFileName;  /*儲存路徑及壓縮後檔名稱*/
                    zip.AddDirectory(sourceDirectory);  /*壓縮目錄*/
                    zip.Save(archivePath);  /*壓縮檔案*/
                    OutputDirectory = archivePath;
                }
                created = true;
            } catch(System.IO.IOException ioException) {
                LogError(ioException.Message);
                ShowMessage(ioException.Message, LookupString23());
                created = false;
            } catch(System.ComponentModel.LicenseException licenseException) {
                LogError(licenseException.Message);
                ShowMessage(licenseException.Message, LookupString23());
                created = false;
            } catch(ObjectDisposedException disposedException) {
                LogError(disposedException.Message);
                ShowMessage(disposedException.Message, LookupString23());
                created = false;
            } catch(Exception ex) {
                LogError(ex.Message);
                ShowMessage(ex.Message, LookupString23());
                created = false;
            }
            return created;
        }

        /// <summary>
        /// Chooses tar when deviceType contains any of four markers, compared without regard to
        /// case, and zip otherwise; the result is that of the chosen writer.
        /// </summary>
        private bool CreateBackup(string deviceType, string archiveName, string sourceDirectory) {
            bool created = false;
            if(deviceType.IndexOf(LookupString388(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                deviceType.IndexOf(LookupString396(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                deviceType.IndexOf(LookupString400(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                deviceType.IndexOf(LookupString1229(), StringComparison.OrdinalIgnoreCase) >= 0
            ) {
                created = CreateTarBackup(archiveName, sourceDirectory);
            } else { created = CreateZipBackup(archiveName, sourceDirectory); }
            return created;
        }

        /// <summary>
        /// Runs RunDataExport and turns its exceptions into a log entry and a message.
        /// InvalidDataException and UnauthorizedAccessException do not derive from IOException, so
        /// their own handlers are reached; anything else falls to the last handler.
        /// </summary>
        private void OnBackupClick2(object sender, EventArgs e) {
            isBusy = false;
            try {
                RunDataExport();
            } catch(System.IO.IOException ioException) {
                LogError(string.Format(LookupString1230(), ioException));
                ShowMessage(missingFileError + LookupString38() + ioException.Message, LookupString23());
            } catch(System.IO.InvalidDataException dataException) {
                LogError(string.Format(LookupString1231(), dataException));
                ShowMessage(SheetErrorMessage, LookupString23());
            } catch(UnauthorizedAccessException accessException) {
                LogError(string.Format(LookupString1232(), accessException));
                ShowMessage(LogPrefix + LookupString38() + accessException.Message, LookupString23());
            } catch(Exception ex) {
                LogError(string.Format(LookupString1233(), ex));
                ShowMessage(LookupString1234() + ex.Message, LookupString23());
            }
        }

        /// <summary>
        /// Copies the tree under sourceDirectory into targetDirectory, creating folders as needed.
        /// overwrite decides whether existing target files are replaced or make File.Copy throw. A
        /// failure stops the rest of that folder's copy and is logged and shown. Because each
        /// recursive call catches its own errors, the parent folder still goes on with its other
        /// subfolders.
        /// </summary>
        private void CopyDirectory(string sourceDirectory, string targetDirectory, bool overwrite) {
            try {
                if(!Directory.Exists(targetDirectory)) { Directory.CreateDirectory(targetDirectory); }

                foreach(string filePath in Directory.GetFiles(sourceDirectory)) {
                    string fileName = Path.GetFileName(filePath);
                    string targetFile = Path.Combine(targetDirectory, fileName);
                    File.Copy(filePath, targetFile, overwrite);
                }

                foreach(string subDirectory in Directory.GetDirectories(sourceDirectory)) {
                    string directoryName = Path.GetFileName(subDirectory);
                    string targetSubDirectory = Path.Combine(targetDirectory, directoryName);
                    CopyDirectory(subDirectory, targetSubDirectory, overwrite);
                }
            } catch(Exception ex) {
                LogError(LookupString1235() + ex.Message);
                ShowMessage(LookupString1236() + ex.Message, LookupString23());
            }
        }

        /// <summary>
        /// Deletes a tree bottom-up. Attributes are reset to Normal so that read-only files can be
        /// deleted, subfolders are emptied recursively, and the folder is then removed as empty. A
        /// failure below leaves that folder non-empty, so the parent's Delete fails as well and is
        /// reported again.
        /// </summary>
        private void DeleteDirectoryRecursive(string path) {
            try {
                if(Directory.Exists(path)) {
                    foreach(string filePath in Directory.GetFiles(path)) {
                        File.SetAttributes(filePath, FileAttributes.Normal);
                        File.Delete(filePath);
                    }
                    foreach(string subDirectory in Directory.GetDirectories(path)) {
                        DeleteDirectoryRecursive(subDirectory);
                    }
                    Directory.Delete(path, false);
                }
            } catch(Exception ex) {
                LogError(LookupString1237() + ex.Message);
                ShowMessage(LookupString1238() + ex.Message, LookupString23());
            }
        }

        /// <summary>
        /// Copies only the files missing from the target and keeps every existing target file; a
        /// missing source counts as success. Returns false if this folder or any subfolder hit an
        /// error, after logging and showing it.
        /// </summary>
        private bool CopyDirectoryIfMissing(string sourceDirectory, string targetDirectory) {
            bool succeeded = true;
            try {
                if(!Directory.Exists(sourceDirectory)) {
                    return true;
                }
                if(!Directory.Exists(targetDirectory)) {
                    Directory.CreateDirectory(targetDirectory);
                }

                foreach(string filePath in Directory.GetFiles(sourceDirectory)) {
                    string fileName = Path.GetFileName(filePath);
                    string targetFile = Path.Combine(targetDirectory, fileName);
                    if(!File.Exists(targetFile)) {
                        File.Copy(filePath, targetFile, false);
                    }
                }

                foreach(string subDirectory in Directory.GetDirectories(sourceDirectory)) {
                    string directoryName = Path.GetFileName(subDirectory);
                    string targetSubDirectory = Path.Combine(targetDirectory, directoryName);
                    if(!CopyDirectoryIfMissing(subDirectory, targetSubDirectory)) {
                        succeeded = false;
                    }
                }
            } catch(Exception ex) {
                LogError(LookupString1239() + ex.Message);
                ShowMessage(LookupString1240() + ex.Message, LookupString23());
                succeeded = false;
            }
            return succeeded;
        }
    }
}
