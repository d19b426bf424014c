using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.Strings;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using Records;
using Stubs;
using UsageTimerLibrary;
using Xunit;
using AppSettings = EZ_UAQ_Utility_Framework4_7.Properties.Settings;
using static Tests.MainForm4JobTests;

namespace Tests
{
    // The device file jobs (J6, J7, J9, J10, J11, J15), each from its button on a MainForm4 loaded as
    // Program2 shows it, against the device stand-in and the loopback SFTP server with the account
    // of the shipped SftpProfiles.json. A job behind a licence check is continued from the guarded
    // call, with the key the refused prompt would have returned.
    public class DeviceFileJobTests
    {
        private const string Key = "k3y-of-the-user";

        private static object Call(MainForm4 form, string name, params object[] args) => typeof(MainForm4).GetMethod(name, Any).Invoke(form, args);

        /// <summary>The gateway's folder on the SFTP server: that of the family the tests use (LS396, the third entry).</summary>
        private static string DeviceFolder => (string)JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SftpProfiles.json")))[2]["folder"];

        /// <summary>
        /// The SFTP server of .ci/run jails the account in this folder on the second device's
        /// address 127.0.0.2, so that the profile's folder there is a tree of that device's own.
        /// </summary>
        private const string SecondDeviceRoot = "/srv/device2";

        private static bool Usable(MainForm4 form) => Field<TabControl>(form, "mainTabs").Enabled && Field<ToolStrip>(form, "toolStrip").Enabled && Field<DataGridView>(form, "ResultsGrid").Enabled;

        /// <summary>
        /// Loads the form in a temporary working folder with the gateway (a device of family LS396)
        /// running and its row ticked (with two, a second one on 127.0.0.2 too), then runs the job
        /// (through MainForm4JobTests.Run). Each other window of the UI thread is offered to
        /// answer; one it does not take is closed and its message (or title) recorded. The trial's
        /// saved state is put back afterwards.
        /// </summary>
        private static void Run(Func<Form, bool> answer, Action<MainForm4, DeviceGateway, List<string>> job, bool two = false)
        {
            var notices = new List<string>();
            using (var gateway = new DeviceGateway { Model = "GW-" + StringTable.LookupString396() })
            using (var second = two ? new DeviceGateway(IPAddress.Parse("127.0.0.2")) { Model = gateway.Model } : null)
            {
                gateway.Start();
                second?.Start();
                MainForm4JobTests.Run(null, (form, dialogs) =>
                {
                    form.CompleteScan();
                    Field<DataGridView>(form, "ResultsGrid").Rows.Add(true, gateway.Model, "gateway", "127.0.0.1:8000", "127.0.0.1", "1.0", "", "5", "");
                    if (second != null)
                    {
                        Field<DataGridView>(form, "ResultsGrid").Rows.Add(true, second.Model, "gateway", "127.0.0.2:8000", "127.0.0.2", "1.0", "", "6", "");
                    }
                    job(form, gateway, notices);
                }, open =>
                {
                    if (!answer(open))
                    {
                        notices.Add((open as Shell.NoticeForm)?.Message ?? open.Text);
                        open.Close();
                    }
                    return true;
                });
            }
        }

        /// <summary>Clicks the button as the user does, on its own tab.</summary>
        private static void Click(MainForm4 form, string button)
        {
            Control page = Field<Button>(form, button);
            while (!(page is TabPage))
            {
                page = page.Parent;
            }
            Field<TabControl>(form, "mainTabs").SelectedTab = (TabPage)page;
            Field<Button>(form, button).PerformClick();
        }

        /// <summary>Answers Mono's file dialog with path, as typed in its name box.</summary>
        private static Func<Form, bool> ChooseFile(Func<string> path) => open =>
        {
            if (open.GetType().DeclaringType != typeof(CommonDialog) || open.Controls.OfType<Button>().All(button => button.Text != "Open"))
            {
                return false;
            }
            open.Controls.OfType<ComboBox>().Last(box => box.GetType() == typeof(ComboBox)).Text = path();
            open.Controls.OfType<Button>().Single(button => button.Text == "Open").PerformClick();
            return true;
        };

        /// <summary>Answers Mono's folder dialog with path and the key prompts with Key.</summary>
        private static Func<Form, bool> ChooseFolder(string path) => open =>
        {
            Control tree = open.Controls.Cast<Control>().FirstOrDefault(control => control.GetType().Name == "FolderBrowserTreeView");
            TextBox prompt = open.GetType() == typeof(Form) ? open.Controls.OfType<TextBox>().FirstOrDefault() : null;
            if (tree != null)
            {
                Field<FolderBrowserDialog>(tree, "parentDialog").SelectedPath = path;
            }
            else if (prompt != null)
            {
                prompt.Text = Key;
            }
            else
            {
                return false;
            }
            open.Controls.OfType<Button>().Single(button => button.Text == "OK").PerformClick();
            return true;
        };

        /// <summary>
        /// Puts files on the device (name -> content, a name may hold a folder), on the second one
        /// with its root, and removes them after the job.
        /// </summary>
        private static void OnDevice(Dictionary<string, string> files, Action<string> job, string deviceRoot = "")
        {
            string tag = "df-" + Path.GetRandomFileName().Replace(".", "");
            string folder = deviceRoot + DeviceFolder;
            string root = Path.Combine(folder, tag);
            try
            {
                foreach (KeyValuePair<string, string> file in files)
                {
                    string path = Path.Combine(folder, file.Key.Replace("TAG", tag));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, file.Value);
                }
                job(tag);
            }
            finally
            {
                foreach (string file in files.Keys)
                {
                    File.Delete(Path.Combine(folder, file.Replace("TAG", tag)));
                }
                if (Directory.Exists(root))
                {
                    Directory.Delete(root, true);
                }
            }
        }

        [Fact]
        public void J6_TwoUploadedFilesArriveInTheRemoteFolderTheZippedOneUnpackedWithTheKey()
        {
            string local = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(local);
            string plain = Path.Combine(local, "df-plain-" + Path.GetRandomFileName());
            string zip = Path.Combine(local, "df-packed.zip");
            string inner = "df-inner-" + Path.GetRandomFileName();
            File.WriteAllText(plain, "first upload");
            using (var archive = new ZipFile { Password = Key })
            {
                archive.AddEntry(inner, "second upload, from the zip");
                archive.Save(zip);
            }
            string chosen = zip;
            try
            {
                Run(ChooseFile(() => chosen), (form, gateway, dialogs) =>
                {
                    // The zip once more with a wrong key: it goes up locked, the device keeps it
                    // as it is, and still answers the next job.
                    foreach (string[] upload in new[] { new[] { zip, Key }, new[] { zip, "not the key" }, new[] { plain, Key } })
                    {
                        chosen = upload[0];
                        // Refused at IsLicenseValid; behind it the key prompt gives the key and
                        // UploadAll runs, while the finisher the click started waits.
                        Click(form, "valueBox12");
                        Assert.True(Usable(form));
                        typeof(MainForm4).GetField("ConversionResult", Any).SetValue(form, upload[1]);
                        Call(form, "UploadAll", StringTable.LookupString357());
                        Assert.False(Usable(form));
                        Assert.True(WaitFor(() => Usable(form), 60));
                    }
                    Assert.Equal("second upload, from the zip", File.ReadAllText(Path.Combine(DeviceFolder, inner)));
                    Assert.Equal("first upload", File.ReadAllText(Path.Combine(DeviceFolder, Path.GetFileName(plain))));
                    Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(Path.Combine(DeviceFolder, Path.GetFileName(zip))));
                    // The copy unpacked for the upload does not stay beside the zip.
                    Assert.Equal(new[] { zip, plain }.OrderBy(name => name), Directory.GetFiles(local).OrderBy(name => name));
                    Assert.Empty(dialogs);
                });
            }
            finally
            {
                File.Delete(Path.Combine(DeviceFolder, inner));
                File.Delete(Path.Combine(DeviceFolder, Path.GetFileName(plain)));
                File.Delete(Path.Combine(DeviceFolder, Path.GetFileName(zip)));
                Directory.Delete(local, true);
            }
        }

        [Fact]
        public void J7_ANamedFileArrivesAndOneOfAWrongNameIsRefusedWithTheCodesMessage()
        {
            // The family's files carry one of its name markers.
            string good = Path.Combine(Path.GetTempPath(), "df-" + StringTable.LookupString991() + "-" + Path.GetRandomFileName());
            string bad = Path.Combine(Path.GetTempPath(), "df-" + Path.GetRandomFileName());
            File.WriteAllText(good, "named upload");
            File.WriteAllText(bad, "unnamed upload");
            string chosen = good;
            try
            {
                Run(ChooseFile(() => chosen), (form, gateway, dialogs) =>
                {
                    Click(form, "valueBox14");
                    typeof(MainForm4).GetField("ConversionResult", Any).SetValue(form, Key);
                    Call(form, "UploadAllWithVerification", StringTable.LookupString994());
                    Assert.True(WaitFor(() => Usable(form), 60));
                    Assert.Equal("named upload", File.ReadAllText(Path.Combine(DeviceFolder, Path.GetFileName(good))));

                    chosen = bad;
                    gateway.Requests.Clear();
                    Click(form, "valueBox14");
                    Assert.Equal(new[] { Field<string>(form, "caption13") }, dialogs);
                    Assert.False(WaitFor(() => gateway.Requests.Count > 0, 1));
                    Assert.False(File.Exists(Path.Combine(DeviceFolder, Path.GetFileName(bad))));
                    Assert.True(Usable(form));
                });
            }
            finally
            {
                File.Delete(Path.Combine(DeviceFolder, Path.GetFileName(good)));
                File.Delete(good);
                File.Delete(bad);
            }
        }

        [Fact]
        public void J9_TheDevicesFilesComeBackWithTheirFolders()
        {
            string target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(target);
            var files = new Dictionary<string, string> { { "TAG/top.txt", "top" }, { "TAG/inner/deeper/low.txt", "two folders down" } };
            try
            {
                OnDevice(files, tag => Run(ChooseFolder(target), (form, gateway, dialogs) =>
                {
                    Click(form, "valueBox16");
                    Assert.True(WaitFor(() => Usable(form), 60));
                    string[] fetched = Directory.GetFiles(target, "*.txt", SearchOption.AllDirectories);
                    Assert.Equal("top", File.ReadAllText(fetched.Single(path => path.EndsWith(tag + "/top.txt"))));
                    Assert.Equal("two folders down", File.ReadAllText(fetched.Single(path => path.EndsWith(tag + "/inner/deeper/low.txt"))));
                    Assert.Empty(dialogs);
                }));
            }
            finally
            {
                Directory.Delete(target, true);
            }
        }

        [Fact]
        public void J10_EachDevicesFilesComeBackInAPasswordZipOfItsOwnThatOpensWithTheKey()
        {
            string target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(target);
            var files = new Dictionary<string, string> { { "df-" + Path.GetRandomFileName(), "first record" }, { "df-" + Path.GetRandomFileName(), "second record" } };
            var otherFiles = new Dictionary<string, string> { { "df-" + Path.GetRandomFileName(), "other device's record" } };
            try
            {
                OnDevice(files, tag => OnDevice(otherFiles, otherTag => Run(ChooseFolder(target), (form, gateway, dialogs) =>
                {
                    Click(form, "valueBox09");
                    Assert.True(WaitFor(() => Usable(form), 60));
                    string[] zips = Directory.GetFiles(target, "*", SearchOption.AllDirectories);
                    Assert.Equal(2, zips.Length);
                    // Each device's zip holds its own files, none of the other's.
                    foreach (var device in new[] { Tuple.Create("127.0.0.1", files, otherFiles), Tuple.Create("127.0.0.2", otherFiles, files) })
                    {
                        using (ZipFile archive = ZipFile.Read(zips.Single(zip => Path.GetFileName(zip).Contains(device.Item1))))
                        {
                            archive.Password = Key;
                            foreach (KeyValuePair<string, string> entry in device.Item2)
                            {
                                using (var content = new MemoryStream())
                                {
                                    archive[entry.Key].Extract(content);
                                    Assert.Equal(entry.Value, System.Text.Encoding.UTF8.GetString(content.ToArray()));
                                }
                            }
                            Assert.All(device.Item3.Keys, name => Assert.Null(archive[name]));
                            Assert.Throws<BadPasswordException>(() => archive[device.Item2.Keys.First()].ExtractWithPassword(new MemoryStream(), "not the key"));
                        }
                    }
                    Assert.Empty(dialogs);
                }, true), SecondDeviceRoot));
            }
            finally
            {
                Directory.Delete(target, true);
            }
        }

        [Fact]
        public void J11_TheCommandReachesTheDeviceAndItsReplyEndsTheJob()
        {
            Run(open => false, (form, gateway, dialogs) =>
            {
                // Refused at CheckData: nothing is sent.
                Click(form, "valueBox08");
                Assert.False(WaitFor(() => gateway.Requests.Count > 0, 1));
                // Behind it, as StartSession goes on with the key from QueryData.
                string code = StringTable.LookupString1003();
                typeof(MainForm4).GetField("ConversionResult", Any).SetValue(form, Key);
                Call(form, "RunOnUiThread", code);
                Call(form, "DisableControls");
                form.DisableTransferControls();
                form.ResetSessionState();
                new Thread(form.RunThreadedTransfer).Start(code + StringTable.LookupString71() + Key);
                new Thread(form.FinishProcessing).Start();
                Assert.True(WaitFor(() => Usable(form), 30));
                Assert.Equal(new[] { code + StringTable.LookupString71() + Key }, gateway.Requests);
                DataGridView grid = Field<DataGridView>(form, "ResultsGrid");
                Assert.Equal(Field<string>(form, "caption31"), grid[Field<int>(form, "statusColumnIndex"), 0].Value);
                Assert.Empty(dialogs);
            });
        }

        [Fact]
        public void J15_EachDevicesResultFilesAreCollectedInAFolderOfItsOwn()
        {
            string target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(target);
            var files = new Dictionary<string, string> { { "TAG/result-1.csv", "1;2;3" }, { "TAG/run/result-2.csv", "4;5;6" } };
            var otherFiles = new Dictionary<string, string> { { "TAG/run/result-3.csv", "7;8;9" } };
            try
            {
                OnDevice(files, tag => OnDevice(otherFiles, otherTag => Run(ChooseFolder(target), (form, gateway, dialogs) =>
                {
                    Click(form, "StatusReporter");
                    Assert.True(WaitFor(() => Usable(form), 60));
                    string[] fetched = Directory.GetFiles(target, "*.csv", SearchOption.AllDirectories);
                    string folder = StringTable.LookupString1118() + "127.0.0.1" + StringTable.LookupString1212() + "/";
                    string otherFolder = StringTable.LookupString1118() + "127.0.0.2" + StringTable.LookupString1212() + "/";
                    Assert.Equal("1;2;3", File.ReadAllText(fetched.Single(path => path.EndsWith(tag + "/result-1.csv"))));
                    Assert.Equal("4;5;6", File.ReadAllText(fetched.Single(path => path.EndsWith(tag + "/run/result-2.csv"))));
                    Assert.Equal("7;8;9", File.ReadAllText(fetched.Single(path => path.EndsWith(otherTag + "/run/result-3.csv"))));
                    Assert.All(fetched.Where(path => path.Contains(tag + "/")), path => Assert.Contains(folder, path));
                    Assert.All(fetched.Where(path => path.Contains(otherTag + "/")), path => Assert.Contains(otherFolder, path));
                    Assert.Equal(StringTable.LookupString1048() + StringTable.LookupString71() + Key, gateway.Requests.Single());
                    Assert.Empty(dialogs);
                }, true), SecondDeviceRoot));
            }
            finally
            {
                Directory.Delete(target, true);
            }
        }
    }
}
