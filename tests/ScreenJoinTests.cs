using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Strings;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Records;
using Stubs;
using UsageTimerLibrary;
using Xunit;
using AppSettings = EZ_UAQ_Utility_Framework4_7.Properties.Settings;
using static Tests.MainForm4JobTests;

namespace Tests
{
    // The screens and exports that MainForm4's spare buttons open, each started by its control.
    public class ScreenJoinTests
    {
        private static readonly string[] Icons = { StringTable.LookupString2480(), StringTable.LookupString2481(), StringTable.LookupString2482(), StringTable.LookupString2483() };

        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));

        /// <summary>
        /// Loads MainForm4 in a temporary working folder with the files the program ships beside
        /// it, and runs the job. Each other window is handed to window; when that returns true
        /// (or there is none) it is closed. Mono's file dialogs get the next of files typed into
        /// their name box, as a user does. The trial's saved state is put back afterwards.
        /// </summary>
        private static void Run(Action<MainForm4, string> job, Func<Form, bool> window = null, params string[] files)
        {
            string previous = Environment.CurrentDirectory;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            object used = Usage["UsageTime"];
            bool expired = AppSettings.Default.ShowTimeZeo;
            var answers = new Queue<string>(files);
            var answered = new Dictionary<Form, int>();
            var seen = new Dictionary<Form, DateTime>();
            bool busy = false;
            Directory.CreateDirectory(folder);
            try
            {
                Environment.CurrentDirectory = folder;
                foreach (string file in Icons.Concat(new[] { StringTable.GU() }))
                {
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), file);
                }
                using (MainForm4 form = new MainForm4())
                using (var guard = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    guard.Tick += (s, e) =>
                    {
                        if (busy)
                        {
                            return;
                        }
                        busy = true;
                        try
                        {
                            foreach (Form open in Application.OpenForms.Cast<Form>().Where(open => open != form).ToList())
                            {
                                Button accept = All(open).OfType<Button>().FirstOrDefault(button => button.Text == "Open" || button.Text == "Save");
                                if (open.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm" && accept != null)
                                {
                                    // The folder first: Mono's dialog stops on a typed path while
                                    // the folder it shows (the last one used) no longer exists.
                                    answered.TryGetValue(open, out int step);
                                    if (step < 2)
                                    {
                                        string answer = answers.Peek();
                                        All(open).OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = step == 0 ? Path.GetDirectoryName(answer.Trim('"').Split('"')[0]) + "/" : answers.Dequeue();
                                        answered[open] = step + 1;
                                        open.BeginInvoke(new Action(accept.PerformClick));
                                    }
                                }
                                else
                                {
                                    // A window that its hook keeps open longer than 20 s, or
                                    // whose hook throws, is closed, so a broken job ends the test.
                                    if (!seen.ContainsKey(open))
                                    {
                                        seen[open] = DateTime.Now;
                                    }
                                    bool close = DateTime.Now > seen[open].AddSeconds(20);
                                    try
                                    {
                                        close |= window == null || window(open);
                                    }
                                    catch (Exception)
                                    {
                                        close = true;
                                    }
                                    if (close)
                                    {
                                        open.Close();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            busy = false;
                        }
                    };
                    form.Show();
                    Application.DoEvents();
                    form.CompleteScan();
                    guard.Start();
                    try
                    {
                        job(form, folder);
                    }
                    finally
                    {
                        Field<UsageTimerEnabled>(form, "usageTimer").Stop();
                    }
                }
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
                Usage["UsageTime"] = used;
                Usage.Save();
                AppSettings.Default.ShowTimeZeo = expired;
                AppSettings.Default.Save();
            }
        }

        private static string Temp(string extension) => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);

        private static void AddDevice(MainForm4 form, string model, string host)
        {
            Field<DataGridView>(form, "ResultsGrid").Rows.Add(true, model, "gw", host + ":8000", host, "1.0", "", "5", "");
        }

        /// <summary>
        /// Shows the button's tab, as a user does first, and clicks the button.
        /// </summary>
        private static void Click(MainForm4 form, string control)
        {
            ThemedButton button = Field<ThemedButton>(form, control);
            Field<TabControl>(form, "mainTabs").SelectedTab = (TabPage)button.Parent.Parent;
            button.PerformClick();
        }

        private static string Status(params int[][] kinds)
        {
            string[] keys = { StringTable.LookupString919(), StringTable.LookupString920(), StringTable.LookupString921(), StringTable.LookupString922(), StringTable.LookupString923(), StringTable.LookupString924(), StringTable.LookupString926() };
            var status = new JObject();
            for (int i = 0; i < kinds.Length; i++)
            {
                status[keys[i]] = new JArray(kinds[i]);
            }
            return status.ToString();
        }

        [Fact]
        public void StatusGrid_ShowsEachCertificateKindOfTheDeviceAsItsIcon()
        {
            var cells = new List<object>();
            using (var gateway = new DeviceGateway { Status = Status(new[] { 1, 1, 200 }, new[] { 1, 0, 0 }, new[] { 0, 0, 0 }) })
            {
                gateway.Start();
                Run((form, folder) =>
                {
                    AddDevice(form, "GW-a", "127.0.0.1");
                    Click(form, "valueBox23");
                }, window =>
                {
                    if (window is MainForm)
                    {
                        DataGridViewRow row = Field<DataGridView>(window, "dataGridView").Rows[0];
                        cells.AddRange(row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value is Bitmap icon ? (object)icon.GetPixel(0, 0) : cell.Value));
                    }
                    return true;
                });
            }
            // Installed and valid, installed and not valid, not installed, not reported.
            Color[] expected = Icons.Select(icon => new Bitmap(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, icon)).GetPixel(0, 0)).ToArray();
            Assert.Equal(new object[] { "GW-a", "127.0.0.1", expected[0], expected[1], expected[2], expected[3], expected[3], expected[3] }, cells);
        }

        [Fact]
        public void Review_LeavesOnlyTheFlaggedDeviceTickedAndStartsJ16()
        {
            var shown = new List<string>();
            using (var gateway = new DeviceGateway { Status = Status(new[] { 1, 1, 200 }, new[] { 1, 1, 1 }) })
            {
                gateway.Start();
                Run((form, folder) =>
                {
                    // The second device does not answer, so it has no status to flag.
                    AddDevice(form, "GW-a", "127.0.0.1");
                    AddDevice(form, "GW-b", "127.0.0.2");
                    Click(form, "valueBox22");
                    DataGridView grid = Field<DataGridView>(form, "ResultsGrid");
                    Assert.Equal(new object[] { true, false }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value));
                    Assert.Equal(new[] { "127.0.0.1" }, Field<List<string>>(form, "hostList"));
                }, window =>
                {
                    if (window is ResultForm review && !shown.Contains(review.Text))
                    {
                        shown.Add(review.Text);
                        shown.AddRange(Field<DataGridView>(review, "resultGrid").Rows[0].Cells.Cast<DataGridViewCell>().Select(cell => cell.Value?.ToString()));
                        review.BeginInvoke(new Action(Field<Button>(review, "confirmButton").PerformClick));
                        return false;
                    }
                    return !(window is ResultForm);
                });
            }
            // More than 30 days shows the fixed text; one day is shown and flagged.
            Assert.Equal(new[] { "GW-a", "127.0.0.1", StringTable.LookupString86(), "1" + StringTable.LookupString87() }, shown.Skip(1).Take(4));
        }

        [Fact]
        public void CompareList_MarksTheRowsOfTheFileAndOfTheGridThatHaveNoMatch()
        {
            // The port is not compared, only the host.
            Assert.Equal(new[] { false, true, false, true }, Compare("Model,Name,Address,IP", "GW-a,gw,127.0.0.1:9000,127.0.0.1", "GW-c,gw,10.0.0.3:8000,10.0.0.3"));
            // A file of fewer columns than the compared ones matches no row.
            Assert.Equal(new[] { true, true, true, true }, Compare("Model,Name", "GW-a,gw", "GW-c,gw"));
        }

        private static List<bool> Compare(params string[] lines)
        {
            string csv = Temp(".csv");
            File.WriteAllLines(csv, lines);
            var painted = new List<bool>();
            DateTime? opened = null;
            try
            {
                Run((form, folder) =>
                {
                    AddDevice(form, "GW-a", "127.0.0.1");
                    AddDevice(form, "GW-b", "127.0.0.2");
                    Field<ToolStripMenuItem>(form, "ClientLabel").PerformClick();
                }, window =>
                {
                    if (!(window is DataCompareForm))
                    {
                        return true;
                    }
                    // Each grid is marked after the form loads.
                    opened = opened ?? DateTime.Now;
                    if (DateTime.Now < opened.Value.AddSeconds(2))
                    {
                        return false;
                    }
                    foreach (string grid in new[] { "fileGrid", "referenceGrid" })
                    {
                        painted.AddRange(Field<DataGridView>(window, grid).Rows.Cast<DataGridViewRow>().Where(row => !row.IsNewRow).Select(row => row.Cells[1].Style.BackColor == Color.IndianRed));
                    }
                    return true;
                }, csv);
            }
            finally
            {
                File.Delete(csv);
            }
            return painted;
        }

        [Fact]
        public void Restore_PutsTheCertificateAndTheKeyWhereTheCertificateJobsReadThem()
        {
            string certificate = Path.GetTempFileName();
            string key = Path.GetTempFileName();
            File.WriteAllText(certificate, "certificate");
            File.WriteAllText(key, "key");
            var started = new HashSet<Form>();
            try
            {
                Run((form, folder) =>
                {
                    Click(form, "valueBox24");
                    Assert.Equal("certificate", File.ReadAllText(Path.Combine(folder, StringTable.LookupString116(), StringTable.LookupString137())));
                    Assert.Equal("key", File.ReadAllText(Path.Combine(folder, StringTable.LookupString117(), StringTable.LookupString1461())));
                }, window =>
                {
                    if (window is InstallerForm restore)
                    {
                        if (started.Add(restore))
                        {
                            restore.BeginInvoke(new Action(() =>
                            {
                                Field<Button>(restore, "btn_FileRef").PerformClick();
                                Field<Button>(restore, "btn_FileRefCmp").PerformClick();
                                Field<Button>(restore, "btn_Create").PerformClick();
                            }));
                        }
                        return false;
                    }
                    return true;
                }, certificate, key);
            }
            finally
            {
                File.Delete(certificate);
                File.Delete(key);
            }
        }

        [Fact]
        public void AccessAddress_SavesTheRangeAndTheConnectionCount()
        {
            string saved = Path.Combine(Application.StartupPath, StringTable.fA());
            var started = new HashSet<Form>();
            try
            {
                Run((form, folder) => Click(form, "valueBox04"), window =>
                {
                    if (window is Shell.IpAddressDialog dialog)
                    {
                        if (started.Add(dialog))
                        {
                            string[] values = { "192", "168", "1", "10", "20", "5" };
                            string[] boxes = { "tb_oct1", "tb_oct2", "tb_oct3", "tb_oct4", "tb_port", "tb_conn" };
                            for (int i = 0; i < boxes.Length; i++)
                            {
                                Field<TextBox>(dialog, boxes[i]).Text = values[i];
                            }
                            dialog.BeginInvoke(new Action(Field<ThemedButton>(dialog, "sandUpButton").PerformClick));
                        }
                        return false;
                    }
                    return true;
                });
                JObject json = JObject.Parse(File.ReadAllText(saved));
                Assert.Equal("192.168.1.10~20", (string)json[StringTable.abf()]);
                Assert.Equal("5", (string)json[StringTable.abF()]);
            }
            finally
            {
                File.Delete(saved);
            }
        }

        [Fact]
        public void PdfReport_WritesItsResultJsonBesideThePdf()
        {
            string pdf = Temp(".pdf");
            string json = Path.ChangeExtension(pdf, ".json");
            PdfExportTests.WritePdf(pdf, "AmbientTemperature: 25", "1轉軸轉速(Rpm): 1800", "MotorSpec:", "額定轉速：HighSpeed(Rpm):",
                "REMARK/Specification", "ENERGYEFFICIENCYLEVELFORTHREE-PH", "1500 60 1800 50");
            try
            {
                Run((form, folder) => Click(form, "valueBox10"), null, pdf);
                JToken origin = JObject.Parse(File.ReadAllText(json))["Section"]["Body"]["Layout"]["Origin"];
                Assert.Equal(1500, (double)origin["X"]);
                Assert.Equal(60, (double)origin["Y"]);
            }
            finally
            {
                File.Delete(pdf);
                File.Delete(json);
            }
        }

        /// <summary>
        /// The names in column 0 of a workbook's device sheet (Ei), below its header.
        /// </summary>
        private static List<string> DeviceNames(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var sheet = new XSSFWorkbook(stream).GetSheet(StringTable.Ei());
                return Enumerable.Range(1, sheet.LastRowNum).Select(sheet.GetRow).Where(row => row != null).Select(row => row.GetCell(0).ToString()).ToList();
            }
        }

        /// <summary>
        /// Picks the two files in one dialog with valueBox01 or valueBox02 and reads the two
        /// workbooks written.
        /// </summary>
        private static List<string>[] ImportDevices(string control, string first, string second, string extension)
        {
            string[] files = { Temp(extension), Temp(extension) };
            File.WriteAllText(files[0], first);
            File.WriteAllText(files[1], second);
            string output = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.oe());
            try
            {
                List<string>[] names = null;
                Run((form, folder) =>
                {
                    AddDevice(form, "GW-a", "127.0.0.1");
                    Click(form, control);
                    names = new[] { StringTable.UJ(), StringTable.Uj() }.Select(name => DeviceNames(Path.Combine(output, StringTable.Pl(), name))).ToArray();
                }, null, "\"" + files[0] + "\" \"" + files[1] + "\"");
                return names;
            }
            finally
            {
                File.Delete(files[0]);
                File.Delete(files[1]);
                Directory.Delete(output, true);
            }
        }

        [Fact]
        public void ImportText_WritesBothDevicesIntoTheTwoWorkbooks()
        {
            string Device(string id) => string.Join("\n", "Report " + StringTable.Uy() + " " + StringTable.UZ() + " " + StringTable.tH() + "Modbus",
                id + " " + StringTable.Uz() + " rev=1", StringTable.uA() + ": 2.0", "modules " + StringTable.ua() + " DI16", StringTable.uB(), "No Description Type Count", "--",
                string.Join(StringTable.uC(), "1", "DI Module", "DI", "16"), StringTable.ub());
            List<string>[] names = ImportDevices("valueBox01", Device("GW1"), Device("GW2"), ".txt");
            Assert.Equal(2, names[0].Count(name => name.StartsWith("GW1") || name.StartsWith("GW2")));
            Assert.Equal(names[0], names[1]);
        }

        [Fact]
        public void ImportJson_WritesEveryMappedPointOfBothDevices()
        {
            string Device(string alias, string tag) => new JObject
            {
                ["device_info"] = new JObject { ["model"] = "GW", ["alias"] = alias, ["protocol"] = StringTable.tH() + "Modbus", ["ip_address"] = "192.168.1.50" },
                ["modules"] = new JArray(new JObject { ["name"] = "DI16", ["slot"] = 1 }),
                ["mapping_di"] = new JArray(new JObject { ["address"] = "100", ["slot"] = "1", ["channel"] = "0", ["tag"] = tag }, new JObject { ["address"] = "101", ["slot"] = "1", ["channel"] = "1", ["tag"] = tag + "2" }),
            }.ToString();
            List<string>[] names = ImportDevices("valueBox02", Device("io1", "Door"), Device("io2", "Lamp"), ".json");
            // The gateway workbook lists both devices, then one row per point.
            Assert.Equal(6, names[1].Count(name => name.StartsWith("io1") || name.StartsWith("io2")));
            // Two devices of one alias and version: the points of the second name its own instance.
            names = ImportDevices("valueBox02", Device("io1", "Door"), Device("io1", "Lamp"), ".json");
            Assert.Equal(3, names[1].Count(name => name == "io1" + StringTable.kN() + "2"));
        }

        [Fact]
        public void ExportWorkbook_WritesADeviceForEachTaskOfTheSourceWorkbook()
        {
            string source = Temp(".xlsx");
            var workbook = new XSSFWorkbook();
            var items = workbook.CreateSheet(StringTable.LookupString3000());
            items.CreateRow(0);
            for (int i = 1; i <= 2; i++)
            {
                var row = items.CreateRow(i);
                row.CreateCell(0).SetCellValue(i.ToString());
                row.CreateCell(1).SetCellValue("Item" + i);
            }
            var tasks = workbook.CreateSheet(StringTable.LookupString2037());
            tasks.CreateRow(0);
            for (int i = 1; i <= 2; i++)
            {
                var row = tasks.CreateRow(i);
                // Condition (4), kind (10), item (14), the scope that makes each task a device (17) and one tag id for both (20).
                foreach (var cell in new Dictionary<int, string> { { 4, "c" }, { 8, "read" }, { 9, "plc" }, { 10, StringTable.LookupString1292() }, { 13, "Value" + i }, { 14, i.ToString() }, { 17, "Scope" + i }, { 20, "7" }, { 21, "v1" } })
                {
                    row.CreateCell(cell.Key).SetCellValue(cell.Value);
                }
            }
            using (var stream = File.Create(source))
            {
                workbook.Write(stream, false);
            }
            string[] outputs = new[] { StringTable.LookupString3004(), StringTable.LookupString1517() }.Select(name => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)).ToArray();
            try
            {
                JObject devices = null, bindings = null;
                Run((form, folder) =>
                {
                    AddDevice(form, "GW-a", "127.0.0.1");
                    Click(form, "valueBox03");
                    devices = JObject.Parse(File.ReadAllText(Path.Combine(outputs[0], StringTable.LookupString1208(), StringTable.LookupString3020())));
                    bindings = JObject.Parse(File.ReadAllText(Path.Combine(outputs[0], StringTable.LookupString3005(), StringTable.LookupString3039())));
                }, null, source);
                Assert.Equal(new[] { "Item1", "Item2" }, devices.Properties().Select(device => (string)device.Value[StringTable.LookupString3024()]));
                // The two tasks bind tag 7 under one name: the later one stays.
                Assert.Equal(2, (int)((JProperty)Assert.Single(bindings["7"])).Value[StringTable.LookupString1395()]);
            }
            finally
            {
                File.Delete(source);
                foreach (string output in outputs)
                {
                    Directory.Delete(output, true);
                }
            }
        }

        [Fact]
        public void TwoPathsOnTheCommandLine_PrintTheNamesThatOnlyOneWorkbookLists()
        {
            string[] paths = { Temp(".xlsx"), Temp(".xlsx") };
            string[][] names = { new[] { "A", "B" }, new[] { "B", "C" } };
            for (int i = 0; i < 2; i++)
            {
                var workbook = new XSSFWorkbook();
                var sheet = workbook.CreateSheet(StringTable.Ei());
                sheet.CreateRow(0).CreateCell(0).SetCellValue(StringTable.EM());
                for (int j = 0; j < names[i].Length; j++)
                {
                    sheet.CreateRow(j + 1).CreateCell(0).SetCellValue(names[i][j]);
                }
                using (var stream = File.Create(paths[i]))
                {
                    workbook.Write(stream, false);
                }
            }
            try
            {
                var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Records.exe") + "\" \"" + paths[0] + "\" \"" + paths[1] + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                };
                start.EnvironmentVariables.Remove("DISPLAY");
                using (Process records = Process.Start(start))
                {
                    records.StandardInput.Close();
                    string output = records.StandardOutput.ReadToEnd();
                    Assert.True(records.WaitForExit(30000));
                    Assert.Contains(StringTable.Ei() + "\tFalse\n<\tA\n>\tC\n", output);
                }
            }
            finally
            {
                File.Delete(paths[0]);
                File.Delete(paths[1]);
            }
        }
    }
}
