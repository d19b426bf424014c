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
    // The main window by use: a scan, the row boxes and the copy, the query of two gateways with its
    // export, and the language choice, each on a MainForm4 loaded as Program2 shows it.
    public class MainWindowJobTests
    {
        /// <summary>A left click on the middle of a grid cell, as the window receives it.</summary>
        private static void Click(DataGridView grid, int column, int row)
        {
            System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(column, row, false);
            IntPtr point = (IntPtr)(((cell.Y + cell.Height / 2) << 16) | (cell.X + cell.Width / 2));
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            // WM_LBUTTONDOWN with the left button held, then WM_LBUTTONUP.
            wndProc.Invoke(grid, new object[] { Message.Create(grid.Handle, 0x0201, (IntPtr)1, point) });
            wndProc.Invoke(grid, new object[] { Message.Create(grid.Handle, 0x0202, IntPtr.Zero, point) });
            Application.DoEvents();
        }

        [Fact]
        public void J1_AScanEndsWithTheToolStripAndTheTabsEnabled()
        {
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
                        TabControl tabs = Field<TabControl>(form, "mainTabs");
                        Field<Button>(form, "scanButton").PerformClick();
                        Assert.False(tabs.Enabled);
                        Assert.True(WaitFor(() => !grid.AllowUserToAddRows, 20));
                        AppSettings.Default.DiscoveryAddress = previous;
                        Assert.Equal(1, grid.RowCount);
                        Assert.True(tabs.Enabled);
                        Assert.True(Field<ToolStrip>(form, "toolStrip").Enabled);
                        Assert.Empty(dialogs);
                    });
                }
            }
            finally
            {
                AppSettings.Default.DiscoveryAddress = previous;
                File.Delete(diagnostics);
            }
        }

        [Fact]
        public void J2_AClickTicksTheRowBoxAndTheClickedRowOrCellIsCopied()
        {
            Run(null, (form, dialogs) =>
            {
                DataGridView grid = Field<DataGridView>(form, "ResultsGrid");
                CheckBox all = Field<CheckBox>(form, "hiddenColumnCheck");
                form.CompleteScan();
                // As discovery adds them: the box column holds no value yet.
                grid.Rows.Add(null, "GW", null, "127.0.0.1:8000", "127.0.0.1", "1.0", "", "5", "");
                grid.Rows.Add(null, "GW", "b", "127.0.0.2:8000", "127.0.0.2", "1.0", "", "6", "");

                // Each click sets its box at once; with every box ticked the header box is too.
                Click(grid, 0, 1);
                Assert.Equal(true, grid[0, 1].Value);
                Assert.False(all.Checked);
                Assert.Equal("GW,b,127.0.0.2:8000,127.0.0.2,1.0,,6,,", Clipboard.GetText());
                Click(grid, 0, 0);
                Assert.Equal(true, grid[0, 0].Value);
                Assert.True(all.Checked);
                Assert.Equal("GW,,127.0.0.1:8000,127.0.0.1,1.0,,5,,", Clipboard.GetText());
                Click(grid, 0, 0);
                Assert.Equal(false, grid[0, 0].Value);
                Assert.Equal(true, grid[0, 1].Value);
                Assert.False(all.Checked);
                Click(grid, 0, 0);

                // A data cell is copied alone; an empty one leaves the clipboard as it is.
                Click(grid, 2, 1);
                Assert.Equal("b", Clipboard.GetText());
                Click(grid, 2, 0);
                Assert.Equal("b", Clipboard.GetText());
                Assert.Equal(2, form.CountCheckedRows());

                // The header box sets every box, and leaves no tick of the box clicked last: a
                // later click changes that one box alone.
                all.Checked = false;
                Click(grid, 0, 1);
                all.Checked = true;
                Assert.Equal(2, form.CountCheckedRows());
                all.Checked = false;
                Assert.Equal(0, form.CountCheckedRows());
                Click(grid, 0, 0);
                Assert.Equal(true, grid[0, 0].Value);
                Assert.Equal(false, grid[0, 1].Value);
                Assert.False(all.Checked);
                Assert.Empty(dialogs);
            });
        }

        [Fact]
        public void J4_TwoQueriedGatewaysAreListedAndExportedToTheWorkbook()
        {
            string workbook = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + StringTable.LookupString632());
            var listed = new List<string>();
            var notices = new List<string>();
            try
            {
                using (var first = new DeviceGateway())
                using (var second = new DeviceGateway(IPAddress.Parse("127.0.0.2")))
                {
                    first.Start();
                    second.Start();
                    // The save dialog and its notice run on the export thread, which the UI thread
                    // waits for: they are answered from here.
                    var saving = new Thread(() => AnswerSaveDialog(workbook, notices)) { IsBackground = true };
                    saving.Start();
                    Run(null, (form, dialogs) =>
                    {
                        DataGridView grid = Field<DataGridView>(form, "ResultsGrid");
                        form.CompleteScan();
                        grid.Rows.Add(true, first.Model, "a", "127.0.0.1:8000", "127.0.0.1", "1.0", "", "5", "");
                        grid.Rows.Add(true, second.Model, "b", "127.0.0.2:8000", "127.0.0.2", "1.0", "", "6", "");
                        Field<Button>(form, "actionButton").PerformClick();
                        Assert.True(WaitFor(() => notices.Count > 0 && Field<TabControl>(form, "mainTabs").Enabled, 60));
                        Assert.Empty(dialogs);
                    }, open =>
                    {
                        // The record list: its rows are noted, and its close button asks for the export.
                        if (!(open is MainForm3))
                        {
                            return false;
                        }
                        DataGridView rows = Field<DataGridView>(open, "grid");
                        listed.AddRange(rows.Rows.Cast<DataGridViewRow>().Select(row => string.Join("|", row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value))));
                        Field<Button>(open, "closeButton").PerformClick();
                        return true;
                    });
                }
                Assert.Equal(2, listed.Count);
                Assert.Contains(listed, row => row.Contains("|127.0.0.1|") && row.Contains("gateway"));
                Assert.Contains(listed, row => row.Contains("|127.0.0.2|") && row.Contains("gateway"));
                Assert.Equal(new[] { StringTable.LookupString689() }, notices);
                using (FileStream stream = File.OpenRead(workbook))
                {
                    var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                    Assert.Equal(2, sheet.LastRowNum);
                    var written = Enumerable.Range(1, 2).Select(row => string.Join("|", sheet.GetRow(row).Cells.Select(cell => cell.ToString()))).ToList();
                    // The query's report (name and running time) joins each device's row.
                    Assert.Contains(written, row => row.Contains("127.0.0.1:8000") && row.Contains("gateway"));
                    Assert.Contains(written, row => row.Contains("127.0.0.2:8000") && row.Contains("gateway"));
                }
            }
            finally
            {
                File.Delete(workbook);
            }
        }

        /// <summary>
        /// Types the path into the save dialog when it opens and saves, then closes the notice that
        /// follows on the same thread and notes its message.
        /// </summary>
        private static void AnswerSaveDialog(string path, List<string> notices)
        {
            DateTime until = DateTime.Now.AddSeconds(60);
            bool saved = false;
            while (notices.Count == 0 && DateTime.Now < until)
            {
                Thread.Sleep(100);
                Form[] open;
                try
                {
                    open = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                // Only windows of the export thread: the UI thread is waiting for it.
                foreach (Form dialog in open)
                {
                    if (!saved && dialog.GetType().DeclaringType == typeof(CommonDialog))
                    {
                        dialog.Invoke(new Action(() =>
                        {
                            dialog.Controls.OfType<ComboBox>().Last(box => box.GetType() == typeof(ComboBox)).Text = path;
                            dialog.Controls.OfType<Button>().Single(button => button.Text == "Save").PerformClick();
                        }));
                        saved = true;
                    }
                    else if (saved && dialog is Shell.NoticeForm notice)
                    {
                        dialog.Invoke(new Action(() =>
                        {
                            notices.Add(notice.Message);
                            notice.Close();
                        }));
                    }
                }
            }
        }

        [Fact]
        public void J21_ALanguageChosenInTheBoxIsAppliedAndSavedAndTheEditorOpens()
        {
            JObject german = new JObject { [StringTable.LookupString24()] = "Deutsch", [StringTable.LookupString2206()] = "Exportieren" };
            Run(form => File.WriteAllText(StringTable.QR(), new JObject { ["Deutsch"] = german }.ToString()), (form, dialogs) =>
            {
                ToolStripComboBox languages = Field<ToolStripComboBox>(form, "languageBox");
                ToolStripButton export = Field<ToolStripButton>(form, "exportButton");
                Assert.Equal(StringTable.LookupString2206(), export.Text);
                languages.SelectedItem = "Deutsch";
                Assert.Equal("Exportieren", export.Text);
                Assert.Equal("Deutsch", (string)JObject.Parse(File.ReadAllText(StringTable.Qr()))[StringTable.LookupString24()]);
                Assert.Empty(dialogs);

                // The translation editor opens over the window (and is closed by the guard).
                Field<ToolStripSplitButton>(form, "splitButton").PerformButtonClick();
                Assert.Equal(new[] { StringTable.LookupString60() }, dialogs);
            });

            // Language data without the base section still opens the editor, with no rows.
            using (var editor = new MainForm2())
            {
                editor.CreateControl();
                typeof(MainForm2).GetMethod("BindLanguageGrid", Any).Invoke(editor, new object[] { new JObject() });
            }
        }
    }
}
