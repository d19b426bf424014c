using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.Strings;
using Records;
using Stubs;
using UsageTimerLibrary;
using Xunit;
using AppSettings = EZ_UAQ_Utility_Framework4_7.Properties.Settings;

namespace Tests
{
    // The main program's jobs, run through their handlers on a MainForm4 loaded as Program2 shows it.
    public class MainForm4JobTests
    {
        internal static readonly BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        internal static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, Any).GetValue(owner);

        private static object Call(MainForm4 form, string name, params object[] args) => typeof(MainForm4).GetMethod(name, Any).Invoke(form, args);

        // The trial library's settings class is internal to it.
        internal static ApplicationSettingsBase Usage => (ApplicationSettingsBase)Type.GetType("UsageTimerLibrary.Properties.Settings, UsageTimerLibrary", true).GetProperty("Default").GetValue(null);

        internal static bool WaitFor(Func<bool> condition, double seconds)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// Loads the form in a temporary working folder and runs a job on it. Any other window of
        /// the UI thread that opens (a dialog, a prompt, a notice) is offered to answer first; one it
        /// does not take is closed at once and its title recorded, so nothing waits. The trial's
        /// saved state is put back afterwards.
        /// </summary>
        internal static void Run(Action<MainForm4> beforeLoad, Action<MainForm4, List<string>> job, Func<Form, bool> answer = null)
        {
            string previous = Environment.CurrentDirectory;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            object used = Usage["UsageTime"];
            bool expired = AppSettings.Default.ShowTimeZeo;
            Directory.CreateDirectory(folder);
            var dialogs = new List<string>();
            try
            {
                Environment.CurrentDirectory = folder;
                // The language file the program ships with.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.GU()), StringTable.GU());
                using (MainForm4 form = new MainForm4())
                using (var guard = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    guard.Tick += (s, e) =>
                    {
                        foreach (Form open in Application.OpenForms.Cast<Form>().Where(open => open != form && open.InvokeRequired == false).ToList())
                        {
                            if (answer == null || !answer(open))
                            {
                                dialogs.Add(open.Text);
                                open.Close();
                            }
                        }
                    };
                    beforeLoad?.Invoke(form);
                    form.Show();
                    Application.DoEvents();
                    guard.Start();
                    try
                    {
                        job(form, dialogs);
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

        [Fact]
        public void J1_ScanListsTheGatewayThatAnswersOnLoopback()
        {
            // Discovery is sent only to this setting's address: here the loopback, never a broadcast.
            string previous = AppSettings.Default.DiscoveryAddress;
            string diagnostics = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString608() + StringTable.LookupString609());
            try
            {
                using (var gateway = new DeviceGateway())
                {
                    gateway.Start();
                    Run(form => AppSettings.Default.DiscoveryAddress = "127.0.0.1", (form, dialogs) =>
                    {
                        DataGridView grid = Field<DataGridView>(form, "ResultsGrid");
                        Call(form, "OnScanClicked", null, EventArgs.Empty);
                        // CompleteScan ends the scan by dropping the grid's new row; only then is
                        // the address put back, before the settings are saved.
                        Assert.True(WaitFor(() => !grid.AllowUserToAddRows, 20));
                        AppSettings.Default.DiscoveryAddress = previous;
                        Assert.Equal(1, grid.RowCount);
                        // Model, and the sender's address with the web port, which later jobs connect to.
                        Assert.Equal(gateway.Model, grid[1, 0].Value);
                        Assert.Equal("127.0.0.1:8000", grid[3, 0].Value);
                        Assert.Empty(dialogs);
                    });
                }
            }
            finally
            {
                File.Delete(diagnostics);
            }
        }

        [Fact]
        public void J2_SelectAllTicksEveryRowAndCopyTakesTheRowOrTheText()
        {
            Run(null, (form, dialogs) =>
            {
                DataGridView grid = Field<DataGridView>(form, "ResultsGrid");
                CheckBox all = Field<CheckBox>(form, "hiddenColumnCheck");
                form.CompleteScan();
                grid.Rows.Add(false, "GW", "a", "127.0.0.1:8000", "127.0.0.1", "1.0", "", "5", "");
                grid.Rows.Add(false, "GW", "b", "127.0.0.2:8000", "127.0.0.2", "1.0", "", "6", "");
                all.Checked = true;
                Assert.All(grid.Rows.Cast<DataGridViewRow>(), row => Assert.Equal(true, row.Cells[0].Value));
                all.Checked = false;
                Assert.All(grid.Rows.Cast<DataGridViewRow>(), row => Assert.Equal(false, row.Cells[0].Value));

                Call(form, "CopyRowToClipboard", grid, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Equal("GW,a,127.0.0.1:8000,127.0.0.1,1.0,,5,,", Clipboard.GetText());
                TextBox text = Field<TextBox>(form, "textBox01");
                text.Text = "log line";
                Call(form, "HandleKeyDownCopy", text, new KeyEventArgs(Keys.Control | Keys.C));
                Assert.Equal("log line", Clipboard.GetText());
                Assert.Empty(dialogs);
            });
        }

        [Fact]
        public void J11_TheRefusedLicenceStopsTheCommandBeforeAnythingIsSent()
        {
            // Stands on the gateway's command port to see whether anything connects.
            var device = new TcpListener(IPAddress.Loopback, MainForm4.CommandPort);
            device.Start();
            try
            {
                Run(null, (form, dialogs) =>
                {
                    DataGridView grid = Field<DataGridView>(form, "ResultsGrid");
                    form.CompleteScan();
                    grid.Rows.Add(true, "GW", "a", "127.0.0.1:8000", "127.0.0.1", "1.0", "", "5", "");
                    Call(form, "OnStartClick", null, EventArgs.Empty);
                    Assert.False(WaitFor(() => device.Pending(), 1));
                    Assert.Equal(new[] { "127.0.0.1" }, Field<List<string>>(form, "hostList"));
                    Assert.True(Field<TabControl>(form, "mainTabs").Enabled);
                    // No key prompt and no notice: the licence check refuses first.
                    Assert.Empty(dialogs);
                });
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void J22_TheTrialDisablesTheTabsAtItsLimitAndAWrongKeyDoesNotUnlockThem()
        {
            string marker = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usageFilePath");
            File.Delete(marker);
            try
            {
                // Two seconds of trial left.
                Run(form => Usage["UsageTime"] = Field<int>(form, "ItemLimit") - 2, (form, dialogs) =>
                {
                    TabControl tabs = Field<TabControl>(form, "mainTabs");
                    UsageTimerEnabled timer = Field<UsageTimerEnabled>(form, "usageTimer");
                    // Each second of use is counted once.
                    Assert.True(WaitFor(() => timer.GetRemainingTime() < 2, 5));
                    WaitFor(() => false, 0.3);
                    Assert.Equal(1, timer.GetRemainingTime());
                    Assert.True(tabs.Enabled);
                    Assert.True(WaitFor(() => !tabs.Enabled, 5));
                    Assert.True(File.Exists(marker));

                    // Ctrl (held in Mono's X11 key state) + left click on the subtitle asks for the
                    // unlock key; the prompt is cancelled, so the key check refuses and the tabs
                    // stay disabled.
                    Type x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
                    byte[] keys = Field<byte[]>(x11.GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null), "key_state_table");
                    dialogs.Clear();
                    keys[(int)Keys.ControlKey] = 0x80;
                    try
                    {
                        Call(form, "HandleCtrlLeftClick", Field<Label>(form, "subtitleLabel"), new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                    }
                    finally
                    {
                        keys[(int)Keys.ControlKey] = 0;
                    }
                    Assert.Equal(StringTable.LookupString1501(), dialogs.First());
                    Assert.False(tabs.Enabled);
                    Assert.Equal(0, timer.GetRemainingTime());
                });
            }
            finally
            {
                File.Delete(marker);
            }
        }

        [Fact]
        public void J23_WithoutTheKeyDriverNoKeyIsFoundAndTheTrialCounts()
        {
            Run(null, (form, dialogs) =>
            {
                var error = Assert.Throws<TargetInvocationException>(() => Call(form, "StartLicenseKey"));
                Assert.IsType<DllNotFoundException>(error.InnerException);
                Assert.True(Field<System.Windows.Forms.Timer>(form, "refreshTimer").Enabled);
                Assert.True(Field<TabControl>(form, "mainTabs").Enabled);
                Assert.Empty(dialogs);
            });
        }
    }
}
