using System;
using System.IO;
using App.Strings;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Records;
using Xunit;

namespace Tests
{
    public class RecordsDataTests
    {
        [Fact]
        public void LoadWorkbookReadsItemsDetailRowsAndAccountsOfAcceptedSheets()
        {
            string path = SaveWorkbook(workbook =>
            {
                ISheet main = workbook.CreateSheet(StringTable.Ei());
                Row(main, 0, StringTable.EM(), StringTable.Em(), StringTable.EN(), StringTable.En(), StringTable.EO(), StringTable.Eo(), StringTable.EP(), StringTable.Ep(), StringTable.EQ());
                Row(main, 1, "dev1", "m1", "p1", "1", "2", "3", "n", "t", "g");
                Row(main, 2, StringTable.EM(), StringTable.ES(), StringTable.ew(), StringTable.eX(), StringTable.ex(), StringTable.eY());
                Row(main, 3, "dev1", "k1", "word", "f", "x", "v1");
                Row(main, 4, "dev1", "k2", "word", "f", "x", "v2");
                ISheet first = workbook.CreateSheet(StringTable.EK());
                Row(first, 0, StringTable.Eq(), StringTable.Fk(), StringTable.FL(), StringTable.Fl(), StringTable.FM(), StringTable.Eo());
                Row(first, 1, StringTable.kw(), "9600", "0", "None", "0", "1");
                Row(first, 3, StringTable.Eq(), StringTable.EM(), StringTable.En(), StringTable.EO());
                Row(first, 4, StringTable.kw(), "dev2", "1", "2");
                Row(first, 5, StringTable.EM(), StringTable.ES(), StringTable.ew());
                Row(first, 6, "dev2", "k1", "word");
            });

            var (items, rows, mainStatus, firstStatus, _, firstAccounts, _) = new SheetImporter().LoadWorkbook(path, StringTable.Ma());

            Assert.Equal("dev1", Assert.Single(items[StringTable.Ei()]).IpAddress());
            Assert.Equal(new[] { "k1", "k2" }, rows[StringTable.Ei()].ConvertAll(row => row.Column04));
            Assert.Equal(5, rows[StringTable.Ei()][1].Column02);
            // The item's key column names the serial port account it uses.
            Assert.Equal(Assert.Single(firstAccounts).Port(), Assert.Single(items[StringTable.EK()]).ComPort());
            Assert.Equal("dev2", Assert.Single(rows[StringTable.EK()]).Column03);
            Assert.Equal(true.ToString(), Assert.Single(firstStatus).C());
        }

        [Fact]
        public void SheetsFailingARowOrAccountCheckAreLeftOutButReportTheirStatus()
        {
            string path = SaveWorkbook(workbook =>
            {
                ISheet main = workbook.CreateSheet(StringTable.Ei());
                Row(main, 0, StringTable.EM());
                Row(main, 1, "dev1");
                Row(main, 2, StringTable.EM(), StringTable.ES(), StringTable.ew());
                Row(main, 3, "dev1", "k1");
                Row(main, 4, "dev1", "k1");
                ISheet first = workbook.CreateSheet(StringTable.EK());
                Row(first, 0, StringTable.Eq());
                Row(first, 1, StringTable.kw());
                Row(first, 2, StringTable.kw());
            });

            var (items, rows, mainStatus, firstStatus, _, firstAccounts, _) = new SheetImporter().LoadWorkbook(path, StringTable.Ma());

            Assert.Empty(items);
            Assert.Equal(false.ToString(), Assert.Single(mainStatus).a());
            Assert.Equal(true.ToString(), mainStatus[0].B());
            // Two default ports: the accounts are still returned, the check fails.
            Assert.Equal(2, firstAccounts.Count);
            Assert.Equal(false.ToString(), Assert.Single(firstStatus).C());
        }

        [Fact]
        public void TrimmedEntriesStayNewestFirstAndTheOldestGoesWithItsFile()
        {
            InTempDirectory(dir =>
            {
                WriteFile(StringTable.LookupString255(), new JObject { [StringTable.LookupString260()] = 2 }.ToString());
                string history = Path.Combine(dir, "history");
                string oldest = "2024-01-01 08:00:00";
                string folder = FileJournal.GetDatedFolder(oldest);
                WriteFile(Path.Combine(folder, "old.bin"), "x");
                var journal = new FileJournal();

                journal.WriteTrimmedEntry("t", "n", "p", "old.bin", history, oldest);
                journal.WriteTrimmedEntry("t", "n", "p", "new.bin", history, "2024-01-03 08:00:00");
                journal.WriteTrimmedEntry("t", "n", "p", "mid.bin", history, "2024-01-02 08:00:00");

                string[] lines = File.ReadAllLines(history);
                Assert.Equal(2, lines.Length);
                Assert.StartsWith("2024-01-03", lines[0]);
                Assert.StartsWith("2024-01-02", lines[1]);
                Assert.False(Directory.Exists(folder));
            });
        }

        [Fact]
        public void LanguagesLayerCustomOverBaseWithEnglishFillingBlanksAndFallBackToTheDefault()
        {
            InTempDirectory(dir =>
            {
                string code = StringTable.LookupString17();
                WriteFile(StringTable.GU(), new JObject { [code] = new JObject { ["k1"] = "base1", ["k2"] = "base2", ["k3"] = " " }, ["xx-YY"] = new JObject { ["k1"] = "x1" } }.ToString());
                WriteFile(StringTable.QR(), new JObject { [code] = new JObject { ["k2"] = "custom2" } }.ToString());
                WriteFile(StringTable.Vg(), new JObject { [code] = new JObject { ["k2"] = "english2", ["k3"] = "english3" } }.ToString());

                LanguageManager.Load();

                Assert.Null(LanguageManager.LoadErrors);
                Assert.Equal("custom2", LanguageManager.TranslateFrom(code, "k2"));
                Assert.Equal("english3", LanguageManager.TranslateFrom(code, "k3"));
                Assert.Equal("x1", LanguageManager.TranslateFrom("xx-YY", "k1"));
                Assert.Equal("custom2", LanguageManager.TranslateFrom("xx-YY", "k2"));
                Assert.Equal("base1", LanguageManager.TranslateFrom("zz-ZZ", "k1"));
                Assert.Equal("k4", LanguageManager.TranslateFrom(code, "k4"));
            });
        }

        private static string SaveWorkbook(Action<XSSFWorkbook> fill)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            var workbook = new XSSFWorkbook();
            fill(workbook);
            using (var stream = File.Create(path))
            {
                workbook.Write(stream);
            }
            return path;
        }

        private static void Row(ISheet sheet, int index, params string[] cells)
        {
            IRow row = sheet.CreateRow(index);
            for (int i = 0; i < cells.Length; i++)
            {
                row.CreateCell(i).SetCellValue(cells[i]);
            }
        }

        private static void WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text);
        }

        // FileJournal and LanguageManager read their files relative to the working directory.
        private static void InTempDirectory(Action<string> test)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string saved = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                test(dir);
            }
            finally
            {
                Environment.CurrentDirectory = saved;
                Directory.Delete(dir, true);
            }
        }
    }
}
