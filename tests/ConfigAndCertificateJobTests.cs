using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using App.Strings;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.X509;
using Records;
using Renci.SshNet;
using Stubs;
using UsageTimerLibrary;
using Xunit;
using AppSettings = EZ_UAQ_Utility_Framework4_7.Properties.Settings;
using static Tests.MainForm4JobTests;

namespace Tests
{
    // The configuration and certificate jobs (J8, J12, J13, J14, J16, J19) on a MainForm4 loaded as
    // Program2 shows it, against the device stand-in and the SFTP server on loopback; each job is
    // continued behind its licence check, which the stand-in refuses.
    public class ConfigAndCertificateJobTests
    {
        private const string Key = "KEY14";

        private static object Field(MainForm4 form, string name) => typeof(MainForm4).GetField(name, Any).GetValue(form);

        private static void Set(MainForm4 form, string name, object value) => typeof(MainForm4).GetField(name, Any).SetValue(form, value);

        private static object Call(MainForm4 form, string name, params object[] args) => typeof(MainForm4).GetMethods(Any).First(method => method.Name == name && method.GetParameters().Length == args.Length).Invoke(form, args);

        private static string Base(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        private static void Row(ISheet sheet, int index, params object[] cells)
        {
            IRow row = sheet.CreateRow(index);
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i] is double number)
                {
                    row.CreateCell(i).SetCellValue(number);
                }
                else
                {
                    row.CreateCell(i).SetCellValue((string)cells[i]);
                }
            }
        }

        /// <summary>
        /// A workbook in the layout SheetImporter reads: the brokers (Lr), the point sheet Ei, and
        /// the module sheets EK and Ek_ with their ports; each sheet holds one module with three
        /// points, a word output, a word input and a bit output. The mistake repeats a point name
        /// of the point sheet; the clash gives the Ek_ module the EK module's Ep value as its EP.
        /// </summary>
        private static void WriteWorkbook(string path, bool repeatedName = false, bool clash = false)
        {
            string[] detail = { StringTable.EM(), StringTable.ES(), StringTable.ew(), StringTable.eX(), StringTable.ex(), StringTable.eY(), StringTable.ey(), StringTable.eZ(), StringTable.ez(), StringTable.FA(), StringTable.Fa(), StringTable.FB(), StringTable.Fb(), StringTable.FC() };
            string[][] points = { new[] { "temp", "word", "4x", "10" }, new[] { "flow", "word", "3x", "20" }, new[] { "pump", "bit", "0x", "5" } };
            IWorkbook book = new XSSFWorkbook();
            ISheet notes = book.CreateSheet(StringTable.Lr());
            Row(notes, 0, StringTable.EQ(), StringTable.LS(), StringTable.Em(), StringTable.EN());
            Row(notes, 1, 0.0, StringTable.LookupString1172(), StringTable.LookupString1181(), 1883.0);
            string[] sheets = { StringTable.Ei(), StringTable.EK(), StringTable.Ek() };
            for (int s = 0; s < sheets.Length; s++)
            {
                string module = "dev" + (s + 1);
                ISheet sheet = book.CreateSheet(sheets[s]);
                int r = 0;
                if (s == 0)
                {
                    Row(sheet, r++, StringTable.EM(), StringTable.Em(), StringTable.EN(), StringTable.En(), StringTable.EO(), StringTable.Eo(), StringTable.EP(), StringTable.Ep(), StringTable.EQ());
                    Row(sheet, r++, module, "v1", 502.0, 1.0, 500.0, 500.0, 1.0, 500.0, 0.0);
                }
                else
                {
                    string[] ports = { "Tz" + (2 * s - 1), "Tz" + 2 * s };
                    Row(sheet, r++, StringTable.Eq(), StringTable.Fk(), StringTable.FL(), StringTable.Fl(), StringTable.FM(), StringTable.Eo());
                    Row(sheet, r++, ports[0], 9600.0, 8.0, "N", 1.0, 500.0);
                    Row(sheet, r++, ports[1], 9600.0, 8.0, "N", 1.0, 500.0);
                    r++;
                    Row(sheet, r++, StringTable.Eq(), StringTable.EM(), StringTable.En(), StringTable.EO(), StringTable.ER(), StringTable.Er(), StringTable.EP(), StringTable.Ep(), StringTable.EQ());
                    Row(sheet, r++, ports[0], module, 1.0, 1.0, "true", 1.0, clash && s == 2 ? 500.0 : 1.0, 500.0, 0.0);
                }
                Row(sheet, ++r, detail);
                foreach (string[] point in points)
                {
                    string name = repeatedName && s == 0 && point[1] == "bit" ? points[0][0] : point[0];
                    Row(sheet, ++r, module, name + s, point[1], point[2], "1001", point[3], "False", point[0] + " label", "true", "false", "0~100", "0~10", "1", "unit");
                }
            }
            using (var stream = new FileStream(path, FileMode.Create))
            {
                book.Write(stream, false);
            }
        }

        /// <summary>
        /// Loads the form in a temporary working folder with the device stand-in, whose SFTP folder
        /// is a new folder of the profile's account, listed as the one selected row. Other windows
        /// are answered as a user does: key prompts get Key, questions yes, the lifetime 100 days,
        /// the folder picker the working folder, the point list loses its first point; notices are
        /// closed and their texts recorded.
        /// </summary>
        private static void Run(string model, Action<MainForm4, DeviceGateway, List<string>> job)
        {
            string previous = Environment.CurrentDirectory;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            object used = Usage["UsageTime"];
            bool expired = AppSettings.Default.ShowTimeZeo;
            JObject profile = (JObject)JArray.Parse(File.ReadAllText(Base("SftpProfiles.json")))[0];
            string remote = (string)profile["folder"] + Path.GetRandomFileName() + "/";
            var dialogs = new List<string>();
            Directory.CreateDirectory(folder);
            using (var sftp = new SftpClient("127.0.0.1", (string)profile["user"], (string)profile["password"]))
            {
                sftp.Connect();
                sftp.CreateDirectory(remote);
            }
            try
            {
                Environment.CurrentDirectory = folder;
                File.Copy(Base(StringTable.GU()), StringTable.GU());
                using (var gateway = new DeviceGateway { Model = model, Folder = remote })
                using (MainForm4 form = new MainForm4())
                using (var guard = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    gateway.Start();
                    guard.Tick += (s, e) => Answer(form, dialogs, folder);
                    form.Show();
                    Application.DoEvents();
                    ((UsageTimerEnabled)Field(form, "usageTimer")).Stop();
                    var profiles = (Dictionary<string, (string, string, string)>)Field(form, "connectionProfiles");
                    foreach (string family in profiles.Keys.ToList())
                    {
                        profiles[family] = (profiles[family].Item1, profiles[family].Item2, remote);
                    }
                    form.CompleteScan();
                    ((DataGridView)Field(form, "ResultsGrid")).Rows.Add(true, model, "gateway", "127.0.0.1:8000", "127.0.0.1", "1.0", "", "5", "");
                    guard.Start();
                    job(form, gateway, dialogs);
                    WaitFor(() => false, 1);
                }
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
                Directory.Delete(remote, true);
                Usage["UsageTime"] = used;
                Usage.Save();
                AppSettings.Default.ShowTimeZeo = expired;
                AppSettings.Default.Save();
            }
        }

        private static void Answer(MainForm4 form, List<string> dialogs, string folder)
        {
            foreach (Form open in Application.OpenForms.Cast<Form>().Where(open => open != form && open.Tag == null && open.Visible).ToList())
            {
                open.Tag = open.Text;
                List<Control> controls = open.Controls.Cast<Control>().SelectMany(control => control.Controls.Cast<Control>().Prepend(control)).ToList();
                Button button(string text) => controls.OfType<Button>().First(candidate => candidate.Text == text);
                dialogs.Add(open is Shell.NoticeForm notice ? notice.Message + " " + notice.Title : open.Text);
                if (open is SelectionDialog)
                {
                    controls.OfType<CheckedListBox>().First().SetItemChecked(0, false);
                    button("OK").PerformClick();
                }
                else if (open.Text == "Browse For Folder")
                {
                    object picker = open.GetType().GetField("owner", Any).GetValue(open);
                    ((FolderBrowserDialog)picker).SelectedPath = folder;
                    object tree = picker.GetType().GetField("folderBrowserTreeView", Any).GetValue(picker);
                    tree.GetType().GetProperty("SelectedPath", Any).SetValue(tree, folder);
                    ((Button)picker.GetType().GetField("okButton", Any).GetValue(picker)).PerformClick();
                }
                else if (controls.OfType<NumericUpDown>().Any())
                {
                    controls.OfType<NumericUpDown>().First().Value = 100;
                    button("OK").PerformClick();
                }
                else if (controls.OfType<TextBox>().Any() && !(open is Shell.NoticeForm))
                {
                    controls.OfType<TextBox>().First().Text = Key;
                    button("OK").PerformClick();
                }
                else if (controls.OfType<Button>().Any(candidate => candidate.Text == "Yes"))
                {
                    button("Yes").PerformClick();
                }
                else
                {
                    open.Close();
                }
            }
        }

        /// <summary>
        /// RunDataExport behind its licence check: the state its code before the check sets up
        /// for the two workbooks, then the conversion for the selected device and, when it gives a
        /// package, the connection that uploads it.
        /// </summary>
        private static bool Convert(MainForm4 form, string mapping, string config, bool upload)
        {
            string code = StringTable.LookupString1004();
            Set(form, "OutputDirectory", mapping + "#" + config);
            var selection = ((bool, bool, bool))Call(form, "ProcessSelectedFiles");
            Call(form, "ApplyProfileByCode", code);
            Assert.Equal(StringTable.LookupString365(), Call(form, "ResolveUploadTarget", StringTable.LookupString1019()));
            Set(form, "ConversionResult", Key);
            Call(form, "RefreshModeState", selection.Item2, selection.Item1);
            Set(form, "HasExtendedColumns", true);
            bool converted = (bool)Call(form, "RunConversion", ((List<string>)Field(form, "PendingItemKeys"))[0], selection.Item2, selection.Item1);
            if (converted && upload)
            {
                Set(form, "CurrentItemName", "127.0.0.1");
                ThreadPool.QueueUserWorkItem(form.ConnectToServer, code + StringTable.LookupString71() + Key);
            }
            return converted;
        }

        private static (string, string) Workbooks()
        {
            string mapping = Path.GetFullPath("points-" + StringTable.LookupString827() + StringTable.LookupString632());
            string config = Path.GetFullPath("points-" + StringTable.LookupString826() + StringTable.LookupString632());
            WriteWorkbook(mapping);
            WriteWorkbook(config);
            return (mapping, config);
        }

        /// <summary>
        /// The device's state as J12 leaves it: the package in its folder and unpacked in its
        /// configuration tree.
        /// </summary>
        private static string Install(MainForm4 form, DeviceGateway gateway)
        {
            var (mapping, config) = Workbooks();
            Assert.True(Convert(form, mapping, config, false));
            string package = (string)Field(form, "OutputDirectory");
            File.Copy(package, Path.Combine(gateway.Folder, Path.GetFileName(package)));
            using (var stream = File.OpenRead(package))
            using (var archive = ICSharpCode.SharpZipLib.Tar.TarArchive.CreateInputTarArchive(stream, System.Text.Encoding.UTF8))
            {
                archive.ExtractContents(Path.Combine(gateway.Folder, StringTable.LookupString930()));
            }
            return Path.Combine(gateway.Folder, StringTable.LookupString930());
        }

        private static string Model(params string[] markers) => string.Join("-", new[] { "GW", StringTable.LookupString388(), StringTable.LookupString1012(), StringTable.LookupString1242() }.Concat(markers));

        /// <summary>
        /// Waits until the stand-in has unpacked the file, and then until its unpacking has ended,
        /// so that the reads that follow meet no file it still writes.
        /// </summary>
        private static bool Installed(DeviceGateway gateway, string path)
        {
            bool found = WaitFor(() => File.Exists(path), 60);
            lock (gateway.Installing)
            {
                return found;
            }
        }

        private static X509Certificate ReadCertificate(string path)
        {
            using (TextReader reader = File.OpenText(path))
            {
                return (X509Certificate)new PemReader(reader).ReadObject();
            }
        }

        /// <summary>The issuing certificate as J19 stores it, from its flag file, with its key.</summary>
        private static void RestoreIssuer(MainForm4 form)
        {
            File.WriteAllText(Base(StringTable.LookupString1686()), StringTable.LookupString1687());
            try
            {
                Call(form, "RestoreBackupIfPresent");
            }
            finally
            {
                File.Delete(Base(StringTable.LookupString1686()));
            }
        }

        private static X509Certificate Issuer => ReadCertificate(Path.Combine(StringTable.LookupString116(), StringTable.LookupString137()));

        [Fact]
        public void J12_TheWorkbooksBecomeTheConfigurationThatArrivesOnTheDevice()
        {
            Run(Model(), (form, gateway, dialogs) =>
            {
                var (mapping, config) = Workbooks();
                Assert.True(Convert(form, mapping, config, true));
                string tree = Path.Combine(gateway.Folder, StringTable.LookupString930());
                string points = Path.Combine(tree, StringTable.LookupString436(), StringTable.LookupString1363().TrimStart('/'));
                Assert.True(Installed(gateway, points));
                // The package arrived over SFTP and the device unpacked it: the points of the
                // workbook's module sheet, keyed by function word, data type and address.
                Assert.True(File.Exists(Path.Combine(gateway.Folder, StringTable.LookupString1256() + StringTable.LookupString825())));
                JObject module = (JObject)JObject.Parse(File.ReadAllText(points))["1"];
                Assert.Equal(new[] { "AO-word-10", "AI-word-20", "DO-bit-5" }, module.Properties().Select(point => point.Name));
                Assert.Equal("temp1", (string)module["AO-word-10"][StringTable.LookupString452()]);
                Assert.Equal(3001001, (int)module["AO-word-10"][StringTable.LookupString1134()]);
                string xml = File.ReadAllText(Path.Combine(tree, StringTable.LookupString1522().TrimStart('/'), StringTable.LookupString1259().TrimStart('/')));
                Assert.Contains(">MEi_No.1_dev1_AO.temp0<", xml);
                Assert.Contains(">MEk__No.1_dev3_DO.pump2<", xml);
                Assert.Empty(dialogs);
            });
        }

        [Fact]
        public void J12_ARepeatedPointNameIsReportedAndNothingIsPacked()
        {
            Run(Model(), (form, gateway, dialogs) =>
            {
                string mapping = Path.GetFullPath("points-" + StringTable.LookupString827() + StringTable.LookupString632());
                string config = Path.GetFullPath("points-" + StringTable.LookupString826() + StringTable.LookupString632());
                WriteWorkbook(mapping, true);
                WriteWorkbook(config);
                Assert.False(Convert(form, mapping, config, false));
                // The point sheet of the mapping workbook is named under the name heading.
                Assert.Equal(StringTable.LookupString452() + " " + StringTable.Ei(), dialogs.Single());
                Assert.False(File.Exists(StringTable.LookupString1256() + StringTable.LookupString825()));
                // An EK title that is also an Ek_ class name: the mapping workbook and the value are
                // named.
                WriteWorkbook(mapping, false, true);
                dialogs.Clear();
                Assert.False(Convert(form, mapping, config, false));
                Assert.Equal(StringTable.LookupString1255() + " 500", dialogs.Single());
            });
        }

        [Fact]
        public void J8_TheReportsHoldThePointsReadBackFromTheDevice()
        {
            Run(Model(), (form, gateway, dialogs) =>
            {
                Install(form, gateway);
                Call(form, "OnBackupClick", null, EventArgs.Empty);
                string name = "GW-" + StringTable.LookupString388() + "-" + StringTable.LookupString1012() + "-" + StringTable.LookupString1242() + StringTable.LookupString1118() + "127.0.0.1" + StringTable.LookupString632();
                string report = Path.GetFullPath(StringTable.LookupString1129() + name);
                // Both reports are written, then the downloaded folder is removed.
                Assert.True(WaitFor(() => File.Exists(report) && File.Exists(StringTable.LookupString1163() + name) && !Directory.Exists((string)Field(form, "BasePath")), 60));
                using (var stream = File.OpenRead(report))
                {
                    IWorkbook book = new XSSFWorkbook(stream);
                    // Each sheet of the report lists the points of its section: module, name,
                    // data type, function, group, address, as the workbook gave them.
                    foreach (var (sheet, module, suffix) in new[] { (StringTable.Ei(), "dev1", 0), (StringTable.EK(), "dev2", 1), (StringTable.Ek(), "dev3", 2) })
                    {
                        var rows = Enumerable.Range(0, book.GetSheet(sheet).LastRowNum + 1).Select(book.GetSheet(sheet).GetRow).Where(row => row != null && row.GetCell(1)?.ToString().EndsWith(suffix.ToString()) == true && row.GetCell(0)?.ToString() == module).ToList();
                        Assert.Equal(new[] { "temp" + suffix, "flow" + suffix, "pump" + suffix }, rows.Select(row => row.GetCell(1).ToString()));
                        Assert.Equal(new[] { "4x", "3x", "0x" }, rows.Select(row => row.GetCell(3).ToString()));
                        Assert.Equal(new[] { "10", "20", "5" }, rows.Select(row => row.GetCell(5).ToString()));
                    }
                }
                // The brokers sheet holds the workbook's broker, read back from the device.
                using (var stream = File.OpenRead(StringTable.LookupString1163() + name))
                {
                    ISheet brokers = new XSSFWorkbook(stream).GetSheet(StringTable.Lr());
                    Assert.Contains(Enumerable.Range(0, brokers.LastRowNum + 1).Select(brokers.GetRow), row => row?.GetCell(2)?.ToString() == StringTable.LookupString1181());
                }
                Assert.Equal(new[] { "Browse For Folder" }, dialogs);
            });
        }

        [Fact]
        public void J14_AnUntickedPointLeavesThePackageThatReturnsToTheDevice()
        {
            string work = Base(StringTable.LookupString1517());
            try
            {
                Run(Model(StringTable.LookupString989()), (form, gateway, dialogs) =>
                {
                    string xml = Path.Combine(Install(form, gateway), StringTable.LookupString1522().TrimStart('/'), StringTable.LookupString1259().TrimStart('/'));
                    Func<string[]> ids = () =>
                    {
                        lock (gateway.Installing)
                        {
                            return Regex.Matches(File.ReadAllText(xml), "<" + StringTable.LookupString1328() + ">([^<]*)<").Cast<Match>().Select(match => match.Groups[1].Value).ToArray();
                        }
                    };
                    string[] before = ids();
                    Call(form, "ClearFlagAndStart", null, EventArgs.Empty);
                    Assert.True(WaitFor(() => ids().Length == before.Length - 1, 90));
                    // The dialog listed the package's points; the first was unticked and only it
                    // is gone from the settings that came back.
                    Assert.Equal(before.Skip(1), ids());
                    Assert.Contains(nameof(SelectionDialog), dialogs);
                });
            }
            finally
            {
                Directory.Delete(work, true);
            }
        }

        [Fact]
        public void J19_TheFlagFileRebuildsTheIssuingCertificateAtStart()
        {
            string flag = Base(StringTable.LookupString1686());
            File.WriteAllText(flag, StringTable.LookupString1687());
            try
            {
                Run(Model(), (form, gateway, dialogs) =>
                {
                    Assert.Equal(StringTable.LookupString1253(), File.ReadAllText(flag));
                    X509Certificate issuer = Issuer;
                    AsymmetricKey(out var key);
                    // A self-signed CA with the stored key; the flag file holds its done value.
                    issuer.Verify(issuer.GetPublicKey());
                    Assert.Equal(issuer.GetPublicKey(), key.Public);
                    Assert.True(issuer.GetBasicConstraints() >= 0);
                    Assert.Equal(StringTable.LookupString570(), issuer.SubjectDN.ToString());
                    Assert.Empty(dialogs);
                });
            }
            finally
            {
                File.Delete(flag);
            }

            void AsymmetricKey(out Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair pair)
            {
                using (TextReader reader = File.OpenText(Path.Combine(StringTable.LookupString117(), StringTable.LookupString1461())))
                {
                    pair = (Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)new PemReader(reader).ReadObject();
                }
            }
        }

        [Fact]
        public void J16_TheDeviceReceivesACertificateSignedByTheIssuingCertificate()
        {
            Run(Model(), (form, gateway, dialogs) =>
            {
                RestoreIssuer(form);
                Call(form, "OnVerifyClick", null, EventArgs.Empty);
                // Behind the licence check that follows the yes to new certificates.
                Assert.True((bool)Field(form, "Fx"));
                Call(form, "StartIfChecked", StringTable.LookupString1053(), StringTable.LookupString77());
                string certificate = Path.Combine(gateway.Folder, StringTable.LookupString930(), StringTable.LookupString137());
                Assert.True(Installed(gateway, certificate));
                X509Certificate issued = ReadCertificate(certificate);
                issued.Verify(Issuer.GetPublicKey());
                Assert.Equal(Issuer.SubjectDN, issued.IssuerDN);
                Assert.Equal(100, (issued.NotAfter - issued.NotBefore).Days);
                Assert.Equal(StringTable.LookupString140(), dialogs.First());
            });
        }

        [Fact]
        public void J13_TheDeviceReceivesTheSettingsCategorysSelfSignedCertificate()
        {
            Run(Model(), (form, gateway, dialogs) =>
            {
                RestoreIssuer(form);
                Call(form, "OnRunRequested", null, EventArgs.Empty);
                Assert.Empty(dialogs);
                // Behind the licence check of the single-target branch.
                Call(form, "StartServer", StringTable.LookupString997(), StringTable.LookupString72());
                string certificate = Path.Combine(gateway.Folder, StringTable.LookupString930(), StringTable.LookupString137());
                Assert.True(Installed(gateway, certificate));
                // The category of the device's answer (LookupString72) gets a self-signed server
                // certificate for the device's address, with its own key beside it.
                X509Certificate issued = ReadCertificate(certificate);
                issued.Verify(issued.GetPublicKey());
                Assert.Equal(issued.SubjectDN, issued.IssuerDN);
                Assert.Contains("127.0.0.1", issued.SubjectDN.ToString());
                Assert.True(File.Exists(Path.Combine(gateway.Folder, StringTable.LookupString930(), StringTable.LookupString1461())));
            });
        }
    }
}
