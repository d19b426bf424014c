/*
 * Provides the main window for backing up and restoring an InfluxDB server and for running a daily
 * automatic backup. LoadConfig copies the "default" config into the text boxes at startup. Before
 * every backup, restore or disk query, SaveConfig writes the boxes back and the config is
 * reloaded, so InfluxBackupService and InfluxClient work from the saved copy. Scheduling has two
 * parts: a Windows scheduled task that starts the program with /scheduled, and a 30-second
 * in-process timer that runs the backup when the clock matches the saved HH:mm. The string fields
 * SchedulingEnable and Scheduling are the state shared by the timer, the close handler, the tray
 * menu and the schedule button.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScheduledTaskSetup;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace InfluxBackupWinForms
{
    public class FormBackupUI : Form
    {
        #region UI Controls

        TextBox txtUrl, txtOrg, txtToken, txtBucket, txtBackupDir;
        Button btnBrowseBackupDir;
        Button btnBackup, btnRestore, btnReset, btnRefreshInfo;
        Panel pnlStatus;
        Label lblBackupStatus, lblDiskInfo;
        ProgressBar progressBar;
        TextBox txtLog;
        Label lblStatusTitle, sep;
        Label lblUrl, lblOrg, lblToken, lblBucket, lblBackupDir;
        #endregion

        /// <summary>
        /// Copied from the config. The exact value "false" disables the matching button in
        /// LoadConfig, and SaveConfig writes the value back unchanged.
        /// </summary>
        string Backup = "";
        string Restore = "";
        /// <summary>
        /// Daily run time as "HH:mm", set by the schedule button and parsed on every timer tick;
        /// any other shape keeps the tick from starting a backup.
        /// </summary>
        string Scheduling = "";
        /// <summary>
        /// Executable path given to the scheduled task. An empty value makes the schedule button
        /// fall back to a fixed relative path.
        /// </summary>
        string ExePath = "";
        /// <summary>
        /// Only the exact string "true" counts as enabled in the tick, the close handler and
        /// LoadConfig. The schedule button takes its enable path only for "" or "false".
        /// </summary>
        string SchedulingEnable = "";
        /// <summary>
        /// Set only around the StopScheduleAndExit call from the schedule button, so that path
        /// stops the schedule without exiting the application.
        /// </summary>
        bool Is_btn_Scheduling = false;

        private Button btn_Scheduling;
        private NotifyIcon _notifyIcon;

        private const string ScheduledArg = "/scheduled";
        private System.Windows.Forms.Timer _scheduleCheckTimer;
        /// <summary>
        /// Date of the last timer-started backup. MinValue means none has run, so the next matching
        /// minute may run one; it is cleared again whenever a new schedule is created.
        /// </summary>
        private DateTime _lastAutoBackupDate = DateTime.MinValue;
        // Mono reports UserInteractive as false even on a desktop; its Windows Forms run only with a
        // display, so a Mono session counts as interactive.
        private readonly bool _isInteractiveSession = Environment.UserInteractive || Type.GetType("Mono.Runtime") != null;

        // Event signalled once the backup schedule has been enabled. It is only
        // opened if another process has already created it.
        private const string RentelinScheduleSignalName = @"Local\RENTELIN_InfluxDB_ScheduleEnabled";

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Order matters here. InitializeComponent creates the controls that LoadConfig fills and
        /// disables, and ApplyCustomIcon sets this.Icon before InitTrayIcon copies it. LoadConfig
        /// also sets SchedulingEnable before any timer tick or close can read it.
        /// </summary>
        public FormBackupUI()
        {
            InitializeComponent();
            ApplyCustomIcon();
            LoadConfig();

            // Runs on every start, so an existing task loses its run-time limit and its battery
            // restrictions; a failure is only logged and startup continues.
            try { ScheduledTaskManager.FixExecutionTimeLimit("InfluxTool"); }
            catch (Exception ex) { Log("[Warning] Failed to fix scheduled task settings: " + ex.Message); }

            // ScheduledTaskManager.CreateTask passes /scheduled as the task argument. The match
            // ignores case and checks every argument, including the executable path at index 0.
            bool scheduled = Environment.GetCommandLineArgs()
                .Any(a => a.Equals(ScheduledArg, StringComparison.OrdinalIgnoreCase));

            if (_isInteractiveSession)
            {
                InitTrayIcon();
                // Intercept the window close button: when scheduling is enabled,
                // minimize to the tray instead of exiting so the schedule keeps
                // running. Otherwise allow the normal close.
                FormClosing += MainForm_FormClosing;
            }

            // Created for scheduled and manual launches alike, so a hidden tray instance still
            // runs the daily backup.
            InitScheduleCheckTimer();

            if (scheduled)
            {
                // A scheduled launch starts hidden in the tray: minimized, off the taskbar, and
                // hidden again once Shown fires; a Hide() in Load is undone by the Show() after it.
                WindowState = FormWindowState.Minimized;
                ShowInTaskbar = false;
                Shown += (s, e) => Hide();
            }
            else if (_isInteractiveSession)
            {
                // Manual launch: populate the status display on startup.
                _ = RefreshInfoAsync();
            }

            // 只在視窗實際顯示後才檢查是否要立即執行排程備份，
            // 避免建構期間啟動非同步作業造成狀態不一致或意外關閉。
            Load += (s, e) => ScheduleCheckTimer_Tick(null, EventArgs.Empty);
        }

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so the handler can touch fields and
        /// controls without marshalling.
        /// </summary>
        void InitScheduleCheckTimer()
        {
            // Check every 30 seconds whether it's time to run the scheduled backup.
            // This runs for both interactive and scheduled (tray) launches.
            _scheduleCheckTimer = new System.Windows.Forms.Timer { Interval = 30000 };
            _scheduleCheckTimer.Tick += ScheduleCheckTimer_Tick;
            _scheduleCheckTimer.Start();
        }

        /// <summary>
        /// Runs at most one backup per calendar day, and only during the minute equal to
        /// Scheduling. With Scheduling "02:05" and 30-second ticks, two ticks can fall inside
        /// 02:05. The first records today's date before awaiting, so the second sees
        /// alreadyRanToday and returns.
        /// </summary>
        private async void ScheduleCheckTimer_Tick(object sender, EventArgs e)
        {
            if (SchedulingEnable != "true") return;   // scheduling not active -> do nothing
            if (string.IsNullOrEmpty(Scheduling)) return;

            // "2:5" still parses as hour 2 and minute 5, while "0205" gives one part and returns
            // here.
            var parts = Scheduling.Split(':');
            if (parts.Length != 2) return;
            if (!int.TryParse(parts[0], out int targetHour)) return;
            if (!int.TryParse(parts[1], out int targetMinute)) return;

            var now = DateTime.Now;
            bool alreadyRanToday = _lastAutoBackupDate.Date == now.Date;

            if (now.Hour == targetHour && now.Minute == targetMinute && !alreadyRanToday)
            {
                // The date is recorded before the await, so a tick during a long backup cannot
                // start a second one, and a failed run is not repeated that day.
                _lastAutoBackupDate = now.Date;
                await RunScheduledBackupAsync();
            }
        }

        void ApplyCustomIcon()
        {
            // Icon is embedded in the executable as a Win32 resource.
            // ExtractAssociatedIcon reads that back out, so every window, the tray
            // icon and the taskbar show the same icon.
            try
            {
                var iconPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                var iconFromEmbedded = System.Drawing.Icon.ExtractAssociatedIcon(iconPath);
                if (iconFromEmbedded != null)
                {
                    this.Icon = iconFromEmbedded;
                }
            }
            catch { /* use default icon if extraction fails */ }
        }

        /// <summary>
        /// Signals that the backup schedule is now enabled. The event is only
        /// opened (not created); if nobody has created it, nothing happens.
        /// </summary>
        void NotifyRentelinScheduleEnabled()
        {
            try
            {
                // A failed TryOpenExisting gives a null handle, and a using statement accepts
                // null. A handle that did open is closed at the end of the block.
                using (var evt = EventWaitHandle.TryOpenExisting(RentelinScheduleSignalName, out var handle) ? handle : null)
                {
                    evt?.Set();   // 事件不存在時不做任何事；不影響排程
                }
            }
            catch { /* 訊號失敗不影響備份排程 */ }
        }

        /// <summary>
        /// Called only in interactive sessions, so _notifyIcon stays null otherwise; each later use
        /// of it checks for null first.
        /// </summary>
        void InitTrayIcon()
        {
            // Copies this.Icon as ApplyCustomIcon left it, so this must run after that call.
            _notifyIcon = new NotifyIcon
            {
                Icon = this.Icon,
                Text = "InfluxDB Tool",
                Visible = true
            };

            var trayMenu = new ContextMenuStrip();
            trayMenu.Items.Add("Show Main Form", null, (s, e) => ShowMainForm());
            // Follows the same path as a timer-started backup, including the balloon and the
            // backup_history.log entry, but leaves _lastAutoBackupDate untouched.
            trayMenu.Items.Add("Backup Now", null, async (s, e) =>
            {
                ShowMainForm();
                await RunScheduledBackupAsync();
            });
            trayMenu.Items.Add(new ToolStripSeparator());
            trayMenu.Items.Add("Stop scheduling and terminate the program", null, (s, e) => StopScheduleAndExit());

            _notifyIcon.ContextMenuStrip = trayMenu;
            _notifyIcon.DoubleClick += (s, e) => ShowMainForm();
        }

        /// <summary>
        /// Undoes the hidden state that a /scheduled launch or a tray close leaves behind: the form
        /// is shown, put back on the taskbar, restored from minimized and brought to the front.
        /// </summary>
        void ShowMainForm()
        {
            this.Show();
            ShowInTaskbar = true;
            WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Intercepts the user (manual) close action:
        /// - Schedule enabled: hide to the system tray instead of exiting, so the
        ///   scheduled backup keeps running in the background.
        /// - Schedule not enabled: allow the normal close (default behaviour).
        /// </summary>
        void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The handler is attached only when _isInteractiveSession is true, and that field is
            // readonly.
            if (!_isInteractiveSession) return;

            // User clicked the X (UserClosing) while scheduling is active ->
            // keep running in the tray instead of exiting.
            if (SchedulingEnable == "true" && e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling keeps the form and its check timer alive; Hide only takes the form
                // out of view.
                e.Cancel = true;
                this.Hide();
                // ShowInTaskbar stays: a hidden window has no taskbar button, and under Mono setting
                // it recreates the window, which shows it again.
                _notifyIcon?.ShowBalloonTip(2000,
                    "The program has been minimized to the system tray",
                    "The schedule is still running in the background and will automatically back up at the set time each day.",
                    ToolTipIcon.Info);
            }
            else
            {
                // Scheduling disabled (or exiting for another reason): remove
                // the tray icon before the app actually closes so it does not
                // linger like a ghost icon in the notification area.
                if (_notifyIcon != null) _notifyIcon.Visible = false;
            }
        }

        /// <summary>
        /// Used by both the tray menu and the schedule button. After Yes, it deletes the InfluxTool
        /// task, saves SchedulingEnable as "false", stops the check timer and hides the tray icon.
        /// The application exits only when a tray icon exists and Is_btn_Scheduling is false. After
        /// No, every field is left unchanged, and the schedule button detects this through
        /// SchedulingEnable.
        /// </summary>
        void StopScheduleAndExit()
        {
            DialogResult confirmed = CustomMessageBox.Show("Are you sure you want to stop the schedule and exit the program?\nThe Windows Task Scheduler will still start this program once at the next boot, but it will no longer automatically back up.", "Confirm", MessageBoxButtons.YesNo);
            if (confirmed != DialogResult.Yes) return;
            // A delete failure is logged, and the steps below still run, so the config is saved as
            // off either way.
            try { ScheduledTaskManager.DeleteTask("InfluxTool"); }
            catch (Exception ex) { Log("[Warning] Failed to remove scheduled task: " + ex.Message); }

            // Disable scheduled auto-backup in the saved configuration.
            SchedulingEnable = "false";
            SaveConfig();

            _scheduleCheckTimer?.Stop();
            if (_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                if (!Is_btn_Scheduling)  // Exit only when not triggered from the schedule button
                {
                    // Application.Exit raises FormClosing. SchedulingEnable is now "false", so the
                    // close handler takes its else branch and lets the form close.
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        /// <summary>
        /// Saves the current text boxes and then reloads them, so the backup uses exactly what was
        /// just written. A Progress&lt;string&gt; created on the UI thread posts each message back
        /// to that thread for Log. Every exception ends in the catch, so async void callers such as
        /// the timer tick and the tray menu never see one.
        /// </summary>
        async Task RunScheduledBackupAsync()
        {
            try
            {
                SaveConfig();
                var cfg = InfluxBackupConfig.Load("default");
                var service = new InfluxBackupService();
                var progress = new Progress<string>(msg => Log(msg));
                Log("=== [Scheduled Trigger] Start Automatic Backup ===");
                await service.BackupAsync("default", cfg, progress);
                Log("=== [Scheduled Trigger] Automatic backup complete ===");
                RefreshBackupStatus();
                ShowBackupNotification(true, $"Scheduled backup completed at {DateTime.Now:yyyy-MM-dd HH:mm:ss}.");
            }
            catch (Exception ex)
            {
                // The form may be hidden in the tray, so every message goes through
                // Log() and ShowBackupNotification(), which also writes
                // backup_history.log.
                Log("[Scheduling error] " + ex.Message);
                if (ex.InnerException != null) Log("[Detailed scheduling error] " + ex.InnerException.Message);
                ShowBackupNotification(false, $"Scheduled backup failed at {DateTime.Now:yyyy-MM-dd HH:mm:ss}: {ex.Message}");
            }
        }

        /// <summary>
        /// Only scheduled and tray-menu backups call this, so manual backups leave no history line.
        /// Each line holds a timestamp, SUCCESS or FAILED, and the message.
        /// </summary>
        void ShowBackupNotification(bool success, string message)
        {
            if (_isInteractiveSession && _notifyIcon != null)
            {
                _notifyIcon.Text = success
                    ? $"InfluxDB Tool - Last backup OK ({DateTime.Now:HH:mm})"
                    : "InfluxDB Tool - Last backup FAILED";
                _notifyIcon.BalloonTipIcon = success ? ToolTipIcon.Info : ToolTipIcon.Error;
                _notifyIcon.ShowBalloonTip(6000,
                    success ? "InfluxDB scheduled backup succeeded" : "InfluxDB scheduled backup failed",
                    message,
                    _notifyIcon.BalloonTipIcon);
            }

            // Always write a visible history entry even when no tray icon is available.
            try
            {
                // BaseDirectory is the program folder, so the history file sits next to the
                // executable for both hidden and visible instances.
                string historyLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backup_history.log");
                string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {(success ? "SUCCESS" : "FAILED")} - {message}";
                File.AppendAllText(historyLog, line + Environment.NewLine);
            }
            catch { /* silently ignore log write failures */ }
        }

        /// <summary>
        /// Refresh both backup state and disk info (called on form load and on
        /// demand).
        /// </summary>
        async Task RefreshInfoAsync()
        {
            // The status comes from the local state file and is synchronous. The disk info needs a
            // server query and is awaited after it.
            RefreshBackupStatus();
            await RefreshDiskInfoAsync();
        }

        /// <summary>
        /// Lists one line per bucket from the "default" state. RoundtripKind keeps a trailing "Z"
        /// or offset from the stored text, so ToLocalTime converts from that zone; a stored 01:00Z
        /// shows as 09:00 on a UTC+8 machine.
        /// </summary>
        void RefreshBackupStatus()
        {
            var state = InfluxState.Load("default");
            if (state == null || state.Buckets == null || state.Buckets.Count == 0)
            {
                SetLabel(lblBackupStatus, "No backup records (never backed up or reset)");
            }
            else
            {
                var sb = new System.Text.StringBuilder();
                foreach (var kv in state.Buckets)
                {
                    // Stays "Unknown" when the entry is null, its LastTime is empty, or the text
                    // does not parse.
                    string time = "Unknown";
                    if (kv.Value != null && !string.IsNullOrEmpty(kv.Value.LastTime)
                        && DateTime.TryParse(kv.Value.LastTime, null,
                            System.Globalization.DateTimeStyles.RoundtripKind, out var dt))
                    {
                        time = dt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    sb.AppendLine("  ✔ " + kv.Key + ": Backed up to " + time);
                }
                // TrimEnd removes the newline left by the last AppendLine.
                SetLabel(lblBackupStatus, sb.ToString().TrimEnd());
            }
        }

        /// <summary>
        /// Saves and reloads the config in the same way as the backup paths, then asks the server
        /// for storage info. A missing Auth falls back to an empty token.
        /// </summary>
        async Task RefreshDiskInfoAsync()
        {
            SetLabel(lblDiskInfo, "Querying...");
            try
            {
                SaveConfig();
                var cfg = InfluxBackupConfig.Load("default");
                if (cfg == null) { SetLabel(lblDiskInfo, "Connection not configured"); return; }

                var client = new InfluxClient(cfg.Url, cfg.Org);
                if (cfg.Auth?.Mode == "password") client.AuthPassword(cfg.Auth.User, cfg.Auth.Password);
                else client.AuthToken(cfg.Auth?.Token ?? "");

                string info = await client.GetStorageInfoAsync();
                SetLabel(lblDiskInfo, info);
            }
            catch (Exception ex)
            {
                // Query errors are shown in the label and not rethrown, so RefreshInfoAsync and
                // its callers always finish.
                SetLabel(lblDiskInfo, "Query failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Invoke blocks the calling thread until the UI thread has set the text.
        /// </summary>
        void SetLabel(Label lbl, string text)
        {
            if (this.InvokeRequired) this.Invoke(new Action(() => lbl.Text = text));
            else lbl.Text = text;
        }

        void Log(string message)
        {
            // Thread-safe logging: marshal back to the UI thread if invoked from
            // a background thread (e.g. async backup progress).
            if (this.InvokeRequired)
            {
                // The re-entered call runs on the UI thread, where InvokeRequired is false, so the
                // recursion goes only one level deep.
                this.Invoke(new Action(() => Log(message)));
                return;
            }
            // Each entry gets a local HH:mm:ss prefix and CRLF, the line break a multiline TextBox
            // expects.
            txtLog.AppendText($"[{DateTime.Now:HH:mm:ss}] {message}\r\n");
        }

        /// <summary>
        /// Must run after InitializeComponent. It fills the fields and text boxes from the
        /// "default" config, or uses defaults when there is none. Then it turns SchedulingEnable
        /// off in memory if the task is gone, and decides which controls are enabled. Because it
        /// runs before the /scheduled check, a scheduled start whose task was removed never gets a
        /// timer backup.
        /// </summary>
        void LoadConfig()
        {
            // The URL box is read-only in every case, yet its text is still written into the
            // config on each save.
            txtUrl.Enabled = false;  // The URL must match the EZ-UAQ Utility System (http://192.168.255.1:8086).
            var loadedCfg = InfluxBackupConfig.Load("default");
            if (loadedCfg != null)
            {
                txtUrl.Text = loadedCfg.Url;
                txtOrg.Text = loadedCfg.Org;
                // A null Auth sets Text to null, which a TextBox shows as empty.
                txtToken.Text = loadedCfg.Auth?.Token;

                Backup = loadedCfg.Backup;
                Restore = loadedCfg.Restore;
                Scheduling = loadedCfg.Scheduling;

                // Buckets may be stored as a plain string such as "all" or as a JSON array. An
                // array is shown comma-joined, so ["a","b"] becomes "a,b"; any other token type
                // leaves the box empty.
                if (loadedCfg.Buckets != null && loadedCfg.Buckets.Type == JTokenType.String)
                    txtBucket.Text = loadedCfg.Buckets.ToString();
                else if (loadedCfg.Buckets is JArray bucketsArray)
                    txtBucket.Text = string.Join(",", bucketsArray.ToObject<string[]>());

                txtBackupDir.Text = loadedCfg.BackupDir;
                if(string.IsNullOrEmpty(txtBackupDir.Text))
                {
                    txtBackupDir.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "influx-backups", "default");
                }

                ExePath = loadedCfg.ExePath;
                SchedulingEnable = loadedCfg.SchedulingEnable;
            }
            else
            {
                // Without a config, every string field keeps its "" start value, so scheduling
                // reads as off and the backup and restore buttons stay enabled.
                txtUrl.Text = "http://192.168.255.1:8086";
                txtOrg.Text = "";  // Only the URL + Token are required by default (no hardcoded org/user values are exposed).
                txtBackupDir.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "influx-backups", "default");
            }

            // If the backup scheduled task no longer exists (e.g. the user disabled
            // scheduling from the tray, or the task was removed externally), reset
            // SchedulingEnable in memory only — do NOT save.
            if (SchedulingEnable == "true" && !ScheduledTaskManager.IsTaskExists("InfluxTool"))
            {
                SchedulingEnable = "false";
            }

            // Only the exact string "false" disables a button; a missing or other value leaves it
            // enabled.
            if (Backup == "false") btnBackup.Enabled = false;
            if (Restore == "false") btnRestore.Enabled = false;

            // Only a config whose Rentelin value is "true" unlocks the connection fields.
            // SaveConfig always writes "false", so this unlock lasts only until the next save.
            if (loadedCfg?.Rentelin == "true")
            {
                txtOrg.Enabled = true;
                txtToken.Enabled = true;
                txtBucket.Enabled = true;
                txtBackupDir.Enabled = true;
            }
            else
            {
                txtOrg.Enabled = false;
                txtToken.Enabled = false;
                txtBucket.Enabled = false;
                txtBackupDir.Enabled = false;
                btnBrowseBackupDir.Enabled = false;

                // While a schedule is active in the locked mode, manual backup and restore are
                // blocked, and the button offers to disable the schedule instead.
                if (SchedulingEnable == "true")
                {
                    btnBackup.Enabled = false;
                    btnRestore.Enabled = false;
                    btn_Scheduling.Text = "📅 Disable Schedule";
                }
            }
        }

        /// <summary>
        /// Loads the stored file first, so fields this form never sets, such as ExePath, keep their
        /// saved values. The rest is then overwritten from the text boxes and string fields.
        /// </summary>
        void SaveConfig()
        {
            // Do not overwrite the original string type with JArray, keeping it consistent with what Python/InfluxDb expects in bucket.
            var cfg = InfluxBackupConfig.Load("default") ?? new InfluxBackupConfig();

            cfg.Url = txtUrl.Text;
            cfg.Org = txtOrg.Text;
            if (cfg.Auth == null) cfg.Auth = new InfluxAuth();
            cfg.Auth.Token = txtToken.Text;
            // Mode is written as "token" on every save, whatever the stored config held.
            cfg.Auth.Mode = "token";
            cfg.BackupDir = txtBackupDir.Text;

            string bucketValue = txtBucket.Text.Trim();
            // An empty bucket box, or "all" in any casing, is saved as that string, not an array.
            // Otherwise it is a list split on commas with blank entries dropped; entries are not
            // trimmed, so "a, b" becomes ["a", " b"].
            if (bucketValue == "" || bucketValue.ToLower() == "all")
            {
                cfg.Buckets = bucketValue;
            }
            else
            {
                cfg.Buckets = JArray.FromObject(bucketValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }

            cfg.Backup = Backup;
            cfg.Restore = Restore;
            cfg.Scheduling = Scheduling;
            // Always saved as "false", so any save clears a Rentelin unlock from the config.
            cfg.Rentelin = "false";
            cfg.SchedulingEnable = SchedulingEnable;
            cfg.Save("default");
        }

        /// <summary>
        /// Disables the action buttons for the run and re-enables them in finally, even after an
        /// error. Unlike RunScheduledBackupAsync, it shows no balloon and writes no history entry.
        /// </summary>
        async void BtnBackup_Click(object sender, EventArgs e)
        {
            try
            {
                SetUIState(false);
                SaveConfig();
                var cfg = InfluxBackupConfig.Load("default");
                var service = new InfluxBackupService();
                var progress = new Progress<string>(msg => Log(msg));

                // Marquee shows activity only, because progress arrives as text. SetUIState(true)
                // sets the bar back to Continuous at 0.
                progressBar.Style = ProgressBarStyle.Marquee;
                Log("=== Start backup ===");
                await service.BackupAsync("default", cfg, progress);
                Log("=== Backup complete ===");
                RefreshBackupStatus();
            }
            catch (Exception ex)
            {
                Log("[Error] " + ex.Message);
                if (ex.InnerException != null) Log("[Detailed error] " + ex.InnerException.Message);
            }
            finally { SetUIState(true); }
        }

        /// <summary>
        /// Deleting the state file is what makes the next backup a full one. RefreshBackupStatus
        /// then reports no records.
        /// </summary>
        void BtnReset_Click(object sender, EventArgs e)
        {
            string statePath = InfluxState.GetStatePath("default");
            DialogResult r = CustomMessageBox.Show("After resetting, the next backup will start from the oldest data again (full backup).\n\nState profile:\n" + statePath + "\n\nAre you sure you want to reset?", "Reset backup state", MessageBoxButtons.YesNo);

            if (r == DialogResult.Yes)
            {
                if (File.Exists(statePath))
                {
                    File.Delete(statePath);
                    Log("Backup state has been reset. The next backup will perform a full backup.");
                }
                else
                {
                    Log("State file does not exist. No need to reset.");
                }
                RefreshBackupStatus();
            }
        }

        /// <summary>
        /// Several files can be chosen, and all of them are restored into one bucket. Nothing
        /// happens if the file dialog is cancelled.
        /// </summary>
        async void BtnRestore_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "GZip Files (*.gz)|*.gz|Line Protocol (*.lp)|*.lp|All Files (*.*)|*.*";
                ofd.Multiselect = true;

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The proposed name is the first comma-separated entry of the bucket box, so
                    // "a,b" proposes "a".
                    string targetBucket = ShowInputBox("Please enter the target Bucket name to restore:", "Data restoration", txtBucket.Text.Split(new[] { ',' })[0]);
                    // Closing the prompt returns "", which is rejected here together with blank
                    // input and "all" in any casing.
                    if (string.IsNullOrWhiteSpace(targetBucket) || targetBucket.ToLower() == "all")
                    {
                        CustomMessageBox.Show("Please enter a single, specific Bucket name!", "Data restoration");
                        return;
                    }

                    try
                    {
                        SetUIState(false);
                        SaveConfig();
                        var cfg = InfluxBackupConfig.Load("default");
                        var service = new InfluxBackupService();
                        var progress = new Progress<string>(msg => Log(msg));

                        progressBar.Style = ProgressBarStyle.Marquee;
                        Log("=== Start restoring to Bucket: " + targetBucket + " ===");
                        await service.RestoreAsync(ofd.FileNames, targetBucket, cfg, progress);
                        Log("=== Restore complete ===");
                    }
                    catch (Exception ex)
                    {
                        Log("[Error] " + ex.Message);
                        if (ex.InnerException != null) Log("[Detailed error] " + ex.InnerException.Message);
                    }
                    finally { SetUIState(true); }
                }
            }
        }

        /// <summary>
        /// Toggles only the four action buttons. Enabling also resets the progress bar; disabling
        /// leaves the bar alone, so callers can switch it to Marquee afterwards.
        /// </summary>
        void SetUIState(bool enabled)
        {
            foreach (Control c in new[] { btnBackup, btnRestore, btnReset, btnRefreshInfo })
            {
                c.Enabled = enabled;
            }
            if (enabled)
            {
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = 0;
            }
        }

        /// <summary>
        /// Same as SetUIState, but it also covers the browse button and every connection box, URL
        /// included.
        /// </summary>
        void _SetUIState(bool enabled)
        {
            foreach (Control c in new Control[] { btnBackup, btnRestore, btnReset, btnRefreshInfo, btnBrowseBackupDir,
                                          txtUrl, txtOrg, txtToken, txtBucket, txtBackupDir })
            {
                c.Enabled = enabled;
            }
            if (enabled)
            {
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = 0;
            }
        }

        /// <summary>
        /// When scheduling is off ("" or "false"), it asks for a time and creates the InfluxTool
        /// task; on success it records the time and marks scheduling on. Otherwise it hands over to
        /// StopScheduleAndExit with Is_btn_Scheduling set, so the program stays open.
        /// </summary>
        void btn_Scheduling_Click(object sender, EventArgs e)
        {
            if (SchedulingEnable == "" || SchedulingEnable == "false")
            {
                DateTimeUI ui = new DateTimeUI();
                // A picker closed without OK leaves the schedule off.
                if (ui.ShowDialog() != DialogResult.OK) return;
                DateTime dt = ui.DateTime;
                // Only the hour and minute of the picked value are used: 7:05 PM formats as
                // "19:05", which gives hour 19 and minute 5.
                string formattedTime = dt.ToString("HH:mm");
                string[] parts = formattedTime.Split(':');
                int hour = int.Parse(parts[0]);
                int minute = int.Parse(parts[1]);

                if (ExePath != "")
                {
                    // CreateTask replaces any task with the same name first, so setting a new time
                    // replaces the old schedule.
                    bool success = ScheduledTaskManager.CreateTask("InfluxTool", ExePath, hour, minute);
                    if (success)
                    {
                        SchedulingEnable = "true";
                        Scheduling = formattedTime;
                        // Clearing the last-run date lets the new time fire today, even if a timer
                        // backup already ran earlier today.
                        _lastAutoBackupDate = DateTime.MinValue;
                        CustomMessageBox.Show("A scheduled task has been successfully created and will perform a backup at " + formattedTime + " every day.","InfluxDB Tool");
                        NotifyRentelinScheduleEnabled();

                        btnBackup.Enabled = false;
                        btnRestore.Enabled = false;
                        
                        // If there has never been a backup yet, start the first backup right away so the user does not have to click [Execute Backup] manually.
                        var state = InfluxState.Load("default");
                        if (state == null || state.Buckets == null || state.Buckets.Count == 0)
                        {
                            CustomMessageBox.Show("Perform the first backup.", "InfluxDB Tool");
                            // BtnBackup_Click is async void, so this call returns at its first
                            // await. Scheduling_SetUIState below then runs while the backup
                            // continues, and the backup's finally later calls SetUIState(true).
                            BtnBackup_Click(sender, e);
                        }
                        // Locks the action buttons, the browse button and every connection box
                        // except URL, which LoadConfig already keeps disabled.
                        Scheduling_SetUIState(false);
                    }
                    else
                    {
                        SchedulingEnable = "false";
                        CustomMessageBox.Show("Failed to create a scheduled task. Please check if you have administrator privileges or if the task name is duplicated.", "InfluxDB Tool");
                    }
                }
                else
                {
                    // The fallback is kept in ExePath for this run only, because SaveConfig does
                    // not write ExePath. CreateTask makes this path's folder the task's working
                    // directory.
                    ExePath = "./EZ-UAQ Utility System\\BRK\\InfluxDB\\InfluxBackupWinForms.exe";
                    bool success = ScheduledTaskManager.CreateTask("InfluxTool", ExePath, hour, minute);
                    if (success)
                    {
                        SchedulingEnable = "true";
                        Scheduling = formattedTime;
                        _lastAutoBackupDate = DateTime.MinValue;
                        CustomMessageBox.Show("A scheduled task has been successfully created and will perform a backup at " + formattedTime + " every day.", "InfluxDB Tool");
                        NotifyRentelinScheduleEnabled();
                    }
                    else
                    {
                        SchedulingEnable = "false";
                        CustomMessageBox.Show("Failed to create a scheduled task. Please check if you have administrator privileges or if the task name is duplicated.", "InfluxDB Tool");
                    }
                }
                // A schedule switched off stopped the check timer and hid the tray icon; switched
                // on again, it needs both back.
                if (SchedulingEnable == "true")
                {
                    // The timer tick is the part that actually runs the backup, so a running
                    // instance needs the timer started again as well as the new task.
                    _scheduleCheckTimer.Start();
                    if (_notifyIcon != null) _notifyIcon.Visible = true;
                }
                btn_Scheduling.Text = "📅 Disable Schedule";
            }
            else
            {
                // Marks the call as coming from this button, so StopScheduleAndExit does not exit
                // the application.
                Is_btn_Scheduling = true;
                StopScheduleAndExit();

                // A SchedulingEnable still equal to "true" means the user answered No, so the
                // button keeps its text and the controls keep their state.
                if (SchedulingEnable != "true")
                {
                    btn_Scheduling.Text = "📅 Enable Schedule";
                    SetUIState(true);
                }
                
                Is_btn_Scheduling = false;
            }
            // Reached on every path except a cancelled time picker, so the new SchedulingEnable
            // and Scheduling values reach the file.
            SaveConfig();
        }

        /// <summary>
        /// Same as _SetUIState, but without the URL box.
        /// </summary>
        void Scheduling_SetUIState(bool enabled)
        {
            foreach (Control c in new Control[] { btnBackup, btnRestore, btnReset, btnRefreshInfo, btnBrowseBackupDir,
                                          txtOrg, txtToken, txtBucket, txtBackupDir })
            {
                c.Enabled = enabled;
            }
            if (enabled)
            {
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = 0;
            }
        }

        void BtnBrowseBackupDir_Click(object sender, EventArgs e)
        {
            // Use OpenFileDialog's folder-selection mode (simple built-in workaround):
            // ValidateNames=false allows selecting a folder instead of a file; just type any filename
            // in the "Filename" box and it will be ignored.
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "Select a Folder";
                ofd.CheckFileExists = false;
                ofd.CheckPathExists = true;
                ofd.ValidateNames = false;
                ofd.FileName = "Select This Folder";

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The dialog returns the placeholder name joined to the chosen folder, so
                    // GetDirectoryName keeps only the folder: C:\Backups\Select This Folder gives
                    // C:\Backups.
                    string selectedDir = Path.GetDirectoryName(ofd.FileName);
                    txtBackupDir.Text = selectedDir;
                }
            }
        }

        async void BtnRefreshInfo_Click(object sender, EventArgs e)
        {
            await RefreshInfoAsync();
        }

        /// <summary>
        /// Builds a modal prompt. The OK button, or Enter through AcceptButton, returns the text;
        /// closing the window returns "", which callers treat as no answer.
        /// </summary>
        static string ShowInputBox(string prompt, string title, string defaultResponse)
        {
            using (var form = new Form())
            {
                form.Width = 400; form.Height = 160;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.Text = title;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MaximizeBox = false;
                form.MinimizeBox = false;

                Label label = new Label() { Left = 20, Top = 20, Width = 340, Text = prompt };
                TextBox textBox = new TextBox() { Left = 20, Top = 50, Width = 340, Text = defaultResponse };
                Button buttonOk = new Button() { Text = "確定", Left = 260, Width = 100, Top = 80, DialogResult = DialogResult.OK };

                form.Controls.Add(textBox); form.Controls.Add(buttonOk); form.Controls.Add(label);
                form.AcceptButton = buttonOk;

                return form.ShowDialog() == DialogResult.OK ? textBox.Text : "";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls. The reset button, the refresh button, the disk-info
        /// label and its header start hidden, so the disk query result is not on screen unless they
        /// are shown.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBackupUI));
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.txtOrg = new System.Windows.Forms.TextBox();
            this.txtToken = new System.Windows.Forms.TextBox();
            this.txtBucket = new System.Windows.Forms.TextBox();
            this.txtBackupDir = new System.Windows.Forms.TextBox();
            this.btnBrowseBackupDir = new System.Windows.Forms.Button();
            this.btnBackup = new System.Windows.Forms.Button();
            this.btnRestore = new System.Windows.Forms.Button();
            this.btnReset = new System.Windows.Forms.Button();
            this.btnRefreshInfo = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.pnlStatus = new System.Windows.Forms.Panel();
            this.lblStatusTitle = new System.Windows.Forms.Label();
            this.lblBackupStatus = new System.Windows.Forms.Label();
            this.sep = new System.Windows.Forms.Label();
            this.lblDiskInfo = new System.Windows.Forms.Label();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.lblUrl = new System.Windows.Forms.Label();
            this.lblOrg = new System.Windows.Forms.Label();
            this.lblToken = new System.Windows.Forms.Label();
            this.lblBucket = new System.Windows.Forms.Label();
            this.lblBackupDir = new System.Windows.Forms.Label();
            this.btn_Scheduling = new System.Windows.Forms.Button();
            this.pnlStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtUrl
            // 
            this.txtUrl.Enabled = false;
            this.txtUrl.Location = new System.Drawing.Point(80, 10);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new System.Drawing.Size(510, 23);
            this.txtUrl.TabIndex = 1;
            // 
            // txtOrg
            // 
            this.txtOrg.Location = new System.Drawing.Point(80, 40);
            this.txtOrg.Name = "txtOrg";
            this.txtOrg.Size = new System.Drawing.Size(200, 23);
            this.txtOrg.TabIndex = 3;
            // 
            // txtToken
            // 
            this.txtToken.Location = new System.Drawing.Point(345, 40);
            this.txtToken.Name = "txtToken";
            this.txtToken.PasswordChar = '*';
            this.txtToken.Size = new System.Drawing.Size(245, 23);
            this.txtToken.TabIndex = 5;
            // 
            // txtBucket
            // 
            this.txtBucket.Location = new System.Drawing.Point(80, 70);
            this.txtBucket.Name = "txtBucket";
            this.txtBucket.Size = new System.Drawing.Size(200, 23);
            this.txtBucket.TabIndex = 7;
            // 
            // txtBackupDir
            // 
            this.txtBackupDir.Location = new System.Drawing.Point(80, 100);
            this.txtBackupDir.Name = "txtBackupDir";
            this.txtBackupDir.Size = new System.Drawing.Size(430, 23);
            this.txtBackupDir.TabIndex = 9;
            // 
            // btnBrowseBackupDir
            // 
            this.btnBrowseBackupDir.Location = new System.Drawing.Point(515, 98);
            this.btnBrowseBackupDir.Name = "btnBrowseBackupDir";
            this.btnBrowseBackupDir.Size = new System.Drawing.Size(75, 25);
            this.btnBrowseBackupDir.TabIndex = 10;
            this.btnBrowseBackupDir.Text = "瀏覽...";
            this.btnBrowseBackupDir.UseVisualStyleBackColor = true;
            this.btnBrowseBackupDir.Click += new System.EventHandler(this.BtnBrowseBackupDir_Click);
            // 
            // btnBackup
            // 
            this.btnBackup.Location = new System.Drawing.Point(23, 135);
            this.btnBackup.Name = "btnBackup";
            this.btnBackup.Size = new System.Drawing.Size(160, 32);
            this.btnBackup.TabIndex = 11;
            this.btnBackup.Text = "▶ 執行備份";
            this.btnBackup.UseVisualStyleBackColor = true;
            this.btnBackup.Click += new System.EventHandler(this.BtnBackup_Click);
            // 
            // btnRestore
            // 
            this.btnRestore.Location = new System.Drawing.Point(186, 135);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.Size = new System.Drawing.Size(160, 32);
            this.btnRestore.TabIndex = 12;
            this.btnRestore.Text = "📂 選擇檔案還原";
            this.btnRestore.UseVisualStyleBackColor = true;
            this.btnRestore.Click += new System.EventHandler(this.BtnRestore_Click);
            // 
            // btnReset
            // 
            this.btnReset.ForeColor = System.Drawing.Color.DarkRed;
            this.btnReset.Location = new System.Drawing.Point(354, 174);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(130, 32);
            this.btnReset.TabIndex = 13;
            this.btnReset.Text = "⚠ 重置備份狀態";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Visible = false;
            this.btnReset.Click += new System.EventHandler(this.BtnReset_Click);
            // 
            // btnRefreshInfo
            // 
            this.btnRefreshInfo.Location = new System.Drawing.Point(480, 174);
            this.btnRefreshInfo.Name = "btnRefreshInfo";
            this.btnRefreshInfo.Size = new System.Drawing.Size(130, 32);
            this.btnRefreshInfo.TabIndex = 14;
            this.btnRefreshInfo.Text = "🔄 重新整理資訊";
            this.btnRefreshInfo.UseVisualStyleBackColor = true;
            this.btnRefreshInfo.Visible = false;
            this.btnRefreshInfo.Click += new System.EventHandler(this.BtnRefreshInfo_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(20, 185);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(590, 18);
            this.progressBar.TabIndex = 15;
            // 
            // pnlStatus
            // 
            this.pnlStatus.BackColor = System.Drawing.Color.FromArgb(245, 248, 255);
            this.pnlStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlStatus.Controls.Add(this.lblStatusTitle);
            this.pnlStatus.Controls.Add(this.lblBackupStatus);
            this.pnlStatus.Controls.Add(this.sep);
            this.pnlStatus.Controls.Add(this.lblDiskInfo);
            this.pnlStatus.Location = new System.Drawing.Point(20, 212);
            this.pnlStatus.Name = "pnlStatus";
            this.pnlStatus.Size = new System.Drawing.Size(590, 115);
            this.pnlStatus.TabIndex = 16;
            // 
            // lblStatusTitle
            // 
            this.lblStatusTitle.AutoSize = true;
            this.lblStatusTitle.Font = new System.Drawing.Font("微軟正黑體", 9F, System.Drawing.FontStyle.Bold);
            this.lblStatusTitle.ForeColor = System.Drawing.Color.Navy;
            this.lblStatusTitle.Location = new System.Drawing.Point(8, 6);
            this.lblStatusTitle.Name = "lblStatusTitle";
            this.lblStatusTitle.Size = new System.Drawing.Size(115, 16);
            this.lblStatusTitle.TabIndex = 0;
            this.lblStatusTitle.Text = "─── 備份狀態 ───";
            // 
            // lblBackupStatus
            // 
            this.lblBackupStatus.Location = new System.Drawing.Point(8, 28);
            this.lblBackupStatus.Name = "lblBackupStatus";
            this.lblBackupStatus.Size = new System.Drawing.Size(572, 45);
            this.lblBackupStatus.TabIndex = 1;
            this.lblBackupStatus.Text = "讀取中...";
            // 
            // sep
            // 
            this.sep.AutoSize = true;
            this.sep.Font = new System.Drawing.Font("微軟正黑體", 9F, System.Drawing.FontStyle.Bold);
            this.sep.ForeColor = System.Drawing.Color.DarkGreen;
            this.sep.Location = new System.Drawing.Point(8, 75);
            this.sep.Name = "sep";
            this.sep.Size = new System.Drawing.Size(151, 16);
            this.sep.TabIndex = 2;
            this.sep.Text = "─── 伺服器磁碟資訊 ───";
            this.sep.Visible = false;
            // 
            // lblDiskInfo
            // 
            this.lblDiskInfo.Location = new System.Drawing.Point(8, 95);
            this.lblDiskInfo.Name = "lblDiskInfo";
            this.lblDiskInfo.Size = new System.Drawing.Size(572, 20);
            this.lblDiskInfo.TabIndex = 3;
            this.lblDiskInfo.Text = "查詢中...";
            this.lblDiskInfo.Visible = false;
            // 
            // txtLog
            // 
            this.txtLog.BackColor = System.Drawing.Color.FromArgb(20, 20, 30);
            this.txtLog.Font = new System.Drawing.Font("Consolas", 8.5F);
            this.txtLog.ForeColor = System.Drawing.Color.LightGreen;
            this.txtLog.Location = new System.Drawing.Point(20, 338);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(590, 275);
            this.txtLog.TabIndex = 17;
            // 
            // lblUrl
            // 
            this.lblUrl.AutoSize = true;
            this.lblUrl.Location = new System.Drawing.Point(20, 13);
            this.lblUrl.Name = "lblUrl";
            this.lblUrl.Size = new System.Drawing.Size(33, 16);
            this.lblUrl.TabIndex = 0;
            this.lblUrl.Text = "URL:";
            // 
            // lblOrg
            // 
            this.lblOrg.AutoSize = true;
            this.lblOrg.Location = new System.Drawing.Point(20, 43);
            this.lblOrg.Name = "lblOrg";
            this.lblOrg.Size = new System.Drawing.Size(32, 16);
            this.lblOrg.TabIndex = 2;
            this.lblOrg.Text = "Org:";
            // 
            // lblToken
            // 
            this.lblToken.AutoSize = true;
            this.lblToken.Location = new System.Drawing.Point(295, 43);
            this.lblToken.Name = "lblToken";
            this.lblToken.Size = new System.Drawing.Size(45, 16);
            this.lblToken.TabIndex = 4;
            this.lblToken.Text = "Token:";
            // 
            // lblBucket
            // 
            this.lblBucket.AutoSize = true;
            this.lblBucket.Location = new System.Drawing.Point(20, 73);
            this.lblBucket.Name = "lblBucket";
            this.lblBucket.Size = new System.Drawing.Size(47, 16);
            this.lblBucket.TabIndex = 6;
            this.lblBucket.Text = "Bucket:";
            // 
            // lblBackupDir
            // 
            this.lblBackupDir.AutoSize = true;
            this.lblBackupDir.Location = new System.Drawing.Point(20, 103);
            this.lblBackupDir.Name = "lblBackupDir";
            this.lblBackupDir.Size = new System.Drawing.Size(58, 16);
            this.lblBackupDir.TabIndex = 8;
            this.lblBackupDir.Text = "儲存路徑:";
            // 
            // btn_Scheduling
            // 
            this.btn_Scheduling.Location = new System.Drawing.Point(345, 136);
            this.btn_Scheduling.Name = "btn_Scheduling";
            this.btn_Scheduling.Size = new System.Drawing.Size(160, 32);
            this.btn_Scheduling.TabIndex = 12;
            this.btn_Scheduling.Text = "📅 Enable Schedule";
            this.btn_Scheduling.UseVisualStyleBackColor = true;
            this.btn_Scheduling.Click += new System.EventHandler(this.btn_Scheduling_Click);
            // 
            // FormBackupUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 641);
            this.Controls.Add(this.lblUrl);
            this.Controls.Add(this.txtUrl);
            this.Controls.Add(this.lblOrg);
            this.Controls.Add(this.txtOrg);
            this.Controls.Add(this.lblToken);
            this.Controls.Add(this.txtToken);
            this.Controls.Add(this.lblBucket);
            this.Controls.Add(this.txtBucket);
            this.Controls.Add(this.lblBackupDir);
            this.Controls.Add(this.txtBackupDir);
            this.Controls.Add(this.btnBrowseBackupDir);
            this.Controls.Add(this.btnBackup);
            this.Controls.Add(this.btn_Scheduling);
            this.Controls.Add(this.btnRestore);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.pnlStatus);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.btnRefreshInfo);
            this.Controls.Add(this.btnReset);
            this.Font = new System.Drawing.Font("微軟正黑體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(640, 680);
            this.Name = "FormBackupUI";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "InfluxDB Tool";
            this.pnlStatus.ResumeLayout(false);
            this.pnlStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
