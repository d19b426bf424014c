/*
 * Collects files from remote hosts over SFTP and records the results in the ResultsGrid and the
 * log list box. A timer tick or the backup button asks for an output folder, picks a set of log
 * and status texts from a product code, and checks the transfer mode. It then starts one
 * ConnectToServer worker per entry in hostList and writes a history record for each. When a client
 * socket is handed in, the session handlers send it a message and download every file listed in
 * the client's remote directory. Each file goes into a per-host zip protected by the
 * ConversionResult password and is extracted again to check its size, after which the row status
 * is set and the socket is closed. CompletedCount, selectedRowIndex, isListening, hasPendingItem,
 * IsSimpleMode and ConversionResult are shared between these threads, and the close handlers rely
 * on the flags the session handlers set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App.Strings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using UsageTimerLibrary;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using Ionic.Zip;

namespace Records
{
    // 자동 파일전송(서버)화면
    public partial class MainForm4
    {
        // 연결 Client 처리
        public void AcceptConnection(Socket ba)
        {
            // Blocks this handler thread for five seconds before anything is sent, so every
            // accepted connection takes at least that long to process.
            Thread.Sleep(5000);

            string bb = StringTable.LookupString1020();
            this.SendMessage(ba, bb);
            string bc = ba.RemoteEndPoint.ToString().Split(':')[0];
            this.AppendLog(bc + connectedLogText);

            // The sync result is compared with LookupString365, which is the value the SFTP sync
            // methods in this file return when every listed file was stored and verified. Any
            // other code takes the rejection path.
            string bd = this.SyncRemoteFile(bc);
            if (bd == StringTable.LookupString365())
            {
                this.AppendLog(bc + DeviceSheetName);

                // Only sockets whose download succeeded are added to acceptedClients. A rejected
                // socket is closed at once in OnConnectionRejected.
                this.acceptedClients.Add(ba);
                bb = StringTable.LookupString1021();

                this.SendMessage(ba, bb);

                // CloseSocket reads IsDataLoaded later to decide whether the host's grid row gets
                // caption16 when the client disconnects.
                this.IsDataLoaded = true;
                Thread.Sleep(500);
            }
            else
            {
                this.OnConnectionRejected(ba, bd);
            }
        }

        /// <summary>
        /// Closes a socket whose sync failed, counts the host as finished and writes the failure
        /// text. No row is selected here, so the status lands on whatever row selectedRowIndex
        /// already points at.
        /// </summary>
        public void OnConnectionRejected(Socket ba, string bb)
        {
            // Server의 파일전송정보에 결과 반영
            this.CloseSocket2(ba);

            // Each close or reject path adds one to CompletedCount, whatever the outcome, so the
            // counter tracks finished hosts rather than successful ones.
            this.CompletedCount++;
            this.UpdateStatusCell2(bb);

            return;
        }

        // Client 파일전송결과(오류메시지) 출력
        public void UpdateStatusCell2(string ba)
        {
            // LookupString367 is the code the sync methods here return when ConnectSftp fails.
            // That case gets caption19, and every other failure code gets caption20.
            if (ba == StringTable.LookupString367())
            {
                this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption19;
                return;
            }
            
            this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption20;
        }

        // Client 연결 해제
        private void CloseWithResult(Socket ba, string bb)
        {
            // The endpoint text is read before the socket is closed, because RemoteEndPoint cannot
            // be read from a disposed socket.
            string bc = ba.RemoteEndPoint.ToString();
            this.AppendLog(bc + disconnectedLogText);

            this.clientSockets.Remove(ba);
            // Shutdown stops both directions before Disconnect(false) and Close. The false
            // argument means this socket is not reused.
            ba.Shutdown(SocketShutdown.Both);
            ba.Disconnect(false);
            ba.Close();

            // The caller's result text plus resultSuffix becomes the status shown in the host's
            // row.
            string bd = bb + resultSuffix;

            // Server에 정상적으로 파일전송이 된 경우
            if (this.hostMode != StringTable.LookupString629())
            {
                string be = bc.Split(':')[0];
                // The address without its port is passed to SelectRowByAddress before the grid
                // write, which uses selectedRowIndex.
                this.SelectRowByAddress(be);

                this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = bd;
                this.CompletedCount++;
                return;
            }
            
            // 제한시간 범위 내에 수신버퍼를 확인하지 못한 경우
            this.LastMessage = StringTable.LookupString1022();
        }

        /// <summary>
        /// Same close sequence as CloseWithResult, except that the status written is the fixed
        /// caption16 instead of a caller-supplied result.
        /// </summary>
        public void CloseSocket(Socket ba)
        {
            // 연결된 Client 리스트에서 삭제
            string bb = ba.RemoteEndPoint.ToString();
            this.AppendLog(bb + disconnectedLogText);

            this.clientSockets.Remove(ba);
            ba.Shutdown(SocketShutdown.Both);
            ba.Disconnect(false);
            ba.Close();

            // Server에 정상적으로 파일전송이 된 경우
            if (this.hostMode != StringTable.LookupString629())
            {
                // IsDataLoaded is set only by a successful AcceptConnection. Before that, the host
                // is still counted but its row is left as it was.
                if (this.IsDataLoaded)
                {
                    string bc = bb.Split(':')[0];
                    this.SelectRowByAddress(bc);
                    this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption16;
                }
                this.CompletedCount++;
                return;
            }

            // 제한시간 범위 내에 수신버퍼를 확인하지 못한 경우
            this.LastMessage = StringTable.LookupString1022();
        }

        /// <summary>
        /// Timer handler. Each tick first asks for an output folder, and the backup cycle runs only
        /// if a folder was chosen, because RefreshFromStore sets IsActive from the dialog result.
        /// </summary>
        private void OnTick(object ba, EventArgs bb)
        {
            this.RefreshFromStore();
            if (this.IsActive)
            {
                this.RunBackupCycle();
            }
        }

        // 연결 상태 정보
        public void AppendLog(string ba)
        {
            // Worker threads hand the line to the UI thread: Mono's X11 driver hangs when the
            // list box scrolls on another thread.
            if (this.InvokeRequired)
            {
                // BeginInvoke queues the call on the UI thread and returns without waiting. Lines
                // from several workers are still added in the order they reach the message queue.
                this.BeginInvoke(new Action<string>(this.AppendLog), ba);
                return;
            }
            // Each entry is the timestamp, formatted with the string-table pattern, placed between
            // two fixed fragments and followed by the message.
            string bb = DateTime.Now.ToString(StringTable.LookupString1023());
            this.listBox01.Items.Add(StringTable.LookupString1024() + bb + StringTable.LookupString1025() + ba);
            // Selecting the last item makes the list box scroll to the newest line.
            this.listBox01.SelectedIndex = this.listBox01.Items.Count - 1;
        }

        // 정의되어 있는 Code 를 변수에 설정
        private void ApplyPrimaryProfile(string ba)
        {
            // Each of the four codes sets the suffix, connect text and sheet name; only the
            // LookupString1004 branch also sets FirstSectionKey. A code that matches none of them
            // leaves those fields as they were.
            if (ba == StringTable.LookupString994())
            {
                this.StartFlagSuffix = StringTable.LookupString1026();
                this.connectedLogText = StringTable.LookupString1027();
                this.DeviceSheetName = StringTable.LookupString1028();
            }
            else if (ba == StringTable.LookupString357())
            {
                this.StartFlagSuffix = StringTable.LookupString1029();
                this.connectedLogText = StringTable.LookupString1030();
                this.DeviceSheetName = StringTable.LookupString1031();
            }
            else if (ba == StringTable.LookupString1004())
            {
                this.StartFlagSuffix = StringTable.LookupString1032();
                this.connectedLogText = StringTable.LookupString1033();
                this.DeviceSheetName = StringTable.LookupString1034();
                this.FirstSectionKey = StringTable.LookupString1035();
            }
            else if (ba == StringTable.LookupString1036())
            {
                this.StartFlagSuffix = StringTable.LookupString1037();
                this.connectedLogText = StringTable.LookupString1038();
                this.DeviceSheetName = StringTable.LookupString1039();
            }

            // These two fields are set on every call, even when no branch above matched.
            this.disconnectedLogText = StringTable.LookupString1040();
            this.DeviceSheetLabel = StringTable.LookupString1041();
            return;
        }

        private void ApplySecondaryProfile(string ba)
        {
            // These branches set only StartFlagSuffix and connectedLogText, so DeviceSheetName
            // keeps whatever an earlier profile call left in it.
            if (ba == StringTable.LookupString995())
            {
                this.StartFlagSuffix = StringTable.LookupString1042();
                this.connectedLogText = StringTable.LookupString1043();
            }
            else if (ba == StringTable.LookupString996())
            {
                this.StartFlagSuffix = StringTable.LookupString1044();
                this.connectedLogText = StringTable.LookupString1045();
            }
            else if (ba == StringTable.LookupString1002())
            {
                this.StartFlagSuffix = StringTable.LookupString1046();
                this.connectedLogText = StringTable.LookupString1047();
            }
            else if (ba == StringTable.LookupString1048())
            {
                this.StartFlagSuffix = StringTable.LookupString1049();
                this.connectedLogText = StringTable.LookupString1050();
            }

            // As in ApplyPrimaryProfile, the disconnect text and DeviceSheetLabel are set
            // unconditionally, but here from different table entries.
            this.disconnectedLogText = StringTable.LookupString1051();
            this.DeviceSheetLabel = StringTable.LookupString1052();

            return;
        }

        private void ApplyProfileSettings(string ba)
        {
            // Each of the six branches sets four fields, including disconnectedLogText. Unlike the
            // other two profile methods, an unmatched code changes nothing here, and
            // DeviceSheetLabel is never touched.
            if (ba == StringTable.LookupString997())
            {
                this.StartFlagSuffix = StringTable.LookupString1054();
                this.connectedLogText = StringTable.LookupString1055();
                this.DeviceSheetName = StringTable.LookupString1056();

                this.disconnectedLogText = StringTable.LookupString1057();
            }
            else if (ba == StringTable.LookupString998())
            {
                this.StartFlagSuffix = StringTable.LookupString1058();
                this.connectedLogText = StringTable.LookupString1059();
                this.DeviceSheetName = StringTable.LookupString1060();

                this.disconnectedLogText = StringTable.LookupString1061();
            }
            else if (ba == StringTable.LookupString1000())
            {
                this.StartFlagSuffix = StringTable.LookupString1062();
                this.connectedLogText = StringTable.LookupString1063();
                this.DeviceSheetName = StringTable.LookupString1064();

                this.disconnectedLogText = StringTable.LookupString1065();
            }
            else if (ba == StringTable.LookupString999())
            {
                this.StartFlagSuffix = StringTable.LookupString1066();
                this.connectedLogText = StringTable.LookupString1067();
                this.DeviceSheetName = StringTable.LookupString1068();

                this.disconnectedLogText = StringTable.LookupString1069();
            }
            else if (ba == StringTable.LookupString1001())
            {
                this.StartFlagSuffix = StringTable.LookupString1070();
                this.connectedLogText = StringTable.LookupString1071();
                this.DeviceSheetName = StringTable.LookupString1072();

                this.disconnectedLogText = StringTable.LookupString1073();
            }
            else if (ba == StringTable.LookupString1053())
            {
                this.StartFlagSuffix = StringTable.LookupString1074();
                this.connectedLogText = StringTable.LookupString1075();
                this.DeviceSheetName = StringTable.LookupString1076();

                this.disconnectedLogText = StringTable.LookupString1077();
            }

            return;
        }

        // Product Serial Key 에 따른 코드 변수 설정
        private void ApplyProfileByCode(string ba)
        {
            // bb records whether any known code matched. The switch narrows the candidates by
            // length and then by one character before the exact string comparison, so a code is
            // used only if it equals a table entry exactly.
            bool bb = false;
            // A null code skips the switch and gets the fallback values below.
            if (ba != null)
            {
                int length = ba.Length;
                switch (length)
                {
                    case 7:
                        // For 7-character codes the third character (index 2) chooses the group.
                        // For example, a code with '3' at index 2 is compared with LookupString996
                        // first and then with 997, 998 and 999.
                        switch (ba[2])
                        {
                            case '1':
                                if (ba == StringTable.LookupString994())
                                {
                                    this.ApplyPrimaryProfile(ba);
                                    bb = true;
                                }
                                break;
                            case '2':
                                if (ba == StringTable.LookupString995())
                                {
                                    this.ApplySecondaryProfile(ba);
                                    bb = true;
                                }
                                break;
                            case '3':
                                if (ba == StringTable.LookupString996())
                                {
                                    this.ApplySecondaryProfile(ba);
                                    bb = true;
                                }
                                else if (ba == StringTable.LookupString997() || ba == StringTable.LookupString998() || ba == StringTable.LookupString999())
                                {
                                    this.ApplyProfileSettings(ba);
                                    bb = true;
                                }
                                break;
                            case '4':
                                if (ba == StringTable.LookupString357())
                                {
                                    this.ApplyPrimaryProfile(ba);
                                    bb = true;
                                }
                                else if (ba == StringTable.LookupString1000() || ba == StringTable.LookupString1001())
                                {
                                    this.ApplyProfileSettings(ba);
                                    bb = true;
                                }
                                break;
                            case '9':
                                if (ba == StringTable.LookupString1004())
                                {
                                    this.ApplyPrimaryProfile(ba);
                                    bb = true;
                                }
                                break;
                            case '7':
                                if (ba == StringTable.LookupString1048())
                                {
                                    this.ApplySecondaryProfile(ba);
                                    bb = true;
                                }
                                break;
                            case '8':
                                if (ba == StringTable.LookupString1002())
                                {
                                    this.ApplySecondaryProfile(ba);
                                    bb = true;
                                }
                                break;
                            case '5':
                                if (ba == StringTable.LookupString1005())
                                {
                                    // This branch sets only StartFlagSuffix; the connect,
                                    // disconnect and sheet texts keep their previous values.
                                    this.StartFlagSuffix = StringTable.LookupString1083();
                                    bb = true;
                                }
                                break;
                            case '6':
                                if (ba == StringTable.LookupString1078())
                                {
                                    this.StartFlagSuffix = StringTable.LookupString1084();
                                    this.connectedLogText = StringTable.LookupString1085();
                                    this.DeviceSheetName = StringTable.LookupString1086();
                                    this.disconnectedLogText = StringTable.LookupString1087();
                                    bb = true;
                                }
                                break;
                            case 'A':
                                if (ba == StringTable.LookupString884())
                                {
                                    this.StartFlagSuffix = StringTable.LookupString1088();
                                    this.connectedLogText = StringTable.LookupString1089();
                                    this.DeviceSheetName = StringTable.LookupString1090();
                                    this.disconnectedLogText = StringTable.LookupString1091();
                                    bb = true;
                                }
                                break;
                            case 'B':
                                if (ba == StringTable.LookupString1003())
                                {
                                    this.StartFlagSuffix = StringTable.LookupString1092();
                                    this.connectedLogText = StringTable.LookupString1093();
                                    this.disconnectedLogText = StringTable.LookupString1094();
                                    bb = true;
                                }
                                break;
                            case 'C':
                                if (ba == StringTable.LookupString650())
                                {
                                    this.StartFlagSuffix = StringTable.LookupString1095();
                                    this.connectedLogText = StringTable.LookupString1096();
                                    this.DeviceSheetName = StringTable.LookupString1097();
                                    this.disconnectedLogText = StringTable.LookupString1098();
                                    bb = true;
                                }
                                break;
                            case 'H':
                                if (ba == StringTable.LookupString901())
                                {
                                    this.StartFlagSuffix = StringTable.LookupString1099();
                                    this.connectedLogText = StringTable.LookupString1100();
                                    this.DeviceSheetName = StringTable.LookupString1101();
                                    this.disconnectedLogText = StringTable.LookupString1102();
                                    bb = true;
                                }
                                break;
                        }
                        break;
                    case 8:
                        // For 8-character codes the first character chooses the group instead.
                        switch (ba[0])
                        {
                            case 'A':
                                if (ba == StringTable.LookupString1081())
                                {
                                    this.StartFlagSuffix = StringTable.LookupString1105();
                                    this.connectedLogText = StringTable.LookupString1106();
                                    this.disconnectedLogText = StringTable.LookupString1107();
                                    bb = true;
                                }

                                break;
                            case 'G':
                                if (ba == StringTable.LookupString1082())
                                {
                                    this.StartFlagSuffix = StringTable.LookupString1108();
                                    this.DeviceSheetName = StringTable.LookupString1109();
                                    this.connectedLogText = StringTable.LookupString1110();
                                    this.disconnectedLogText = StringTable.LookupString1111();
                                    bb = true;
                                }

                                break;
                        }
                        break;
                    case 10:
                        if (ba == StringTable.LookupString1036())
                        {
                            this.ApplyPrimaryProfile(ba);
                            bb = true;
                        }

                        break;
                    case 9:
                        if (ba == StringTable.LookupString1053())
                        {
                            this.ApplyProfileSettings(ba);
                            bb = true;
                        }

                        break;
                    case 13:
                        if (ba == StringTable.LookupString1079())
                        {
                            this.StartFlagSuffix = StringTable.LookupString1103();
                            bb = true;
                        }

                        break;
                    case 17:
                        if (ba == StringTable.LookupString1080())
                        {
                            this.StartFlagSuffix = StringTable.LookupString1104();
                            bb = true;
                        }

                        break;
                }
            }

            // The fallback sets three fields only. connectedLogText and DeviceSheetLabel keep
            // whatever an earlier call gave them.
            if (!bb)
            {
                this.StartFlagSuffix = StringTable.LookupString1112();
                this.DeviceSheetName = StringTable.LookupString1113();
                this.disconnectedLogText = StringTable.LookupString1114();
            }

            // These three values do not depend on the code and are reset on every call.
            this.DoneFlagSuffix = StringTable.LookupString1115();
            this.ExtraFlagSuffix = StringTable.LookupString1116();
            this.finishPath = StringTable.LookupString1117();

        return;
        }

        // 자동 파일전송 작업 시작
        private void RunBackupCycle()
        {
            // Clears isBusy at the start of every cycle.
            this.isBusy = false;

            // The same fixed code selects the profile here and is then passed to the transfer
            // methods, which record it in the history entries.
            string ba = StringTable.LookupString995();
            this.ApplyProfileByCode(ba);

            // Both lists are emptied so that TransferHistory and ArchivePaths hold only entries
            // from this cycle.
            TransferHistory.Clear();
            this.ArchivePaths.Clear();
            // A DetermineTransferMode result of LookupString365 allows the transfer.
            // LookupString369 shows caption10, and any other value shows caption28. Both refusals
            // re-enable the controls and clear IsActive.
            string bb = this.DetermineTransferMode();

            if (bb == StringTable.LookupString365())
            {
                // The upload mode chooses between the transfer that first obtains a certificate
                // and the one without it. The third mode shows failureMessage and returns before
                // FinishProcessing is started.
                string bc = this.GetUploadMode();

                if (bc == StringTable.LookupString662())
                {
                    this.RunTransfer(ba);
                }
                else if (bc == StringTable.LookupString1008())
                {
                    this.StartTransferNoRetry(ba);
                }
                else if (bc == StringTable.LookupString1009())
                {
                    this.ShowMessage(failureMessage, StringTable.LookupString23());
                    return;
                }
            }
            else if (bb == StringTable.LookupString369())
            {
                this.ShowMessage(caption10, StringTable.LookupString23());
                this.EnableTransferControls();
                this.IsActive = false;
            }
            else
            {
                this.ShowMessage(caption28, StringTable.LookupString23());
                this.EnableTransferControls();
                this.IsActive = false;
            }
            // FinishProcessing is started on its own thread after every path except the early
            // return above, including the refused-mode paths.
            Thread dv = new Thread(this.FinishProcessing);
            dv.Start();
        }

        // 예정시간 단위 파일전송작업 실행
        private void RunTransfer(string ba)
        {
            // SyncSelectedRows runs on its own thread, in parallel with Evaluate and
            // TransferFiles. Nothing here waits for it.
            Thread dg = new Thread(this.SyncSelectedRows);
            dg.Start();

            string bb;
            // ConversionResult is later used as the zip password in ExtractAndVerify, and the out
            // value becomes certificatePem.
            this.ConversionResult = Evaluator.Evaluate(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348(), out bb);
            // LookupString12, 23 and 349 mean no usable result; any other value counts as success.
            if (ConversionResult != StringTable.LookupString12() && this.ConversionResult != StringTable.LookupString23() && this.ConversionResult != StringTable.LookupString349())
            {
                // A success without a certificate string shows noTitleMessageKey and transfers
                // nothing.
                if (!string.IsNullOrEmpty(bb))
                {
                    this.certificatePem = bb;
                    this.TransferFiles(ba);
                }
                else
                {
                    this.ShowMessage(noTitleMessageKey, StringTable.LookupString23());
                }
                return;
            }

            // LookupString349 ends quietly. The other two failure codes show ProcessErrorText and
            // set LastStatus to LookupString651.
            if (this.ConversionResult != StringTable.LookupString349())
            {
                this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
                this.LastStatus = StringTable.LookupString651();
            }
        }

        // 예정시간 단위 파일전송작업 (실제)
        private void TransferFiles(string ba)
        {
            // Each worker receives the code and the ConversionResult joined by the LookupString71
            // separator.
            string bb = ba + StringTable.LookupString71() + this.ConversionResult;
            this.RunOnUiThread(ba);
            this.DisableTransferControls();

            // Clearing isListening means the close handlers do not write caption09 until a session
            // handler sets the flag again after a successful download.
            this.isListening = false;
            // hostList, PendingItemKeys and hostPaths are read with the same index, so all three
            // must have at least hostList.Count entries.
            for (int bc = 0; bc < this.hostList.Count; bc++)
            {
                this.CurrentItemName = this.hostList[bc];
                this.AppendLog(this.CurrentItemName + StartFlagSuffix);
                // QueueUserWorkItem returns at once, so the history record and the DoneFlagSuffix
                // log line below are written when the connection is queued, not when it finishes.
                ThreadPool.QueueUserWorkItem(this.ConnectToServer, bb);

                // Broadcast-Group/Client별 전송이력 Insert
                this.CurrentSessionId = Recorder.ResolveCategory(ba);
                this.LastRunTimestamp = DateTime.Now.ToString(StringTable.LookupString355());
                Recorder.AppendRecord(this.CurrentSessionId, this.PendingItemKeys[bc], this.hostList[bc], StringTable.LookupString356(), this.OperatorName, this.LastRunTimestamp);

                // The history line joins key, host, path and timestamp with the LookupString71
                // separator, e.g. key$host$path$time if that separator were '$'.
                string bd = this.PendingItemKeys[bc] + StringTable.LookupString71() + this.hostList[bc] + StringTable.LookupString71() + this.hostPaths[bc] + StringTable.LookupString71() + this.LastRunTimestamp;
                this.TransferHistory.Add(bd);

                this.AppendLog(this.CurrentItemName + DoneFlagSuffix);
                // Waits 50 ms between queuing one host and the next.
                Thread.Sleep(50);
            }
        }

        // 실시간 파일전송
        private void StartTransferNoRetry(string ba)
        {
            // Works like RunTransfer, but uses the Evaluate overload without a certificate output
            // and does not set LastStatus on failure.
            Thread bb = new Thread(this.SyncSelectedRows);
            bb.Start();

            this.ConversionResult = Evaluator.Evaluate(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348());
            if (this.ConversionResult != StringTable.LookupString12() && this.ConversionResult != StringTable.LookupString23() && this.ConversionResult != StringTable.LookupString349())
            {
                this.TransferFiles(ba);
                return;
            }

            if (this.ConversionResult != StringTable.LookupString349())
            {
                this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
            }
        }

        private void RefreshFromStore()
        {
            // The picker is disposed when the block ends. Choosing a folder sets IsActive and
            // OutputDirectory; cancelling clears IsActive and leaves OutputDirectory unchanged.
            using (DialogHelpers.FolderPicker bb = new DialogHelpers.FolderPicker())
            {
                if (bb.Show())
                {
                    this.IsActive = true;
                    OutputDirectory = bb.FileName;
                    outputFolderBox.Text = this.OutputDirectory;
                    return;
                }
                
                this.IsActive = false;
            }
        }

        private void OnStoreRefresh(object ba, EventArgs bb)
        {
            // Unlike RefreshFromStore, cancelling here restores currentFilePath as the output
            // folder and does not touch IsActive.
            using (DialogHelpers.FolderPicker bc = new DialogHelpers.FolderPicker())
            {
                if (bc.Show())
                {
                    this.OutputDirectory = bc.FileName;
                    outputFolderBox.Text = this.OutputDirectory;
                    return;
                }
                
                outputFolderBox.Text = currentFilePath;
                this.OutputDirectory = currentFilePath;
            }
        }

        // 송신파일 Zip처리 및 로컬디렉토리로 전송
        public string SyncRemoteDirectory(object host, string mode = null)
        {
            // Returns LookupString918 when the remote list is empty and LookupString367 when the
            // connection fails. Otherwise it returns LookupString365 only if every entry verified,
            // and LookupString369 if any entry failed.
            string result = StringTable.LookupString369();
            string hostAddress = host.ToString();
            SftpClient client = this.CreateSftpClient(hostAddress);

            if (this.ConnectSftp(client))
            {
                // 전송리스트 확인
                ArrayList remoteEntries = this.ListRemoteFiles(client, this.remoteDirectory);
                if (remoteEntries.Count == 0)
                {
                    result = StringTable.LookupString918();
                    this.DisconnectSftp(client);
                    return result;
                }

                // 전송
                bool anyFailed = false;
                // result is overwritten for every entry, so anyFailed carries an earlier failure
                // past later successes. For example, if A fails and B succeeds, result is 365
                // after the loop and is reset to 369 below.
                foreach (object entry in remoteEntries)
                {
                    string[] parts = ((string)entry).Split('$');

                    // folderName depends only on the host and the mode, so all files from one host
                    // share one local folder and one zip archive.
                    string folderName = FindMappedValue(hostAddress) + StringTable.LookupString1118() + hostAddress + MapStatusLabel(mode);
                    string localFolder = this.OutputDirectory + StringTable.LookupString633() + folderName;
                    RetryUntilSuccess(localFolder);

                    System.Console.WriteLine(StringTable.LookupString1119() + localFolder);

                    string remoteFile = this.remoteDirectory + StringTable.LookupString1120() + parts[0];
                    string expectedSize = parts[1];
                    // One archive record is added per entry. A host with three files therefore
                    // adds three identical records of host and zip path.
                    string archiveRecord = hostAddress + StringTable.LookupString71() + localFolder + StringTable.LookupString1120() + folderName + StringTable.LookupString824();

                    this.ArchivePaths.Add(archiveRecord);

                    // The first attempt uses the open connection. On failure the DeviceSheetLabel
                    // text is logged and DownloadWithRetry makes up to three more attempts, each
                    // after reconnecting.
                    if (!this.ExtractAndVerify(client, localFolder, remoteFile, expectedSize, folderName, parts[0]))
                    {
                        // 첫 시도 실패 시 재연결 후 다시 시도
                        this.AppendLog(hostAddress + DeviceSheetLabel);
                        
                        if (!this.DownloadWithRetry(client, localFolder, remoteFile, expectedSize, folderName, parts[0]))
                        {
                            result = StringTable.LookupString369();
                            anyFailed = true;
                        }
                        else
                        {
                            result = StringTable.LookupString365();
                        }
                    }
                    else
                    {
                        result = StringTable.LookupString365();
                    }
                }
                if (anyFailed)
                {
                    result = StringTable.LookupString369();
                }
            }
            else
            {
                result = StringTable.LookupString367();
            }
            // Disconnect runs both after the loop and after a failed connect; only the empty-list
            // case disconnects earlier.
            this.DisconnectSftp(client);
            return result;
        }
        // Copy file from one folder to another and overwrite existing file if flag set to true

        public static void CopyFileToFolder(string ba, string bb, bool bc = true)
        {
            // CreateDirectory does nothing if the folder already exists. The target keeps the
            // source file name, e.g. ba C:\a\log.txt and bb D:\out give D:\out\log.txt.
            Directory.CreateDirectory(bb);
            string bd = Path.Combine(bb, Path.GetFileName(ba));

            // With bc false, an existing target file makes File.Copy throw an IOException instead
            // of overwriting it.
            File.Copy(ba, bd, bc);
        }

        // 연결 Client 처리
        public void ServeClientSession(Socket ba, string bb = null, string bc = null)
        {
            // If the flag is already set, the thread waits 100 ms once and then carries on. The
            // flag is set here but not cleared anywhere in this method.
            if (this.ThrottleActive)
            {
                Thread.Sleep(100);
            }
            this.ThrottleActive = true;

            // 연결해제된 Socket의 경우 메서드 진행 중단
            if (ba == null || !ba.Connected)
            {
                return;
            }

            // bb is both the opening message and the mode that SyncRemoteDirectory turns into the
            // folder label; bc is sent only after a successful download.
            this.SendMessage(ba, bb);
            string bd = ba.RemoteEndPoint.ToString().Split(':')[0];

            this.AppendLog(bd + connectedLogText);

            string be = this.SyncRemoteDirectory(bd, bb);
            if (be == StringTable.LookupString365())
            {
                // On success the profile's disconnect text is logged while the socket is still
                // open. isListening lets the close handlers mark the row with caption09 later.
                this.AppendLog(bd + disconnectedLogText);

                this.SendMessage(ba, bc);

                this.isListening = true;
                Thread.Sleep(500);
            }
            else
            {
                this.FinishSession(ba, be);
            }
        }

        // 연결 Client 처리
        public void HandleSessionRequest(Socket ba)
        {
            string bb = StringTable.LookupString1121();
            this.SendMessage(ba, bb);

            string bc = ba.RemoteEndPoint.ToString();
            System.Console.WriteLine(StringTable.LookupString1122() + bc);

            string bd = bc.Split(':')[0];
            // The address without its port is the SFTP host to pull from. A result other than
            // LookupString365 closes the session with that code.
            string be = this.SyncRemoteHost(bd);

            // Client에서 정상적으로 전송된 경우
            if (be == StringTable.LookupString365())
            {
                bb = StringTable.LookupString1123();
                this.SendMessage(ba, bb);

                this.isListening = true;
            }
            else
            {
                this.FinishSession(ba, be);
            }
        }

        public string SyncRemoteHost(object host)
        {
            string result = StringTable.LookupString369();
            // Unlike SyncRemoteDirectory, the client is built directly from broadcastPort and the
            // stored credentials. The folder label is the fixed LookupString1124, and no archive
            // records or retry log lines are written.
            var client = new SftpClient(host.ToString(), broadcastPort, this.sftpUserName, this.sftpPassword);

            if (this.ConnectSftp(client))
            {
                // 전송리스트 확인
                ArrayList remoteEntries = this.ListRemoteFiles(client, this.remoteDirectory);
                if (remoteEntries.Count == 0)
                {
                    result = StringTable.LookupString918();
                    this.DisconnectSftp(client);
                    return result;
                }

                // 전송
                bool anyFailed = false;
                foreach (object entry in remoteEntries)
                {
                    string[] parts = ((string)entry).Split('$');

                    string folderName = FindMappedValue(host.ToString()) + StringTable.LookupString1118() + host.ToString() + StringTable.LookupString1124();
                    string localFolder = this.OutputDirectory + StringTable.LookupString633() + folderName;
                    RetryUntilSuccess(localFolder);

                    System.Console.WriteLine(StringTable.LookupString1119() + localFolder);
                    string remoteFile = this.remoteDirectory + StringTable.LookupString1120() + parts[0];
                    string expectedSize = parts[1];

                    // The same first-attempt-then-retry pattern and the same anyFailed rule apply
                    // as in SyncRemoteDirectory.
                    if (!this.ExtractAndVerify(client, localFolder, remoteFile, expectedSize, folderName, parts[0]))
                    {
                        // 첫 시도 실패 시 재연결 후 다시 시도
                        if (!this.DownloadWithRetry(client, localFolder, remoteFile, expectedSize, folderName, parts[0]))
                        {
                            result = StringTable.LookupString369();
                            anyFailed = true;
                        }
                        else
                        {
                            result = StringTable.LookupString365();
                        }
                    }
                    else
                    {
                        result = StringTable.LookupString365();
                    }
                }
                if (anyFailed)
                {
                    result = StringTable.LookupString369();
                }
            }
            else
            {
                result = StringTable.LookupString367();
            }
            this.DisconnectSftp(client);
            return result;
        }

        // sftp(SSH) ver
        public bool DownloadWithRetry(SftpClient ba, string bb, string bc, string bd, string be, string bf)
        {
            bool bg = false;
            // bh is be followed by the LookupString824 suffix, the same suffix the archive methods
            // add to form the zip file name.
            string bh = be + StringTable.LookupString824();

            // 최대 3회 전송시도
            for (int bi = 0; bi < 3; bi++)
            {
                // Each attempt reconnects first and ignores the result of ConnectSftp. A dead
                // connection shows up as a failed ExtractAndVerify, which catches the exception
                // and returns false.
                this.ConnectSftp(ba);

                if (File.Exists(bh))
                {
                    File.Delete(bh);
                }
                // The loop stops at the first verified attempt. Counting the caller's first try, a
                // file is downloaded at most four times.
                bg = this.ExtractAndVerify(ba, bb, bc, bd, be, bf);

                if (bg)
                {
                    break;
                }
            }
            return bg;
        }

        public bool ArchiveRemoteFile(SftpClient ba, string bb, string bc, string bd, string be, string bf)
        {
            try
            {
                // A size that is not a number makes long.Parse throw. The catch below then logs
                // the error, shows it and returns false.
                long bg = long.Parse(bd);
                string bh = be + StringTable.LookupString824();
                string bi = bb + StringTable.LookupString1120() + bh;

                byte[] bj = new byte[81920];
                // SFTP 전송
                using (SftpFileStream bk = ba.OpenRead(bc))
                {
                    using (MemoryStream bl = new MemoryStream())
                    {
                        int bm;
                        while ((bm = bk.Read(bj, 0, bj.Length)) > 0)
                        {
                            bl.Write(bj, 0, bm);
                        }

                        // The byte count is checked against the expected size before any archive
                        // is written, so a short download leaves no archive behind.
                        if (bl.Length != bg)
                        {
                            return false;
                        }

                        // DotNetZip reads an added stream when Save runs, so the stream is rewound
                        // from its end to the start and stays open until Save finishes.
                        bl.Position = 0;

                        // A new ZipFile is saved over bi, so any archive already at that path is
                        // replaced with this single entry.
                        using (ZipFile bo = new ZipFile())
                        {
                            bo.Password = this.ConversionResult;
                            bo.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed;
                            bo.AddEntry(bf, bl);
                            bo.Save(bi);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex.Message);
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                return false;
            }
        }

        // 전송 및 파일처리
        public bool ExtractAndVerify(SftpClient ba, string bb, string bc, string bd, string be, string bf)
        {
            try
            {
                byte[] ay;
                byte[] buffer = new byte[81920];
                // SFTP
                using (SftpFileStream stream = ba.OpenRead(bc))
                {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        int n = 0;
                        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            ms.Write(buffer, 0, n);
                        }
                        // The whole remote file is held in memory as a byte array before anything
                        // is written locally.
                        ay = ms.ToArray();
                    }
                }

                string bi = be + StringTable.LookupString824();
                string bg = bb + StringTable.LookupString1120() + bi;

                // Local: every file of the host goes into the host's one archive, so an archive
                // already written is opened again rather than replaced.
                using (ZipFile zip = File.Exists(bg) ? ZipFile.Read(bg) : new ZipFile())
                {
                    // The password and compression level apply to the entry added below.
                    // UpdateEntry replaces an entry with the same name, so a retry does not add a
                    // duplicate.
                    zip.Password = this.ConversionResult;
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed;
                    zip.UpdateEntry(bf, ay);
                    zip.Save(bg);
                }

                string args0 = bg;
                string args1 = bb;
                string args3 = this.ConversionResult;
                // The archive is opened again and the entry is extracted next to it, overwriting
                // any earlier copy. The size is therefore checked on the file that has been
                // through the zip.
                using (ZipFile Zip = ZipFile.Read(args0))
                {
                    Zip.Password = args3;
                    Zip[bf].Extract(args1, ExtractExistingFileAction.OverwriteSilently);
                }

                string bk;
                FileInfo bj;
                long bl;
                bk = bb + StringTable.LookupString1120() + bf;
                bj = new FileInfo(bk);
                bl = bj.Length;

                // The extracted length is compared with the size from the remote listing, e.g.
                // VerifyFileSize("2048", "2048") for a 2048-byte file. The extracted copy is
                // deleted either way, so only the zip stays.
                Boolean copyResult = VerifyFileSize(bd, bl.ToString());
                System.IO.File.Delete(bk);

                // On a mismatch the entry stays in the archive and false is returned. A retry
                // through DownloadWithRetry then replaces that entry.
                return copyResult;
            }
            catch (Exception ex)
            {
                // Any exception, including a missing remote file or a wrong zip password, returns
                // false. Each failing attempt also shows its own message box.
                bool bh = false;
                this.LogError(ex.Message);
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                return bh;
            }
        }

        private void RestoreFileFromIndex(string ba, string bb)
        {
            // bb must contain an underscore; its first two parts are matched against fields 1 and
            // 2 of the index lines.
            string[] bc = bb.Split('_');
            List<string> bd = File.ReadAllLines(this.indexFilePath, Encoding.UTF8).ToList();

            for (int be = 0; be <= bd.Count - 1; be++)
            {
                string[] bf = bd[be].Split('$');
                // Only index lines with more than five '$'-separated fields are considered, and
                // the first match ends the search. If nothing matches, nothing is copied.
                if (bf.Length > 5 && bf[1] == bc[0] && bf[2] == bc[1])
                {
                    // Field 0 is parsed with DateTime.Parse under the current culture. Its
                    // formatted form is appended to LookupString1126 to name the target folder.
                    DateTime bg = DateTime.Parse(bf[0]);
                    string bh = bg.ToString(StringTable.LookupString1125());
                    string bi = StringTable.LookupString1126() + bh;
                    CopyFileToFolder(ba, bi);

                    return;
                }
            }
        }

        // 연결 Client 처리
        public void CloseFailedSocket(Socket ba)
        {
            // 연결된 Client 리스트에서 삭제
            string bb = ba.RemoteEndPoint.ToString();
            // Removes the socket and closes it without writing a log line, unlike CloseSocket.
            this.clientSockets.Remove(ba);
            ba.Shutdown(SocketShutdown.Both);
            ba.Disconnect(false);
            ba.Close();

            // caption09 is written only when a session handler set isListening after a successful
            // download. The host is counted either way.
            if (isListening)
            {
                string bc = bb.Split(':')[0];
                this.SelectRowByAddress(bc);
                this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption09;
            }
            
            this.ResetSessionState();
            this.CompletedCount++;
        }

        public void FinishSession(Socket ba, string bb)
        {
            // Server의 파일전송정보에 결과 반영
            this.CloseSocket2(ba);

            // Both failure-close paths reset the session state before counting the host, so the
            // next host starts from a reset state.
            this.ResetSessionState();
            this.CompletedCount++;
            this.ShowResultStatus(bb);

            return;
        }

        // Client 파일전송결과(오류메시지) 출력
        public void ShowResultStatus(string ba)
        {
            // LookupString367 (connection failed) gets caption21, LookupString918 (empty remote
            // list) gets caption23, and any other code gets caption18.
            if (ba == StringTable.LookupString367())
            {
                this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption21;
                return;
            }

            if (ba == StringTable.LookupString918())
            {
                this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption23;
                return;
            }


            this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption18;
        }

        // 실시간 파일전송
        public void RunThreadedTransfer(object ba)
        {
            string bb = ba.ToString();
            this.CurrentSessionId = Recorder.ResolveCategory(bb);
            // bc is the index of the next host to start; it moves forward only when a pending flag
            // is taken.
            int bc = 0;

            do
            {
                // One host is started each time hasPendingItem is seen true, and the flag is
                // cleared at once. Between checks the loop does not sleep.
                if (this.hasPendingItem)
                {
                    this.hasPendingItem = false;
                    this.CurrentItemName = this.hostList[bc];
                    this.AppendLog(this.CurrentItemName + StartFlagSuffix);

                    // Each host gets its own thread with the code as argument. Unlike
                    // TransferFiles, no password is appended to it.
                    Thread bf = new Thread(this.ConnectToServer);
                    bf.Start(bb);

                    // Broadcast-Group/Client별 전송이력 Insert
                    this.LastRunTimestamp = DateTime.Now.ToString(StringTable.LookupString355());
                    Recorder.AppendRecord(this.CurrentSessionId, this.PendingItemKeys[bc], this.hostList[bc], StringTable.LookupString356(), this.OperatorName, this.LastRunTimestamp);
                    this.AppendLog(this.CurrentItemName + DoneFlagSuffix);
                    
                    bc++;
                }
            } while (bc != this.hostList.Count);
        }

        private void OnBackupClick(object ba, EventArgs bb)
        {
            // Same flow as RunBackupCycle, but with the LookupString1002 code and no certificate
            // step. The folder picker must succeed before anything else runs.
            this.isBusy = false;

            this.RefreshFromStore();
            
            if (this.IsActive)
            {
                string bc = StringTable.LookupString1002();
                this.ApplyProfileByCode(bc);
                string bd = this.DetermineTransferMode();

                if (bd == StringTable.LookupString365())
                {
                    this.RunOnUiThread(bc);
                    this.DisableTransferControls();

                    Thread bg = new Thread(this.SyncSelectedRows);
                    bg.Start();
                    // The UI thread waits half a second after starting SyncSelectedRows before
                    // resetting the session. The two threads are not synchronised after that.
                    Thread.Sleep(500);

                    this.ResetSessionState();

                    // RunTransferLoop and FinishProcessing run on separate threads, so the click
                    // handler returns while the transfer continues.
                    Thread bf = new Thread(this.RunTransferLoop);
                    bf.Start(bc);

                    // FinishProcessing starts at the same time as the loop and does not wait for
                    // it here.
                    Thread be = new Thread(this.FinishProcessing);
                    be.Start();
                }
                else if (bd == StringTable.LookupString369())
                {
                    this.ShowMessage(caption10, StringTable.LookupString23());
                    this.EnableTransferControls();
                    this.IsActive = false;
                }
                else
                {
                    this.ShowMessage(caption28, StringTable.LookupString23());
                    this.EnableTransferControls();
                    this.IsActive = false;
                }
            }
        }
        public void RunTransferLoop(object ba)
        {
            string bb = ba.ToString();
            int bc = 0;
            while(true)
            {
                // Each host waits until hasPendingItem is set. The flag is cleared before the host
                // is started, so each setting of the flag starts exactly one host.
                if (this.hasPendingItem)
                {
                    this.hasPendingItem = false;
                    this.CurrentItemName = this.hostList[bc];
                    // SchemaName is set from the matching PendingItemKeys entry before the worker
                    // starts; RunThreadedTransfer does not set it.
                    this.SchemaName = this.PendingItemKeys[bc];
                    this.AppendLog(this.CurrentItemName + StartFlagSuffix);

                    Thread bf = new Thread(this.ConnectToServer);
                    bf.Start(bb);

                    // Broadcast-Group/Client별 전송이력 Insert
                    this.CurrentSessionId = Recorder.ResolveCategory(bb);
                    this.LastRunTimestamp = DateTime.Now.ToString(StringTable.LookupString355());
                    Recorder.AppendRecord(this.CurrentSessionId, this.PendingItemKeys[bc], this.hostList[bc], StringTable.LookupString356(), this.OperatorName, this.LastRunTimestamp);

                    this.AppendLog(this.CurrentItemName + DoneFlagSuffix);

                    bc++;
                }
                
                // The end check comes before the one-second sleep. An empty hostList ends the loop
                // at once, and three hosts end it right after the third start.
                if (bc == this.hostList.Count)
                    break;

                Thread.Sleep(1000);
            }
        }
        // 로그 동기화
        public void HandleAuthRequest(Socket ba)
        {
            // IsSimpleMode is cleared first, so ExportWorkbookIfNeeded exports nothing unless this
            // session succeeds.
            this.IsSimpleMode = false;
            string bb = StringTable.LookupString1127();
            this.SendMessage(ba, bb);

            string bc = ba.RemoteEndPoint.ToString().Split(':')[0];
            this.AppendLog(bc + connectedLogText);

            string bd = this.SyncFromServer(bc);
            if (bd == StringTable.LookupString365())
            {
                this.AppendLog(bc + disconnectedLogText);

                bb = StringTable.LookupString1128();
                this.SendMessage(ba, bb);

                this.isListening = true;
                // IsSimpleMode is set only after a successful sync and the second message. The
                // export it enables runs before this handler returns.
                this.IsSimpleMode = true;

                // RunBackgroundJob waits for the export thread to finish, so the export runs
                // before this handler returns.
                this.RunBackgroundJob(bc);
            }
            else
            {
                this.FinishWithStatus(ba, bd);
            }
        }

        public void FinishWithStatus(Socket ba, string bb)
        {
            // Server의 파일전송정보에 결과 반영
            this.CloseSocket2(ba);

            this.ResetSessionState();
            this.CompletedCount++;
            this.ShowStatusMessage(bb);

            return;
        }

        // Client 파일전송결과(오류메시지) 출력
        public void ShowStatusMessage(string ba)
        {
            if (ba == StringTable.LookupString367())
            {
                this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption21;
                return;
            }

            if (ba == StringTable.LookupString918())
            {
                // Same mapping as ShowResultStatus, except that an empty remote list shows
                // caption22 instead of caption23.
                this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption22;
                return;
            }


            this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption18;
        }

        public void RunBackgroundJob(string ba)
        {
            // The export runs on a new thread, but the loop below spins until that thread ends, so
            // the caller is blocked for the whole export.
            Thread bb = new Thread(this.ExportWorkbookIfNeeded);
            bb.Start(ba);
            while (bb.IsAlive) ;
        }

        public void CloseErroredSocket(Socket ba)
        {
            // 연결된 Client 리스트에서 삭제
            string bb = ba.RemoteEndPoint.ToString();
            // Same sequence as CloseFailedSocket: remove, shut down and close without a log line,
            // mark caption09 only when isListening is set, then reset and count.
            this.clientSockets.Remove(ba);
            ba.Shutdown(SocketShutdown.Both);
            ba.Disconnect(false);
            ba.Close();

            if (isListening)
            {
                string bc = bb.Split(':')[0];
                this.SelectRowByAddress(bc);
                this.ResultsGrid.Rows[this.selectedRowIndex].Cells[this.statusColumnIndex].Value = this.caption09;
            }

            this.ResetSessionState();
            this.CompletedCount++;
        }

        public void ExportWorkbookIfNeeded(object ba)         
        {
            string bb = ba.ToString();

            // The export runs only while IsSimpleMode is set, and clears it afterwards so it runs
            // once per successful session.
            if(this.IsSimpleMode)
            {
                this.SaveWorkbook(bb);
                this.SaveWorkbook2(bb);
                // BasePath is deleted only after both workbooks are written, because the summary
                // sheet builders read their JSON files from it.
                this.DeleteDirectory(this.BasePath);
                this.IsSimpleMode = false;
            }
        }

        private void SaveWorkbook2(string ba)
        {
            string bb = FindMappedValue(ba);
            // The file name is LookupString1129, the mapped value, the LookupString1118 separator,
            // the address and the LookupString632 suffix. FileMode.Create overwrites an existing
            // file of that name.
            string bc = StringTable.LookupString1129() + bb + StringTable.LookupString1118() + ba + StringTable.LookupString632();
            string be = Path.Combine(this.OutputDirectory, bc);

            IWorkbook bd = new XSSFWorkbook();
            // The sheets are added in this order: the sheet from BuildWorkbookTwo, then the one
            // from BuildWorkbookOne, then the summary.
            bd = this.BuildWorkbookTwo(bd);
            bd = this.BuildWorkbookOne(bd);
            bd = this.BuildSummarySheet(bd);

            using (System.IO.FileStream bf = new System.IO.FileStream(be, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                bd.Write(bf, false);
            }
        }

        private IWorkbook BuildSummarySheet(IWorkbook ba)
        {
            ISheet bb = ba.CreateSheet(StringTable.LookupString437());
            // Row 0 holds the primary headers, and data rows start at 1.
            IRow bc = bb.CreateRow(0);

            this.WriteHeaderCells(bc, ba, this.PrimaryHeaderRows);

            // Tag Mapping (Modbus - Ethernet)
            int bd = 1;
            string be = BasePath + StringTable.LookupString1130();
            // bd is the next row index. Each helper receives it and returns the new value. For
            // example, if AppendSimpleRows returns 5, the +2 below puts the next header at row 7
            // and the JSON rows start at 8.
            bd = this.AppendSimpleRows(bd, bb, be);
            bd += 2;

            bc = bb.CreateRow(bd);
            this.WriteHeaderCells(bc, ba, this.ExtraParameterRows);
            bd++;

            bd = this.AppendJsonRows(bd, bb, be);

            bc = bb.CreateRow(bd);
            this.WriteHeaderCells(bc, ba, this.headerNames);
            bd++;

            // Tag Mapping (Modbus - Serial)
            string bf = BasePath + StringTable.LookupString1131();
            string bg = BasePath + StringTable.LookupString1132();
            string bh = BasePath + StringTable.LookupString1133();
            // The arguments map to WriteModbusRows as follows: the LookupString1130 file is the
            // outer source, 1132 the second level, 1131 the third level and 1133 the lookup for
            // column 8.
            bd = this.WriteModbusRows(bd, bb, be, bg, bf, bh);

            return ba;
        }

        private int WriteModbusRows(int ba, ISheet bb, string bc, string bd, string be, string bf)
        {
            // One row is written for each third-level entry under each second-level entry under
            // each top-level key, and the returned value is the next free row.
            foreach (KeyValuePair<string, JToken> bh in JObject.Parse(File.ReadAllText(bc)))
            {
                string bi = bh.Key;

                foreach (KeyValuePair<string, JToken> bk in this.LoadDeviceObject(bd, bi))
                {
                    string bl = bk.Key;

                    foreach (KeyValuePair<string, JToken> bn in this.LoadDeviceObject(be, bl))
                    {
                        IRow bo = bb.CreateRow(ba);
                        string bp = bn.Key;
                        // The tag key must contain a '-' or bq[1] throws. Column 2 takes the part
                        // after the first dash, e.g. "D1-TAG" gives "TAG" and "a-b-c" gives "b".
                        string[] bq = bp.Split('-');

                        bo.CreateCell(0).SetCellValue((bk.Value[StringTable.LookupString440()]).ToString());
                        bo.CreateCell(1).SetCellValue((bn.Value[StringTable.LookupString452()]).ToString());
                        bo.CreateCell(2).SetCellValue(bq[1].ToString());

                        // The group number must parse as an integer, or Int32.Parse throws and the
                        // whole workbook export stops. converter turns it into the function text
                        // and group number for columns 3 and 4.
                        int br = Int32.Parse((bn.Value[StringTable.LookupString1134()]).ToString());
                        string bs = converter.ModbusGroupNumberToFunction(br);
                        bo.CreateCell(3).SetCellValue(bs);

                        int bt = converter.ModbusGroupNumberToFunctionGroup(br);
                        bo.CreateCell(4).SetCellValue(bt);

                        bo.CreateCell(5).SetCellValue(Convert.ToInt32(bn.Value[StringTable.LookupString516()]));
                        bo.CreateCell(6).SetCellValue((bn.Value[StringTable.LookupString517()]).ToString());
                        bo.CreateCell(7).SetCellValue((bn.Value[StringTable.LookupString518()]).ToString());

                        // Column 8 is filled from the entry in the fourth file whose key equals
                        // the tag key. If none matches, the cell is not created; if several match,
                        // the last one wins.
                        foreach (KeyValuePair<string, JToken> bv in this.LoadDeviceObject(bf, bl))
                        {
                            if (bp == bv.Key)
                            {
                                bo.CreateCell(8).SetCellValue((bv.Value[StringTable.LookupString1135()]).ToString());
                            }
                        }

                        ba++;
                    }
                }
            }

            return ba;
        }
    }
}
