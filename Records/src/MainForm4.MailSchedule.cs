/*
 * Builds a scheduled status notification, sends it, and writes the form's configuration and export
 * XML files. On each timer tick the code checks that today is an enabled weekday and that the
 * current formatted time equals an enabled push slot. If so, BuildMessageBody queues one
 * connection per host and waits in FinishSending until every host has completed. It then folds the
 * collected Notifications into a body, which DispatchMessage sends by web request, by mail, or
 * both, using fields filled by LoadScheduleSettings. The export methods split '$'-delimited row
 * strings from the form's lists into XmlDocument elements and write them to a path plus a suffix.
 * Handlers for form load, the settings dialog, backup with restart, and flag-file restoration
 * complete the file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows.Forms;
using System.Net;
using System.Threading.Tasks;
using System.Threading;
using Shell;
using SecurityLibrary;
using OpcUaAndMqttConvertInformation;
using System.Net.NetworkInformation;
using System.Resources;
using System.Diagnostics;
using System.Net.Sockets;
using App.Strings;
using Mail = MailFunction.Mail;

namespace Records
{
    public partial class MainForm4 : Form
    {
        /// <summary>
        /// 撈取資料
        /// </summary>
        /// <returns></returns>
        private string BuildMessageBody()
        {
            // Body starts from LookupString23, and each notification record is appended to it
            // after the hosts finish.
            string Body = StringTable.LookupString23();
            string strAccount = StringTable.LookupString901();

            // The ticked rows are collected as a scan collects them (StartScan).
            ClearQueues();
            CountCheckedRows();
            // SyncSelectedRows runs on its own thread alongside the host loop below, and nothing
            // in this method joins that thread.
            Thread thread = new Thread(SyncSelectedRows);
            thread.Start();
            DisableTransferControls();
            IsDataLoaded = false;

            // The session id comes from the account string once and is passed as the first
            // WriteLog argument for every host.
            CurrentSessionId = GetDeviceType(strAccount);

            // PendingItemKeys is indexed with the same i as hostList, so it needs at least
            // hostList.Count entries.
            for (int i = 0; i < hostList.Count; i++)
            {
                // If ThrottleActive is false on entry, the first host is queued at once. Every
                // later host then waits 500 ms, so 4 hosts add at least 1.5 s of sleeping before
                // FinishSending starts waiting.
                if (ThrottleActive)
                {
                    Thread.Sleep(500);
                }
                // CurrentItemName is overwritten on every pass, so after the loop it holds the
                // last host name.
                CurrentItemName = hostList[i];
                WriteLog(CurrentSessionId, PendingItemKeys[i], hostList[i], StringTable.LookupString356());

                // ConnectToServer runs on a thread-pool thread with strAccount as its state
                // object, and the loop does not wait for it.
                ThreadPool.QueueUserWorkItem(new WaitCallback(ConnectToServer), strAccount);

                // Setting the flag after the first queue call is what makes the 500 ms pause apply
                // to every later host.
                ThrottleActive = true;
            }
            // FinishSending blocks until CompletedCount equals the host count, so Notifications is
            // read only after that wait ends.
            FinishSending();

            foreach (var LinesIntoArray in Notifications)
            {
                // Each record is '$'-separated: field 0 is the content, field 1 the segment
                // number, and fields 2 onward the group names. A record with fewer than two fields
                // makes DecodeString[1] throw IndexOutOfRangeException.
                string[] DecodeString = LinesIntoArray.Split('$');
                string Content = DecodeString[0],
                       SegmentNumber = DecodeString[1];
                //前2段不用連線
                var GroupList = DecodeString.Skip(2).Select(DelegateCache.Instance.ReplaceSeparator).ToArray();
                // For example, "A$3$x$y" gives Content "A", SegmentNumber "3" and GroupList [x, y]
                // after ReplaceSeparator. These are joined with LookupString1666, and any trailing
                // '、' characters are then trimmed.
                string AddBodyBase = Content + StringTable.LookupString1664() + SegmentNumber + StringTable.LookupString1665() + string.Join(StringTable.LookupString1666(), GroupList).TrimEnd('、');
                // LookupString38 is appended after every entry, so entries are separated in the
                // order Notifications yields them.
                Body = Body + AddBodyBase + StringTable.LookupString38();

            }
            // Clearing the collection after reading it means each record is reported in only one
            // message.
            Notifications.Clear();
            return Body;
        }

        /// <summary>
        /// 倒數視覺
        /// </summary>
        private void FinishSending()
        {
            // This spins without sleeping and exits only when CompletedCount equals
            // hostList.Count() exactly. The counter must therefore land on the host count, not
            // step past it.
            do
            {
                //倒數尚未結束
            } while (hostList.Count() != CompletedCount);
            //等待完成
            WaitingLabel.Visible = false;
            StatusLabel.Visible = false;
            // The label is hidden and its text reset, so the next run starts from a blank status.
            StatusLabel.Text = StringTable.LookupString23();
            // Resetting to 0 lets the next BuildMessageBody wait on a fresh count.
            CompletedCount = 0;

            // Clearing the flag lets the first host of the next run be queued without the 500 ms
            // pause.
            ThrottleActive = false;

            EnableTransferControls();
            // The empty-result check runs only when ShowEmptyAlert is set.
            if (ShowEmptyAlert == true)
            {
                // Turning off AllowUserToAddRows removes the grid's new-row placeholder, so the
                // placeholder cannot count as a committed row in the check below.
                ResultsGrid.AllowUserToAddRows = false;
                // The empty notice appears only when no grid row satisfies IsCommittedRow.
                if (!ResultsGrid.Rows.Cast<DataGridViewRow>().Any(DelegateCache.Instance.IsCommittedRow))
                {
                    EmptyNoticeLabel.Visible = true;
                    return;
                }
            }
        }
        /// <summary>
        /// 到設定時間查詢資料庫
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // On a weekday that is not enabled the tick does nothing, and the slot flags are not
            // reset either.
            if (IsScheduledToday())
            {
                // To is compared as a string with the stored slot times, so the slot times must be
                // saved in the same LookupString165 format.
                string To = System.DateTime.Now.ToString(StringTable.LookupString165());
                string FirstTime = FirstPushTime;
                string SecondTime = SecondPushTime;

                // Matching uses exact string equality on the formatted time, so a slot fires only
                // on ticks within the format's resolution. SlotAlreadyHandled stops repeated ticks
                // inside that window from sending again. A disabled slot's time is not matched.
                if ((To == FirstTime && FirstSlotEnabled == true) || (To == SecondTime && SecondSlotEnabled == true))
                {
                    if (SlotAlreadyHandled != true)
                    {
                        // The header date uses a different format (LookupString1668) from the one
                        // used for slot matching.
                        string nowdate = System.DateTime.Now.ToString(StringTable.LookupString1668());
                        // BuildMessageBody waits for every host to complete, so this tick handler
                        // does not return until the whole scan has finished.
                        string Body = BuildMessageBody();
                        string MailContent = StringTable.LookupString1669() + nowdate + StringTable.LookupString38() + Body;

                        // All three branches send the same content and differ only in which Sent
                        // flag they can set. When both slots are enabled and both times equal To,
                        // the else-if sets only FirstSlotSent.
                        if (FirstSlotEnabled == true && SecondSlotEnabled == true)
                        {
                            DispatchMessage(MailContent);//兩個都開
                            if (To == FirstTime)
                            {
                                FirstSlotSent = true;
                            }
                            else if (To == SecondTime)
                            {
                                SecondSlotSent = true;
                            }

                            SlotAlreadyHandled = true;
                        }
                        else if (FirstSlotEnabled == true && SecondSlotEnabled != true)
                        {
                            DispatchMessage(MailContent);
                            if (To == FirstTime)
                            {
                                FirstSlotSent = true;
                            }
                            SlotAlreadyHandled = true;
                        }
                        else if (FirstSlotEnabled != true && SecondSlotEnabled == true)
                        {
                            DispatchMessage(MailContent);
                            if (To == SecondTime)
                            {
                                SecondSlotSent = true;
                            }
                            SlotAlreadyHandled = true;
                        }
                    }
                }

                // Once the clock string moves off the sent slot's time, the flags are cleared so
                // that slot can fire on a later day. For example, with the first slot at "08:00"
                // sent, the first tick formatting as "08:01" resets SlotAlreadyHandled and
                // FirstSlotSent.
                if (FirstSlotSent == true && SecondSlotSent != true)
                {
                    if (To != FirstTime)
                    {
                        SlotAlreadyHandled = false;
                        FirstSlotSent = false;// 狀態重置
                    }
                }
                else if (FirstSlotSent != true && SecondSlotSent == true)
                {
                    if (To != SecondTime)
                    {
                        SlotAlreadyHandled = false;
                        SecondSlotSent = false;// 狀態重置
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// 網路傳送通知
        /// </summary>
        /// <param name="MailContent"></param>
        private void SendMailAlert(string MailContent)
        {
            // The three values LoadScheduleSettings stored are passed in that order, with
            // MailContent as the message body.
            Mailer.SendMailNoAttachments(MailSender, ExportFolder, MailSubjectPrefix, StringTable.LookupString23(), StringTable.LookupString140(), MailContent, StringTable.LookupString1670());
        }
        /// <summary>
        /// 傳送訊息
        /// </summary>
        private void NotifyByMail(string MailContent)
        {
            // Mail delivery forwards directly to SendMailAlert.
            SendMailAlert(MailContent);


        }
        private void PostToWeb(string MailContent)
        {
            // The GET URL joins LookupString1671, AddressKey, LookupString1672, ValueKey,
            // LookupString1673 and the message. Uri.EscapeDataString percent-encodes characters
            // such as '&' and spaces so the text cannot break the query. Any WebException from
            // GetResponse propagates to the caller.
            StreamReader wrfile = new StreamReader(WebRequest.Create(StringTable.LookupString1671() + AddressKey + StringTable.LookupString1672() + ValueKey + StringTable.LookupString1673() + Uri.EscapeDataString(MailContent)).GetResponse().GetResponseStream());
            string text = StringTable.LookupString23();
            StringBuilder data = new StringBuilder();
            // ReadLine returns null at the end of the response stream, which ends the loop. The
            // lines are concatenated without newlines.
            while (text != null)
            {
                text = wrfile.ReadLine();
                if (text != null)
                {
                    data.Append(text);
                }
            }
        }
        /// <summary>
        /// 選擇通知模式
        /// </summary>
        /// <param name="Body"></param>
        private void DispatchMessage(string Body)
        {
            // When neither method is enabled, nothing is sent. When both are enabled, the web
            // request goes first, so an exception from PostToWeb prevents the mail from being
            // sent.
            if (WebRequestEnabled == true && MailNotifyEnabled == true)//兩個都開
            {
                PostToWeb(Body);
                NotifyByMail(Body);
            }
            else if (WebRequestEnabled == true && MailNotifyEnabled != true)//只開line
            {
                PostToWeb(Body);
            }
            else if (WebRequestEnabled != true && MailNotifyEnabled == true)//只開email
            {
                NotifyByMail(Body);
            }
        }
        /// <summary>
        /// 檢查是否為工作時間，非工作時間直接跳出
        /// </summary>
        /// <returns></returns>
        private bool IsScheduledToday()
        {
            bool result = false;
            // The weekday comes from local time, and each day is matched with its own flag.
            // Wednesday's flag is IsScaled, which LoadScheduleSettings fills from
            // settings.WednesdayEnabled.
            var St = System.DateTime.Now.DayOfWeek;
            if ((St == DayOfWeek.Monday && MondayEnabled == true) ||
                (St == DayOfWeek.Tuesday && TuesdayEnabled == true) ||
                (St == DayOfWeek.Wednesday && IsScaled == true) ||
                (St == DayOfWeek.Thursday && ThursdayEnabled == true) ||
                (St == DayOfWeek.Friday && FridayEnabled == true) ||
                (St == DayOfWeek.Saturday && SaturdayEnabled == true) ||
                (St == DayOfWeek.Sunday && SundayEnabled == true)
                )
            {
                result = true;
            }
            return result;
        }
        private bool ValidateSchedule()
        {
            bool result = false;
            try
            {
                bool SendEmail = false;
                bool SendLine = false;
                // Settings are reloaded into the fields first, so the checks below use the saved
                // values rather than stale ones.
                LoadScheduleSettings();

                //1.需要通知Y
                if (ScheduleEnabled)
                {
                    // At least one time slot must be enabled; otherwise the user is told and false
                    // is returned.
                    if (!FirstSlotEnabled && !SecondSlotEnabled)
                    {
                        ShowMessage(LanguageManager.TranslateWithFallbacks(StringTable.LookupString1674(), StringTable.LookupString1675(), StringTable.LookupString1676(), StringTable.LookupString1677()), StringTable.LookupString23());
                        //1-3.沒有選時間

                        return result;
                    }
                    if (FirstSlotEnabled || SecondSlotEnabled)
                    {
                        if (FirstSlotEnabled)
                        {
                            // Only enabled slots have their push time read. A disabled slot keeps
                            // its previous time, which OnTimerTick ignores because it also checks
                            // the enabled flag.
                            FirstPushTime = EZ_UAQ_Utility_Framework4_7.Properties.Settings.Default.PushFirstTime;
                        }
                        if (SecondSlotEnabled)
                        {
                            SecondPushTime = EZ_UAQ_Utility_Framework4_7.Properties.Settings.Default.PushSecondTime;
                        }

                        SendLine = true;
                    }

                    // At least one delivery method, mail or web request, must be enabled.
                    if (!MailNotifyEnabled && !WebRequestEnabled)
                    {
                        ShowMessage(LanguageManager.TranslateWithFallbacks(StringTable.LookupString1678(), StringTable.LookupString1679(), StringTable.LookupString1680(), StringTable.LookupString1681()), StringTable.LookupString23());
                        //1-6未選擇方式

                        return result;

                    }
                    else
                    {
                        SendEmail = true;
                    }
                }
                //2.沒通知N
                else
                {
                    ShowMessage(LanguageManager.TranslateWithFallbacks(StringTable.LookupString1682(), StringTable.LookupString1683(), StringTable.LookupString1684(), StringTable.LookupString1685()), StringTable.LookupString23());
                    return result;
                }
                // The result is true only when scheduling is on, at least one slot is enabled and
                // at least one delivery method is enabled.
                if (SendLine)
                {
                    if (SendEmail)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception E)
            {
                // Any exception during loading or checking is shown to the user and treated as an
                // invalid schedule.
                ShowMessage(E.ToString(), StringTable.LookupString23());
                result = false;
            }

            return result;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            Init();
            Translate();
            Icon = AppIcon.GetIcon();
            SetupResultGrid();

            InitialDataGridView();
            LoadSettings();

            // The results grid starts disabled and the empty notice starts hidden.
            ResultsGrid.Enabled = false;
            EmptyNoticeLabel.Visible = false;

            SetDGVStyle();

            // RunDefaultAction is started on the thread pool and not awaited, so it runs alongside
            // the rest of the load sequence.
            Task.Run(() => { DelegateCache.Instance.RunDefaultAction(); });

            // The restore runs before InitializeForm and WireEvents, so any files it regenerates
            // exist before the form initializes and its events are wired.
            RestoreBackupIfPresent();
            InitializeForm();
            WireEvents();
        }
        private void RestoreBackupIfPresent()
        {
            string VersionFlagFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString1686());
            // The block runs only when the flag file exists and its UTF-8 text equals
            // LookupString1687. Afterwards the file is overwritten with LookupString1253, so when
            // those two strings differ, the restore happens once.
            if ((File.Exists(VersionFlagFilePath)) && (File.ReadAllText(VersionFlagFilePath, Encoding.UTF8) == StringTable.LookupString1687()))
            {
                // Both data locations are deleted before RetryUntilSuccess is called on each, and
                // only the secondary one is hidden afterward.
                DeleteDirectory(PrimaryDataFile);
                DeleteDirectory(SecondaryDataFile);
                RetryUntilSuccess(PrimaryDataFile);
                RetryUntilSuccess(SecondaryDataFile);
                HideDirectory(SecondaryDataFile);
                // ReplayDelay, IsExporting and InitializeValidity are set before
                // GenerateCertificateFiles, so the files are rebuilt with those settings in place.
                ReplayDelay = 200;
                IsExporting = true;
                InitializeValidity();

                GenerateCertificateFiles(PrimaryDataFile, SecondaryDataFile, false);

                string write = StringTable.LookupString1253();
                // Rewriting the flag file is the last step, so the restore is repeated on the next
                // load if any earlier step throws.
                File.WriteAllText(VersionFlagFilePath, write, Encoding.UTF8);
            }
        }
        private string DecryptSetting(string HostName, int Port, string ServerHostname, string EncryptionString)
        {
            // The AesEncryptionDynamic instance is built from the three values passed in, so
            // decryption depends on supplying them.
            AesEncryptionDynamic aes = new AesEncryptionDynamic(HostName, Port, ServerHostname);
            return aes.Decrypt(EncryptionString);
        }
        /// <summary>
        /// Reads the schedule that SchedulerForm keeps in Settings. The mail password is stored
        /// encrypted under SchedulerForm.PasswordKey's key.
        /// </summary>
        private void LoadScheduleSettings()
        {
            // Settings.Default is read on every call, so values saved by the settings dialog take
            // effect the next time this runs.
            EZ_UAQ_Utility_Framework4_7.Properties.Settings settings = EZ_UAQ_Utility_Framework4_7.Properties.Settings.Default;
            FirstSlotEnabled = settings.FirstSlotEnabled;
            SecondSlotEnabled = settings.SecondSlotEnabled;
            MondayEnabled = settings.MondayEnabled;
            TuesdayEnabled = settings.TuesdayEnabled;
            IsScaled = settings.WednesdayEnabled;
            ThursdayEnabled = settings.ThursdayEnabled;
            FridayEnabled = settings.FridayEnabled;
            SaturdayEnabled = settings.SaturdayEnabled;
            SundayEnabled = settings.SundayEnabled;
            MailNotifyEnabled = settings.MailNotifyEnabled;
            WebRequestEnabled = settings.WebRequestEnabled;
            AddressKey = settings.AddressKey;
            ValueKey = settings.ValueKey;
            // SendMailNoAttachments takes the recipient, the sender and the sender's password.
            MailSender = settings.MailRecipient;
            ExportFolder = settings.MailSender;
            // An empty stored password is passed through unchanged. A non-empty one is decrypted
            // with the machine name, port 587 and the current user name, and the result ends up in
            // MailSubjectPrefix, the third argument SendMailNoAttachments receives.
            MailSubjectPrefix = settings.MailPassword.Length > 0 ? DecryptSetting(Environment.MachineName, 587, Environment.UserName, settings.MailPassword) : settings.MailPassword;
        }
        private void OnOpenSettings(object sender, EventArgs e)
        {
            // The dialog receives DialogTarget before it opens, and ShowDialog(this) blocks until
            // it closes.
            SchedulerForm f = new SchedulerForm();
            f.ReceiveData(DialogTarget);
            f.ShowDialog(this);
        }
        private bool SaveConfiguration(string path)
        {
            bool result = false;
            // WriteXmlConfig is tried first. On failure, WriteXmlDocument writes the same
            // path-plus-LookupString1260 file with the same LookupString1323 root name.
            result = WriteXmlConfig(path);
            if (!result)
            {
                result = WriteXmlDocument(path + StringTable.LookupString1260(), StringTable.LookupString1323());
            }
            return result;
        }

        private void OnBackupClick3(object sender, EventArgs e)
        {
            // If the user does not confirm, nothing is copied.
            if (!Evaluator.Confirm(StringTable.LookupString140(), LanguageManager.TranslateWithFallbacks(StringTable.LookupString1688(), StringTable.LookupString1689(), StringTable.LookupString1690(), StringTable.LookupString1691())))
            {
                return;
            }
            try
            {
                string sPath = AppDomain.CurrentDomain.BaseDirectory;
                string optionPath = System.IO.Path.Combine(sPath, StringTable.LookupString1692());
                string srcPath = System.IO.Path.Combine(sPath, StringTable.LookupString1693());
                string srcPath2 = System.IO.Path.Combine(sPath, StringTable.LookupString1694());

                // The options folder is created on demand, so the copies below always have a
                // destination.
                if (!System.IO.Directory.Exists(optionPath))
                {
                    System.IO.Directory.CreateDirectory(optionPath);
                }

                string desPath = System.IO.Path.Combine(optionPath, StringTable.LookupString1695());
                string desPath2 = System.IO.Path.Combine(optionPath, StringTable.LookupString1696());

                // The first source file is required. Without it the handler reports failure, while
                // the second source file is optional.
                if (!File.Exists(srcPath))
                {
                    ShowMessage(FailureMessage, StringTable.LookupString1697());
                    return;
                }

                File.Copy(srcPath, desPath, true);
                if (File.Exists(srcPath2))
                {
                    File.Copy(srcPath2, desPath2, true);
                }

                // GetFileName strips any directory part from the looked-up name, so the deletion
                // is limited to the options folder.
                string filePath = System.IO.Path.Combine(optionPath, System.IO.Path.GetFileName(StringTable.LookupString1698()));
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                string filePath2 = System.IO.Path.Combine(optionPath, System.IO.Path.GetFileName(StringTable.LookupString1699()));
                string filePath3 = System.IO.Path.Combine(sPath, StringTable.LookupString1700());
                // If the third source exists it is copied; otherwise any stale copy in the options
                // folder is removed. Either way, the options folder ends up matching the base
                // directory for this file.
                if (File.Exists(filePath3))
                {
                    File.Copy(filePath3, filePath2, true);
                }
                else
                {
                    if (File.Exists(filePath2))
                    {
                        File.Delete(filePath2);
                    }
                }
                ShowMessage(SuccessMessage, StringTable.LookupString23());
                // The restart happens only after every copy succeeds.
                RestartApplication();
            }
            catch
            {
                // Any failure reports FailureMessage, but files already copied before the failure
                // stay in place.
                ShowMessage(FailureMessage, StringTable.LookupString23());
            }
        }
        /// <summary>
        /// 重新啟動程式
        /// </summary>
        private void RestartApplication()
        {
            try
            {
                // The new process starts with LookupString27 as its arguments before this one
                // exits. If Process.Start throws, Exit is never reached and the current instance
                // keeps running.
                Process.Start(Application.ExecutablePath, StringTable.LookupString27());
                Application.Exit();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.ToString(), StringTable.LookupString23());
            }
        }
        private bool WriteXmlConfig(string path)
        {
            bool result = false;
            try
            {
                // Distinct keeps the first occurrence of each row in order, and RecordCounter is
                // reset before the XML is built.
                AllRows = AllRows.Distinct().ToList();
                RecordCounter = 0;
                XmlDocument xDoc = new XmlDocument();
                XmlDeclaration xDec = xDoc.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                xDoc.AppendChild(xDec);
                XmlElement root = xDoc.CreateElement(StringTable.LookupString1323());
                xDoc.AppendChild(root);

                // Each section is added only when its list has rows, so with empty lists the file
                // holds just the declaration and root.
                if (BitwiseRows.Count() != 0)
                {
                    root = AppendTagNodes(StringTable.LookupString433(), root, xDoc, BitwiseRows, BitwiseColumns);
                }

                if (NameIdRows.Count() != 0)
                {
                    root = AppendTagNodes(StringTable.LookupString436(), root, xDoc, NameIdRows, BitwiseDetails);
                }

                string XMLa = xDoc.OuterXml;
                // Any exception is shown and logged and returns false, which sends
                // SaveConfiguration to its fallback writer.
                File.WriteAllText(path + StringTable.LookupString1260(), XMLa);
                result = true;
            }
            catch (Exception E)
            {
                result = false;
                ShowMessage(E.Message, StringTable.LookupString23());
                LogError(E.Message);
            }

            return result;
        }
        private XmlElement AppendTagNodes(string Language, XmlElement Root, XmlDocument xDoc, List<string> list, List<string> list2)
        {
            foreach (var item in list)
            {
                // The defaults are reset for each row, so preset values from one row cannot carry
                // over into the next.
                string preset = StringTable.LookupString1176();
                string presetHigh = StringTable.LookupString1324();
                string presetLow = StringTable.LookupString1325();
                string presetHle = StringTable.LookupString1326();
                string rw = preset;
                string Writelog = StringTable.LookupString23();
                string[] itemArr = item.Split('$');
                string address = itemArr[4];
                string functionWord = converter.FunctionToWord(address);
                // Only rows whose function word matches one of two strings and that have at least
                // 17 fields produce an element; other rows are skipped. For example, Length 17
                // gives 16 > 15, so field 16 exists and field 17 is absent.
                if (functionWord == StringTable.LookupString1292() || functionWord == StringTable.LookupString1293())
                {
                    if (itemArr.Length - 1 > 15)
                    {
                        XmlElement el = xDoc.CreateElement(StringTable.LookupString1327());
                        string Node = converter.OPCUA_ScalingAndBitwise(StringTable.LookupString1196(), Language, itemArr[1], itemArr[2], itemArr[0], itemArr[4]);
                        XmlElement eNO = CreateTextElement(xDoc, StringTable.LookupString1328(), Node);
                        el.AppendChild(eNO);
                        string Reading_writing = converter.FuntionCodeToAccess(itemArr[4]);
                        XmlElement eRW = CreateTextElement(xDoc, StringTable.LookupString1329(), Reading_writing);
                        el.AppendChild(eRW);
                        string Ld1d3 = converter.OPCUA_NameId(Language, itemArr[1], itemArr[2], itemArr[0], address);
                        XmlElement ed1d3 = CreateTextElement(xDoc, StringTable.LookupString1330(), Ld1d3);
                        el.AppendChild(ed1d3);


                        // Field 14 is split on '~'. If both parts differ from LookupString23, both
                        // preset and presetHigh are replaced; if only the second part does, only
                        // presetHigh changes.
                        var cSplit = SplitOnDelimiter(itemArr[14], '~');
                        if (cSplit.Item1 != StringTable.LookupString23() && cSplit.Item2 != StringTable.LookupString23())
                        {
                            preset = cSplit.Item1;
                            presetHigh = cSplit.Item2;
                        }
                        else
                        {
                            if (cSplit.Item2 != StringTable.LookupString23())
                            {
                                presetHigh = cSplit.Item2;
                            }
                        }


                        XmlElement ePresetReading = CreateTextElement(xDoc, StringTable.LookupString1331(), preset);
                        el.AppendChild(ePresetReading);
                        XmlElement ePresetHigh = CreateTextElement(xDoc, StringTable.LookupString1332(), presetHigh);
                        el.AppendChild(ePresetHigh);

                        // Field 15 follows the same rule, except a lone second part is tested as a
                        // number. For example, "25" goes to presetHle and "7" goes to presetLow.
                        // Non-numeric text makes int.Parse throw, and the caller catches it.
                        var cSplitLow = SplitOnDelimiter(itemArr[15], '~');
                        if (cSplitLow.Item1 != StringTable.LookupString23() && cSplitLow.Item2 != StringTable.LookupString23())
                        {
                            presetLow = cSplitLow.Item1;
                            presetHle = cSplitLow.Item2;
                        }
                        else
                        {
                            if (cSplitLow.Item2 != StringTable.LookupString23())
                            {
                                if (int.Parse(cSplitLow.Item2) > 20)
                                {
                                    presetHle = cSplitLow.Item2;
                                }
                                else
                                {
                                    presetLow = cSplitLow.Item2;
                                }
                            }
                        }



                        XmlElement ePresetLow = CreateTextElement(xDoc, StringTable.LookupString1333(), presetLow);
                        el.AppendChild(ePresetLow);
                        XmlElement ePresetHle = CreateTextElement(xDoc, StringTable.LookupString1334(), presetHle);
                        el.AppendChild(ePresetHle);

                        // Field 16 overrides the default write value only when it differs from
                        // LookupString23.
                        if (itemArr[16] != StringTable.LookupString23())
                        {
                            rw = itemArr[16];
                        }
                        XmlElement eWrite = CreateTextElement(xDoc, StringTable.LookupString1335(), rw);
                        el.AppendChild(eWrite);

                        // Field 17 is optional; without it the element gets LookupString23.
                        if (itemArr.Length > 17)
                        {
                            Writelog = itemArr[17];
                        }
                        XmlElement eT = CreateTextElement(xDoc, StringTable.LookupString518(), Writelog);
                        el.AppendChild(eT);

                        Root.AppendChild(el);
                    }
                }
            }
            return Root;
        }
        private bool ExportTagList(string path)
        {
            // This writes the tag list through WriteXmlDocument using suffix LookupString1258 and
            // root LookupString1341.
            return WriteXmlDocument(path + StringTable.LookupString1258(), StringTable.LookupString1341());
        }
        private bool ExportFunctionList(string path)
        {
            // This writes the function list through WriteXmlDocument using suffix LookupString1261
            // and root LookupString1262.
            return WriteXmlDocument(path + StringTable.LookupString1261(), StringTable.LookupString1262());
        }
        private bool ExportAllItems(string path)
        {
            bool result = false;
            try
            {
                XmlDocument xDoc = new XmlDocument();
                XmlDeclaration xDec = xDoc.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                xDoc.AppendChild(xDec);
                XmlElement root = xDoc.CreateElement(StringTable.LookupString1336());
                xDoc.AppendChild(root);

                // Sections are written in a fixed order (function items, name-id rows, bitwise
                // rows), each skipped when its list is empty. Rows are not deduplicated here.
                if (FunctionItemNames.Count() != 0)
                {
                    root = AppendOpcItemNodes(xDoc, root, StringTable.LookupString437(), FunctionItemNames);
                }
                if (NameIdRows.Count() != 0)
                {
                    root = AppendOpcItemNodes(xDoc, root, StringTable.LookupString436(), NameIdRows);
                }
                if (BitwiseRows.Count() != 0)
                {
                    root = AppendOpcItemNodes(xDoc, root, StringTable.LookupString433(), BitwiseRows);
                }
                string XMLa = xDoc.OuterXml;
                // Exceptions, including short rows in the node builder, are shown and logged, and
                // the method returns false.
                File.WriteAllText(path + StringTable.LookupString1259(), XMLa);
                result = true;

            }
            catch (Exception E)
            {
                result = false;
                ShowMessage(E.Message, StringTable.LookupString23());
                LogError(E.Message);
            }

            return result;
        }
        private XmlElement AppendOpcItemNodes(XmlDocument xDoc, XmlElement root, string Language, List<string> list)
        {
            foreach (var item in list)
            {
                // Every row produces one element with a fixed first child, then children derived
                // from fields 0, 1, 2, 3 and 4.
                XmlElement el = xDoc.CreateElement(StringTable.LookupString1337());
                XmlElement elRW = CreateTextElement(xDoc, StringTable.LookupString1338(), StringTable.LookupString1176());
                el.AppendChild(elRW);
                string[] itemArr = item.Split('$');
                string nametoid = converter.OPCUA_NameId(Language, itemArr[1], itemArr[2], itemArr[0], itemArr[4]);
                XmlElement eidte = CreateTextElement(xDoc, StringTable.LookupString1328(), nametoid);
                el.AppendChild(eidte);
                string Reading_writing = converter.FuntionCodeToAccess(itemArr[4]);
                XmlElement eRWw = CreateTextElement(xDoc, StringTable.LookupString1329(), Reading_writing);
                el.AppendChild(eRWw);
                // Field 3 holds the data type, which the converter turns into its numeric string
                // form.
                string datatypenumber = converter.DataTypeToStringNumber(itemArr[3]);
                XmlElement edatat = CreateTextElement(xDoc, StringTable.LookupString1339(), datatypenumber);
                el.AppendChild(edatat);

                XmlElement elp = CreateTextElement(xDoc, StringTable.LookupString1340(), StringTable.LookupString1284());
                el.AppendChild(elp);
                XmlElement elp2 = CreateTextElement(xDoc, StringTable.LookupString1291(), StringTable.LookupString1176());
                el.AppendChild(elp2);

                // Field 8 is added only when it is neither LookupString23 nor LookupString1458.
                // Rows therefore need at least nine fields, or the index throws.
                if (itemArr[8] != StringTable.LookupString23() && itemArr[8] != StringTable.LookupString1458())
                {
                    XmlElement eT = CreateTextElement(xDoc, StringTable.LookupString518(), itemArr[8]);
                    el.AppendChild(eT);
                }
                root.AppendChild(el);
            }
            return root;
        }
        private bool ExportValueItems(string path)
        {
            bool result = false;
            try
            {
                // Rows are deduplicated as in WriteXmlConfig. The sections here are written in the
                // order name-id, function, bitwise.
                AllRows = AllRows.Distinct().ToList();
                RecordCounter = 0;
                XmlDocument xDoc = new XmlDocument();
                XmlDeclaration xDec = xDoc.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                xDoc.AppendChild(xDec);
                XmlElement root = xDoc.CreateElement(StringTable.LookupString1701());
                xDoc.AppendChild(root);

                if (NameIdRows.Count() != 0)
                {
                    root = AppendNodesByKind(StringTable.LookupString436(), root, xDoc, NameIdRows, BitwiseDetails);
                }
                if (FunctionItemNames.Count() != 0)
                {
                    root = AppendNodesByKind(StringTable.LookupString437(), root, xDoc, FunctionItemNames, FunctionItemHeaders);
                }
                if (BitwiseRows.Count() != 0)
                {
                    root = AppendNodesByKind(StringTable.LookupString433(), root, xDoc, BitwiseRows, BitwiseColumns);
                }

                string xmlo = xDoc.OuterXml;
                File.WriteAllText(path + StringTable.LookupString1267(), xmlo);
                result = true;
            }
            catch (Exception E)
            {
                result = false;
                ShowMessage(E.Message, StringTable.LookupString23());
                LogError(E.Message);
            }

            return result;
        }
        private XmlElement AppendNodesByKind(string Language, XmlElement Root, XmlDocument xDoc, List<string> list, List<string> list2)
        {
            // The arguments are swapped on purpose: the detail list becomes the list
            // AppendGroupedNodes iterates, and the row list becomes the list it searches.
            Root = AppendGroupedNodes(Language, xDoc, Root, list2, list);

            return Root;
        }

        private XmlElement AppendGroupedNodes(string Language, XmlDocument xDoc, XmlElement Root, List<string> list, List<string> list2)
        {

            List<string> getStation = new List<string>();
            List<string> AddGroup = new List<string>();

            // For each detail entry, the rows containing its field 1 (bitwise kind) or field 2
            // (other kinds) are collected after keyword filtering. A row matched by several
            // entries is added once per match.
            foreach (var item in list)
            {
                string[] itemArr = item.Split('$');
                if (Language == StringTable.LookupString433())
                {
                    List<string> cSplit = FilterRowsContaining(list2, itemArr[1]);
                    getStation.AddRange(FilterByKeywords(cSplit));

                }
                else
                {
                    List<string> cSplit = FilterRowsContaining(list2, itemArr[2]);
                    getStation.AddRange(FilterByKeywords(cSplit));
                }
            }
            // Rows matched by no detail entry form AddGroup, which is keyword-filtered the same
            // way.
            var diffResult = list2.Except(getStation).ToList();
            AddGroup.AddRange(FilterByKeywords(diffResult));
            if (Language == StringTable.LookupString433())
            {
                if (AddGroup.Count() > 0)
                {
                    Root = AppendSectionNodes(Language, xDoc, Root, AddGroup, list);
                }
                // The matched rows are written as a second group only when they differ in content
                // or order from AddGroup, so an identical list is not written twice.
                bool result = getStation.SequenceEqual(AddGroup);
                if (getStation.Count() > 0 && !result)
                {
                    Root = AppendSectionNodes(Language, xDoc, Root, getStation, list);
                }
            }
            else
            {
                if (AddGroup.Count() > 0)
                {
                    Root = AppendCategoryNodes(Language, xDoc, Root, AddGroup, list);
                }
                bool result = getStation.SequenceEqual(AddGroup);
                if (getStation.Count() > 0 && !result)
                {
                    Root = AppendCategoryNodes(Language, xDoc, Root, getStation, list);
                }
            }
            return Root;
        }
        private List<string> FilterByKeywords(List<string> list)
        {
            // The keyword loop is the outer one, so results are grouped by keyword rather than
            // kept in input order. An item containing two keywords appears twice: with keywords
            // K1, K2 and items [aK2, bK1K2], the output is [bK1K2, aK2, bK1K2].
            List<string> conditions = new List<string> { StringTable.LookupString835(), StringTable.LookupString1318(), StringTable.LookupString1143(), StringTable.LookupString1142() };
            List<string> result = new List<string>();

            foreach (var Condition in conditions)
            {
                foreach (var item in list)
                {
                    if (item.IndexOf(Condition) >= 0)
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }
        private XmlElement AppendSectionNodes(string Language, XmlDocument xDoc, XmlElement Root, List<string> list, List<string> list2)
        {
            int CountAddress = 0;
            string Rw = StringTable.LookupString23();
            string NameTag = StringTable.LookupString23();
            string PLCName = StringTable.LookupString23();
            XmlElement eStation = xDoc.CreateElement(StringTable.LookupString1702());
            XmlElement eDevice = xDoc.CreateElement(StringTable.LookupString1703());
            XmlElement eAddress = xDoc.CreateElement(StringTable.LookupString1704());


            // A new device group starts whenever field 5 or field 4 differs from the previous row,
            // so rows of one group must be adjacent to stay in one group.
            for (int i = 0; i < list.Count(); i++)
            {
                string[] itemArr = list[i].Split('$');
                if (PLCName != itemArr[5] || Rw != itemArr[4])
                {
                    // The combined name is looked up from the detail list by field 1, and a new
                    // station element is created only when its first part changes.
                    var CombineName = converter.GetListString(list2, itemArr[1]).Split('$');
                    if (Equals(NameTag, CombineName[0]) == false)
                    {
                        NameTag = CombineName[0];
                        eStation = xDoc.CreateElement(StringTable.LookupString1702());

                        eStation = BuildSectionXml(itemArr[1], Language, xDoc, eStation, eAddress, list2);
                        // RecordCounter counts the station elements created across all sections of
                        // one export.
                        RecordCounter++;
                    }
                    PLCName = itemArr[5];
                    Rw = itemArr[4];
                    eDevice = xDoc.CreateElement(StringTable.LookupString1703());
                    eAddress = xDoc.CreateElement(StringTable.LookupString1704());
                }

                eStation = BuildTagXml(Language, xDoc, eStation, eDevice, itemArr);

                // matchingRows holds every row sharing fields 1, 4 and 5. When CountAddress
                // reaches that count, the station is completed and appended. For example, three
                // adjacent rows with the same key flush after the third row.
                var matchingRows = FilterMatches(list, itemArr[1], itemArr[4], itemArr[5]);
                CountAddress++;

                if (CountAddress == matchingRows.Count())
                {
                    List<string> HaveSame = SelectFirstMatch(matchingRows, itemArr[1], itemArr[4], itemArr[5]);
                    eStation = BuildItemXml(Language, xDoc, eStation, eDevice, HaveSame, matchingRows, list2);
                    // AppendChild moves a node that is already in the tree, so appending the same
                    // eStation again relocates it rather than duplicating it.
                    Root.AppendChild(eStation);
                    CountAddress = 0;
                    continue;
                }
            }
            return Root;
        }
        private XmlElement AppendCategoryNodes(string Language, XmlDocument xDoc, XmlElement Root, List<string> GroupAddress, List<string> list)
        {
            int CountAddress = 0;
            string Rw = StringTable.LookupString23();
            string NameTag = StringTable.LookupString23();
            string PLCName = StringTable.LookupString23();
            string unitnumber = StringTable.LookupString23();
            XmlElement eStation = xDoc.CreateElement(StringTable.LookupString1702());
            XmlElement eDevice = xDoc.CreateElement(StringTable.LookupString1703());
            XmlElement eAddress = xDoc.CreateElement(StringTable.LookupString1704());
            for (int i = 0; i < GroupAddress.Count(); i++)
            {
                string[] itemArr = GroupAddress[i].Split('$');

                List<string> matchingRows;

                // Here NameTag tracks field 4 and unitnumber tracks field 5. Either one changing
                // starts a new device group.
                if (unitnumber != itemArr[5] || NameTag != itemArr[4])
                {
                    NameTag = itemArr[4];
                    var CombineName = converter.GetListString(list, itemArr[1]).Split('$');
                    if (PLCName != CombineName[0])
                    {
                        PLCName = CombineName[0];
                        // A new station is created only when the combined name's first part
                        // changes and its second part also differs from the last one, so the
                        // lookup result needs at least two '$' fields.
                        if (Rw != CombineName[1])
                        {
                            Rw = CombineName[1];
                            eStation = xDoc.CreateElement(StringTable.LookupString1702());
                            eStation = BuildSectionXml(itemArr[1], Language, xDoc, eStation, eAddress, list);
                            RecordCounter++;
                        }
                    }

                    unitnumber = itemArr[5];
                    eDevice = xDoc.CreateElement(StringTable.LookupString1703());
                    eAddress = xDoc.CreateElement(StringTable.LookupString1704());
                }

                eStation = BuildTagXml(Language, xDoc, eStation, eDevice, itemArr);

                matchingRows = FilterMatches(GroupAddress, itemArr[1], itemArr[4], itemArr[5]);
                CountAddress++;
                // The flush works as in AppendSectionNodes: once every row sharing the key has
                // been counted, the station is appended.
                if (CountAddress == matchingRows.Count())
                {
                    List<string> HaveSame = SelectFirstMatch(matchingRows, itemArr[1], itemArr[4], itemArr[5]);
                    eStation = BuildItemXml(Language, xDoc, eStation, eDevice, HaveSame, matchingRows, list);
                    Root.AppendChild(eStation);
                    CountAddress = 0;
                    continue;
                }
            }
            return Root;
        }
        private List<string> SelectFirstMatch(List<string> rows, string station, string RWord, string unitName)
        {
            List<string> SingleItem = new List<string>();
            // The filter uses the same key as FilterMatches (fields 1, 4 and 5). OrderBy is
            // stable, so ties keep their input order.
            var cSplit = rows.Where(element =>
              {
                  string[] GroupBuffer = element.Split('$');
                  string StationString = GroupBuffer[1];
                  string DeviceString = GroupBuffer[4];
                  string NameString = GroupBuffer[5];
                  bool IsSame = false;
                  if (StationString == station && DeviceString == RWord && NameString == unitName)
                  {
                      IsSame = true;
                  }
                  return IsSame;
              }).ToList();
            // The result holds the match with the smallest ParseSixthField value, or is empty when
            // nothing matches.
            if (cSplit.Any())
            {
                var result = cSplit.OrderBy(DelegateCache.Instance.ParseSixthField).First();
                SingleItem.Add(result);
            }

            return SingleItem;
        }
        private List<string> FilterMatches(List<string> rows, string station, string RWord, string unitName)
        {
            List<string> SingleAddItem = new List<string>();
            // Every row needs at least six '$' fields, or the index throws. Rows are returned in
            // their original order.
            var cSplit = rows.Where(element =>
            {
                string[] GroupBuffer = element.Split('$');
                string StationString = GroupBuffer[1];
                string DeviceString = GroupBuffer[4];
                string NameString = GroupBuffer[5];
                bool IsSame = false;
                if (StationString == station && DeviceString == RWord && NameString == unitName)
                {
                    IsSame = true;
                }
                return IsSame;
            }).ToList();
            SingleAddItem.AddRange(cSplit);

            return SingleAddItem;
        }
    }
}
