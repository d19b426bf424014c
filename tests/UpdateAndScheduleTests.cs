using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Strings;
using netDumbster.smtp;
using Newtonsoft.Json.Linq;
using Records;
using Stubs;
using UsageTimerLibrary;
using Xunit;
using AppSettings = EZ_UAQ_Utility_Framework4_7.Properties.Settings;
using static Tests.MainForm4JobTests;

namespace Tests
{
    // The update with the helper installer (J17), the companion tool (J20) and the scheduled report
    // by mail and web notice (J18), each on a MainForm4 loaded as Program2 shows it, against the
    // device stand-in, the loopback SFTP server, a local mail server with STARTTLS and a local web
    // listener.
    public class UpdateAndScheduleTests
    {
        private static void Set(object owner, string name, object value) => owner.GetType().GetField(name, Any).SetValue(owner, value);

        private static object Call(MainForm4 form, string name, params object[] args) => typeof(MainForm4).GetMethod(name, Any).Invoke(form, args);

        /// <summary>
        /// Loads the form in a temporary working folder with the shipped language file, with one
        /// ticked row for the gateway, and runs a job on it. Every other window is offered to
        /// answer first; one it does not take is closed and its title recorded. The program's
        /// settings and the trial's state are put back afterwards.
        /// </summary>
        private static void Run(DeviceGateway gateway, Action<MainForm4, List<string>> job, Func<Form, bool> answer = null)
        {
            var settings = AppSettings.Default.Properties.Cast<SettingsProperty>().ToDictionary(property => property.Name, property => AppSettings.Default[property.Name]);
            try
            {
                MainForm4JobTests.Run(null, (form, dialogs) =>
                {
                    try
                    {
                        form.CompleteScan();
                        Field<DataGridView>(form, "ResultsGrid").Rows.Add(true, gateway.Model, "gateway", "127.0.0.1:8000", "127.0.0.1", "1.0", "", "5", "");
                        job(form, dialogs);
                    }
                    finally
                    {
                        Field<System.Windows.Forms.Timer>(form, "pollTimer").Stop();
                    }
                }, answer);
            }
            finally
            {
                foreach (KeyValuePair<string, object> setting in settings)
                {
                    AppSettings.Default[setting.Key] = setting.Value;
                }
                AppSettings.Default.Save();
            }
        }

        [Fact]
        public void J17_BehindTheRefusedValidateTheUpdatePackageIsUploadedToTheGateway()
        {
            // The family of the stand-in's model, and the remote folder of that family's account.
            string family = StringTable.LookupString396();
            string remote = (string)JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SftpProfiles.json")))[2]["folder"];
            string package = StringTable.LookupString1565() + "127.0.0.1" + StringTable.LookupString825();
            File.Delete(remote + package);
            using (var gateway = new DeviceGateway { Model = "GW-" + family })
            {
                gateway.Start();
                Run(gateway, (form, dialogs) =>
                {
                    DataGridView grid = Field<DataGridView>(form, "ResultsGrid");
                    // The click with no row ticked: the missing installer is passed over and the
                    // update stops at its notice.
                    grid[0, 0].Value = false;
                    Call(form, "OnUpdateClicked", null, EventArgs.Empty);
                    Assert.True(WaitFor(() => dialogs.Count == 1, 5));
                    grid[0, 0].Value = true;
                    Assert.Equal(StringTable.LookupString365(), Call(form, "DetectRequiredAction"));

                    // What the update has set up when Validate is asked: update mode, the key and
                    // the helper's list file. Then what HandleStageResult runs once it passes.
                    Set(form, "updateVersion", StringTable.LookupString880());
                    Set(form, "ConversionResult", "KEY17");
                    string listFile = Path.Combine(Environment.CurrentDirectory, StringTable.LookupString1564());
                    File.WriteAllText(listFile, "update list");
                    Call(form, "ApplyProfileByCode", StringTable.LookupString1036());
                    Assert.True((bool)Call(form, "CreateTarPackage", StringTable.LookupString1565() + "127.0.0.1", listFile));
                    Call(form, "ApplyUpdate", true, 0, StringTable.LookupString1036() + StringTable.LookupString71() + "KEY17");

                    // The device's done reply closes the host's step once the upload is through.
                    Assert.True(WaitFor(() => Field<int>(form, "CompletedCount") == 1, 60));
                    Assert.Equal(new FileInfo(Path.Combine(Environment.CurrentDirectory, package)).Length, new FileInfo(remote + package).Length);
                    Assert.Single(dialogs);
                });
            }
            File.Delete(remote + package);
            // The folders that the update's start clears and makes beside the program.
            Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString1576()), true);
            Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString1578()), true);
        }

        [Fact]
        public void J17_AnUpdateForAHostWithoutDefinitionEnablesTheWindowAgain()
        {
            using (var gateway = new DeviceGateway { Model = "GW-" + StringTable.LookupString396() })
            {
                Run(gateway, (form, dialogs) =>
                {
                    // No version reply came, so no definition names the host.
                    Assert.Equal(StringTable.LookupString365(), Call(form, "DetectRequiredAction"));
                    Call(form, "DisableTransferControls");
                    string folder = Environment.CurrentDirectory;
                    Call(form, "ApplyUpdateStep", "127.0.0.1", folder, Path.Combine(folder, StringTable.LookupString1577()), folder, folder);
                    Assert.True(WaitFor(() => Field<TabControl>(form, "mainTabs").Enabled && Field<ToolStrip>(form, "toolStrip").Enabled, 10));
                    Assert.Empty(dialogs);
                });
            }
        }

        [Fact]
        public void J20_AfterTheVersionReplyTheToolIsStartedWithTheDevicesFlags()
        {
            using (var gateway = new DeviceGateway { Model = "GW-" + StringTable.LookupString396() })
            {
                gateway.Start();
                Run(gateway, (form, dialogs) =>
                {
                    Assert.Equal(StringTable.LookupString365(), Call(form, "DetectRequiredAction"));
                    // The key prompt's answer, then the check and the start (the tool is not here).
                    Set(form, "ConversionResult", "KEY20");
                    string folder = Environment.CurrentDirectory;
                    string settingsFile = Path.Combine(folder, StringTable.LookupString1629()) + StringTable.LookupString1632();
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString1629()) + StringTable.LookupString1632(), settingsFile);
                    string tool = Path.Combine(folder, StringTable.LookupString1609());
                    TextWriter console = Console.Out;
                    var written = new StringWriter();
                    Console.SetOut(written);
                    try
                    {
                        Call(form, "CheckAndPatch", folder, tool, "game");
                    }
                    finally
                    {
                        Console.SetOut(console);
                        Call(form, "StopTimer");
                    }

                    // The flags are the device's answer to the version request.
                    JObject settings = JObject.Parse(File.ReadAllText(settingsFile));
                    Assert.Equal(gateway.Parts[StringTable.LookupString1612()], (string)settings[StringTable.LookupString1634()]);
                    Assert.Equal(gateway.Parts[StringTable.LookupString1613()], (string)settings[StringTable.LookupString1635()]);
                    Assert.Equal(tool, (string)settings[StringTable.LookupString1638()]);
                    Assert.Contains(StringTable.LookupString1559(), written.ToString());
                    Assert.Empty(dialogs);
                });
            }
        }

        [Fact]
        public void J18_TheTimeOfASwitchedOffSlotSendsNothingAndLeavesTheOtherSlotFree()
        {
            foreach (bool firstOn in new[] { true, false })
            {
                var form = (MainForm4)FormatterServices.GetUninitializedObject(typeof(MainForm4));
                foreach (string day in new[] { "MondayEnabled", "TuesdayEnabled", "IsScaled", "ThursdayEnabled", "FridayEnabled", "SaturdayEnabled", "SundayEnabled" })
                {
                    typeof(MainForm4).GetField(day, Any).SetValue(form, true);
                }
                typeof(MainForm4).GetField("FirstSlotEnabled", Any).SetValue(form, firstOn);
                typeof(MainForm4).GetField("SecondSlotEnabled", Any).SetValue(form, !firstOn);
                // The switched-off slot's time is now, the other slot's is not.
                typeof(MainForm4).GetField(firstOn ? "SecondPushTime" : "FirstPushTime", Any).SetValue(form, DateTime.Now.ToString(StringTable.LookupString165()));
                typeof(MainForm4).GetField(firstOn ? "FirstPushTime" : "SecondPushTime", Any).SetValue(form, "--:--");
                Call(form, "OnTimerTick", null, EventArgs.Empty);
                Assert.False((bool)typeof(MainForm4).GetField("SlotAlreadyHandled", Any).GetValue(form));
            }
        }

        [Fact]
        public void J18_TheReportAtItsMinuteGoesByMailAndWebNoticeWithTheTickedDevicesAnswer()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // A certificate for localhost that Mono's TLS trusts for this user while the test runs.
            string subject = "/O=" + Path.GetFileName(folder) + "/CN=localhost";
            Openssl(folder, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj " + subject + " -addext subjectAltName=DNS:localhost");
            Openssl(folder, "pkcs12 -export -out cert.pfx -inkey key.pem -in cert.pem -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            string trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            string trusted = Path.Combine(trust, Openssl(folder, "x509 -hash -noout -in cert.pem").Trim() + ".0");
            File.Copy(Path.Combine(folder, "cert.pem"), trusted);
            var certificate = new X509Certificate2(Path.Combine(folder, "cert.pfx"), "");
            var front = new TcpListener(IPAddress.Loopback, 587);
            var web = new HttpListener();
            web.Prefixes.Add("http://127.0.0.1:8089/");
            string notice = null;
            try
            {
                using (SimpleSmtpServer mail = netDumbster.smtp.Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build())
                using (var gateway = new DeviceGateway())
                {
                    front.Start();
                    Task.Run(() => ServeStartTls(front, certificate, mail.Configuration.Port));
                    web.Start();
                    Task.Run(() =>
                    {
                        HttpListenerContext context = web.GetContext();
                        notice = context.Request.RawUrl;
                        context.Response.Close(Encoding.ASCII.GetBytes("OK"), false);
                    });
                    gateway.Start();
                    DateTime slot = DateTime.Now.AddSeconds(5);
                    Run(gateway, (form, dialogs) =>
                    {
                        // The settings screen, filled and saved; then the schedule switched on.
                        Call(form, "OnOpenSettings", null, EventArgs.Empty);
                        Call(form, "RefreshOnEvent", null, EventArgs.Empty);
                        Assert.True(Field<System.Windows.Forms.Timer>(form, "pollTimer").Enabled);
                        Assert.True(WaitFor(() => notice != null && mail.ReceivedEmailCount == 1, 75));
                        Assert.Empty(dialogs);
                    }, open =>
                    {
                        if (!(open is SchedulerForm) || !open.Visible)
                        {
                            return false;
                        }
                        foreach (CheckBox box in open.Controls.OfType<CheckBox>())
                        {
                            box.Checked = box.Name != "SecondSlotEnabled";
                        }
                        ((DateTimePicker)open.Controls["firstTimePicker"]).Value = slot;
                        open.Controls["MailRecipientBox"].Text = "ops@plant.example";
                        open.Controls["MailSenderBox"].Text = "records@plant.example";
                        open.Controls["MailPasswordBox"].Text = "s3cret";
                        open.Controls["AddressKeyBox"].Text = "127.0.0.1:8089";
                        open.Controls["ValueKeyBox"].Text = "notify?msg=";
                        ((Button)open.Controls["okButton"]).PerformClick();
                        return true;
                    });

                    // Both carry the ticked device's key and address and its answer: the status
                    // summary, which begins with the first certificate kind and its value.
                    string line = gateway.Model + StringTable.LookupString1664() + "127.0.0.1" + StringTable.LookupString1665() + StringTable.LookupString72();
                    Assert.Contains(line + StringTable.LookupString927(), Uri.UnescapeDataString(notice));
                    SmtpMessage message = mail.ReceivedEmail[0];
                    Assert.Equal("records@plant.example", message.FromAddress.Address);
                    Assert.Equal("ops@plant.example", message.ToAddresses.Single().Address);
                    Assert.Contains(line + StringTable.LookupString927(), message.MessageParts[0].BodyData);
                }
            }
            finally
            {
                front.Stop();
                web.Close();
                File.Delete(trusted);
                Directory.Delete(folder, true);
            }
        }

        private static string Openssl(string folder, string arguments)
        {
            var start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        /// <summary>
        /// The STARTTLS step in front of the mail server package, which speaks plain SMTP: offers
        /// STARTTLS, takes the TLS handshake with the certificate, then relays the dialogue inside
        /// TLS to the package's server, whose own greeting the client has already had.
        /// </summary>
        private static void ServeStartTls(TcpListener front, X509Certificate2 certificate, int port)
        {
            using (TcpClient client = front.AcceptTcpClient())
            using (NetworkStream plain = client.GetStream())
            {
                var reader = new StreamReader(plain, Encoding.ASCII);
                var writer = new StreamWriter(plain, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null && !line.StartsWith("STARTTLS", StringComparison.OrdinalIgnoreCase))
                {
                    writer.WriteLine(line.StartsWith("EHLO", StringComparison.OrdinalIgnoreCase) ? "250-localhost\r\n250 STARTTLS" : "250 OK");
                }
                writer.WriteLine("220 ready");
                using (var tls = new SslStream(plain))
                using (var back = new TcpClient("127.0.0.1", port))
                using (NetworkStream server = back.GetStream())
                {
                    tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                    while (server.ReadByte() != '\n')
                    {
                    }
                    Task answers = Task.Run(() => server.CopyTo(tls));
                    tls.CopyTo(server);
                    answers.Wait(5000);
                }
            }
        }
    }
}
