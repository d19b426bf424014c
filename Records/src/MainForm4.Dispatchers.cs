using System;
using System.Net.Sockets;
using App.Strings;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System.Linq;

namespace Records
{
    public partial class MainForm4 : System.Windows.Forms.Form
    {
        #region CLOSE 클라이언트 접속 해제
        private void AuthenticateClient(string request, Socket socket, string reply, string extra = null)
        {
            // The request goes out first. The reply is sent and IsDataLoaded set only when
            // SyncRemoteFile returns the success value; any other status goes to
            // OnConnectionRejected.
            string endPoint = socket.RemoteEndPoint.ToString();
            AppendLog(endPoint + connectedLogText);
            SendMessage(socket, request);
            string host = endPoint.Split(':')[0];
            AppendLog(endPoint + DeviceSheetName);
            string status = SyncRemoteFile(host);
            if (status == StringTable.LookupString365())
            {
                SendMessage(socket, reply);
                IsDataLoaded = true;
            }
            else
            {
                OnConnectionRejected(socket, status);
            }
        }

        private void RunFileTransfer(object endPoint)
        {
            PartMatcher matcher = new PartMatcher();
            matcher.Prefix = endPoint.ToString().Split(':')[0];
            // Client records are "id$name$type$folder" and are looked up by the host part of the
            // endpoint.
            string record = clientRecords.Find(matcher.MatchesSecondPart);
            if (record != null)
            {
                string[] fields = record.Split('$');
                string clientId = fields[0];
                string clientName = fields[1];
                string clientType = fields[2];
                datedFolder = FileJournal.GetDatedFolder(fields[3]);
                // The start entry is written before checking the folder and the file record, so it
                // is logged even when no copy follows.
                Recorder.AppendRecord(CurrentSessionId, clientId, clientName, StringTable.LookupString356(), OperatorName, DateTime.Now.ToString(StringTable.LookupString355()));
                string fileRecord = clientFiles.Find(matcher.MatchesFirstPart);
                if (datedFolder == null || fileRecord == null)
                {
                    return;
                }
                // The file record's second '$' field is the source path to copy.
                string sourcePath = fileRecord.Split('$')[1];
                try
                {
                    RetryUntilSuccess(datedFolder);
                    CopyFileToFolder(sourcePath, datedFolder, true);
                }
                catch (Exception ex)
                {
                    LogError(StringTable.LookupString855() + ex.Message);
                    return;
                }
                string fileName = Path.GetFileName(sourcePath);
                Recorder.WriteTrimmedEntry(clientId, clientName, clientType, fileName, copyStatusText, fields[3]);
            }
        }
        #endregion

        #region RECEIVE 클라이언트 receive
        public void HandleIncomingConnection(Socket socket, string request = null, string reply = null)
        {
            // Waits 100 ms only once. It does not loop until the flag clears, and the flag is set
            // again either way, even when the socket check below returns early.
            if (ThrottleActive)
            {
                Thread.Sleep(100);
            }
            ThrottleActive = true;
            //수신 data 읽기
            if (socket == null || !socket.Connected)
            {
                return;
            }
            // The request is sent before the sync, and the reply is sent only after the sync
            // returns the success value.
            SendMessage(socket, request);
            string clientIP = socket.RemoteEndPoint.ToString().Split(':')[0];
            AppendLog(clientIP + connectedLogText);
            string knockValue = SyncWithServer(clientIP, request);
            if (knockValue == StringTable.LookupString365())
            {
                AppendLog(clientIP + acceptedLogText);
                SendMessage(socket, reply);
                isListening = true;
                Thread.Sleep(500);
            }
            else
            {
                FinishSession(socket, knockValue);
            }
        }

        /// <summary>
        /// 클라이언트 메시지 처리
        /// </summary>
        private void DispatchCommand2(Socket socket, string command, string argument)
        {
            ConnectionWorker worker = new ConnectionWorker();
            worker.Owner = this;
            worker.Socket = socket;
            bool finished = false;
            bool handled = false;
            // The endpoint is captured up front, because several handlers close the socket before
            // the finish log reads it. The socket must still be open when this method is entered.
            string endPoint = worker.Socket.RemoteEndPoint.ToString();

            // A command that is null or not 7 characters long leaves handled false, so the socket
            // is closed through CloseWithStatus.
            if (command != null)
            {
                int length = command.Length;
                //영문자, 숫자 한글자씩 7개
                if (length == 7)
                {
                    handled = true;
                    // The third character only picks the branch. Each branch then compares the
                    // whole string, and a mismatch resets handled so the socket is closed as
                    // unknown.
                    switch (command[2])
                    {
                        case '1':
                            if (command == StringTable.LookupString856())
                            {
                                IsDataLoaded = false;
                                AcceptConnection(worker.Socket);
                            }
                            else if (command == StringTable.LookupString857())
                            {
                                CloseSocket(worker.Socket);
                                finished = true;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case '2':
                            if (command == StringTable.LookupString858())
                            {
                                // The reply runs on a background thread so the dispatcher returns
                                // at once. IsBackground keeps the thread from holding the process
                                // open at exit.
                                new Thread(worker.SendInitial)
                                {
                                    IsBackground = true
                                }.Start();
                            }
                            else if (command == StringTable.LookupString859())
                            {
                                CloseFailedSocket(worker.Socket);
                                RunFileTransfer(endPoint);
                                finished = true;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case '7':
                            if (command == StringTable.LookupString860())
                            {
                                if (updateVersion == StringTable.LookupString880())
                                {
                                    new Thread(worker.SendFollowUp)
                                    {
                                        IsBackground = true
                                    }.Start();
                                }
                                else
                                {
                                    new Thread(worker.SendRetry)
                                    {
                                        IsBackground = true
                                    }.Start();
                                }
                            }
                            else if (command == StringTable.LookupString861())
                            {
                                CloseFailedSocket(worker.Socket);
                                RunFileTransfer(endPoint);
                                finished = true;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case '3':
                            if (command == StringTable.LookupString862())
                            {
                                HandleClientConnected(worker.Socket, StringTable.LookupString881(), StringTable.LookupString882());
                            }
                            else if (command == StringTable.LookupString863())
                            {
                                CloseClientConnection(worker.Socket);
                                finished = true;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case '4':
                            if (command == StringTable.LookupString361())
                            {
                                IsDataLoaded = false;
                                HandleIncomingClient(worker.Socket);
                            }
                            else if (command == StringTable.LookupString362())
                            {
                                CloseSocket(worker.Socket);
                                finished = true;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case '8':
                            if (command == StringTable.LookupString864())
                            {
                                HandleAuthRequest(worker.Socket);
                            }
                            else if (command == StringTable.LookupString865())
                            {
                                CloseErroredSocket(worker.Socket);
                                finished = true;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case 'B':
                            if (command == StringTable.LookupString866())
                            {
                                AppendLog(endPoint + connectedLogText);
                                MarkClientDisconnected(worker.Socket);
                                AppendLog(endPoint + acceptedLogText);
                                finished = true;
                            }
                            else if (command == StringTable.LookupString867())
                            {
                                AppendLog(endPoint + disconnectedLogText);
                                MarkClientClosed(worker.Socket);
                                finished = true;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case 'C':
                            if (command == StringTable.LookupString868())
                            {
                                AppendLog(endPoint + connectedLogText);
                                HandleConnection(worker.Socket, argument);
                            }
                            else if (command == StringTable.LookupString869())
                            {
                                AppendLog(endPoint + acceptedLogText);
                                CloseConnection(worker.Socket);
                                CompletedCount++;
                                hasPendingItem = true;
                                receivedMessages.Remove(currentMessage);
                            }
                            else if (command == StringTable.LookupString870())
                            {
                                // ShowEmptyAlert is raised only when a single host is in play, the
                                // same rule CloseWithStatus applies.
                                if (hostList.Count == 1)
                                {
                                    ShowEmptyAlert = true;
                                }
                                AppendLog(endPoint + disconnectedLogText);
                                finished = true;
                                CloseConnection(worker.Socket);
                                CompletedCount++;
                                hasPendingItem = true;
                                receivedMessages.Remove(currentMessage);
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case 'A':
                            if (command == StringTable.LookupString871())
                            {
                                AppendLog(endPoint + connectedLogText);
                                RegisterConnection(worker.Socket, argument, StringTable.LookupString883(), StringTable.LookupString884());
                            }
                            else if (command == StringTable.LookupString872())
                            {
                                AppendLog(endPoint + acceptedLogText);
                                DisconnectClients(worker.Socket, pendingRecords);
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case '9':
                            if (command == StringTable.LookupString873())
                            {
                                IsDataLoaded = false;
                                RequestAuthentication(worker.Socket);
                            }
                            else if (command == StringTable.LookupString874())
                            {
                                CloseSocket(worker.Socket);
                                finished = true;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case '0':
                            if (command == StringTable.LookupString875())
                            {
                                HandleClientDisconnect(worker.Socket);
                                finished = true;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case '5':
                            if (command == StringTable.LookupString876())
                            {
                                HandleHeartbeat(worker.Socket);
                            }
                            else if (command == StringTable.LookupString877())
                            {
                                // The socket is removed from clientSockets before it is closed, so
                                // later scans of the list never meet a disposed socket.
                                clientSockets.Remove(worker.Socket);
                                worker.Socket.Shutdown(SocketShutdown.Both);
                                worker.Socket.Disconnect(false);
                                worker.Socket.Close();
                                // The list passed here is always empty.
                                List<string> list = new List<string>();
                                DisconnectClients(fileSocket, list);
                                finished = true;
                                CompletedCount++;
                                fileTransferDone = true;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        case '6':
                            if (command == StringTable.LookupString878())
                            {
                                HandleListRequest(worker.Socket, argument);
                            }
                            else if (command == StringTable.LookupString879())
                            {
                                worker.Socket.Shutdown(SocketShutdown.Both);
                                worker.Socket.Disconnect(true);
                                worker.Socket.Close();
                                CompletedCount++;
                            }
                            else
                            {
                                handled = false;
                            }
                            break;
                        default:
                            handled = false;
                            break;
                    }
                }
            }

            // The device's answer to the version request of ResetForVersion: its item definition
            // ("name$key#value..."), which the update (J17) and the companion tool (J20) look up.
            if (command == StringTable.LookupString1081())
            {
                handled = true;
                itemDefinitions.Add(argument);
                dv.Add(argument);
                isUpdatePrepared = true;
                Fr = true;
                CloseSocket(worker.Socket);
            }
            if (!handled)
            {
                CloseWithStatus(command, worker.Socket);
            }
            if (finished)
            {
                // Only the host part is logged here. DispatchStatusCommand logs the full endpoint
                // including the port.
                string[] array = endPoint.Split(':');
                AppendLog(array[0] + finishPath);
            }
        }

        /// <summary>
        /// 클라이언트 명령어 처리
        ///</summary>
        private void DispatchStatusCommand(Socket socket, string command, string argument)
        {
            bool finished = false;
            bool handled = false;
            string endPoint = socket.RemoteEndPoint.ToString();
            //영문자, 숫자 한글자씩 7개
            if (command != null)
            {
                // Only lengths 7 and 9 are recognised. A length-7 command branches on its first
                // character and a length-9 command on its eighth. Any other length, or null, is
                // closed as unknown.
                switch (command.Length)
                {
                    case 7:
                        handled = true;
                        switch (command[0])
                        {
                            case 'E':
                                if (command == StringTable.LookupString886())
                                {
                                    AppendLog(endPoint + connectedLogText);
                                    ReplyToClient(socket, argument);
                                }
                                else if (command == StringTable.LookupString887())
                                {
                                    if (includeScaling)
                                    {
                                        AppendLog(endPoint + acceptedLogText);
                                        DisconnectClients(socket, Notifications);
                                        hasPendingItem = true;
                                    }
                                    else if (retryCount < 3)
                                    {
                                        socket.Shutdown(SocketShutdown.Both);
                                        socket.Disconnect(false);
                                        socket.Close();
                                        ConnectToServer(StringTable.LookupString901());
                                        // includeScaling is read again after the reconnect
                                        // attempt. If it is now set, the pending item is released
                                        // and the counter is reset; otherwise the counter grows.
                                        if (includeScaling)
                                        {
                                            hasPendingItem = true;
                                            retryCount = 0;
                                            includeScaling = false;
                                        }
                                        else
                                        {
                                            retryCount++;
                                        }
                                    }
                                    else
                                    {
                                        AppendLog(endPoint + disconnectedLogText);
                                        socket.Shutdown(SocketShutdown.Both);
                                        socket.Disconnect(false);
                                        socket.Close();
                                        includeScaling = false;
                                        hasPendingItem = true;
                                        retryCount = 0;
                                    }
                                }
                                else
                                {
                                    handled = false;
                                }
                                break;
                            case 'H':
                                if (command == StringTable.LookupString888())
                                {
                                    IsDataLoaded = false;
                                    HandleClientConnectionLogged(StringTable.LookupString902(), socket, StringTable.LookupString903(), StringTable.LookupString72(), null);
                                }
                                else if (command == StringTable.LookupString889())
                                {
                                    CloseSocket(socket);
                                    DeleteFile(OutputDirectory);
                                    hasPendingItem = true;
                                    finished = true;
                                }
                                else
                                {
                                    handled = false;
                                }
                                break;
                            case 'U':
                                if (command == StringTable.LookupString890())
                                {
                                    IsDataLoaded = false;
                                    HandleClientConnectionLogged(StringTable.LookupString904(), socket, StringTable.LookupString905(), StringTable.LookupString79(), argument);
                                }
                                else if (command == StringTable.LookupString891())
                                {
                                    CloseSocket(socket);
                                    DeleteFile(OutputDirectory);
                                    hasPendingItem = true;
                                    finished = true;
                                }
                                else if (command == StringTable.LookupString892())
                                {
                                    IsDataLoaded = false;
                                    HandleClientConnectionLogged(StringTable.LookupString906(), socket, StringTable.LookupString907(), StringTable.LookupString80(), null);
                                }
                                else if (command == StringTable.LookupString893())
                                {
                                    CloseSocket(socket);
                                    DeleteFile(OutputDirectory);
                                    hasPendingItem = true;
                                    finished = true;
                                }
                                else
                                {
                                    handled = false;
                                }
                                break;
                            case 'M':
                                if (command == StringTable.LookupString894())
                                {
                                    IsDataLoaded = false;
                                    HandleClientConnectionLogged(StringTable.LookupString908(), socket, StringTable.LookupString909(), StringTable.LookupString81(), null);
                                }
                                else if (command == StringTable.LookupString895())
                                {
                                    CloseSocket(socket);
                                    DeleteFile(OutputDirectory);
                                    hasPendingItem = true;
                                    finished = true;
                                }
                                else if (command == StringTable.LookupString896())
                                {
                                    IsDataLoaded = false;
                                    HandleClientConnectionLogged(StringTable.LookupString910(), socket, StringTable.LookupString911(), StringTable.LookupString82(), null);
                                }
                                else if (command == StringTable.LookupString897())
                                {
                                    CloseSocket(socket);
                                    DeleteFile(OutputDirectory);
                                    hasPendingItem = true;
                                    finished = true;
                                }
                                else
                                {
                                    handled = false;
                                }
                                break;
                            default:
                                handled = false;
                                break;
                        }
                        break;
                    case 9:
                        handled = true;
                        switch (command[7])
                        {
                            case '1':
                                if (command == StringTable.LookupString898())
                                {
                                    ProcessUpdateRequest(StringTable.LookupString912(), socket, StringTable.LookupString913(), StringTable.LookupString77());
                                }
                                else
                                {
                                    handled = false;
                                }
                                break;
                            case '2':
                                if (command == StringTable.LookupString899())
                                {
                                    CloseSocket(socket);
                                    DeleteFile(OutputDirectory);
                                    hasPendingItem = true;
                                    finished = true;
                                }
                                else
                                {
                                    handled = false;
                                }
                                break;
                            case '3':
                                if (command == StringTable.LookupString900())
                                {
                                    CloseWithResult(socket, StringTable.LookupString77());
                                    hasPendingItem = true;
                                    finished = true;
                                }
                                else
                                {
                                    handled = false;
                                }
                                break;
                            default:
                                handled = false;
                                break;
                        }
                        break;
                }
            }

            if (!handled)
            {
                CloseWithStatus(command, socket);
            }
            if (finished)
            {
                // The full endpoint, including the port, is logged here.
                AppendLog(endPoint + finishPath);
            }
        }
        #endregion

        #region COMPARE 클라이언트 compare
        private void ProcessUpdateRequest(string request, Socket socket, string reply, string command, string extra = null)
        {
            string endPoint = socket.RemoteEndPoint.ToString();
            AppendLog(endPoint + connectedLogText);
            string status = StringTable.LookupString23();
            // When no new certificates were chosen (OnVerifyClick's prompt, Fx), status is set to
            // the success value, so the reply is always sent and no remote sync happens.
            if (Fx)
            {
                ProcessCommand(command, currentItemName, currentItemKind, CurrentItemName, currentItemPath, extra);
                Thread.Sleep(10);
                SendMessage(socket, request);
                string host = endPoint.Split(':')[0];
                AppendLog(endPoint + DeviceSheetName);
                status = SyncRemoteFile(host);
            }
            else
            {
                status = StringTable.LookupString365();
            }
            if (status == StringTable.LookupString365())
            {
                SendMessage(socket, reply);
                IsDataLoaded = true;
            }
            else
            {
                // Under this host mode the rejection message is not sent, but the output cleanup
                // and the pending flag still apply.
                if (hostMode != StringTable.LookupString629())
                {
                    OnConnectionRejected(socket, status);
                }
                DeleteFile(OutputDirectory);
                hasPendingItem = true;
            }
            // LastMessage records the status on both success and failure.
            LastMessage = status;
        }
        #endregion

        #region SERVER LOG 클라이언트 server log 읽기
        public void HandleListRequest(Socket socket, string message)
        {
            string[] array = socket.RemoteEndPoint.ToString().Split(':');
            List<string> list = FindMatchingEntries(message, array[0]);
            if (list.Count() > 0)
            {
                InvokeOnUi(() => AddOrUpdateDevice(list));
            }
            SendMessage(socket, StringTable.LookupString914());
        }
        #endregion

        #region SERVER LOG 클라이언트 server log 자료 읽기
        public List<string> FindMatchingEntries(string message, string host)
        {
            List<string> list = new List<string>();
            string[] array = message.Split('$');
            string text = StringTable.LookupString23();
            // Entries are "host$tick". If several entries share the host, the last one wins,
            // because the loop does not stop at the first match.
            foreach (string item in clientTicks)
            {
                string[] array2 = item.Split('$');
                if (array2[0] == host)
                {
                    text = array2[1];
                }
            }

            // Only a first field containing one of these four markers produces output. Any other
            // message returns an empty list, and the caller then skips the report but still
            // replies.
            if (array[0].IndexOf(StringTable.LookupString388()) >= 0 || array[0].IndexOf(StringTable.LookupString392()) >= 0 || array[0].IndexOf(StringTable.LookupString396()) >= 0 || array[0].IndexOf(StringTable.LookupString400()) >= 0)
            {
                int value = int.Parse(text);
                // The subtraction is done in int and then widened, so it still gives the elapsed
                // milliseconds after TickCount wraps, as long as the real gap is under about 24.9
                // days. Example: stored 1000000, now 1003500, elapsed 3500. Across the wrap,
                // stored 2147483000 and now -2147483000 give 1296.
                long value2 = Environment.TickCount - value;
                string[] array3 = array;
                foreach (string item2 in array3)
                {
                    list.Add(item2);
                }

                // The output is every '$' field of the message, then the host, then the elapsed
                // milliseconds, in that order.
                list.Add(host);
                list.Add(value2.ToString());
            }

            return list;
        }
        #endregion

        #region KICKOFF 클라이언트 연결 종료
        public void HandleHeartbeat(Socket socket)
        {
            string message = StringTable.LookupString915();
            SendMessage(socket, message);
            _ = socket.RemoteEndPoint.ToString().Split(':')[0];
            Thread.Sleep(10);
            string status = StringTable.LookupString365();
            if (status == StringTable.LookupString365())
            {
                message = StringTable.LookupString916();
                SendMessage(socket, message);
                isListening = true;
            }
            else
            {
                CloseSocket2(socket);
                ResetSessionState();
                CompletedCount++;
                kickedOff = true;
            }
        }
        #endregion

        #region FTP 파일목록 읽기
        public string SyncRemoteFiles(string host)
        {
            // Both collections are cleared before listing, and the branch below reads their
            // counts. A non-empty directory list takes precedence over the file queue. If both are
            // empty, the initial result is returned.
            remoteFileQueue.Clear();
            remoteDirectories.Clear();
            string result = StringTable.LookupString369();
            SftpClient ftpClient = new SftpClient(host, broadcastPort, sftpUserName, sftpPassword);
            bool ftpConnect = ConnectSftp(ftpClient);
            if (ftpConnect)
            {
                if (ListRemoteFiles2(ftpClient, remoteDirectory) != StringTable.LookupString12())
                {
                    FindMappedValue(CurrentItemName);
                    string localDirectoryPath = StringTable.LookupString917();
                    RetryUntilSuccess(localDirectoryPath);
                    if (remoteDirectories.Count > 0)
                    {
                        result = DownloadDirectoryTree(host, ftpClient, localDirectoryPath, remoteDirectory);
                    }
                    else if (remoteFileQueue.Count > 0)
                    {
                        result = DownloadQueue(host, ftpClient, localDirectoryPath, remoteDirectory);
                    }
                }
                else
                {
                    result = StringTable.LookupString918();
                }
            }
            else
            {
                result = StringTable.LookupString367();
            }
            // The client is disconnected on every path, including a failed connect.
            DisconnectSftp(ftpClient);
            return result;
        }
        #endregion

        #region KICKOF 클라이언트 연결 종료
        private void DisconnectClients(Socket socket, List<string> entries)
        {
            // The endpoint text is captured before the socket is closed, because RemoteEndPoint
            // cannot be read from a closed socket.
            string text = socket.RemoteEndPoint.ToString();
            clientSockets.Remove(socket);
            socket.Shutdown(SocketShutdown.Both);
            socket.Disconnect(false);
            socket.Close();
            // The inner scan runs once for each entry, so a match on the host can select the same
            // grid row once per entry. The continue does not end the scan early.
            foreach (string item in entries)
            {
                string host = ExtractHost(text);
                bool flag = false;
                foreach (string item2 in entries)
                {
                    if (item2.IndexOf(host) >= 0)
                    {
                        flag = true;
                        continue;
                    }
                }

                if (flag)
                {
                    SelectRowByAddress(host);
                }
                else if (item.IndexOf(text) > 0)
                {
                    string index = text.Split(':')[0];
                    SelectRowByAddress(index);
                }
            }
            // The counter is advanced even when entries is empty and no row was selected.
            CompletedCount++;
        }
        #endregion

        #region UPDATE SERVER 버튼 강제력 설정 메시지 토크나이저
        private string ConvertJsonSummary(string json)
        {
            Dictionary<string, string> obj = new Dictionary<string, string>
            {
                { StringTable.LookupString919(), StringTable.LookupString72() },
                { StringTable.LookupString920(), StringTable.LookupString73() },
                { StringTable.LookupString921(), StringTable.LookupString74() },
                { StringTable.LookupString922(), StringTable.LookupString75() },
                { StringTable.LookupString923(), StringTable.LookupString76() },
                { StringTable.LookupString924(), StringTable.LookupString925() },
                { StringTable.LookupString926(), StringTable.LookupString77() }
            };
            string text = StringTable.LookupString23();
            foreach (KeyValuePair<string, Newtonsoft.Json.Linq.JToken> item in Newtonsoft.Json.Linq.JObject.Parse(json))
            {
                string key = item.Key;
                // Each JSON property must hold an array of at least three integers. Otherwise the
                // cast or the indexing throws, even for keys that are not in the map, because the
                // cast happens before the lookup.
                Newtonsoft.Json.Linq.JArray source = (Newtonsoft.Json.Linq.JArray)item.Value;
                int num = (int)source[0];
                int num2 = (int)source[1];
                int num3 = (int)source[2];
                // Keys missing from the map are skipped. The output follows the order of the
                // properties in the JSON.
                if (obj.TryGetValue(key, out string value))
                {
                    string text2 = value + StringTable.LookupString927();
                    // A flag of 1 adds the second and third numbers, for example [1, 5, 20] shows
                    // 5 and 20. Any other flag adds a fixed text instead.
                    if (num == 1)
                    {
                        text2 = text2 + StringTable.LookupString928() + num2.ToString() + StringTable.LookupString95();
                        text2 = text2 + string.Format(StringTable.LookupString929(), num3);
                    }
                    else
                    {
                        text2 += StringTable.LookupString85();
                    }
                    text = text + text2 + StringTable.LookupString71();
                }
            }
            return text;
        }
        #endregion

        #region DELETE 파일 삭제
        private void CleanTempDirectory()
        {
            string text = StringTable.LookupString930();
            if (Directory.Exists(text))
            {
                DeleteDirectory(text);
            }
        }
        #endregion

        #region DELETE 파일 삭제
        private void DeleteLocalFile(string fileName)
        {
            // The file name is resolved against the application's base directory, not the current
            // working directory.
            string text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            try
            {
                if (File.Exists(text))
                {
                    // Attributes are reset first because File.Delete throws
                    // UnauthorizedAccessException on a read-only file.
                    File.SetAttributes(text, FileAttributes.Normal);
                    File.Delete(text);
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
            }
        }
        #endregion

        #region CONNECT 클라이언트 연결
        public void RequestAuthentication(Socket socket)
        {
            // Blocks the calling thread for 5 seconds before the request is sent.
            Thread.Sleep(5000);
            string message = StringTable.LookupString931();
            SendMessage(socket, message);
            string[] array = socket.RemoteEndPoint.ToString().Split(':');
            AppendLog(array[0] + connectedLogText);
            string status = SyncRemoteFile(array[0]);
            if (status == StringTable.LookupString365())
            {
                AppendLog(array[0] + DeviceSheetName);
                // The socket is added to connectedSockets only when the sync succeeds.
                connectedSockets.Add(socket);
                message = StringTable.LookupString932();
                SendMessage(socket, message);
                IsDataLoaded = true;
                Thread.Sleep(500);
            }
            else
            {
                OnConnectionRejected(socket, status);
            }
        }
        #endregion

        #region EXCEPT 에러 메시지 표시영역 초기화
        public void HandleClientDisconnect(Socket socket)
        {
            exceptionRaised = true;
            Thread.Sleep(100);
            isListening = false;
            IsDataLoaded = false;
            hasPendingItem = true;
            CompletedCount++;
            Thread.Sleep(100);
            lastError = StringTable.LookupString875();
            // The endpoint is read before the socket is closed. The row is selected by host before
            // its status cell is written.
            string text = socket.RemoteEndPoint.ToString();
            socket.Shutdown(SocketShutdown.Both);
            socket.Disconnect(false);
            socket.Close();
            string index = text.Split(':')[0];
            SelectRowByAddress(index);
            ResultsGrid.Rows[currentRowIndex].Cells[statusColumnIndex].Value = caption33;
        }
        #endregion

        #region EXCEPT 클라이언트 exit 설비 표시창 출력
        public void CloseWithStatus(string status, Socket socket)
        {
            if (hostList.Count == 1)
            {
                ShowEmptyAlert = true;
            }
            // The endpoint is read before Shutdown and Close for the same reason, and the later
            // finish log still uses it.
            string endPoint = socket.RemoteEndPoint.ToString();
            socket.Shutdown(SocketShutdown.Both);
            socket.Disconnect(false);
            socket.Close();
            AppendLog(endPoint + disconnectedLogText);
            // Each status group selects the device row first, and only then writes the status cell
            // through currentRowIndex. If the order is swapped, the caption lands on whichever row
            // was selected before. A status that matches no group changes no row, but the cleanup,
            // counter and finish log below still run.
            if (status == StringTable.LookupString933() || status == StringTable.LookupString934() || status == StringTable.LookupString935() || status == StringTable.LookupString374() || status == StringTable.LookupString936() || status == StringTable.LookupString937() || status == StringTable.LookupString938() || status == StringTable.LookupString939() || status == StringTable.LookupString940() || status == StringTable.LookupString941() || status == StringTable.LookupString942() || status == StringTable.LookupString943() || status == StringTable.LookupString944() || status == StringTable.LookupString945() || status == StringTable.LookupString946())
            {
                string index = endPoint.Split(':')[0];
                SelectRowByAddress(index);
                if (status == StringTable.LookupString935())
                {
                    ResultsGrid.Rows[currentRowIndex].Cells[statusColumnIndex].Value = caption24;
                }
                else
                {
                    ResultsGrid.Rows[currentRowIndex].Cells[statusColumnIndex].Value = caption17;
                }
                isListening = false;
                hasPendingItem = true;
            }
            else if (status == StringTable.LookupString947() || status == StringTable.LookupString375() || status == StringTable.LookupString948() || status == StringTable.LookupString949() || status == StringTable.LookupString950() || status == StringTable.LookupString951() || status == StringTable.LookupString952() || status == StringTable.LookupString953() || status == StringTable.LookupString954() || status == StringTable.LookupString955())
            {
                string index2 = endPoint.Split(':')[0];
                SelectRowByAddress(index2);
                ResultsGrid.Rows[currentRowIndex].Cells[statusColumnIndex].Value = caption25;
                IsDataLoaded = false;
            }
            else if (status == StringTable.LookupString956() || status == StringTable.LookupString376() || status == StringTable.LookupString957() || status == StringTable.LookupString958() || status == StringTable.LookupString959() || status == StringTable.LookupString960() || status == StringTable.LookupString961() || status == StringTable.LookupString962() || status == StringTable.LookupString963() || status == StringTable.LookupString964() || status == StringTable.LookupString965())
            {
                string index3 = endPoint.Split(':')[0];
                SelectRowByAddress(index3);
                ResultsGrid.Rows[currentRowIndex].Cells[statusColumnIndex].Value = caption26;
                IsDataLoaded = false;
            }
            else if (status == StringTable.LookupString966() || status == StringTable.LookupString967() || status == StringTable.LookupString377() || status == StringTable.LookupString968() || status == StringTable.LookupString969() || status == StringTable.LookupString970() || status == StringTable.LookupString969() || status == StringTable.LookupString971() || status == StringTable.LookupString972() || status == StringTable.LookupString973() || status == StringTable.LookupString974() || status == StringTable.LookupString975() || status == StringTable.LookupString976() || status == StringTable.LookupString977() || status == StringTable.LookupString978() || status == StringTable.LookupString979() || status == StringTable.LookupString980() || status == StringTable.LookupString981())
            {
                string index4 = endPoint.Split(':')[0];
                SelectRowByAddress(index4);
                ResultsGrid.Rows[currentRowIndex].Cells[statusColumnIndex].Value = errorCaption;
                IsDataLoaded = false;
            }
            else if (status == StringTable.LookupString982())
            {
                string index5 = endPoint.Split(':')[0];
                SelectRowByAddress(index5);
                ShowMessage(errorMessageText, StringTable.LookupString23());
                IsDataLoaded = false;
            }
            else if (status == StringTable.LookupString983())
            {
                string index6 = endPoint.Split(':')[0];
                SelectRowByAddress(index6);
                ResultsGrid.Rows[currentRowIndex].Cells[statusColumnIndex].Value = otherErrorCaption;
                IsDataLoaded = false;
            }
            else if (status == StringTable.LookupString984())
            {
                string index7 = endPoint.Split(':')[0];
                SelectRowByAddress(index7);
                IsDataLoaded = false;
            }
            HandleCleanupCommand(status);
            CompletedCount++;
            LastStatus = StringTable.LookupString985();
            hasPendingItem = true;
            AppendLog(endPoint + finishPath);
        }

        private void HandleCleanupCommand(string status)
        {
            // This method matches by substring, while the groups above use exact equality. A null
            // status matches nothing and cleans nothing.
            if (status == null)
            {
                return;
            }
            if (status.IndexOf(StringTable.LookupString592()) >= 0 || status.IndexOf(StringTable.LookupString594()) >= 0 || status.IndexOf(StringTable.LookupString596()) >= 0 || status.IndexOf(StringTable.LookupString598()) >= 0 || status.IndexOf(StringTable.LookupString600()) >= 0)
            {
                DeleteFile(OutputDirectory);
            }
            else if (status.IndexOf(StringTable.LookupString986()) >= 0)
            {
                CleanTempDirectory();
            }
        }
        #endregion

        #region FTP 파일 접속 초기화
        public bool ConnectSftp(SftpClient sftpClient)
        {
            bool result;
            try
            {
                // Connect is skipped for a client that is already connected. Any exception is
                // logged and reported as false instead of being thrown.
                if (!sftpClient.IsConnected)
                {
                    sftpClient.Connect();
                }
                result = true;
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                result = false;
            }
            return result;
        }
        #endregion

        #region FTP 파일 닫기
        public void DisconnectSftp(SftpClient sftpClient)
        {
            try
            {
                if (sftpClient != null && sftpClient.IsConnected)
                {
                    sftpClient.Disconnect();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
            }
        }
        #endregion

        #region FTP 파일 업로드
        /// <summary>
        /// 파일을 서버에 업로드 합니다.
        /// </summary>
        /// <param name="localPath">파일경로</param>
        /// <param name="remoteDirectory">저장할 경로</param>
        public bool UploadFileAndVerify(SftpClient sftpClient, string localPath, string remoteDirectory)
        {
            bool result = false;
            try
            {
                string text = Path.GetFileName(localPath);
                using (Stream input = File.OpenRead(localPath))
                {
                    FileInfo fileInfo = new FileInfo(localPath);
                    long value = fileInfo.Length;
                    // The remote path is plain concatenation, so remoteDirectory must end with a
                    // path separator.
                    sftpClient.UploadFile(input, remoteDirectory + Path.GetFileName(localPath));
                    ArrayList arrayList = ListRemoteFiles(sftpClient, remoteDirectory);
                    // The upload counts as verified only if the listing shows an entry with the
                    // same name and the same size as the local file. If the file is not in the
                    // listing, the result stays false.
                    foreach (object item in arrayList)
                    {
                        string[] array = item.ToString().Split('$');
                        if (text == array[0])
                        {
                            result = VerifyFileSize(array[1], value.ToString());
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                return result;
            }
        }
        #endregion

        #region FTP 그룹명(within one ) 파일 목록 읽기
        /// <summary>
        /// 그룹명(within one기준) 파일 목록 읽기
        /// </summary>
        /// <param name="remoteDirectory">파일목록 읽을 주소</param>
        public ArrayList ListRemoteFiles(SftpClient sftpClient, string remoteDirectory)
        {
            try
            {
                IEnumerable<SftpFile> enumerable = sftpClient.ListDirectory(remoteDirectory);
                ArrayList arrayList = new ArrayList();
                foreach (SftpFile item in enumerable)
                {
                    string text = item.Name;
                    bool isDirectory = item.IsDirectory;
                    // Directories, names without a '.', and the two names compared here are left
                    // out. A file with no extension can therefore never be matched by an upload
                    // check.
                    if (text != StringTable.LookupString371() && text != StringTable.LookupString372())
                    {
                        long length = item.Length;
                        string[] array = text.Split('.');
                        if (array.Length != 1 && !isDirectory)
                        {
                            // Callers split these entries on '$' and read [0] as the name and [1]
                            // as the size. A name that contains '$' would therefore be read
                            // incorrectly.
                            string value = text + StringTable.LookupString71() + length;
                            arrayList.Add(value);
                        }
                    }
                }
                return arrayList;
            }
            catch (Exception ex)
            {
                // The error is logged, then rethrown as a new Exception whose message includes the
                // original exception text.
                LogError(ex.Message);
                string message = StringTable.LookupString373() + ex;
                throw new Exception(string.Format(message));
            }
        }
        #endregion

        public bool VerifyFileSize(string actualSize, string expectedSize)
        {
            bool result = false;
            try
            {
                // Both sizes must parse as long, otherwise the wrapped exception is thrown.
                // Equality does not depend on argument order.
                long num = long.Parse(expectedSize);
                if (long.Parse(actualSize) == num)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                string message = StringTable.LookupString370() + ex;
                throw new Exception(string.Format(message));
            }
            return result;
        }

        #region FTP 컴퓨터의 path에 파일 다운로드
        /// <summary>
        /// 컴퓨터의 path에 파일 다운로드
        /// </summary>
        /// <param name="localPath">파일 저장할 주소</param>
        /// <param name="remoteFileName">파일이름</param>
        /// <param name="expectedSize">파일 크기</param>
        public bool DownloadFileAndVerify(SftpClient sftpClient, string localPath, string remoteFileName, string expectedSize)
        {
            bool result = false;
            try
            {
                // File.Create overwrites any existing file. The stream is closed before FileInfo
                // reads the length, so the size check sees every written byte.
                using (FileStream os = File.Create(localPath))
                {
                    sftpClient.DownloadFile(remoteFileName, os);
                }
                FileInfo fileInfo = new FileInfo(localPath);
                long value = fileInfo.Length;
                result = VerifyFileSize(expectedSize, value.ToString());
                return result;
            }
            catch (Exception ex)
            {
                // On failure, a partially written local file is left in place and the error is
                // shown to the user.
                result = false;
                LogError(ex.Message);
                ShowMessage(ex.Message, StringTable.LookupString23());
                return result;
            }
        }
        #endregion

        #region DIRECTORY 폴더 확인 및 생성
        public bool EnsureDirectoryExists(string directory)
        {
            bool result = false;
            string path = directory.ToString();
            if (Directory.Exists(path))
            {
                result = true;
            }
            else
            {
                // CreateDirectory throws on failure rather than returning, so this method only
                // ever returns true.
                Directory.CreateDirectory(path);
                result = true;
            }
            return result;
        }
        #endregion

        #region SET FTP CONNECT INFO 변수 초기화
        private void ApplyConnectionProfile(string profileName)
        {
            (string, string, string) tuple;
            // An unknown profile throws before any field is assigned, so the user, password and
            // directory keep their previous values.
            if (!connectionProfiles.TryGetValue(profileName, out tuple))
            {
                throw new ArgumentException(StringTable.LookupString358() + profileName);
            }
            // Item1 and Item2 are stored encrypted and Item3 is the remote directory, used as is.
            sftpUserName = AesCrypto.Decrypt(tuple.Item1);
            sftpPassword = AesCrypto.Decrypt(tuple.Item2);
            remoteDirectory = tuple.Item3;
            // The device's tree is read back (J8, J9) from the same folder.
            remoteRootPath = tuple.Item3;
        }
        #endregion

        #region DECODE token
        private static string DecodeShifted(string input, int shift)
        {
            StringBuilder obj = new StringBuilder();
            string text = input;
            for (int i = 0; i < text.Length; i++)
            {
                char value = (char)(text[i] - shift);
                obj.Append(value);
            }
            return obj.ToString();
        }
        #endregion

        #region TOKEN
        /// <summary>
        /// Only the uppercase letters A to Z take part, so lowercase letters, digits and symbols in
        /// the key contribute nothing to the result.
        /// </summary>
        private int ComputeKeyIndex(string key, int num)
        {
            int c = '\0';
            List<string> list = new List<string>();
            for (char c2 = 'A'; c2 <= 'Z'; c2 = (char)(c2 + 1))
            {
                list.Add(c2.ToString());
            }
            c = ComputeIndexWeight(list, key, num);
            return c;
        }

        /// <summary>
        /// Scores a key against the list of letters. With more than one character, the first
        /// matched letter adds its 1-based position and each later letter adds its 0-based
        /// position. The total is then integer-divided by (key length + num) * 2. Example: "ZZ"
        /// with num 0 gives 26 + 25 = 51, and 51 / 4 = 12. A single character gives its 1-based
        /// position divided by (1 + num) * 3, so "Z" with num 0 gives 26 / 3 = 8. Characters not in
        /// the list add nothing.
        /// </summary>
        private int ComputeIndexWeight(List<string> list, string key, int num)
        {
            string text = key;
            int result = 0;
            char[] array = text.ToCharArray();
            // An empty key also takes this branch and adds nothing. With num 0 the divisor is then
            // zero and the division throws DivideByZeroException, so (key length + num) must stay
            // nonzero.
            if (array.Length != 1)
            {
                char[] array2 = array;
                foreach (char c in array2)
                {
                    for (int j = 0; j < list.Count(); j++)
                    {
                        // Until a letter has matched, result is 0 and the match sets j + 1. After
                        // that, matches add j, so the first letter always counts one more than the
                        // same letter later on. If the first character is not an uppercase letter,
                        // the next letter that does match is the one that gets j + 1.
                        if (result == 0)
                        {
                            if (list[j] == c.ToString())
                            {
                                result = j + 1;
                            }
                            continue;
                        }

                        if (list[j] == c.ToString())
                        {
                            result = j + result;
                        }
                        continue;
                    }
                }
                result /= (array.Length + num) * 2;
            }
            else
            {
                for (int k = 0; k < list.Count(); k++)
                {
                    if (list[k] == text)
                    {
                        result = k + 1;
                        result /= (array.Length + num) * 3;
                        break;
                    }
                    continue;
                }
            }
            return result;
        }
        #endregion
    }
}
