using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using App.Strings;
using Records;
using Xunit;
using static Tests.MainForm4JobTests;

namespace Tests
{
    public class MainForm4StartTests
    {
        private static T Field<T>(MainForm4 form, string name) => (T)typeof(MainForm4).GetField(name, Any).GetValue(form);

        [Fact]
        public void TheMainWindowLoadsWithItsControlsAndHandlers()
        {
            string previous = Environment.CurrentDirectory;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                // An installed language file, so loading shows no missing-file notice.
                Environment.CurrentDirectory = folder;
                string languageFile = Path.GetFullPath(StringTable.GU());
                Directory.CreateDirectory(Path.GetDirectoryName(languageFile));
                File.WriteAllText(languageFile, "{}");

                // As Program2.Main: the form is built and shown, which runs OnFormLoad.
                using (MainForm4 form = new MainForm4())
                {
                    form.Show();
                    Application.DoEvents();

                    DataGridView grid = Field<DataGridView>(form, "ResultsGrid");
                    Assert.Equal(9, grid.ColumnCount);
                    Assert.NotNull(Field<CheckBox>(form, "hiddenColumnCheck"));
                    Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Field<TextBox>(form, "fileNameBox").Text);
                    Assert.NotNull(Field<ToolTip>(form, "CZ"));
                    Assert.Equal(6, Field<TabControl>(form, "mainTabs").TabCount);

                    // WireEvents, the last step of OnFormLoad, hands a click on a row box to
                    // OnCellValueChanged, which ticks the first unticked row.
                    grid.Rows.Add(false);
                    grid.CurrentCell = null;
                    typeof(DataGridView).GetMethod("OnCellContentClick", Any).Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, 0) });
                    Assert.Equal(true, grid[0, 0].Value);
                }
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }
    }
}
