using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using InfluxBackupWinForms;
using InfluxDbStub;
using Newtonsoft.Json.Linq;
using ScheduledTaskSetup;
using Xunit;

namespace Tests
{
    public class InfluxBackupTests : IDisposable
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly InfluxDbServer server = new InfluxDbServer(InfluxDbServer.FreePort(), "my-org", "test-token", null, null, "plant1", "plant2", "restored");
        readonly string backupDir = Path.Combine(Path.GetTempPath(), "influx-" + Guid.NewGuid().ToString("N"));
        static readonly string ProfileDir = Path.GetDirectoryName(InfluxBackupConfig.GetConfigPath("default"));

        public InfluxBackupTests()
        {
            if (Directory.Exists(ProfileDir)) Directory.Delete(ProfileDir, true);
        }

        public void Dispose()
        {
            server.Dispose();
            ScheduledTaskManager.DeleteTask("InfluxTool");
            if (Directory.Exists(ProfileDir)) Directory.Delete(ProfileDir, true);
            if (Directory.Exists(backupDir)) Directory.Delete(backupDir, true);
        }

        InfluxBackupConfig Config(string token = "test-token") =>
            new InfluxBackupConfig { Url = server.Url, Org = "my-org", Auth = new InfluxAuth { Token = token }, BackupDir = backupDir, Window = "1000d" };

        FormBackupUI Form(InfluxBackupConfig cfg)
        {
            cfg.Save("default");
            return new FormBackupUI();
        }

        void Write(string bucket, string lines)
        {
            var client = new InfluxClient(server.Url, "my-org");
            client.AuthToken("test-token");
            Wait(() => client.WriteAsync(bucket, lines));
        }

        // Tests stay synchronous: an async test moves the tests after it off the thread whose
        // Windows Forms timers and message loop the UI tests use.
        static void Wait(Func<Task> job) => Task.Run(job).Wait();

        static long Ns(DateTime utc) => (utc.Ticks - 621355968000000000) * 100;

        static string[] Lines(string gzPath)
        {
            using (var reader = new StreamReader(new GZipStream(File.OpenRead(gzPath), CompressionMode.Decompress)))
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        string[] Files(string bucket) => Directory.GetFiles(backupDir, bucket + "_*.lp.gz").OrderBy(f => f).ToArray();

        // Runs a button handler of the form and pumps messages until the log shows the mark or an error.
        static string Run(FormBackupUI form, string handler, string mark)
        {
            var log = (TextBox)typeof(FormBackupUI).GetField("txtLog", Private).GetValue(form);
            log.Clear();
            typeof(FormBackupUI).GetMethod(handler, Private).Invoke(form, new object[] { null, EventArgs.Empty });
            for (var until = DateTime.Now.AddSeconds(30); !log.Text.Contains(mark) && !log.Text.Contains("[Error]") && DateTime.Now < until; Thread.Sleep(10))
                Application.DoEvents();
            return log.Text;
        }

        [Fact]
        public void BackupWritesEveryBucketThenOnlyNewerPoints()
        {
            long t0 = Ns(DateTime.UtcNow.AddHours(-2));
            Write("plant1", $"temp,line=A value=21.5 {t0}\ntemp,line=A value=22 {t0 + 60000000000}\n");
            Write("plant2", $"count,line=B n=7i {t0}\n");
            using (var form = Form(Config()))
            {
                Assert.Contains("=== Backup complete ===", Run(form, "BtnBackup_Click", "=== Backup complete ==="));
                Assert.Equal(new[] { $"temp,line=A value=21.5 {t0}", $"temp,line=A value=22 {t0 + 60000000000}" }, Lines(Files("plant1").Single()));
                Assert.Equal(new[] { $"count,line=B n=7i {t0}" }, Lines(Files("plant2").Single()));

                long t1 = Ns(DateTime.UtcNow);
                Write("plant1", $"temp,line=A value=23 {t1}\n");
                Thread.Sleep(1100);
                Assert.Contains("=== Backup complete ===", Run(form, "BtnBackup_Click", "=== Backup complete ==="));
                Assert.Equal(new[] { $"temp,line=A value=23 {t1}" }, Lines(Files("plant1")[1]));
                Assert.Single(Files("plant2"));
            }
        }

        [Fact]
        public void RestoreWritesTheFilesIntoTheBucket()
        {
            var lines = new[] { "big,line=A n=9007199254740993i 1700000003000000000", "big,line=A u=18446744073709551615u 1700000003000000000", "count,line=A n=7i 1700000001000000000", "note,line=A text=\"a b\" 1700000002000000000", "note,line=A text=\"say \\\"hi\\\", ok\" 1700000004000000000", "temp,line=A,site=north\\ hall value=1.5 1700000000123456789" };
            Directory.CreateDirectory(backupDir);
            string file = Path.Combine(backupDir, "in.lp.gz");
            using (var writer = new StreamWriter(new GZipStream(File.Create(file), CompressionMode.Compress)))
                writer.Write(string.Join("\n", lines) + "\n");
            var cfg = Config();
            cfg.Buckets = new JArray("restored");
            var service = new InfluxBackupService();

            Wait(() => service.RestoreAsync(new[] { file }, "restored", cfg, null));
            Wait(() => service.BackupAsync("default", cfg, null));

            Assert.Equal(lines, Lines(Files("restored").Single()).OrderBy(l => l, StringComparer.Ordinal));
        }

        [Fact]
        public void ConfigIsSavedEncryptedAndLoadedBack()
        {
            var cfg = Config();
            cfg.Rentelin = "true";
            cfg.SavePlain("default");
            using (var form = new FormBackupUI())
            {
                Assert.True(((TextBox)typeof(FormBackupUI).GetField("txtOrg", Private).GetValue(form)).Enabled);
                typeof(FormBackupUI).GetMethod("SaveConfig", Private).Invoke(form, null);
            }

            Assert.False(File.Exists(InfluxBackupConfig.PlainConfigPath("default")));
            Assert.DoesNotContain("test-token", File.ReadAllText(InfluxBackupConfig.EncryptedConfigPath("default")));
            var loaded = InfluxBackupConfig.Load("default");
            Assert.Equal(new[] { server.Url, "my-org", "test-token", backupDir, "false" }, new[] { loaded.Url, loaded.Org, loaded.Auth.Token, loaded.BackupDir, loaded.Rentelin });
            Assert.Equal(JTokenType.String, loaded.Buckets.Type);
            Assert.Equal("all", (string)loaded.Buckets);
        }

        [Fact]
        public void ScheduleButtonRegistersAndRemovesTheTask()
        {
            using (var form = Form(Config()))
            using (var answer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                // Closes the first time picker, then accepts every dialog the button opens (the time picker, the notices, the Yes of the stop).
                bool pickerClosed = false;
                answer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        if (f is DateTimeUI && !pickerClosed) { pickerClosed = true; f.Close(); }
                        else if (f != form && f.AcceptButton is Button b) f.DialogResult = b.DialogResult;
                };
                answer.Start();
                var click = typeof(FormBackupUI).GetMethod("btn_Scheduling_Click", Private);

                click.Invoke(form, new object[] { null, EventArgs.Empty });
                Assert.False(ScheduledTaskManager.IsTaskExists("InfluxTool"));

                click.Invoke(form, new object[] { null, EventArgs.Empty });
                Assert.True(ScheduledTaskManager.IsTaskExists("InfluxTool"));
                Assert.Equal("true", InfluxBackupConfig.Load("default").SchedulingEnable);
                Assert.Matches(@"^\d\d:\d\d$", InfluxBackupConfig.Load("default").Scheduling);

                click.Invoke(form, new object[] { null, EventArgs.Empty });
                Assert.False(ScheduledTaskManager.IsTaskExists("InfluxTool"));
                Assert.Equal("false", InfluxBackupConfig.Load("default").SchedulingEnable);
            }
        }

        [Fact]
        public void WrongTokenIsLoggedAsAnError()
        {
            using (var form = Form(Config("wrong-token")))
            {
                string log = Run(form, "BtnBackup_Click", "=== Backup complete ===");
                Assert.Contains("[Error] InfluxDB 401 Unauthorized", log);
                Assert.DoesNotContain("=== Backup complete ===", log);
            }
        }
    }
}
