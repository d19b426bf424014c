using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using InfluxBackupWinForms;
using InfluxDbStub;
using ScheduledTaskSetup;
using Xunit;

namespace Tests
{
    // 001's tray and its schedule, on FormBackupUI as Program.Main creates it.
    public class InfluxTrayScheduleTests : IDisposable
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly InfluxDbServer server = new InfluxDbServer(InfluxDbServer.FreePort(), "my-org", "test-token", null, null, "plant1");
        readonly string backupDir = Path.Combine(Path.GetTempPath(), "influx-" + Guid.NewGuid().ToString("N"));
        static readonly string ProfileDir = Path.GetDirectoryName(InfluxBackupConfig.GetConfigPath("default"));
        static readonly string HistoryLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backup_history.log");

        public InfluxTrayScheduleTests()
        {
            if (Directory.Exists(ProfileDir)) Directory.Delete(ProfileDir, true);
            File.Delete(HistoryLog);
        }

        public void Dispose()
        {
            server.Dispose();
            ScheduledTaskManager.DeleteTask("InfluxTool");
            if (Directory.Exists(ProfileDir)) Directory.Delete(ProfileDir, true);
            if (Directory.Exists(backupDir)) Directory.Delete(backupDir, true);
            File.Delete(HistoryLog);
        }

        static T Field<T>(FormBackupUI form, string name) => (T)typeof(FormBackupUI).GetField(name, Private).GetValue(form);

        static bool WaitFor(Func<bool> condition, double seconds)
        {
            for (var until = DateTime.Now.AddSeconds(seconds); !condition() && DateTime.Now < until; Thread.Sleep(10))
                Application.DoEvents();
            return condition();
        }

        static string Gunzip(string path)
        {
            using (var reader = new StreamReader(new System.IO.Compression.GZipStream(File.OpenRead(path), System.IO.Compression.CompressionMode.Decompress)))
                return reader.ReadToEnd();
        }

        FormBackupUI Form(string schedulingEnable)
        {
            new InfluxBackupConfig { Url = server.Url, Org = "my-org", Auth = new InfluxAuth { Token = "test-token" }, BackupDir = backupDir, Window = "1000d", SchedulingEnable = schedulingEnable }.Save("default");
            return new FormBackupUI();
        }

        void Write(string line)
        {
            var client = new InfluxClient(server.Url, "my-org");
            client.AuthToken("test-token");
            System.Threading.Tasks.Task.Run(() => client.WriteAsync("plant1", line)).Wait();
        }

        [Fact]
        public void CloseWithScheduleOnHidesToTrayAndTheMenuShowsItAgain()
        {
            ScheduledTaskManager.CreateTask("InfluxTool", "InfluxBackupWinForms.exe", 2, 30);
            using (var form = Form("true"))
            {
                var tray = Field<NotifyIcon>(form, "_notifyIcon");
                Assert.Equal("No backup records (never backed up or reset)", Field<Label>(form, "lblBackupStatus").Text);
                form.Show();
                Application.DoEvents();

                form.Close();
                Application.DoEvents();
                Assert.False(form.IsDisposed);
                Assert.False(form.Visible);
                Assert.True(tray.Visible);

                tray.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Show Main Form").PerformClick();
                Assert.True(form.Visible);
                tray.Visible = false;
            }
        }

        [Fact]
        public void ScheduleSwitchedOffAndOnAgainBacksUpAtItsMinute()
        {
            // The time picker offers the current minute, which must last until the timer fires.
            while (DateTime.Now.Second > 50) Thread.Sleep(500);
            long t0 = (DateTime.UtcNow.AddMinutes(-5).Ticks - 621355968000000000) * 100;
            Write($"temp,line=A value=1 {t0}");
            using (var form = Form(""))
            using (var answer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                // Accepts every dialog: the time picker, the notices and the Yes of the stop.
                answer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        if (f != form && f.AcceptButton is Button b) f.DialogResult = b.DialogResult;
                };
                answer.Start();
                var log = Field<TextBox>(form, "txtLog");
                typeof(FormBackupUI).GetMethod("BtnBackup_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
                Assert.True(WaitFor(() => log.Text.Contains("=== Backup complete ==="), 30), log.Text);
                Write($"temp,line=A value=2 {(DateTime.UtcNow.Ticks - 621355968000000000) * 100}");
                Thread.Sleep(1100);

                var click = typeof(FormBackupUI).GetMethod("btn_Scheduling_Click", Private);
                click.Invoke(form, new object[] { null, EventArgs.Empty });
                click.Invoke(form, new object[] { null, EventArgs.Empty });
                Assert.False(ScheduledTaskManager.IsTaskExists("InfluxTool"));
                click.Invoke(form, new object[] { null, EventArgs.Empty });
                Assert.Equal(DateTime.Now.ToString("HH:mm"), InfluxBackupConfig.Load("default").Scheduling);

                // The 30 s check, sooner.
                Field<System.Windows.Forms.Timer>(form, "_scheduleCheckTimer").Interval = 100;
                Assert.True(WaitFor(() => File.Exists(HistoryLog), 10), log.Text);
                Assert.Contains("SUCCESS - Scheduled backup completed", File.ReadAllText(HistoryLog));
                Assert.Contains(Directory.GetFiles(backupDir, "plant1_*.lp.gz"), f => Gunzip(f).Contains("value=2"));
            }
        }
    }
}
