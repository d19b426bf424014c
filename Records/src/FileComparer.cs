using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using App.Strings;

namespace Records
{
    /// <summary>
    /// Compares the item names (the EM column of the item section) that the Ei, EK and Ek sheets of
    /// two workbooks list, such as a config workbook and a mapping workbook. MainForm4 checks each
    /// file with b, then takes the names of both with a, or of one with B. Program.Run prints
    /// Compare's result.
    /// </summary>
    public class FileComparer
    {
        private readonly string[] sheetNames = { StringTable.Ei(), StringTable.EK(), StringTable.Ek() };

        /// <summary>
        /// Whether the file opens as a workbook, and the names of its sheets.
        /// </summary>
        public (bool, List<string>) b(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook workbook = new XSSFWorkbook(stream);
                    List<string> sheets = Enumerable.Range(0, workbook.NumberOfSheets).Select(workbook.GetSheetName).ToList();
                    workbook.Close();
                    return (true, sheets);
                }
            }
            catch (Exception)
            {
                return (false, new List<string>());
            }
        }

        /// <summary>
        /// For the Ei, EK and Ek sheets in turn: whether both files list the same names, then the
        /// names of either file, config's first.
        /// </summary>
        public (bool, bool, bool, List<string>, List<string>, List<string>) a(string config, string mapping)
        {
            return Match(ReadNames(config), ReadNames(mapping));
        }

        /// <summary>
        /// Same result for a single file (mode is LookupString84 for a config file, LookupString1227
        /// for a mapping file). With nothing to match against, a sheet that lists names counts as
        /// not matched.
        /// </summary>
        public (bool, bool, bool, List<string>, List<string>, List<string>) B(string mode, string path)
        {
            List<string>[] none = { new List<string>(), new List<string>(), new List<string>() };
            return Match(ReadNames(path), none);
        }

        /// <summary>
        /// Writes, per sheet, its name and whether both files list the same names, then each name
        /// found in only one file, after '&lt;' (first file) or '&gt;' (second file).
        /// </summary>
        public void Compare(string firstPath, string secondPath)
        {
            List<string>[] first = ReadNames(firstPath);
            List<string>[] second = ReadNames(secondPath);
            for (int i = 0; i < sheetNames.Length; i++)
            {
                Console.WriteLine(sheetNames[i] + "\t" + new HashSet<string>(first[i]).SetEquals(second[i]));
                foreach (string name in first[i].Except(second[i]))
                {
                    Console.WriteLine("<\t" + name);
                }
                foreach (string name in second[i].Except(first[i]))
                {
                    Console.WriteLine(">\t" + name);
                }
            }
        }

        private (bool, bool, bool, List<string>, List<string>, List<string>) Match(List<string>[] first, List<string>[] second)
        {
            bool[] same = new bool[sheetNames.Length];
            List<string>[] names = new List<string>[sheetNames.Length];
            for (int i = 0; i < sheetNames.Length; i++)
            {
                same[i] = new HashSet<string>(first[i]).SetEquals(second[i]);
                names[i] = first[i].Union(second[i]).ToList();
            }
            return (same[0], same[1], same[2], names[0], names[1], names[2]);
        }

        private List<string>[] ReadNames(string path)
        {
            List<string>[] names = new List<string>[sheetNames.Length];
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                IWorkbook workbook = new XSSFWorkbook(stream);
                for (int i = 0; i < sheetNames.Length; i++)
                {
                    names[i] = ReadSheetNames(workbook.GetSheet(sheetNames[i]));
                }
                workbook.Close();
            }
            return names;
        }

        /// <summary>
        /// The header is the first of rows 0 to 30 with an EM cell, as SheetImporter finds it. Names
        /// are read from that column, each once, down to the detail header: the next row with an
        /// EM or ES cell. A missing sheet lists no names.
        /// </summary>
        private List<string> ReadSheetNames(ISheet sheet)
        {
            List<string> names = new List<string>();
            int column = -1;
            for (int rowIndex = 0; sheet != null && rowIndex <= sheet.LastRowNum; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row == null)
                {
                    continue;
                }
                if (column < 0)
                {
                    ICell header = row.Cells.FirstOrDefault(cell => cell.ToString().Trim() == StringTable.EM());
                    if (header != null)
                    {
                        column = header.ColumnIndex;
                    }
                    else if (rowIndex >= 30)
                    {
                        break;
                    }
                    continue;
                }
                if (row.Cells.Any(cell => cell.ToString().Trim() == StringTable.EM() || cell.ToString().Trim() == StringTable.ES()))
                {
                    break;
                }
                string name = row.GetCell(column)?.ToString().Trim();
                if (!string.IsNullOrEmpty(name) && !names.Contains(name))
                {
                    names.Add(name);
                }
            }
            return names;
        }
    }
}
