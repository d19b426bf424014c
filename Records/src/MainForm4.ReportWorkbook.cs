/*
 * Builds Excel workbooks with NPOI from JSON data files kept under BasePath, laying out each sheet
 * as sections stacked one below another. SaveWorkbook creates an XSSFWorkbook, passes it through
 * four sheet builders in a fixed order and writes it to OutputDirectory. Each builder creates a
 * sheet, writes header rows from the form's header-row fields and calls the row helpers. Each
 * helper takes the next free row index, creates rows while walking JSON objects and returns the
 * index after its last row, so callers chain sections by passing that index on. Rows from
 * different JSON files are joined where their property keys are equal, and the helpers read
 * BasePath, SchemaName and converter from the form.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net.Mail;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using System.Collections.Generic;
using App.Strings;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using OpcUaAndMqttConvertInformation;

namespace Records
{
    public partial class MainForm4 : Form
    {
        /// <summary>
        /// Writes one row per device for each top-level entry of the source file. Column 0 gets the
        /// entry key or the replacement text below, and column 1 gets the device's LookupString440
        /// field. Columns 2 and 3 get the two integers from the max-file property whose key equals
        /// the device key. A device with no matching max property keeps only columns 0 and 1.
        /// Returns the row index after the section plus one spacer row.
        /// </summary>
        private int AppendJsonRows(int rowIndex, ISheet sheet, string sourcePath)
        {
            // Any exception, such as an unreadable file or a failed conversion, ends the whole
            // section. Rows already created stay in the sheet, and the index returned is the row
            // where the failure happened, without the spacer.
            try
            {
                string devicePath = this.BasePath + StringTable.LookupString1132();
                string maxPath = this.BasePath + StringTable.LookupString1136();
                //寫入屬性名稱和值
                foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(sourcePath)))
                {
                    string entryName = entry.Key;
                    // Each source entry key selects its own device object, so the devices listed
                    // under one entry are written together, in their JSON property order.
                    JObject devices = this.LoadDeviceObject(devicePath, entryName);
                    JObject entryValue = (JObject)entry.Value;
                    foreach (KeyValuePair<string, JToken> device in devices)
                    {
                        IRow row = sheet.CreateRow(rowIndex);
                        string deviceKey = device.Key;
                        // When SchemaName contains the LookupString1014 text, column 0 shows
                        // LookupString1137 instead of the entry key. The test depends only on form
                        // state, so it gives the same answer for each row.
                        if (this.SchemaName.IndexOf(StringTable.LookupString1014()) >= 0)
                        {
                            entryName = StringTable.LookupString1137();
                        }
                        row.CreateCell(0).SetCellValue(entryName);
                        row.CreateCell(1).SetCellValue(device.Value[StringTable.LookupString440()].ToString());
                        //從ModbusAddressMax.json找到對應的變數名稱,再寫入Max值和MaxGain值
                        foreach (KeyValuePair<string, JToken> maxEntry in JObject.Parse(File.ReadAllText(maxPath)))
                        {
                            string maxKey = maxEntry.Key;
                            // The max file is read and parsed again for each device, and keys are
                            // compared with ordinal string equality. JObject property names are
                            // unique, so at most one max property fills columns 2 and 3.
                            // Convert.ToInt32 turns an absent field, which is a null token, into
                            // 0.
                            if (deviceKey == maxKey)
                            {
                                //寫入MaxValue
                                row.CreateCell(2).SetCellValue(Convert.ToInt32(maxEntry.Value[StringTable.LookupString1138()]));
                                //寫入MaxGain
                                row.CreateCell(3).SetCellValue(Convert.ToInt32(maxEntry.Value[StringTable.LookupString444()]));
                            }
                        }
                        rowIndex++;
                    }
                }
                // This extra increment leaves one empty row after the last device row. It is
                // skipped when the catch is taken.
                rowIndex++;
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
            }
            return rowIndex;
        }

        /// <summary>
        /// Fills one sheet named by LookupString436 with three stacked sections, all driven by the
        /// same source file. Entry rows go under the primary header, device register rows under the
        /// read-register header, and per-tag rows under the parameter header.
        /// </summary>
        private IWorkbook BuildWorkbookOne(IWorkbook workbook)
        {
            ISheet sheet = workbook.CreateSheet(StringTable.LookupString436());
            IRow headerRow = sheet.CreateRow(0);
            WriteHeaderCells(headerRow, workbook, this.PrimaryHeaderRows);
            int rowIndex = 1;
            string sourcePath = this.BasePath + StringTable.LookupString1130();
            rowIndex = this.AppendSimpleRows(rowIndex, sheet, sourcePath);
            // Adding 2 to the index after the last entry leaves two empty rows. With three entries
            // on rows 1 to 3, AppendSimpleRows returns 4, so the header goes on row 6 and rows 4
            // and 5 stay empty.
            rowIndex += 2;
            headerRow = sheet.CreateRow(rowIndex);
            WriteHeaderCells(headerRow, workbook, this.ReadRegisterRows);
            rowIndex++;
            rowIndex = this.AppendDeviceRows(rowIndex, sheet, sourcePath);
            // No increment is needed here because AppendDeviceRows already counts its own spacer.
            // Devices on rows 7 and 8 give a returned index of 10, which leaves row 9 empty and
            // puts this header on row 10.
            headerRow = sheet.CreateRow(rowIndex);
            WriteHeaderCells(headerRow, workbook, this.ParameterRows);
            rowIndex++;
            string tagPath = this.BasePath + StringTable.LookupString1139();
            string unitPath = this.BasePath + StringTable.LookupString1140();
            string devicePath = this.BasePath + StringTable.LookupString1141();
            // The tag section has no try/catch of its own, so a format error in a tag row leaves
            // this method with an exception rather than a returned index.
            rowIndex = this.AppendTagSections(rowIndex, sheet, sourcePath, devicePath, tagPath, unitPath);
            return workbook;
        }

        /// <summary>
        /// Walks three levels: the source entries, the devices of each entry, and the tags of each
        /// device, writing one row per tag. Columns 0 to 8 come from the device, the tag and the
        /// unit object. Columns from 9 onward are filled only for two function codes. Any exception
        /// propagates to the caller.
        /// </summary>
        private int AppendTagSections(int rowIndex, ISheet sheet, string sourcePath, string devicePath, string tagPath, string unitPath)
        {
            foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(sourcePath)))
            {
                string entryName = entry.Key;
                JObject devices = this.LoadDeviceObject(devicePath, entryName);
                foreach (KeyValuePair<string, JToken> device in devices)
                {
                    string deviceKey = device.Key;
                    // The device key, not the entry key, selects the tag object. The same key also
                    // selects the unit object and the extra objects further down.
                    JObject tags = this.LoadDeviceObject(tagPath, deviceKey);
                    foreach (KeyValuePair<string, JToken> tag in tags)
                    {
                        IRow row = sheet.CreateRow(rowIndex);
                        string tagKey = tag.Key;
                        row.CreateCell(0).SetCellValue(device.Value[StringTable.LookupString440()].ToString());
                        row.CreateCell(1).SetCellValue(tag.Value[StringTable.LookupString452()].ToString());
                        // The tag key is split on '-' and its second part is written as text. A
                        // key such as "A-12" gives "12", and so does "A-12-3". A key with no
                        // hyphen has no second part, and indexing it throws
                        // IndexOutOfRangeException.
                        string[] keyParts = tagKey.Split(new char[] { '-' });
                        row.CreateCell(2).SetCellValue(keyParts[1].ToString());
                        // The group field must be decimal integer text, or int.Parse throws
                        // FormatException. The parsed number goes to converter twice: once for the
                        // function code text in column 3 and once for the integer in column 4.
                        int groupNumber = int.Parse(tag.Value[StringTable.LookupString1134()].ToString());
                        string functionCode = converter.ModbusGroupNumberToFunction(groupNumber);
                        row.CreateCell(3).SetCellValue(functionCode);
                        int functionGroup = converter.ModbusGroupNumberToFunctionGroup(groupNumber);
                        row.CreateCell(4).SetCellValue(functionGroup);
                        row.CreateCell(5).SetCellValue(Convert.ToInt32(tag.Value[StringTable.LookupString516()]));
                        row.CreateCell(6).SetCellValue(tag.Value[StringTable.LookupString517()].ToString());
                        row.CreateCell(7).SetCellValue(tag.Value[StringTable.LookupString518()].ToString());
                        // The unit object is fetched again for every tag of the same device. Only
                        // the unit property whose key equals the tag key writes column 8; with no
                        // match, that cell is never created.
                        JObject units = this.LoadDeviceObject(unitPath, deviceKey);
                        foreach (KeyValuePair<string, JToken> unit in units)
                        {
                            if (tagKey == unit.Key)
                            {
                                //Unit
                                row.CreateCell(8).SetCellValue(unit.Value[StringTable.LookupString1135()].ToString());
                            }
                        }
                        // Only rows whose function code equals the LookupString1142 or
                        // LookupString1143 text get columns from 9 upward. FillRowExtras writes
                        // columns 9 to 13 and FillIndexedColumns writes from column 14 on, so the
                        // two calls never write the same cell.
                        if (functionCode == StringTable.LookupString1142() || functionCode == StringTable.LookupString1143())
                        {
                            string extraPath = this.BasePath + StringTable.LookupString1144();
                            JObject extras = this.LoadDeviceObject(extraPath, deviceKey);
                            FillRowExtras(row, extras, tagKey);
                            extraPath = this.BasePath + StringTable.LookupString1145();
                            extras = this.LoadDeviceObject(extraPath, deviceKey);
                            FillIndexedColumns(row, extras, tagKey);
                        }
                        rowIndex++;
                    }
                }
            }
            return rowIndex;
        }

        /// <summary>
        /// Walks the same way as AppendJsonRows, but over the device and max files named by
        /// LookupString1141 and LookupString1146. Each matched max property also fills column 4
        /// with the LookupString450 text and column 5 with the LookupString1147 integer. Error
        /// handling and the trailing spacer row work the same way.
        /// </summary>
        private int AppendDeviceRows(int rowIndex, ISheet sheet, string sourcePath)
        {
            try
            {
                string devicePath = this.BasePath + StringTable.LookupString1141();
                string maxPath = this.BasePath + StringTable.LookupString1146();
                //寫入屬性名稱和值
                foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(sourcePath)))
                {
                    string entryName = entry.Key;
                    JObject devices = this.LoadDeviceObject(devicePath, entryName);
                    JObject entryValue = (JObject)entry.Value;
                    foreach (KeyValuePair<string, JToken> device in devices)
                    {
                        IRow row = sheet.CreateRow(rowIndex);
                        string deviceKey = device.Key;
                        if (this.SchemaName.IndexOf(StringTable.LookupString1014()) >= 0)
                        {
                            entryName = StringTable.LookupString1137();
                        }
                        row.CreateCell(0).SetCellValue(entryName);
                        row.CreateCell(1).SetCellValue(device.Value[StringTable.LookupString440()].ToString());
                        // Text fields are read with ToString, so an absent LookupString450 field
                        // throws NullReferenceException. The catch below turns that into a log
                        // line and an early return, while absent integer fields simply become 0.
                        foreach (KeyValuePair<string, JToken> maxEntry in JObject.Parse(File.ReadAllText(maxPath)))
                        {
                            string maxKey = maxEntry.Key;
                            if (deviceKey == maxKey)
                            {
                                //寫入MaxValue
                                row.CreateCell(2).SetCellValue(Convert.ToInt32(maxEntry.Value[StringTable.LookupString1138()]));
                                //寫入MaxGain
                                row.CreateCell(3).SetCellValue(Convert.ToInt32(maxEntry.Value[StringTable.LookupString444()]));
                                //寫入UnitTypeString
                                row.CreateCell(4).SetCellValue(maxEntry.Value[StringTable.LookupString450()].ToString());
                                //寫入UnitTypeValue
                                row.CreateCell(5).SetCellValue(Convert.ToInt32(maxEntry.Value[StringTable.LookupString1147()]));
                            }
                        }
                        rowIndex++;
                    }
                }
                rowIndex++;
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
            }
            return rowIndex;
        }

        /// <summary>
        /// Builds a sheet named by LookupString433 from one config file. The object under its
        /// LookupString1150 property supplies the device list for both the write-register section
        /// and the parameter section, so both sections list the devices in the same order.
        /// </summary>
        private IWorkbook BuildWorkbookTwo(IWorkbook workbook)
        {
            string configText = File.ReadAllText(this.BasePath + StringTable.LookupString1148());
            string settingsPath = this.BasePath + StringTable.LookupString1149();
            ISheet sheet = workbook.CreateSheet(StringTable.LookupString433());
            IRow headerRow = sheet.CreateRow(0);
            WriteHeaderCells(headerRow, workbook, this.WriteRegisterRows);
            // If the config has no such property, the cast yields null and the first foreach over
            // it throws. If the property is not a JSON object, the cast itself throws
            // InvalidCastException.
            JObject devices = (JObject)JObject.Parse(configText)[StringTable.LookupString1150()];
            int rowIndex = 1;
            rowIndex = AppendObjectRows(rowIndex, sheet, devices, settingsPath);
            // AppendObjectRows already adds one spacer, so this second increment leaves two empty
            // rows before the parameter header.
            rowIndex++;
            headerRow = sheet.CreateRow(rowIndex);
            WriteHeaderCells(headerRow, workbook, this.ParameterRows);
            rowIndex++;
            string tagPath = this.BasePath + StringTable.LookupString1151();
            string unitPath = this.BasePath + StringTable.LookupString1152();
            // Tag rows are the last section, so no later section needs the index this call
            // returns.
            AppendNestedRows(rowIndex, sheet, devices, tagPath, unitPath);
            return workbook;
        }

        /// <summary>
        /// Writes one row per device. Column 0 comes from the device's LookupString440 field, and
        /// columns 1 to 5 come from the settings object that LoadDeviceObject yields for the device
        /// key. Nothing is caught here, so a null settings object or an absent text field throws
        /// out to the caller. The returned index includes one spacer row.
        /// </summary>
        private int AppendObjectRows(int rowIndex, ISheet sheet, JObject devices, string settingsPath)
        {
            foreach (KeyValuePair<string, JToken> device in devices)
            {
                IRow row = sheet.CreateRow(rowIndex);
                string deviceKey = device.Key;
                row.CreateCell(0).SetCellValue(device.Value[StringTable.LookupString440()].ToString());
                JObject settings = this.LoadDeviceObject(settingsPath, deviceKey);
                row.CreateCell(1).SetCellValue(settings[StringTable.LookupString441()].ToString());
                // Columns 2 to 5 go through Convert.ToInt32, which turns an absent field into 0
                // rather than leaving the cell blank.
                row.CreateCell(2).SetCellValue(Convert.ToInt32(settings[StringTable.LookupString442()]));
                row.CreateCell(3).SetCellValue(Convert.ToInt32(settings[StringTable.LookupString1138()]));
                row.CreateCell(4).SetCellValue(Convert.ToInt32(settings[StringTable.LookupString444()]));
                row.CreateCell(5).SetCellValue(Convert.ToInt32(settings[StringTable.LookupString445()]));
                rowIndex++;
            }
            rowIndex++;
            return rowIndex;
        }

        /// <summary>
        /// Uses the same per-tag layout as AppendTagSections, but the devices come straight from
        /// the config object, and the extra columns come from the files named by LookupString1153
        /// and LookupString1154. There is no try/catch, so a malformed tag key or group number
        /// stops BuildWorkbookTwo with an exception.
        /// </summary>
        private int AppendNestedRows(int rowIndex, ISheet sheet, JObject devices, string tagPath, string unitPath)
        {
            foreach (KeyValuePair<string, JToken> device in devices)
            {
                string deviceKey = device.Key;
                JObject tags = this.LoadDeviceObject(tagPath, deviceKey);
                foreach (KeyValuePair<string, JToken> tag in tags)
                {
                    IRow row = sheet.CreateRow(rowIndex);
                    string tagKey = tag.Key;
                    row.CreateCell(0).SetCellValue(device.Value[StringTable.LookupString440()].ToString());
                    row.CreateCell(1).SetCellValue(tag.Value[StringTable.LookupString452()].ToString());
                    string[] keyParts = tagKey.Split(new char[] { '-' });
                    row.CreateCell(2).SetCellValue(keyParts[1].ToString());
                    int groupNumber = int.Parse(tag.Value[StringTable.LookupString1134()].ToString());
                    string functionCode = converter.ModbusGroupNumberToFunction(groupNumber);
                    row.CreateCell(3).SetCellValue(functionCode);
                    int functionGroup = converter.ModbusGroupNumberToFunctionGroup(groupNumber);
                    row.CreateCell(4).SetCellValue(functionGroup);
                    row.CreateCell(5).SetCellValue(Convert.ToInt32(tag.Value[StringTable.LookupString516()]));
                    row.CreateCell(6).SetCellValue(tag.Value[StringTable.LookupString517()].ToString());
                    row.CreateCell(7).SetCellValue(tag.Value[StringTable.LookupString518()].ToString());
                    JObject units = this.LoadDeviceObject(unitPath, deviceKey);
                    foreach (KeyValuePair<string, JToken> unit in units)
                    {
                        if (tagKey == unit.Key)
                        {
                            row.CreateCell(8).SetCellValue(unit.Value[StringTable.LookupString1135()].ToString());
                        }
                    }
                    if (functionCode == StringTable.LookupString1142() || functionCode == StringTable.LookupString1143())
                    {
                        // The two extra objects are looked up for each qualifying tag, even when
                        // several rows share a device. The same two function codes as in
                        // AppendTagSections decide which rows qualify.
                        string extraPath = this.BasePath + StringTable.LookupString1153();
                        JObject extras = this.LoadDeviceObject(extraPath, deviceKey);
                        FillRowExtras(row, extras, tagKey);
                        extraPath = this.BasePath + StringTable.LookupString1154();
                        extras = this.LoadDeviceObject(extraPath, deviceKey);
                        FillIndexedColumns(row, extras, tagKey);
                    }
                    rowIndex++;
                }
            }
            return rowIndex;
        }

        /// <summary>
        /// Finds the extras property whose key equals the tag key and writes columns 9 to 13 from
        /// it: one text field, two ranges rendered as text, one integer and the LookupString518
        /// text. With no matching key, the row is left unchanged.
        /// </summary>
        private void FillRowExtras(IRow row, JObject extras, string tagKey)
        {
            foreach (KeyValuePair<string, JToken> extra in extras)
            {
                if (tagKey == extra.Key)
                {
                    row.CreateCell(9).SetCellValue(extra.Value[StringTable.LookupString1155()].ToString());
                    int rangeStart = Convert.ToInt32(extra.Value[StringTable.LookupString1156()]);
                    int rangeEnd = Convert.ToInt32(extra.Value[StringTable.LookupString1157()]);
                    // Each range joins the start number, the LookupString1158 separator and the
                    // end number into one string. With start 0 and end 100, the cell holds "0",
                    // the separator and "100" as text, so the sheet does not treat it as a number.
                    string rangeText = rangeStart.ToString() + StringTable.LookupString1158() + rangeEnd.ToString();
                    row.CreateCell(10).SetCellValue(rangeText);
                    int scaledStart = Convert.ToInt32(extra.Value[StringTable.LookupString1159()]);
                    int scaledEnd = Convert.ToInt32(extra.Value[StringTable.LookupString1160()]);
                    string scaledText = scaledStart.ToString() + StringTable.LookupString1158() + scaledEnd.ToString();
                    row.CreateCell(11).SetCellValue(scaledText);
                    // Column 12 is numeric, and an absent field is written as 0 rather than left
                    // blank.
                    row.CreateCell(12).SetCellValue(Convert.ToInt32(extra.Value[StringTable.LookupString1161()]));
                    row.CreateCell(13).SetCellValue(extra.Value[StringTable.LookupString518()].ToString());
                }
            }
        }

        /// <summary>
        /// For the extras property that matches the tag key, copies each child property whose name
        /// starts with the LookupString1162 text. The target column is chosen by the number after
        /// the name's hyphen. Names that do not split into exactly two parts, or whose second part
        /// is not an integer, are skipped without raising an error.
        /// </summary>
        private void FillIndexedColumns(IRow row, JObject extras, string tagKey)
        {
            foreach (KeyValuePair<string, JToken> extra in extras)
            {
                if (tagKey == extra.Key)
                {
                    foreach (JProperty property in extra.Value.Children<JProperty>())
                    {
                        // StartsWith with a string argument uses the current culture's comparison,
                        // so the prefix test follows culture rules rather than plain ordinal
                        // matching.
                        if (property.Name.StartsWith(StringTable.LookupString1162()))
                        {
                            string propertyName = property.Name;
                            if (propertyName != null)
                            {
                                string[] nameParts = propertyName.ToString().Split(new char[] { '-' });
                                int bitIndex;
                                // Because the name is split on '-', the second part can never
                                // contain a minus sign, so a parsed index is never negative and
                                // the columns start at 14. A name with two hyphens splits into
                                // three parts and is ignored.
                                if (nameParts.Length == 2 && int.TryParse(nameParts[1], out bitIndex))
                                {
                                    // The column is 14 plus the index. A name ending in "-0"
                                    // writes column 14, and one ending in "-5" writes column 19.
                                    // The cell holds the property's value as text.
                                    int columnIndex = 14 + bitIndex;
                                    row.CreateCell(columnIndex).SetCellValue(extra.Value[propertyName].ToString());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the full report workbook in memory and saves it as one file. Any exception from
        /// naming, building or writing is logged, and the void return gives no success signal to
        /// the caller.
        /// </summary>
        private void SaveWorkbook(string name)
        {
            try
            {
                string mappedName = FindMappedValue(name);
                // The file name joins the LookupString1163 text, the value FindMappedValue gives
                // for the name, the LookupString1118 text, the name itself and the LookupString632
                // text. Path.Combine then places it under OutputDirectory.
                string filePath = StringTable.LookupString1163() + mappedName + StringTable.LookupString1118() + name + StringTable.LookupString632();
                filePath = Path.Combine(this.OutputDirectory, filePath);
                // NPOI's CreateSheet appends sheets in call order, so the order of the four calls
                // below sets the tab order. Sheet names must differ across these builders, because
                // CreateSheet rejects a name the workbook already holds.
                IWorkbook workbook = new XSSFWorkbook();
                workbook = FillRegisterSheet(workbook);
                workbook = BuildThirdSheet(workbook);
                workbook = BuildSecondSheets(workbook);
                workbook = BuildFirstSheets(workbook);
                // The file is opened only after all sheets are built, so a failure in any builder
                // leaves an existing file of that name untouched. FileMode.Create replaces an
                // existing file once writing starts.
                using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(stream, false);
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
            }
        }

        /// <summary>
        /// Sets up the LookupString437 sheet from the files named by LookupString1130, 1164, 1132,
        /// 1136, 1131 and 1165. Its name differs from LookupString436, so AddTypedSheet gives it
        /// the second layout.
        /// </summary>
        private IWorkbook BuildFirstSheets(IWorkbook workbook)
        {
            string sourcePath = this.BasePath + StringTable.LookupString1130();
            string schemaPath = this.BasePath + StringTable.LookupString1164();
            string devicePath = this.BasePath + StringTable.LookupString1132();
            string maxPath = this.BasePath + StringTable.LookupString1136();
            string tagPath = this.BasePath + StringTable.LookupString1131();
            string unitPath = this.BasePath + StringTable.LookupString1165();
            workbook = AddTypedSheet(StringTable.LookupString437(), workbook, sourcePath, schemaPath, devicePath, maxPath, tagPath, unitPath);
            return workbook;
        }

        /// <summary>
        /// Sets up the LookupString436 sheet, which AddTypedSheet gives the layout with unit-type
        /// columns and the extra columns from WriteScalingColumns and WriteNodeIdColumns. Of its
        /// input files, it shares only the source file with BuildFirstSheets.
        /// </summary>
        private IWorkbook BuildSecondSheets(IWorkbook workbook)
        {
            string sourcePath = this.BasePath + StringTable.LookupString1130();
            string schemaPath = this.BasePath + StringTable.LookupString1166();
            string devicePath = this.BasePath + StringTable.LookupString1141();
            string maxPath = this.BasePath + StringTable.LookupString1146();
            string tagPath = this.BasePath + StringTable.LookupString1139();
            string unitPath = this.BasePath + StringTable.LookupString1167();
            workbook = AddTypedSheet(StringTable.LookupString436(), workbook, sourcePath, schemaPath, devicePath, maxPath, tagPath, unitPath);
            return workbook;
        }

        /// <summary>
        /// Writes a three-section sheet: entry rows under the primary header, register rows under a
        /// command header, and tag rows under a tag header. Comparing the sheet name with
        /// LookupString436 picks the variant, which decides the headers, the register helper and
        /// where AppendSheetRows puts the unit columns.
        /// </summary>
        private IWorkbook AddTypedSheet(string sheetName, IWorkbook workbook, string sourcePath, string schemaPath, string devicePath, string maxPath, string tagPath, string unitPath)
        {
            //BACnet
            ISheet sheet = workbook.CreateSheet(sheetName);
            IRow headerRow = sheet.CreateRow(0);
            this.WriteHeaderCells(headerRow, workbook, this.PrimaryHeaderRows);
            int rowIndex = 1;
            rowIndex = this.AppendSimpleRows(rowIndex, sheet, sourcePath);
            // This uses the same +2 spacing as BuildWorkbookOne: three entries on rows 1 to 3 put
            // this header on row 6.
            rowIndex += 2;
            headerRow = sheet.CreateRow(rowIndex);
            // This name test must agree with the matching tests inside AppendSheetRows, which
            // decide the unit-column positions and whether extra columns are written.
            if (sheetName == StringTable.LookupString436())
            {
                this.WriteHeaderCells(headerRow, workbook, this.PrimaryCommandRows);
                rowIndex++;
                rowIndex = AppendRegisterRowsExtended(rowIndex, sheet, sourcePath, devicePath, maxPath, schemaPath);
                //--------------------已供應BACnet schema、未供應schema、不適用-------------------
                rowIndex++;
                // The register helper returns its index plus one spacer, and one more increment
                // follows it. Devices on rows 7 and 8 give 10, then 11, so rows 9 and 10 stay
                // empty and this header lands on row 11. After an exception, the helper returns
                // without its spacer.
                headerRow = sheet.CreateRow(rowIndex);
                this.WriteHeaderCells(headerRow, workbook, this.TagDetailRows);
                rowIndex++;
                this.AppendSheetRows(sheetName, rowIndex, sheet, sourcePath, devicePath, tagPath, unitPath);
            }
            else//Modbus
            {
                // The other variant uses the secondary headers and AppendRegisterRows, whose
                // schema columns start at 4 instead of 6.
                this.WriteHeaderCells(headerRow, workbook, this.SecondaryCommandRows);
                rowIndex++;
                rowIndex = this.AppendRegisterRows(rowIndex, sheet, sourcePath, devicePath, maxPath, schemaPath);
                //--------------------已供應BACnet schema、未供應schema、不適用-------------------
                rowIndex++;
                headerRow = sheet.CreateRow(rowIndex);
                this.WriteHeaderCells(headerRow, workbook, this.SecondaryTagRows);
                rowIndex++;
                this.AppendSheetRows(sheetName, rowIndex, sheet, sourcePath, devicePath, tagPath, unitPath);
            }
            return workbook;
        }

        /// <summary>
        /// Writes one row per tag, for each device of each source entry, in that nesting order.
        /// Columns 0 to 7 match the other tag writers, and the matching unit property fills columns
        /// 8 to 11 plus three more whose position depends on the sheet name. On the LookupString436
        /// sheet, two function codes add further columns. Nothing is caught here, so errors
        /// propagate out through AddTypedSheet.
        /// </summary>
        private int AppendSheetRows(string sheetName, int rowIndex, ISheet sheet, string sourcePath, string devicePath, string tagPath, string unitPath)
        {
            foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(sourcePath)))
            {
                string entryName = entry.Key;
                JObject devices = this.LoadDeviceObject(devicePath, entryName);
                foreach (KeyValuePair<string, JToken> device in devices)
                {
                    string deviceKey = device.Key;
                    JObject tags = this.LoadDeviceObject(tagPath, deviceKey);
                    device.Value[StringTable.LookupString440()].ToString();
                    //從UnitCount找到對應的編號名稱,再寫入單位數
                    foreach (KeyValuePair<string, JToken> tag in tags)
                    {
                        IRow row = sheet.CreateRow(rowIndex);
                        string tagKey = tag.Key;
                        //寫入編號
                        row.CreateCell(0).SetCellValue(device.Value[StringTable.LookupString440()].ToString());

                        //寫入缺點名稱
                        row.CreateCell(1).SetCellValue(tag.Value[StringTable.LookupString452()].ToString());

                        //寫入暫存器編號
                        string[] keyParts = tagKey.Split(new char[] { '-' });
                        // The tag key is split the same way as in AppendTagSections: "A-12" writes
                        // "12", and a key with no hyphen throws.
                        row.CreateCell(2).SetCellValue(keyParts[1].ToString());

                        int groupNumber = int.Parse(tag.Value[StringTable.LookupString1134()].ToString());

                        //寫入功能代碼
                        string functionCode = converter.ModbusGroupNumberToFunction(groupNumber);
                        row.CreateCell(3).SetCellValue(functionCode);

                        //寫入功能群組
                        int functionGroup = converter.ModbusGroupNumberToFunctionGroup(groupNumber);
                        row.CreateCell(4).SetCellValue(functionGroup);

                        //寫入比例
                        row.CreateCell(5).SetCellValue(Convert.ToInt32(tag.Value[StringTable.LookupString516()]));

                        //寫入小數位數
                        row.CreateCell(6).SetCellValue(tag.Value[StringTable.LookupString517()].ToString());

                        //寫入數據格式
                        row.CreateCell(7).SetCellValue(tag.Value[StringTable.LookupString518()].ToString());
                        // Columns 8 and 9 are integers, so absent fields become 0. The text
                        // columns 10 and 11 throw NullReferenceException when their field is
                        // absent.
                        JObject units = this.LoadDeviceObject(unitPath, deviceKey);
                        foreach (KeyValuePair<string, JToken> unit in units)
                        {
                            if (tagKey == unit.Key)
                            {
                                //寫入單位數
                                row.CreateCell(8).SetCellValue(Convert.ToInt32(unit.Value[StringTable.LookupString545()]));
                                //寫入單位起址
                                row.CreateCell(9).SetCellValue(Convert.ToInt32(unit.Value[StringTable.LookupString546()]));
                                //寫入單位描述
                                row.CreateCell(10).SetCellValue(unit.Value[StringTable.LookupString547()].ToString());
                                //寫入單位類型編號
                                row.CreateCell(11).SetCellValue(unit.Value[StringTable.LookupString1168()].ToString());

                                // On the LookupString436 sheet, the slave text and the two values
                                // passed through StripPrefix go to columns 17 to 19. On the other
                                // sheet, they go to columns 12 to 14, right after the unit type.
                                if (sheetName == StringTable.LookupString436())
                                {
                                    string slaveText = unit.Value[StringTable.LookupString474()].ToString();
                                    row.CreateCell(17).SetCellValue(slaveText);
                                    row.CreateCell(18).SetCellValue(StripPrefix(unit.Value[StringTable.LookupString549()].ToString(), slaveText));
                                    row.CreateCell(19).SetCellValue(StripPrefix(unit.Value[StringTable.LookupString550()].ToString(), slaveText));
                                }
                                else
                                {
                                    string slaveText = unit.Value[StringTable.LookupString474()].ToString();
                                    row.CreateCell(12).SetCellValue(slaveText);
                                    row.CreateCell(13).SetCellValue(StripPrefix(unit.Value[StringTable.LookupString549()].ToString(), slaveText));
                                    row.CreateCell(14).SetCellValue(StripPrefix(unit.Value[StringTable.LookupString550()].ToString(), slaveText));
                                }
                            }
                        }
                        if (sheetName == StringTable.LookupString436())
                        {
                            // These extra columns are added only on the LookupString436 sheet, and
                            // only when the function code equals the LookupString1142 or
                            // LookupString1143 text. Both objects are looked up again for every
                            // such tag.
                            if (functionCode == StringTable.LookupString1142() || functionCode == StringTable.LookupString1143())
                            {
                                string extraPath = this.BasePath + StringTable.LookupString1144();
                                JObject scaling = this.LoadDeviceObject(extraPath, deviceKey);
                                WriteScalingColumns(row, scaling, tagKey);
                                extraPath = this.BasePath + StringTable.LookupString1169();

                                JObject nodeIds = this.LoadDeviceObject(extraPath, deviceKey);
                                WriteNodeIdColumns(row, nodeIds, tagKey);
                            }
                        }
                        rowIndex++;
                    }
                }
            }
            return rowIndex;
        }

        /// <summary>
        /// Writes one row per device of each source entry. Columns 0 and 1 hold the name and the
        /// device field, columns 2 and 3 the matched max values, and columns 4 to 6 the schema
        /// values. The schema file is parsed again for each device with a matching max property.
        /// Exceptions end the section through the catch, and the returned index then lacks the
        /// trailing spacer.
        /// </summary>
        private int AppendRegisterRows(int rowIndex, ISheet sheet, string sourcePath, string devicePath, string maxPath, string schemaPath)
        {
            try
            {
                string rangePath = this.BasePath + StringTable.LookupString1170();
                //寫入屬性名稱和值
                foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(sourcePath)))
                {
                    string entryName = entry.Key;
                    JObject devices = this.LoadDeviceObject(devicePath, entryName);
                    JObject entryValue = (JObject)entry.Value;
                    foreach (KeyValuePair<string, JToken> device in devices)
                    {
                        IRow row = sheet.CreateRow(rowIndex);
                        string deviceKey = device.Key;
                        if (this.SchemaName.IndexOf(StringTable.LookupString1014()) >= 0)
                        {
                            entryName = StringTable.LookupString1137();
                        }
                        row.CreateCell(0).SetCellValue(entryName);
                        row.CreateCell(1).SetCellValue(device.Value[StringTable.LookupString440()].ToString());
                        //從ModbusAddressMax.json找到對應的變數名稱,再寫入Max值和MaxGain值
                        foreach (KeyValuePair<string, JToken> maxEntry in JObject.Parse(File.ReadAllText(maxPath)))
                        {
                            string maxKey = maxEntry.Key;
                            if (deviceKey == maxKey)
                            {
                                //寫入MaxValue
                                row.CreateCell(2).SetCellValue(Convert.ToInt32(maxEntry.Value[StringTable.LookupString1138()]));

                                //寫入MaxGain
                                row.CreateCell(3).SetCellValue(Convert.ToInt32(maxEntry.Value[StringTable.LookupString444()]));

                                //寫入codeofBACnetSchemaList.json的value值
                                JObject schemas = JObject.Parse(File.ReadAllText(schemaPath));
                                // An empty schema object switches to the fixed defaults below. A
                                // non-empty one writes columns 4 to 6 only from the property whose
                                // key equals the device key, so a device absent from a non-empty
                                // schema file keeps those cells blank.
                                if (schemas.Count > 0)
                                {
                                    foreach (KeyValuePair<string, JToken> schema in schemas)
                                    {
                                        string schemaKey = schema.Key;
                                        if (schemaKey != deviceKey)
                                        {
                                            continue;
                                        }
                                        // The schema value must be a JSON object, or this cast
                                        // throws. Columns 4 and 5 use Convert.ToInt16, so a value
                                        // outside -32768 to 32767, such as 40000, throws
                                        // OverflowException and the catch ends the section.
                                        JObject schemaValue = (JObject)schema.Value;

                                        //寫入MinValue
                                        row.CreateCell(4).SetCellValue(Convert.ToInt16(schemaValue[StringTable.LookupString446()]));

                                        //寫入MaxValue
                                        row.CreateCell(5).SetCellValue(Convert.ToInt16(schemaValue[StringTable.LookupString447()]));

                                        //寫入MatchMaxValue 比對兩張json表得到MaxValueOfBACnetSchema
                                        string rangeKey = schemaValue[StringTable.LookupString1171()].ToString();
                                        // The schema's LookupString1171 field is the key passed to
                                        // ReadRegisterRange along with rangePath. The string it
                                        // returns decides what column 6 holds.
                                        string rangeValue = ReadRegisterRange(rangePath, rangeKey);
                                        // A range value containing the LookupString95 text, or the
                                        // empty default, is written as text. Any other value must
                                        // parse as a 16-bit integer, or the section stops at the catch.
                                        if (rangeValue.IndexOf(StringTable.LookupString95()) >= 0 || rangeValue == StringTable.LookupString23())
                                        {
                                            row.CreateCell(6).SetCellValue(rangeValue);
                                        }
                                        else
                                        {
                                            row.CreateCell(6).SetCellValue(Convert.ToInt16(rangeValue));
                                        }
                                    }
                                }
                                else
                                {
                                    //寫入MinValue
                                    row.CreateCell(4).SetCellValue(Convert.ToInt16(1000));

                                    //寫入MaxValue
                                    row.CreateCell(5).SetCellValue(Convert.ToInt16(0));

                                    //寫入MatchMaxValue 比對兩張json表得到MaxValueOfBACnetSchema
                                    string rangeValue = ReadRegisterRange(rangePath, StringTable.LookupString1172());
                                    // In the empty-schema case, the range for the LookupString1172
                                    // key goes through Convert.ToInt16 without the text test used
                                    // above. It must therefore be numeric text within the 16-bit
                                    // range.
                                    row.CreateCell(6).SetCellValue(Convert.ToInt16(rangeValue));
                                }
                            }
                        }
                        rowIndex++;
                    }
                }
                rowIndex++;
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
            }
            return rowIndex;
        }

        /// <summary>
        /// Works like AppendRegisterRows, but the matched max property also supplies the
        /// LookupString450 text and the LookupString1147 integer in columns 4 and 5. That shifts
        /// the schema columns to 6 to 8. AddTypedSheet uses this helper for the LookupString436
        /// sheet.
        /// </summary>
        private int AppendRegisterRowsExtended(int rowIndex, ISheet sheet, string sourcePath, string devicePath, string maxPath, string schemaPath)
        {
            try
            {
                string rangePath = this.BasePath + StringTable.LookupString1170();
                //寫入屬性名稱和值
                foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(sourcePath)))
                {
                    string entryName = entry.Key;
                    JObject devices = this.LoadDeviceObject(devicePath, entryName);
                    JObject entryValue = (JObject)entry.Value;
                    foreach (KeyValuePair<string, JToken> device in devices)
                    {
                        IRow row = sheet.CreateRow(rowIndex);
                        string deviceKey = device.Key;
                        if (this.SchemaName.IndexOf(StringTable.LookupString1014()) >= 0)
                        {
                            entryName = StringTable.LookupString1137();
                        }
                        row.CreateCell(0).SetCellValue(entryName);
                        row.CreateCell(1).SetCellValue(device.Value[StringTable.LookupString440()].ToString());
                        //從ModbusAddressMax.json找到對應的變數名稱,再寫入Max值和MaxGain值
                        foreach (KeyValuePair<string, JToken> maxEntry in JObject.Parse(File.ReadAllText(maxPath)))
                        {
                            string maxKey = maxEntry.Key;
                            if (deviceKey == maxKey)
                            {
                                //寫入MaxValue
                                row.CreateCell(2).SetCellValue(Convert.ToInt32(maxEntry.Value[StringTable.LookupString1138()]));

                                //寫入MaxGain
                                row.CreateCell(3).SetCellValue(Convert.ToInt32(maxEntry.Value[StringTable.LookupString444()]));

                                //寫入UnitTypeString
                                row.CreateCell(4).SetCellValue(maxEntry.Value[StringTable.LookupString450()].ToString());
                                //寫入UnitTypeValue
                                row.CreateCell(5).SetCellValue(Convert.ToInt32(maxEntry.Value[StringTable.LookupString1147()]));

                                //寫入codeofBACnetSchemaList的value值
                                JObject schemas = JObject.Parse(File.ReadAllText(schemaPath));
                                // The same rule holds as in AppendRegisterRows: an empty schema
                                // object writes the fixed 1000 and 0 values; otherwise only the
                                // property keyed by the device key fills columns 6 to 8.
                                if (schemas.Count > 0)
                                {
                                    foreach (KeyValuePair<string, JToken> schema in schemas)
                                    {
                                        string schemaKey = schema.Key;
                                        if (schemaKey != deviceKey)
                                        {
                                            continue;
                                        }
                                        JObject schemaValue = (JObject)schema.Value;

                                        //寫入MinValue
                                        row.CreateCell(6).SetCellValue(Convert.ToInt16(schemaValue[StringTable.LookupString446()]));

                                        //寫入MaxValue
                                        row.CreateCell(7).SetCellValue(Convert.ToInt16(schemaValue[StringTable.LookupString447()]));

                                        //寫入MatchMaxValue 比對兩張json表得到MaxValueOfBACnetSchema
                                        string rangeKey = schemaValue[StringTable.LookupString1171()].ToString();
                                        string rangeValue = ReadRegisterRange(rangePath, rangeKey);
                                        // Mirrors the column 6 decision of AppendRegisterRows,
                                        // here applied to column 8.
                                        if (rangeValue.IndexOf(StringTable.LookupString95()) >= 0 || rangeValue == StringTable.LookupString23())
                                        {
                                            row.CreateCell(8).SetCellValue(rangeValue);
                                        }
                                        else
                                        {
                                            row.CreateCell(8).SetCellValue(Convert.ToInt16(rangeValue));
                                        }
                                    }
                                }
                                else
                                {
                                    //寫入MinValue
                                    row.CreateCell(6).SetCellValue(Convert.ToInt16(1000));

                                    //寫入MaxValue
                                    row.CreateCell(7).SetCellValue(Convert.ToInt16(0));

                                    //寫入MatchMaxValue 比對兩張json表得到MaxValueOfBACnetSchema
                                    string rangeValue = ReadRegisterRange(rangePath, StringTable.LookupString1172());
                                    // Unlike AppendRegisterRows, the default-case range is written
                                    // as text without conversion, so a non-numeric value raises no
                                    // error here.
                                    row.CreateCell(8).SetCellValue(rangeValue);
                                }
                            }
                        }
                        rowIndex++;
                    }
                }
                rowIndex++;
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
            }
            return rowIndex;
        }

        /// <summary>
        /// Writes one row per top-level source entry. Column 0 holds the entry key or the
        /// SchemaName replacement, columns 1, 2, 4 and 5 hold integers, and column 3 holds text
        /// from the entry's own fields. It has no catch and adds no spacer row, so callers add
        /// their own gap.
        /// </summary>
        private int AppendSimpleRows(int rowIndex, ISheet sheet, string sourcePath)
        {
            //寫入屬性名稱和值
            foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(sourcePath)))
            {
                string entryName = entry.Key;
                // Every entry value must be a JSON object; a scalar or array value makes this cast
                // throw InvalidCastException.
                JObject entryValue = (JObject)entry.Value;
                IRow row = sheet.CreateRow(rowIndex);
                if (this.SchemaName.IndexOf(StringTable.LookupString1014()) >= 0)
                {
                    entryName = StringTable.LookupString1137();
                }
                row.CreateCell(0).SetCellValue(entryName);
                // Absent integer fields become 0 through Convert.ToInt32, while an absent
                // LookupString543 field throws when ToString is called on it below.
                row.CreateCell(1).SetCellValue(Convert.ToInt32(entryValue[StringTable.LookupString541()]));
                row.CreateCell(2).SetCellValue(Convert.ToInt32(entryValue[StringTable.LookupString542()]));
                row.CreateCell(3).SetCellValue(entryValue[StringTable.LookupString543()].ToString());
                row.CreateCell(4).SetCellValue(Convert.ToInt32(entryValue[StringTable.LookupString544()]));
                row.CreateCell(5).SetCellValue(Convert.ToInt32(entryValue[StringTable.LookupString445()]));
                rowIndex++;
            }
            return rowIndex;
        }

        /// <summary>
        /// Builds a sheet named by LookupString433 from the same config and settings files as
        /// BuildWorkbookTwo. Here it uses the pending header, passes an extra detail file to
        /// WriteDeviceRows, writes the tag-detail header, and has WriteTagRows read units from the
        /// LookupString1174 file.
        /// </summary>
        private IWorkbook BuildThirdSheet(IWorkbook workbook)
        {
            string detailPath = this.BasePath + StringTable.LookupString1173();
            string configText = File.ReadAllText(this.BasePath + StringTable.LookupString1148());
            string settingsPath = this.BasePath + StringTable.LookupString1149();
            ISheet sheet = workbook.CreateSheet(StringTable.LookupString433());
            IRow headerRow = sheet.CreateRow(0);
            WriteHeaderCells(headerRow, workbook, this.PendingRows);
            // The same device-list rule as in BuildWorkbookTwo applies: the config's
            // LookupString1150 property must be a JSON object, or the cast or the later walk
            // throws.
            JObject devices = (JObject)JObject.Parse(configText)[StringTable.LookupString1150()];
            int rowIndex = 1;
            rowIndex = WriteDeviceRows(rowIndex, sheet, devices, settingsPath, detailPath);
            // There is one increment here, so the number of empty rows before the tag header
            // depends on the index WriteDeviceRows returns.
            rowIndex++;
            headerRow = sheet.CreateRow(rowIndex);
            WriteHeaderCells(headerRow, workbook, this.TagDetailRows);
            rowIndex++;
            string tagPath = this.BasePath + StringTable.LookupString1151();
            string unitPath = this.BasePath + StringTable.LookupString1174();
            WriteTagRows(rowIndex, sheet, devices, tagPath, unitPath);
            return workbook;
        }
    }
}
