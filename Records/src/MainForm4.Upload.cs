/*
 * Sends a selected file to the hosts of the checked grid rows over SFTP, after licence, device and
 * per-category size checks. OnUploadClick and OnSyncClick call ResolveUploadTarget, which refills
 * the parallel lists (hostList, PendingItemKeys, hostPaths, itemEntries and others) through
 * CollectCheckedRows and runs the category checks. GetUploadMode then uses itemEntries to choose
 * between private-key and password login and sets isBusy, which CreateSftpClient reads. The
 * Process*Result methods read ConversionResult and start the per-host loops, which queue
 * ConnectToServer on the thread pool. HandleIncomingClient uploads to each host that connects
 * back, and DispatchFileAction waits until CompletedCount reaches hostList.Count before it unlocks
 * the form.
 */
using App.Strings;
using Ionic.Zip;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;


namespace Records
{
    public partial class MainForm4 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returns true for the LookupString403 category without any check. For the 392, 388, 396
        /// and 400 categories, the base name of selectedFilePath must contain one of that
        /// category's marker strings, and the file must stay under that category's size limit. Any
        /// other category string returns false. ProcessArchiveCategory and the other
        /// Process*Category methods call this for modes that have no size-only path.
        /// </summary>
        public bool CanUploadFile(string category)
        {
            bool allowed;
            allowed = false;
            long megabyte;
            long gigabyte;
            // The 1024 * 1024 * 1024 product is 1,073,741,824, which still fits in int before the
            // assignment widens it to long.
            megabyte = 1024 * 1024;
            gigabyte = 1024 * 1024 * 1024;
            string fileName;
            // Markers are matched against the file name without its folder or extension, using the
            // culture-sensitive, case-sensitive String.IndexOf(string).
            fileName = Path.GetFileNameWithoutExtension(selectedFilePath);
            if (category == StringTable.LookupString392())
            {
                // FileInfo is only created once the name matches, so a rejected name never touches
                // the disk.
                if (fileName.IndexOf(StringTable.LookupString987()) >= 0)
                {
                    FileInfo info;
                    info = new FileInfo(selectedFilePath);
                    long size;
                    size = info.Length;
                    // Integer division truncates, so the limit is whole mebibytes. A
                    // 105,000,000-byte file gives 105,000,000 / 1,048,576 = 100, which is not
                    // above 100, so it is allowed. Rejection starts at 101 MiB (105,906,176
                    // bytes).
                    if (size / megabyte > 100)
                    {
                        allowed = false;
                    }
                    else
                    {
                        allowed = true;
                    }
                }
                else
                {
                    allowed = false;
                }
            }
            else if (category == StringTable.LookupString388())
            {
                if (fileName.IndexOf(StringTable.LookupString988()) >= 0 || fileName.IndexOf(StringTable.LookupString989()) >= 0)
                {
                    FileInfo info;
                    info = new FileInfo(selectedFilePath);
                    long size;
                    size = info.Length;
                    // Same truncation: a file is rejected only once it holds 151 full mebibytes or
                    // more.
                    if (size / megabyte > 150)
                    {
                        allowed = false;
                    }
                    else
                    {
                        allowed = true;
                    }
                }
                else
                {
                    allowed = false;
                }
            }
            else if (category == StringTable.LookupString396() || category == StringTable.LookupString400())
            {
                if (fileName.IndexOf(StringTable.LookupString990()) >= 0 || fileName.IndexOf(StringTable.LookupString991()) >= 0 || fileName.IndexOf(StringTable.LookupString992()) >= 0 || fileName.IndexOf(StringTable.LookupString993()) >= 0)
                {
                    FileInfo info;
                    info = new FileInfo(selectedFilePath);
                    long size;
                    size = info.Length;
                    // Truncation makes this limit effectively under 2 GiB. A 1.9 GiB file gives 1,
                    // which is not greater than 1, so it passes. A 2 GiB file gives 2 and is
                    // refused.
                    if (size / gigabyte > 1)
                    {
                        allowed = false;
                    }
                    else
                    {
                        allowed = true;
                    }
                }
                else
                {
                    allowed = false;
                }
            }
            else if (category == StringTable.LookupString403())
            {
                // This category skips both the name-marker check and the size check.
                allowed = true;
            }
            return allowed;
        }
        /// <summary>
        /// Locks the tabs, toolbar and grid while hosts are being contacted. UploadAll,
        /// UploadAllWithVerification and ProcessPrimaryResult call it before their per-host loops.
        /// </summary>
        public void DisableTransferControls()
        {
            mainTabs.Enabled = false;
            toolStrip.Enabled = false;
            ResultsGrid.Enabled = false;
            // EnableTransferControls does not set this flag back, so it stays false after the
            // controls are unlocked.
            transferAllowed = false;
        }
        /// <summary>
        /// Unlocks the same three controls and resets the session flags so the next transfer starts
        /// from a clean status. DispatchFileAction calls it once its wait loop ends.
        /// </summary>
        public void EnableTransferControls()
        {
            mainTabs.Enabled = true;
            toolStrip.Enabled = true;
            ResultsGrid.Enabled = true;
            IsDataLoaded = false;
            isListening = false;
            hasPendingItem = true;
            LastStatus = StringTable.LookupString12();
        }
        /// <summary>
        /// Walks every grid row and looks at the cell in column eighthColumnIndex. When
        /// trackCheckedRows is set, a composite "row, column, value" string is added to fileQueue
        /// if the row's checkbox is ticked, and removed if it is not. The cell is then cleared
        /// whether or not tracking is on. The Process*Result methods start this on its own thread.
        /// </summary>
        public void SyncSelectedRows()
        {
            for (int rowIndex = 0; rowIndex < ResultsGrid.Rows.Count; rowIndex++)
            {
                object cellValue;
                cellValue = ResultsGrid.Rows[rowIndex].Cells[eighthColumnIndex].Value;
                // Rows whose cell is already null are skipped entirely, including the fileQueue
                // update.
                if (cellValue != null)
                {
                    if (trackCheckedRows)
                    {
                        string entry;
                        // Example: row 3, a column index of 7 and a value "v" give "3" + separator
                        // + "7" + separator + "v". Removal rebuilds the same text from the same
                        // cell, so it matches the entry that an earlier ticked pass added.
                        entry = rowIndex.ToString() + StringTable.LookupString71() + eighthColumnIndex.ToString() + StringTable.LookupString71() + cellValue;
                        // EditedFormattedValue includes a checkbox change the user has not
                        // committed yet. The cast throws if column 0 holds something other than a
                        // bool.
                        if ((bool)ResultsGrid.Rows[rowIndex].Cells[0].EditedFormattedValue)
                        {
                            fileQueue.Add(entry);
                        }
                        else
                        {
                            fileQueue.Remove(entry);
                        }
                    }
                    // Clearing the cell means a later pass skips this row until something writes a
                    // value there again.
                    ResultsGrid.Rows[rowIndex].Cells[eighthColumnIndex].Value = null;
                }
            }
        }
        /// <summary>
        /// Starts RunFileTransfer on a new thread for each recognised action string, then blocks,
        /// polling, until the transfer is finished before it restores the UI. ProcessPrimaryResult
        /// starts it on a dedicated thread, so the polling does not hold that caller. An
        /// unrecognised or non-string action starts no worker but still runs the wait and reset
        /// steps.
        /// </summary>
        public void DispatchFileAction(object action)
        {
            string actionName;
            // The as cast yields null for a non-string argument, which skips the switch but not
            // the wait loop below.
            actionName = action as string;
            if (actionName != null)
            {
                switch (actionName)
                {
                    case var s1 when s1 == StringTable.LookupString994():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    case var s2 when s2 == StringTable.LookupString995():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    case var s3 when s3 == StringTable.LookupString996():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    case var s4 when s4 == StringTable.LookupString357():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    case var s5 when s5 == StringTable.LookupString1002():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    case var s6 when s6 == StringTable.LookupString1003():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    case var s7 when s7 == StringTable.LookupString650():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    case var s8 when s8 == StringTable.LookupString1004():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    // Five different action values share this branch and start the same worker.
                    case var s9 when s9 == StringTable.LookupString997() || s9 == StringTable.LookupString998() || s9 == StringTable.LookupString999() || s9 == StringTable.LookupString1000() || s9 == StringTable.LookupString1001():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    case var s10 when s10 == StringTable.LookupString901():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    case var s11 when s11 == StringTable.LookupString884():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        break;
                    }
                    // Only this action also shows the status and waiting labels, which the reset
                    // steps after the loop hide again.
                    case var s12 when s12 == StringTable.LookupString1005():
                    {
                        Thread worker;
                        worker = new Thread(RunFileTransfer);
                        worker.Start(action);
                        StatusLabel.Visible = true;
                        WaitingLabel.Visible = true;
                        break;
                    }
                }
            }
            // Repaints and pumps pending messages once before the blocking wait begins.
            Refresh();
            Application.DoEvents();
            Thread.Sleep(50);
            // The condition is first tested after one 500 ms sleep. The loop ends when
            // CompletedCount equals hostList.Count or LastStatus takes the LookupString651 value.
            // With an empty hostList and CompletedCount at 0, it exits after that first sleep.
            do
            {
                Thread.Sleep(500);
            }
            while (CompletedCount != hostList.Count && LastStatus != StringTable.LookupString651());
            // Both enable methods run, so the controls unlock and the IsDataLoaded, isListening,
            // hasPendingItem and LastStatus flags reset together.
            EnableControls();
            EnableTransferControls();
            // Dropping the sockets and zeroing CompletedCount lets the next run's completion test
            // start from zero.
            clientSockets.Clear();
            WaitingLabel.Visible = false;
            StatusLabel.Visible = false;
            StatusLabel.Text = StringTable.LookupString23();
            CompletedCount = 0;
            ThrottleActive = false;
        }
        /// <summary>
        /// Upload handler for the LookupString357 profile. When IsActive is set, it validates
        /// OutputDirectory and resolves targets with mode LookupString1007, which sends every
        /// Process*Category method to the size-only CheckFileSizeLimit. It then takes the key-based
        /// route (ProcessUploadResult), the password route (ProcessRemoteResult), or refuses mixed
        /// selections. FinishProcessing starts on a new thread unless an early return happened,
        /// including when IsActive is false.
        /// </summary>
        private void OnUploadClick(object sender, EventArgs e)
        {
            // isBusy must be reset before GetUploadMode runs, because GetUploadMode sets it to
            // true only for a single key entry, and CreateSftpClient uses it to pick key or
            // password login.
            isBusy = false;
            SelectFile(StringTable.LookupString1006());
            string profileCode;
            profileCode = StringTable.LookupString357();
            ApplyProfileByCode(profileCode);
            if (IsActive)
            {
                // An invalid target path returns before the finisher thread is started.
                if (!IsValidTargetPath())
                {
                    ShowMessage(invalidTargetMessage, StringTable.LookupString23());
                    return;
                }
                else
                {
                    string mode;
                    mode = StringTable.LookupString1007();
                    string target;
                    // This call refills itemEntries through CollectCheckedRows, so it must come
                    // before GetUploadMode, which reads that list.
                    target = ResolveUploadTarget(mode);
                    string uploadMode;
                    uploadMode = GetUploadMode();
                    if (uploadMode == StringTable.LookupString662()) 
                        ProcessUploadResult(target, profileCode);
                    else if (uploadMode == StringTable.LookupString1008())
                        ProcessRemoteResult(target, profileCode);
                    else if (uploadMode == StringTable.LookupString1009())
                    {
                        // Several checked rows that include a key entry end the click here,
                        // without starting FinishProcessing.
                        ShowMessage(failureMessage, StringTable.LookupString23());
                        return;
                    }
                }
            }
            Thread finisher;
            finisher = new Thread(FinishProcessing);
            finisher.Start();
        }
        /// <summary>
        /// Starts one ConnectToServer work item per host and records each host with Recorder. It
        /// indexes PendingItemKeys with the same index as hostList; both lists are filled row by
        /// row in CollectCheckedRows, so entry i of each belongs to the same checked row.
        /// </summary>
        private void UploadAll(string profile)
        {
            RunOnUiThread(profile);
            DisableTransferControls();
            IsDataLoaded = false;
            string payload;
            // Every host gets the same payload, the profile and ConversionResult joined by the
            // separator. ConnectToServer receives no host index through it.
            payload = profile + StringTable.LookupString71() + ConversionResult;
            // One session id from Recorder covers all the hosts of this run.
            CurrentSessionId = Recorder.ResolveCategory(profile);
            for (int index = 0; index < hostList.Count; index++)
            {
                CurrentItemName = hostList[index];
                AppendLog(CurrentItemName + StartFlagSuffix);
                System.Threading.ThreadPool.QueueUserWorkItem(ConnectToServer, payload);
                // The timestamp is taken per host, after that host's work item is queued, using a
                // format string from the string table.
                LastRunTimestamp = System.DateTime.Now.ToString(StringTable.LookupString355());
                Recorder.AppendRecord(CurrentSessionId, PendingItemKeys[index], hostList[index], StringTable.LookupString356(), OperatorName, LastRunTimestamp);
                // The 500 ms pause spaces out the queued connections, so ten hosts take about five
                // seconds to queue.
                Thread.Sleep(500);
                AppendLog(CurrentItemName + DoneFlagSuffix);
            }
        }
        /// <summary>
        /// Acts on the status that ResolveUploadTarget returned on the key-based path.
        /// LookupString365 continues only if primaryLicenseId and DeviceId both pass the Evaluator
        /// checks. LookupString369 and LookupString1010 each show their own message. Any other
        /// value, such as the LookupString1018 that BuildGroupSummary returns after showing its own
        /// message, does nothing here.
        /// </summary>
        private void ProcessUploadResult(string result, string profileCode)
        {
            if (result == StringTable.LookupString365())
            {
                ApplyProfileByCode(profileCode);
                IsActive = false;
                Thread syncThread;
                syncThread = new Thread(SyncSelectedRows);
                // The grid is synced on a separate thread while the licence and key checks go on
                // here.
                syncThread.Start();
                if (Evaluator.IsLicenseValid(StringTable.LookupString140(), primaryLicenseId) && (Evaluator.IsDeviceRegistered(StringTable.LookupString140(), DeviceId)))
                {
                    string keyPath;
                    // The overload with an out parameter also returns a key path. ConversionResult
                    // values equal to LookupString12, LookupString23 or LookupString349 count as
                    // no usable result. LookupString349 is dropped silently, and the other two
                    // show ProcessErrorText.
                    ConversionResult = Evaluator.ReadKey(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348(), out keyPath);
                    if (ConversionResult != StringTable.LookupString12() && ConversionResult != StringTable.LookupString23() && ConversionResult != StringTable.LookupString349())
                    {
                        // The key path must be non-empty, because CreateSftpClient loads a
                        // PrivateKeyFile from certificatePem whenever isBusy is true.
                        if (!string.IsNullOrEmpty(keyPath))
                        {
                            certificatePem = keyPath;
                            UploadAll(profileCode);
                        }
                        else
                        {
                            ShowMessage(noTitleMessageKey, StringTable.LookupString23());
                        }
                    }
                    else if (ConversionResult != StringTable.LookupString349())
                    {
                        ShowMessage(ProcessErrorText, StringTable.LookupString23());
                    }
                }
            }
            else if (result == StringTable.LookupString369())
            {
                ShowMessage(ReadFailedMessage, StringTable.LookupString23());
            }
            else if (result == StringTable.LookupString1010())
            {
                ShowMessage(caption13, StringTable.LookupString23());
            }
        }
        /// <summary>
        /// Password-path counterpart of ProcessUploadResult. It does not call ApplyProfileByCode
        /// again, reads ConversionResult through the overload without a key path, leaves
        /// certificatePem unchanged, and shows WriteFailedMessage rather than caption13 for
        /// LookupString1010.
        /// </summary>
        private void ProcessRemoteResult(string result, string profileCode)
        {
            if (result == StringTable.LookupString365())
            {
                IsActive = false;
                Thread syncThread;
                syncThread = new Thread(SyncSelectedRows);
                syncThread.Start();
                if (Evaluator.IsLicenseValid(StringTable.LookupString140(), primaryLicenseId) && (Evaluator.IsDeviceRegistered(StringTable.LookupString140(), DeviceId)))
                {
                    ConversionResult = Evaluator.ReadKey(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348());
                    if (ConversionResult != StringTable.LookupString12() && ConversionResult != StringTable.LookupString23() && ConversionResult != StringTable.LookupString349())
                    {
                        UploadAll(profileCode);
                    }
                    else if (ConversionResult != StringTable.LookupString349())
                    {
                        ShowMessage(ProcessErrorText, StringTable.LookupString23());
                    }
                }
            }
            else if (result == StringTable.LookupString369())
            {
                ShowMessage(ReadFailedMessage, StringTable.LookupString23());
            }
            else if (result == StringTable.LookupString1010())
            {
                ShowMessage(WriteFailedMessage, StringTable.LookupString23());
            }
        }
        /// <summary>
        /// Handles one socket that has connected. After a five-second pause it sends a
        /// LookupString363 message, takes the host from the remote endpoint, and tries the archive
        /// upload. Only when that upload threw does it fall back to uploading OutputDirectory
        /// directly. On success the socket joins authenticatedSockets and gets a LookupString366
        /// message; otherwise OnConnectionRejected receives the socket and the failing status.
        /// </summary>
        public void HandleIncomingClient(Socket client)
        {
            Thread.Sleep(5000);
            string message;
            message = StringTable.LookupString363();
            SendMessage(client, message);
            string host;
            // The endpoint text has the form host:port, and the part before the first colon is
            // kept, so "hostA:5000" gives "hostA".
            host = client.RemoteEndPoint.ToString().Split(new[] { ':' })[0];
            AppendLog(host + connectedLogText);
            string status;
            status = SyncArchiveToServer(host);
            // SyncArchiveToServer returns LookupString364 only from its catch block. Connect
            // failures (LookupString367) and failed verification (LookupString369) go straight to
            // rejection without the fallback.
            if (status == StringTable.LookupString364()) 
                status = SyncRemoteFile(host);
            if (status == StringTable.LookupString365())
            {
                AppendLog(host + DeviceSheetName);
                authenticatedSockets.Add(client);
                message = StringTable.LookupString366();
                SendMessage(client, message);
                // IsDataLoaded is set after each accepted host, and UploadAll and
                // EnableTransferControls set it back to false.
                IsDataLoaded = true;
                System.Threading.Thread.Sleep(500);
            }
            else
            {
                OnConnectionRejected(client, status);
            }
        }
        /// <summary>
        /// Opens the zip at archivePath and uses ConversionResult as its password. Each entry is
        /// extracted into the archive's own folder, overwriting existing files. The method returns
        /// the path of the last entry processed, or the LookupString23 value if the archive has no
        /// entries. SyncArchiveToServer passes OutputDirectory here, so that field holds the
        /// archive's file path in this flow.
        /// </summary>
        private string ExtractZipArchive(string archivePath)
        {
            string zipPath;
            zipPath = archivePath;
            string password;
            password = ConversionResult;
            string directory;
            directory = Path.GetDirectoryName(archivePath);
            string extractedPath;
            extractedPath = StringTable.LookupString23();
            using (ZipFile zip = Ionic.Zip.ZipFile.Read(zipPath))
            {
                zip.Password = password;
                foreach (ZipEntry entry in zip)
                {
                    extractedPath = Path.Combine(directory, entry.FileName);
                    // Creates any subfolders that an entry's relative name contains before Extract
                    // writes to them.
                    Directory.CreateDirectory(Path.GetDirectoryName(extractedPath));
                    // Extract places the entry under directory using its stored relative name,
                    // which is the same location built into extractedPath above.
                    entry.Extract(directory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            return extractedPath;
        }
        /// <summary>
        /// Connects to host, extracts the archive, uploads and verifies the extracted file in
        /// remoteDirectory, then deletes the local copy. It returns LookupString365 on verified
        /// upload, LookupString369 on failed verification, and LookupString367 when the connection
        /// fails. Any exception inside the try yields LookupString364, the value
        /// HandleIncomingClient uses to fall back to SyncRemoteFile.
        /// </summary>
        public string SyncArchiveToServer(string host)
        {
            string status;
            status = StringTable.LookupString369();
            SftpClient client;
            // CreateSftpClient runs before the try, so an exception while building the client,
            // such as loading the key file, reaches the caller rather than becoming the fallback
            // status.
            client = CreateSftpClient(host);
            try
            {
                if (ConnectSftp(client))
                {
                    string extractedPath;
                    extractedPath = ExtractZipArchive(OutputDirectory);
                    if (UploadFileAndVerify(client, extractedPath, remoteDirectory))
                    {
                        status = StringTable.LookupString365();
                    }
                    else
                    {
                        status = StringTable.LookupString369();
                    }
                    // The local file is deleted whether or not verification passed, once the
                    // upload call has returned.
                    File.Delete(extractedPath);
                }
                else
                {
                    status = StringTable.LookupString367();
                }
            }
            catch
            {
                status = StringTable.LookupString364();
            }
            // Disconnect runs after both the normal path and the catch path.
            DisconnectSftp(client);
            return status;
        }
        /// <summary>
        /// Refuses an OutputDirectory that contains a '#', and, when no '#' is present, one whose
        /// extension equals LookupString632. Example: "a#b.zip" splits into two parts and is
        /// invalid. Path.GetExtension includes the leading dot, so the comparison is against dotted
        /// text.
        /// </summary>
        private bool IsValidTargetPath()
        {
            bool valid = true;
            string[] parts;
            parts = OutputDirectory.Split(new[] { '#' });
            if (parts.Length >= 2)
            {
                valid = false;
            }
            else if (parts.Length == 1 && Path.GetExtension(OutputDirectory) == StringTable.LookupString632())
            {
                valid = false;
            }
            return valid;
        }
        /// <summary>
        /// Chooses the login route from itemEntries. Exactly one entry that contains the
        /// LookupString1015 marker gives key mode (LookupString662) and sets isBusy. A marker entry
        /// among two or more entries gives the refused mode (LookupString1009). No marker entry at
        /// all gives password mode (LookupString1008). Example: one marker entry plus one plain
        /// entry counts 2, so it is refused. ProcessCategories and DetermineTransferMode use the
        /// same marker.
        /// </summary>
        private string GetUploadMode()
        {
            string mode;
            mode = StringTable.LookupString23();
            bool hasKeyEntry;
            hasKeyEntry = itemEntries.Any(entry => entry.Contains(StringTable.LookupString1015()));
            if (hasKeyEntry && itemEntries.Count == 1)
            {
                mode = StringTable.LookupString662();
                isBusy = true;
            }
            else if (hasKeyEntry && itemEntries.Count > 1)
            {
                mode = StringTable.LookupString1009();
                isBusy = false;
            }
            else if (!hasKeyEntry)
            {
                mode = StringTable.LookupString1008();
                isBusy = false;
            }
            return mode;
        }
        /// <summary>
        /// Same shape as OnUploadClick, with profile LookupString994 and mode LookupString1011.
        /// That mode matches none of the mode values the Process*Category methods test, so each of
        /// them falls through to CanUploadFile, with name markers and size limits. Key mode goes to
        /// ProcessSecondaryResult and password mode to ProcessPrimaryResult.
        /// </summary>
        private void OnSyncClick(object sender, EventArgs e)
        {
            isBusy = false;
            SelectFile(StringTable.LookupString1006());
            string profileCode;
            profileCode = StringTable.LookupString994();
            if (IsActive)
            {
                if (!IsValidTargetPath())
                {
                    ShowMessage(invalidTargetMessage, StringTable.LookupString23());
                    return;
                }
                else
                {
                    string mode;
                    mode = StringTable.LookupString1011();
                    string target;
                    target = ResolveUploadTarget(mode);
                    string uploadMode;
                    uploadMode = GetUploadMode();
                    if (uploadMode == StringTable.LookupString662()) 
                        ProcessSecondaryResult(target, profileCode);
                    else if (uploadMode == StringTable.LookupString1008())
                        ProcessPrimaryResult(target, profileCode);
                    else if (uploadMode == StringTable.LookupString1009())
                    {
                        ShowMessage(failureMessage, StringTable.LookupString23());
                        return;
                    }
                }
            }
            Thread finisher;
            finisher = new Thread(FinishProcessing);
            finisher.Start();
        }
        /// <summary>
        /// Same per-host loop as UploadAll, plus a Recorder.WriteEntry for each host with that
        /// row's path, CurrentUserName and historyIndexPath. The 500 ms pause comes after the done
        /// log line here, rather than before it.
        /// </summary>
        private void UploadAllWithVerification(string profile)
        {
            RunOnUiThread(profile);
            DisableTransferControls();
            IsDataLoaded = false;
            string payload;
            payload = profile + StringTable.LookupString71() + ConversionResult;
            CurrentSessionId = Recorder.ResolveCategory(profile);
            for (int index = 0; index < hostList.Count; index++)
            {
                CurrentItemName = hostList[index];
                AppendLog(CurrentItemName + StartFlagSuffix);
                System.Threading.ThreadPool.QueueUserWorkItem(ConnectToServer, payload);
                LastRunTimestamp = System.DateTime.Now.ToString(StringTable.LookupString355());
                Recorder.AppendRecord(CurrentSessionId, PendingItemKeys[index], hostList[index], StringTable.LookupString356(), OperatorName, LastRunTimestamp);
                // hostPaths[index] lines up with hostList[index] because CollectCheckedRows
                // appends to both for the same checked row.
                Recorder.WriteEntry(PendingItemKeys[index], hostList[index], hostPaths[index], CurrentUserName, historyIndexPath, LastRunTimestamp);
                AppendLog(CurrentItemName + DoneFlagSuffix);
                Thread.Sleep(500);
            }
        }
        /// <summary>
        /// Key-based counterpart for the sync action. It follows ProcessUploadResult step for step
        /// but checks secondaryLicenseId and finishes with UploadAllWithVerification.
        /// </summary>
        private void ProcessSecondaryResult(string result, string profileCode)
        {
            if (result == StringTable.LookupString365())
            {
                ApplyProfileByCode(profileCode);
                IsActive = false;
                Thread syncThread;
                syncThread = new Thread(SyncSelectedRows);
                syncThread.Start();
                if (Evaluator.IsLicenseValid(StringTable.LookupString140(), secondaryLicenseId) && (Evaluator.IsDeviceRegistered(StringTable.LookupString140(), DeviceId)))
                {
                    string keyPath;
                    ConversionResult = Evaluator.ReadKey(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348(), out keyPath);
                    if (ConversionResult != StringTable.LookupString12() && ConversionResult != StringTable.LookupString23() && ConversionResult != StringTable.LookupString349())
                    {
                        if (!string.IsNullOrEmpty(keyPath))
                        {
                            certificatePem = keyPath;
                            UploadAllWithVerification(profileCode);
                        }
                        else
                        {
                            ShowMessage(noTitleMessageKey, StringTable.LookupString23());
                        }
                    }
                    else if (ConversionResult != StringTable.LookupString349())
                    {
                        ShowMessage(ProcessErrorText, StringTable.LookupString23());
                    }
                }
            }
            else if (result == StringTable.LookupString369())
            {
                ShowMessage(ReadFailedMessage, StringTable.LookupString23());
            }
            else if (result == StringTable.LookupString1010())
            {
                ShowMessage(caption13, StringTable.LookupString23());
            }
        }
        /// <summary>
        /// Password path for the sync action, checked against secondaryLicenseId. A usable
        /// ConversionResult runs UploadAllWithVerification. A result equal to LookupString12 or
        /// LookupString23 runs a plain loop instead: it starts DispatchFileAction with profileCode
        /// and queues ConnectToServer for each host with just profileCode as the payload, without
        /// ConversionResult and without Recorder entries.
        /// </summary>
        private void ProcessPrimaryResult(string result, string profileCode)
        {
            if (result == StringTable.LookupString365())
            {
                ApplyProfileByCode(profileCode);
                IsActive = false;
                Thread syncThread;
                syncThread = new Thread(SyncSelectedRows);
                syncThread.Start();
                if (Evaluator.IsLicenseValid(StringTable.LookupString140(), secondaryLicenseId) && (Evaluator.IsDeviceRegistered(StringTable.LookupString140(), DeviceId)))
                {
                    ConversionResult = Evaluator.ReadKey(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348());
                    if (ConversionResult != StringTable.LookupString12() && ConversionResult != StringTable.LookupString23() && ConversionResult != StringTable.LookupString349())
                        UploadAllWithVerification(profileCode);
                    else if (ConversionResult != StringTable.LookupString349())
                    {
                        // OnSyncClick passes LookupString994, which matches the first case in
                        // DispatchFileAction, so this thread starts RunFileTransfer and then waits
                        // for all hosts before unlocking the form. The UploadAllWithVerification
                        // branch starts no DispatchFileAction.
                        Thread dispatcher;
                        dispatcher = new Thread(DispatchFileAction);
                        dispatcher.Start(profileCode);
                        DisableTransferControls();
                        IsDataLoaded = false;
                        for (int index = 0; index < hostList.Count; index++)
                        {
                            CurrentItemName = hostList[index];
                            AppendLog(CurrentItemName + StartFlagSuffix);
                            System.Threading.ThreadPool.QueueUserWorkItem(ConnectToServer, profileCode);
                            Thread.Sleep(500);
                            AppendLog(CurrentItemName + DoneFlagSuffix);
                        }
                    }
                }
            }
            else if (result == StringTable.LookupString369())
            {
                ShowMessage(ReadFailedMessage, StringTable.LookupString23());
            }
            else if (result == StringTable.LookupString1010())
            {
                ShowMessage(caption13, StringTable.LookupString23());
            }
        }
        /// <summary>
        /// Returns LookupString12 when no row is checked. With checked rows, it counts each key
        /// under the first marker group it matches, in this order: 1012/1013/1014, 1015, 396, 400,
        /// 403. When exactly one group has a count, it applies that group's connection profile and
        /// returns LookupString365; a mix of groups returns LookupString369. Keys that match no
        /// marker are not counted, so two 1012 keys plus one unmatched key still count as the first
        /// group alone.
        /// </summary>
        public string DetermineTransferMode()
        {
            string result;
            result = StringTable.LookupString12();
            // The lists are emptied first so CollectCheckedRows rebuilds them from index 0 with
            // only the current selection.
            ClearQueues();
            if (CollectCheckedRows() > 0)
            {
                int imageCount = 0;
                int textCount = 0;
                int spreadsheetCount = 0;
                int archiveCount = 0;
                int documentCount = 0;
                foreach (string itemKey in PendingItemKeys)
                {
                    if (itemKey.IndexOf(StringTable.LookupString1012()) >= 0 || itemKey.IndexOf(StringTable.LookupString1013()) >= 0 || itemKey.IndexOf(StringTable.LookupString1014()) >= 0)
                    {
                        imageCount = imageCount + 1;
                    }
                    else if (itemKey.IndexOf(StringTable.LookupString1015()) >= 0)
                    {
                        textCount = textCount + 1;
                    }
                    else if (itemKey.IndexOf(StringTable.LookupString396()) >= 0)
                    {
                        spreadsheetCount = spreadsheetCount + 1;
                    }
                    else if (itemKey.IndexOf(StringTable.LookupString400()) >= 0)
                    {
                        archiveCount = archiveCount + 1;
                    }
                    else if (itemKey.IndexOf(StringTable.LookupString403()) >= 0)
                    {
                        documentCount = documentCount + 1;
                    }
                }
                if (imageCount > 0 && textCount == 0 && spreadsheetCount == 0 && documentCount == 0 && archiveCount == 0)
                {
                    result = StringTable.LookupString365();
                    // The 1012/1013/1014 group maps to connection profile LookupString388 and the
                    // 1015 group to LookupString392, the same pairing ProcessImageCategory and
                    // ProcessTextCategory use.
                    ApplyConnectionProfile(StringTable.LookupString388());
                }
                else if (imageCount == 0 && textCount > 0 && spreadsheetCount == 0 && documentCount == 0 && archiveCount == 0)
                {
                    result = StringTable.LookupString365();
                    ApplyConnectionProfile(StringTable.LookupString392());
                }
                else if (imageCount == 0 && textCount == 0 && spreadsheetCount > 0 && documentCount == 0 && archiveCount == 0)
                {
                    result = StringTable.LookupString365();
                    ApplyConnectionProfile(StringTable.LookupString396());
                }
                else if (imageCount == 0 && textCount == 0 && spreadsheetCount == 0 && documentCount > 0 && archiveCount == 0)
                {
                    result = StringTable.LookupString365();
                    ApplyConnectionProfile(StringTable.LookupString403());
                }
                else if (imageCount == 0 && textCount == 0 && spreadsheetCount == 0 && documentCount == 0 && archiveCount > 0)
                {
                    result = StringTable.LookupString365();
                    ApplyConnectionProfile(StringTable.LookupString400());
                }
                else
                {
                    // This branch also covers the case where every checked key matched no marker,
                    // because then all five counts are zero.
                    result = StringTable.LookupString369();
                }
            }
            else
            {
                result = StringTable.LookupString12();
            }
            return result;
        }
        /// <summary>
        /// Empties every parallel list that CollectCheckedRows appends to, plus the message and
        /// record lists, then calls ResetState. ResolveUploadTarget and DetermineTransferMode call
        /// it before collecting rows.
        /// </summary>
        private void ClearQueues()
        {
            hostList.Clear();
            PendingItemKeys.Clear();
            keyList.Clear();
            hostTypes.Clear();
            hostPaths.Clear();
            itemKeys.Clear();
            pendingRecords.Clear();
            receivedMessages.Clear();
            itemDetails.Clear();
            itemEntries.Clear();
            ResetState();
        }
        /// <summary>
        /// Appends one element to each parallel list for every row whose checkbox in column 0 is
        /// ticked, so index i refers to the same row in every list, and returns how many rows were
        /// added. It does not clear the lists itself. Cells 1, 2, 3, 4 and 6 of a checked row must
        /// be non-null, since ToString is called on each.
        /// </summary>
        public int CollectCheckedRows()
        {
            string rowKey;
            string itemKey;
            string address;
            string hostType;
            string hostPath;
            int rowIndex;
            rowIndex = 0;
            int count;
            count = 0;
            string columnText;
            columnText = eighthColumnIndex.ToString();
            foreach (DataGridViewRow row in ResultsGrid.Rows)
            {
                if ((bool)row.Cells[0].EditedFormattedValue)
                {
                    address = row.Cells[3].Value.ToString();
                    itemKey = row.Cells[1].Value.ToString();
                    hostType = row.Cells[2].Value.ToString();
                    hostPath = row.Cells[4].Value.ToString();
                    string extra;
                    extra = row.Cells[6].Value.ToString();
                    rowIndex = row.Index;
                    // rowKey pairs the row index with eighthColumnIndex, the column that
                    // SyncSelectedRows clears.
                    rowKey = rowIndex.ToString() + StringTable.LookupString71() + columnText;
                    hostList.Add(ExtractHost(address));
                    PendingItemKeys.Add(itemKey);
                    keyList.Add(rowKey);
                    hostTypes.Add(hostType);
                    hostPaths.Add(hostPath);
                    string keyWithHost;
                    // ExtractHost runs on cell 3 for both hostList and this key, so both get the
                    // same host text.
                    keyWithHost = itemKey + StringTable.LookupString71() + ExtractHost(address);
                    itemKeys.Add(keyWithHost);
                    string detail;
                    detail = keyWithHost + StringTable.LookupString71() + hostType + StringTable.LookupString71() + hostPath;
                    itemDetails.Add(detail);
                    string entry;
                    // itemEntries holds key, host, path and cell 6 joined by the separator.
                    // GetUploadMode searches this text for its marker.
                    entry = keyWithHost + StringTable.LookupString71() + hostPath + StringTable.LookupString71() + extra;
                    itemEntries.Add(entry);
                    count = count + 1;
                }
            }
            return count;
        }
        /// <summary>
        /// Collects the checked rows and compares every ordered pair of differing keys. A pair in
        /// which both keys contain LookupString1017 is allowed; any other differing pair marks a
        /// conflict. Conflicts go to BuildGroupSummary, and otherwise ProcessCategories checks the
        /// file for the category. No checked rows returns LookupString369.
        /// </summary>
        public string ResolveUploadTarget(string mode)
        {
            ClearQueues();
            string conflicts;
            conflicts = StringTable.LookupString23();
            string result;
            result = StringTable.LookupString1016();
            if (CollectCheckedRows() > 0)
            {
                for (int outer = 0; outer < PendingItemKeys.Count; outer++)
                {
                    for (int inner = 0; inner < PendingItemKeys.Count; inner++)
                    {
                        // Identical key strings are skipped, so any number of rows sharing one key
                        // never conflict with each other.
                        if (PendingItemKeys[outer] != PendingItemKeys[inner])
                        {
                            if (PendingItemKeys[outer].IndexOf(StringTable.LookupString1017()) >= 0 && PendingItemKeys[inner].IndexOf(StringTable.LookupString1017()) >= 0)
                            {
                                result = StringTable.LookupString1016();
                            }
                            else
                            {
                                // Only the inner index is appended, but both orders of a pair are
                                // visited. Keys A and B without the marker give index 1 from the
                                // (0,1) pair and index 0 from the (1,0) pair. With three distinct
                                // keys, each index is appended twice.
                                conflicts = conflicts + inner.ToString() + StringTable.LookupString71();
                                result = StringTable.LookupString369();
                            }
                        }
                    }
                }
                if (result == StringTable.LookupString369())
                    result = BuildGroupSummary(conflicts);
                else
                    result = ProcessCategories(mode);
            }
            else
            {
                result = StringTable.LookupString369();
            }
            return result;
        }
        /// <summary>
        /// Turns the conflict index list into a message naming the conflicting keys, shows it, and
        /// returns LookupString1018. The indices are split on '$', filtered through
        /// ranker.IsNotExpected with Expected set to the LookupString23 value, then grouped so each
        /// index appears once, the most frequent first. Each index selects a PendingItemKeys entry,
        /// and those keys are grouped the same way for the summary.
        /// </summary>
        public string BuildGroupSummary(string conflicts)
        {
            FileNameRanker ranker;
            ranker = new FileNameRanker();
            string[] indices;
            indices = conflicts.Split(new[] { '$' });
            ranker.Expected = StringTable.LookupString23();
            indices = indices.Where(ranker.IsNotExpected).ToArray();
            var indexGroups = indices.GroupBy(item => item).OrderByDescending(group => group.Count()).Select(group => new
            {
                Value = group.Key,
                Count = group.Count()
            });
            int indexCount;
            indexCount = indices.Length;
            int index;
            index = 0;
            List<string> keys;
            keys = new List<string>();
            // Take(indexCount) keeps every group, since there can be no more groups than indices.
            foreach (var indexGroup in indexGroups.Take(indexCount))
            {
                // The text of an anonymous object has the form "{ Value = 1, Count = 2 }".
                // Splitting on the braces gives " Value = 1, Count = 2 ", and splitting that on
                // '=', ',', 'n' and 'u' gives " Val", "e ", " 1", and so on. Part 2 is " 1", and
                // int.Parse accepts the surrounding spaces, giving 1.
                index = int.Parse(indexGroup.ToString().Split(new[] { '{', '}' })[1].Split(new[] { '=', ',', 'n', 'u' })[2]);
                keys.Add(PendingItemKeys[index]);
            }
            int keyCount;
            var keyGroups = keys.GroupBy(key => key).OrderByDescending(group => group.Count()).Select(group => new
            {
                Value = group.Key,
                Count = group.Count()
            });
            keyCount = keys.Count();
            string summary;
            summary = StringTable.LookupString23();
            foreach (var keyGroup in keyGroups.Take(keyCount))
            {
                string[] parts;
                parts = keyGroup.ToString().Split(new[] { '{', '}' });
                // The same parse yields the key text between the '=' and the next separator
                // character. This holds for keys that contain none of '{', '}', '=', ',', 'n' or
                // 'u'.
                parts = parts[1].Split(new[] { '=', ',', 'n', 'u' });
                // Each key is followed by the LookupString12 text; the trailing "" adds nothing.
                summary += parts[2].ToString() + StringTable.LookupString12() + "";
            }
            string message;
            message = caption15 + StringTable.LookupString211() + summary + StringTable.LookupString213();
            ShowMessage(message, StringTable.LookupString23());
            return StringTable.LookupString1018();
        }
        /// <summary>
        /// Checks the selected file for the LookupString400 category. Mode LookupString1007 uses
        /// the size-only check, mode LookupString880 accepts without any check, and any other mode
        /// uses CanUploadFile with name markers and size. Success applies the category's connection
        /// profile and returns LookupString365; a failed check returns LookupString1010.
        /// </summary>
        public string ProcessArchiveCategory(string mode)
        {
            string result;
            result = StringTable.LookupString12();
            string category;
            category = StringTable.LookupString400();
            if (mode == StringTable.LookupString1007())
            {
                if (CheckFileSizeLimit(category))
                {
                    result = StringTable.LookupString365();
                    ApplyConnectionProfile(category);
                }
                else
                {
                    result = StringTable.LookupString1010();
                }
            }
            else if (mode == StringTable.LookupString880())
            {
                result = StringTable.LookupString365();
                ApplyConnectionProfile(category);
            }
            else if (CanUploadFile(category))
            {
                result = StringTable.LookupString365();
                ApplyConnectionProfile(category);
            }
            else
            {
                result = StringTable.LookupString1010();
            }
            return result;
        }
        /// <summary>
        /// Calls the matching category method for each pending key and keeps only the last matched
        /// result. Each call also applies its connection profile, so the last matched key decides
        /// both. It returns the LookupString23 value when no key matches a marker.
        /// ResolveUploadTarget reaches this only when keys are all identical or all carry
        /// LookupString1017.
        /// </summary>
        public string ProcessCategories(string mode)
        {
            string result;
            result = StringTable.LookupString23();
            foreach (string itemKey in PendingItemKeys)
            {
                if (itemKey.IndexOf(StringTable.LookupString1012()) >= 0 || itemKey.IndexOf(StringTable.LookupString1013()) >= 0 || itemKey.IndexOf(StringTable.LookupString1014()) >= 0)
                {
                    result = ProcessImageCategory(mode);
                }
                else if (itemKey.IndexOf(StringTable.LookupString1015()) >= 0)
                {
                    result = ProcessTextCategory(mode);
                }
                else if (itemKey.IndexOf(StringTable.LookupString396()) >= 0)
                {
                    result = ProcessSpreadsheetCategory(mode);
                }
                else if (itemKey.IndexOf(StringTable.LookupString400()) >= 0)
                {
                    result = ProcessArchiveCategory(mode);
                }
                else if (itemKey.IndexOf(StringTable.LookupString403()) >= 0)
                {
                    result = ProcessDocumentCategory(mode);
                }
            }
            return result;
        }
        /// <summary>
        /// Document-category check with no bypass mode. CheckFileSizeLimit and CanUploadFile both
        /// return true for LookupString403, so this normally returns LookupString365.
        /// CheckFileSizeLimit still reads the file length first, though, so the selected file has
        /// to exist.
        /// </summary>
        public string ProcessDocumentCategory(string mode)
        {
            string result;
            result = StringTable.LookupString12();
            string category;
            category = StringTable.LookupString403();
            if (mode == StringTable.LookupString1007())
            {
                if (CheckFileSizeLimit(category))
                {
                    result = StringTable.LookupString365();
                    ApplyConnectionProfile(category);
                }
                else
                {
                    result = StringTable.LookupString1010();
                }
            }
            else if (CanUploadFile(category))
            {
                result = StringTable.LookupString365();
                ApplyConnectionProfile(category);
            }
            else
            {
                result = StringTable.LookupString1010();
            }
            return result;
        }
        /// <summary>
        /// Image-category check using connection profile LookupString388. Mode LookupString1019,
        /// rather than LookupString880, is the one that accepts without checking; the 1007 and
        /// fallback routes match the other category methods.
        /// </summary>
        public string ProcessImageCategory(string mode)
        {
            string result;
            result = StringTable.LookupString12();
            string category;
            category = StringTable.LookupString388();
            if (mode == StringTable.LookupString1007())
            {
                if (CheckFileSizeLimit(category))
                {
                    result = StringTable.LookupString365();
                    ApplyConnectionProfile(StringTable.LookupString388());
                }
                else
                {
                    result = StringTable.LookupString1010();
                }

            }
            else if (mode == StringTable.LookupString1019())
            {
                result = StringTable.LookupString365();
                ApplyConnectionProfile(StringTable.LookupString388());
            }
            else if (CanUploadFile(category))
            {
                result = StringTable.LookupString365();
                ApplyConnectionProfile(StringTable.LookupString388());
            }
            else
            {
                result = StringTable.LookupString1010();
            }
            return result;
        }
        /// <summary>
        /// Text-category check for LookupString392, which has no bypass mode: mode LookupString1007
        /// checks size only, and every other mode checks name markers and size through
        /// CanUploadFile.
        /// </summary>
        public string ProcessTextCategory(string mode)
        {
            string result;
            result = StringTable.LookupString12();
            string category;
            category = StringTable.LookupString392();
            if (mode == StringTable.LookupString1007())
            {
                if (CheckFileSizeLimit(category))
                {
                    result = StringTable.LookupString365();
                    ApplyConnectionProfile(StringTable.LookupString392());
                }
                else
                {
                    result = StringTable.LookupString1010();
                }
            }
            else if (CanUploadFile(category))
            {
                result = StringTable.LookupString365();
                ApplyConnectionProfile(StringTable.LookupString392());
            }
            else
            {
                result = StringTable.LookupString1010();
            }
            return result;
        }
        /// <summary>
        /// Spreadsheet-category check for LookupString396, with the same three routes as
        /// ProcessArchiveCategory, including the unchecked LookupString880 mode. The 1 GiB limit it
        /// reaches through either helper is shared with the archive category.
        /// </summary>
        public string ProcessSpreadsheetCategory(string mode)
        {
            string result;
            result = StringTable.LookupString12();
            string category;
            category = StringTable.LookupString396();
            if (mode == StringTable.LookupString1007())
            {
                if (CheckFileSizeLimit(category))
                {
                    result = StringTable.LookupString365();
                    ApplyConnectionProfile(StringTable.LookupString396());
                }
                else
                {
                    result = StringTable.LookupString1010();
                }
            }
            else if (mode == StringTable.LookupString880())
            {
                result = StringTable.LookupString365();
                ApplyConnectionProfile(StringTable.LookupString396());
            }
            else if (CanUploadFile(category))
            {
                result = StringTable.LookupString365();
                ApplyConnectionProfile(StringTable.LookupString396());
            }
            else
            {
                result = StringTable.LookupString1010();
            }
            return result;
        }
        /// <summary>
        /// Applies the same per-category size limits as CanUploadFile but without the file-name
        /// markers: LookupString392 is refused at 101 MiB, LookupString388 at 151 MiB, and
        /// LookupString396/LookupString400 at 2 GiB, all by truncating division. LookupString403 is
        /// accepted, and any other category is refused. Unlike CanUploadFile, it reads the file
        /// length before testing the category, so selectedFilePath must name an existing file even
        /// for the accepted or unknown categories.
        /// </summary>
        public bool CheckFileSizeLimit(string category)
        {
            bool allowed;
            allowed = false;
            long megabyte;
            long gigabyte;
            megabyte = 1024 * 1024;
            gigabyte = 1024 * 1024 * 1024;
            FileInfo info;
            info = new FileInfo(selectedFilePath);
            long size;
            size = info.Length;
            if (category == StringTable.LookupString392())
            {
                if (size / megabyte > 100)
                {
                    allowed = false;
                }
                else
                {
                    allowed = true;
                }
            }
            else if (category == StringTable.LookupString388())
            {
                if (size / megabyte > 150)
                {
                    allowed = false;
                }
                else
                {
                    allowed = true;
                }
            }
            else if (category == StringTable.LookupString396() || category == StringTable.LookupString400())
            {
                if (size / gigabyte > 1)
                {
                    allowed = false;
                }
                else
                {
                    allowed = true;
                }
            }
            else if (category == StringTable.LookupString403())
            {
                allowed = true;
            }
            return allowed;
        }
        /// <summary>
        /// Builds an SftpClient that has not connected yet, on broadcastPort as sftpUserName. When
        /// isBusy is true it loads a PrivateKeyFile from certificatePem, which ProcessUploadResult
        /// and ProcessSecondaryResult set from the key path ReadKey returned; otherwise it uses
        /// sftpPassword.
        /// </summary>
        private SftpClient CreateSftpClient(string host)
        {
            SftpClient client;
            client = null;
            if (isBusy)
            {
                PrivateKeyFile keyFile;
                keyFile = new PrivateKeyFile(certificatePem);
                client = new SftpClient(host, broadcastPort, sftpUserName, keyFile);
            }
            else
            {
                client = new SftpClient(host, broadcastPort, sftpUserName, sftpPassword);
            }
            return client;
        }
        /// <summary>
        /// Fallback upload: sends OutputDirectory itself to remoteDirectory without extracting it,
        /// and returns the same three statuses as SyncArchiveToServer. It has no try/catch, so an
        /// exception here propagates to HandleIncomingClient and skips the DisconnectSftp call.
        /// </summary>
        public string SyncRemoteFile(string host)
        {
            string status;
            status = StringTable.LookupString369();
            SftpClient client;
            client = CreateSftpClient(host);
            if (ConnectSftp(client))
            {
                if (UploadFileAndVerify(client, OutputDirectory, remoteDirectory))
                {
                    status = StringTable.LookupString365();
                }
                else
                {
                    status = StringTable.LookupString369();
                }
            }
            else
            {
                status = StringTable.LookupString367();
            }
            DisconnectSftp(client);
            return status;
        }
    }
}
