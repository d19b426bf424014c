/*
 * Builds a camera-configuration workbook from a source .xlsx file using NPOI. ConvertWorkbook
 * first checks whether the source already has a "cameraConfig" sheet. If it does not, ReadRecords
 * gathers unique rows from all sheets and WriteCameraConfig fills a copy of a template with them.
 * GetDirection and SplitPinName derive the direction columns and the name pieces from each
 * record's full path. The template and output names are relative paths, so they resolve against
 * the process's current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Records
{
    internal class WorkbookConverter
    {
        /// <summary>
        /// Returns the name of the file it wrote. When the source already has a "cameraConfig"
        /// sheet, it returns a fixed label instead, and nothing is read or written beyond that
        /// check.
        /// </summary>
        public string ConvertWorkbook(string path)
        {
            string outputName = "";
            if (!SheetExists(path, "cameraConfig"))
            {
                Dictionary<string, Record> records = ReadRecords(path);
                WriteCameraConfig(records, "dat_pin_id.xlsx", "dat_pin_id_Temp.xlsx");
                outputName = "dat_pin_id_Temp.xlsx";
            }
            else
            {
                outputName = "鏡頭資訊(dat_pin_id)";
            }
            return outputName;
        }

        /// <summary>
        /// Loads the whole workbook just to look up one sheet name; a missing file throws instead
        /// of returning false.
        /// </summary>
        private bool SheetExists(string path, string sheetName)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                IWorkbook workbook = new XSSFWorkbook(stream);
                return workbook.GetSheet(sheetName) != null;
            }
        }

        /// <summary>
        /// The template must contain a "cameraConfig" sheet. Each record gets one row, starting at
        /// index 1, and row 0 of the template is left as it is. Columns 4 and 8 get no cells. The
        /// template is only read, and the result goes to outputPath, which is created or
        /// overwritten.
        /// </summary>
        private void WriteCameraConfig(Dictionary<string, Record> records, string templatePath, string outputPath)
        {
            using (FileStream templateStream = new FileStream(templatePath, FileMode.Open, FileAccess.Read))
            {
                IWorkbook workbook = new XSSFWorkbook(templateStream);
                ISheet sheet = workbook.GetSheet("cameraConfig");
                int rowIndex = 1;

                foreach (KeyValuePair<string, Record> entry in records)
                {
                    Record record = entry.Value;
                    // Post-increment gives the first record row index 1, the second row index 2,
                    // and so on.
                    IRow row = sheet.CreateRow(rowIndex++);
                    (int directionId, string directionName) = GetDirection(record.FullPath ?? "");
                    string prefix = "";
                    string middle = "";
                    string suffix = "";

                    // A null or empty path leaves all three name pieces empty; SplitPinName would
                    // otherwise fail on null.
                    if (!string.IsNullOrEmpty(record.FullPath))
                    {
                        (prefix, middle, suffix) = SplitPinName(record.FullPath);
                    }

                    // Cell 0 holds the numeric direction id, which is 0 when no marker is found,
                    // and cell 7 holds its text; both come from one GetDirection call, so they
                    // always match.
                    row.CreateCell(0).SetCellValue(directionId);
                    row.CreateCell(1).SetCellValue(record.Sequence);
                    row.CreateCell(2).SetCellValue(record.Title);
                    row.CreateCell(3).SetCellValue(record.Code);
                    row.CreateCell(5).SetCellValue(prefix);
                    row.CreateCell(6).SetCellValue(middle);
                    row.CreateCell(7).SetCellValue(directionName);
                    row.CreateCell(9).SetCellValue(suffix);
                    row.CreateCell(10).SetCellValue(record.FullPath);
                }

                using (FileStream outputStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(outputStream, false);
                }
            }
        }

        /// <summary>
        /// Returns (prefix, middle, rest) around the first direction marker found as two adjacent parts.
        /// Because the split is on '_', each two-word marker is matched across two adjacent parts.
        /// Example with no marker: "a_b_c" gives ("a", "", "a_b_c").
        /// </summary>
        private (string, string, string) SplitPinName(string name)
        {
            string[] parts = name.Split('_');
            if (parts.Length < 3)
            {
                return (name, "", "");
            }
            string first = parts[0];
            // Finds the lowest index i where parts i and i+1, joined by '_', form one of the four
            // markers, or -1 if none does. Matching is exact and case-sensitive.
            int markerIndex = Enumerable.Range(0, parts.Length - 1).Where(i => new[] { "left_plus", "right_plus", "left_max", "right_max" }.Contains(parts[i] + "_" + parts[i + 1])).DefaultIfEmpty(-1).First();
            // A marker at index 0 leaves no room for a middle, so it is treated like no marker:
            // "left_plus_x" gives ("left", "", "left_plus_x").
            if (markerIndex <= 0)
            {
                return (first, "", name);
            }
            // The parts between the first part and the marker form the middle, and the parts after
            // the marker form the rest. Example: "cam_front_left_plus_x_y" has markerIndex 2, so
            // middle is "front" and rest is "x_y"; "a_b_right_max" gives a rest of "".
            string middle = string.Join("_", parts.Skip(1).Take(markerIndex - 1));
            string rest = string.Join("_", parts.Skip(markerIndex + 2));
            return (first, middle, rest);
        }

        /// <summary>
        /// Searches for substrings in the fixed order right_plus, left_plus, right_max, left_max,
        /// so the first listed marker that is present wins. A path containing both "left_plus" and
        /// "right_max" yields (2, "left_plus"), and a path with no marker yields (0, "").
        /// </summary>
        private (int, string) GetDirection(string text)
        {
            int directionId = 0;
            string directionName = "";
            if (text.IndexOf("right_plus") >= 0)
            {
                directionId = 1;
                directionName = "right_plus";
            }
            else if (text.IndexOf("left_plus") >= 0)
            {
                directionId = 2;
                directionName = "left_plus";
            }
            else if (text.IndexOf("right_max") >= 0)
            {
                directionId = 3;
                directionName = "right_max";
            }
            else if (text.IndexOf("left_max") >= 0)
            {
                directionId = 4;
                directionName = "left_max";
            }
            return (directionId, directionName);
        }

        /// <summary>
        /// Scans every sheet from row index 6 onward, skipping the first six rows. Cell text from
        /// columns 0, 2, 4 and 6 becomes Sequence, Title, FullPath and Code. Rows that are missing
        /// or have an empty column 0 are skipped.
        /// </summary>
        private Dictionary<string, Record> ReadRecords(string path)
        {
            Dictionary<string, Record> records = new Dictionary<string, Record>();

            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                IWorkbook workbook = new XSSFWorkbook(stream);
                for (int sheetIndex = 0; sheetIndex < workbook.NumberOfSheets; sheetIndex++)
                {
                    ISheet sheet = workbook.GetSheetAt(sheetIndex);
                    for (int rowIndex = 6; rowIndex <= sheet.LastRowNum; rowIndex++)
                    {
                        IRow row = sheet.GetRow(rowIndex);
                        if (row != null)
                        {
                            string sequence = row.GetCell(0)?.ToString();
                            if (!string.IsNullOrEmpty(sequence))
                            {
                                Record record = new Record
                                {
                                    Sequence = sequence,
                                    Title = row.GetCell(2)?.ToString(),
                                    FullPath = row.GetCell(4)?.ToString(),
                                    Code = row.GetCell(6)?.ToString()
                                };

                                // Code is the dictionary key. Empty codes and the literal
                                // "dat_pin_id" are dropped, and a repeated code keeps the first
                                // row seen, in sheet order and then row order.
                                if (!string.IsNullOrEmpty(record.Code) && !records.ContainsKey(record.Code) && record.Code != "dat_pin_id")
                                {
                                    records.Add(record.Code, record);
                                }
                            }
                        }
                    }
                }
            }

            return records;
        }

        /// <summary>
        /// Holds the cell text of one source row; Title and FullPath may be null when their cell is
        /// missing.
        /// </summary>
        public class Record
        {
            private string sequence;
            private string title;
            private string fullPath;
            private string code;

            public string Sequence { get => sequence; set => sequence = value; }
            public string Title { get => title; set => title = value; }
            public string FullPath { get => fullPath; set => fullPath = value; }
            public string Code { get => code; set => code = value; }
        }
    }
}
