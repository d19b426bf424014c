using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using App.Strings;

namespace Records
{
    // Command channel to the gateways: one TCP connection per job and host, whose replies go to
    // the dispatchers DispatchCommand2 and DispatchStatusCommand.
    public partial class MainForm4
    {
        /// <summary>
        /// TCP port of the gateway's command channel. The code names none, so it is fixed here.
        /// </summary>
        public const int CommandPort = 1083;

        /// <summary>
        /// How long the channel waits for the next reply. The SFTP step of a worker thread runs
        /// while the channel waits, so this is longer than the 10 s of ReceiveMessage.
        /// </summary>
        private const int ReplyWaitMicroseconds = 600 * 1000 * 1000;

        /// <summary>
        /// Connects to CurrentItemName, which the caller sets just before it starts this, sends the
        /// payload ("job code, separator, key") and hands each reply to the dispatcher of the job,
        /// until a handler closes the socket. A failed connect counts the host as completed.
        /// </summary>
        public void ConnectToServer(object payload)
        {
            string host = CurrentItemName;
            string request = payload.ToString();
            string code = request.Split(new string[] { StringTable.LookupString71() }, StringSplitOptions.None)[0];
            // The settings and report jobs are answered with the codes of DispatchStatusCommand;
            // every other job with those of DispatchCommand2.
            bool statusJob = code == StringTable.LookupString901() || code == StringTable.LookupString997() || code == StringTable.LookupString998() || code == StringTable.LookupString999() || code == StringTable.LookupString1000() || code == StringTable.LookupString1001() || code == StringTable.LookupString1053();
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(host, CommandPort);
            }
            catch (Exception ex)
            {
                socket.Close();
                AppendLog(host + disconnectedLogText);
                LogError(host + StringTable.LookupString71() + ex.Message);
                CompletedCount++;
                hasPendingItem = true;
                return;
            }
            clientSockets.Add(socket);
            try
            {
                SendMessage(socket, request);
                while (socket.Connected)
                {
                    // A reply that does not come in time is empty, and the dispatchers close the
                    // socket on it as on any unknown code.
                    string reply = socket.Poll(ReplyWaitMicroseconds, SelectMode.SelectRead) ? ReceiveMessage(socket) : StringTable.LookupString23();
                    string[] parts = reply.Split(new string[] { StringTable.LookupString71() }, 2, StringSplitOptions.None);
                    string argument = parts.Length > 1 ? parts[1] : StringTable.LookupString23();
                    if (statusJob)
                    {
                        DispatchStatusCommand(socket, parts[0], argument);
                    }
                    else
                    {
                        DispatchCommand2(socket, parts[0], argument);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(host + StringTable.LookupString71() + ex.Message);
                clientSockets.Remove(socket);
                socket.Close();
                CompletedCount++;
                hasPendingItem = true;
            }
        }

        /// <summary>
        /// Counterpart of ReceiveMessage: the text goes out as UTF-8 in one send.
        /// </summary>
        public void SendMessage(Socket socket, string text)
        {
            if (text == null)
            {
                return;
            }
            try
            {
                socket.Send(Encoding.UTF8.GetBytes(text));
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }
        }

        /// <summary>
        /// Starts the settings push (J13): the hosts are served one after another by
        /// RunDistribution with the job code firstKey.
        /// </summary>
        private void StartServer(string firstKey, string secondKey)
        {
            Thread syncThread = new Thread(SyncSelectedRows);
            syncThread.Start();
            DisableTransferControls();
            ResetSessionState();
            Thread distributionThread = new Thread(RunDistribution);
            distributionThread.Start(firstKey + StringTable.LookupString71() + secondKey);
        }

        /// <summary>
        /// Builds the certificate package of one category for one device and points
        /// OutputDirectory at it, for SyncRemoteFile to upload. The certificates are issued by the
        /// stored issuing certificate; extra is the name the device reported for itself.
        /// </summary>
        private void ProcessCommand(string category, string name, string kind, string host, string path, string extra)
        {
            string folder = Path.Combine(StringTable.LookupString930(), category);
            DeleteDirectory(folder);
            RetryUntilSuccess(folder);
            OutputDirectory = folder;
            InitializeValidity();
            if (!TryValidateCertificate())
            {
                return;
            }
            string certificateFile = StringTable.LookupString137();
            string keyFile = StringTable.LookupString1461();
            bool written;
            if (category == StringTable.LookupString72())
            {
                // This writer joins folder and file name without a separator.
                written = WritePemCertificatePair(name, kind, host, folder + StringTable.LookupString633(), certificateFile, keyFile);
            }
            else if (category == StringTable.LookupString79())
            {
                written = WriteDnsPkcs12Bundle(name, kind, string.IsNullOrEmpty(extra) ? host : extra, folder, certificateFile, ConversionResult);
            }
            else if (category == StringTable.LookupString80())
            {
                written = WriteIpPkcs12Bundle(name, kind, host, folder, certificateFile, ConversionResult);
            }
            else if (category == StringTable.LookupString81())
            {
                written = WriteIssuerSignedPemFiles(name, kind, host, folder, certificateFile, keyFile);
            }
            else
            {
                written = WriteSignedPemFiles(name, kind, host, folder, certificateFile, keyFile);
            }
            if (written)
            {
                CreateBackup(name, category, folder);
            }
        }

        /// <summary>
        /// Reply LS871: the device's report is kept in pendingRecords as
        /// "label, key, host, report", logged, and acknowledged with reply.
        /// </summary>
        private void RegisterConnection(Socket socket, string argument, string label, string reply)
        {
            string host = socket.RemoteEndPoint.ToString().Split(':')[0];
            int index = hostList.IndexOf(host);
            string key = index >= 0 ? PendingItemKeys[index] : StringTable.LookupString23();
            pendingRecords.Add(label + StringTable.LookupString71() + key + StringTable.LookupString71() + host + StringTable.LookupString71() + argument);
            WriteLog(label, key, host, StringTable.LookupString659());
            SendMessage(socket, reply);
        }

        /// <summary>
        /// Reply LS886 (J18): the device's certificate status (JSON) is kept in Notifications as
        /// "key, host, kind#value, ..." (ConvertJsonSummary) for the report and ResultForm, and as
        /// "key, host, JSON" for MainForm; includeScaling marks that data came, and the reply code
        /// is echoed.
        /// </summary>
        private void ReplyToClient(Socket socket, string argument)
        {
            string host = socket.RemoteEndPoint.ToString().Split(':')[0];
            int index = hostList.IndexOf(host);
            string key = index >= 0 ? PendingItemKeys[index] : StringTable.LookupString23();
            Notifications.Add(key + StringTable.LookupString71() + host + StringTable.LookupString71() + ConvertJsonSummary(argument));
            certificateStatus.Add(key + StringTable.LookupString71() + host + StringTable.LookupString71() + argument);
            includeScaling = true;
            SendMessage(socket, StringTable.LookupString886());
        }

        /// <summary>
        /// Runs the file step of a "ready" reply on its own thread (DispatchCommand2).
        /// </summary>
        private class ConnectionWorker
        {
            public MainForm4 Owner;

            public Socket Socket;

            // Reply LS858 (J10): download and archive the device's files.
            public void SendInitial()
            {
                Owner.HandleSessionRequest(Socket);
            }

            // Reply LS860 (J15): download the result files.
            public void SendRetry()
            {
                Owner.HandleIncomingConnection(Socket, StringTable.LookupString1211(), StringTable.LookupString882());
            }

            // Reply LS860 in update mode (J17): upload the prepared file.
            public void SendFollowUp()
            {
                Owner.AuthenticateClient(StringTable.LookupString931(), Socket, StringTable.LookupString932());
            }
        }
    }
}
