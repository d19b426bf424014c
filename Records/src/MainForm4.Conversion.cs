/*
 * The form's methods here take the '#'-separated file list in OutputDirectory and pick out a
 * configuration file and a mapping file by extension and by name fragments. They then check both
 * files and convert them into several XML outputs. ProcessSelectedFiles sets configFilePath,
 * mappingFilePath and the ProcessNames, RequiredProcessNames and tagNames lists, and may open the
 * EntryForm dialog through EditSettings. RunConversion then loads both workbooks and validates
 * them. It stores their collections in the form's shared fields and calls ValidateOutputs, whose
 * save methods build XmlDocuments from those fields, so the fields must be filled before any save
 * runs. SaveMainXml and SaveBitwiseXml catch their own exceptions and return false, and
 * ValidateOutputs runs every save step before it combines the results.
 */
using App.Strings;
using OpcUaAndMqttConvertInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Records
{
    public partial class MainForm4 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returns false when the first or the last distinct extension in the list equals either of
        /// two table strings. Extensions in between are not checked. Split always yields at least
        /// one element, so First and Last always have a value. For "a.x#b.y#c.x" the distinct list
        /// is [x, y], so x is tested as first and y as last. With one distinct extension, first and
        /// last are the same value.
        /// </summary>
        private bool ValidateFileEnds()
        {
            bool valid = true;
            // Each path's extension is mapped through GetExtensionLowerAlt, and repeats are
            // removed before the two ends are taken.
            var extensions = OutputDirectory.Split('#').Select(DelegateCache.Instance.GetExtensionLowerAlt).Distinct().ToList();
            var first = extensions.First();
            var last = extensions.Last();
            if (first == StringTable.LookupString824() || first == StringTable.LookupString825() || last == StringTable.LookupString824() || last == StringTable.LookupString825()) { valid = false; }
            return valid;
        }
        /// <summary>
        /// Opens the EntryForm dialog so the user can supply the two output paths and the slave
        /// name. This happens only when Evaluator.B returns true for the looked-up string and
        /// permissionTarget; otherwise the three fields keep their current values. Each flag hides
        /// one dialog row. ProcessSelectedFiles passes its match results as these flags, so only
        /// the rows whose check failed are shown.
        /// </summary>
        private void EditSettings(bool firstHidden, bool secondHidden, bool thirdHidden)
        {
            if (Evaluator.B(StringTable.LookupString140(), permissionTarget))
            {
                EntryForm dialog = new EntryForm();
                dialog.Identifier(dialogFilePath);
                // ShowDialog is modal, so the three values are read only after the user closes the
                // dialog.
                dialog.ThirdRowHidden = thirdHidden; dialog.SecondRowHidden = secondHidden; dialog.FirstRowHidden = firstHidden; dialog.ShowDialog(); firstOutputPath = dialog.FirstValue(); secondOutputPath = dialog.SecondValue(); SlaveName = dialog.ThirdValue();
                // A null result from the dialog is replaced by the table's default string, so
                // later code never sees a null in these three fields.
                if (firstOutputPath == null) { firstOutputPath = StringTable.LookupString23(); }
                if (secondOutputPath == null) { secondOutputPath = StringTable.LookupString23(); }
                if (SlaveName == null) { SlaveName = StringTable.LookupString23(); }
            }
        }
        /// <summary>
        /// Scans the selected paths for a configuration file and a mapping file, then reads the
        /// device name from the configuration sheet. A path is considered only when IsFileInUse
        /// returns true for it. Paths that fail this test are skipped silently, whereas
        /// ProcessSelectedFiles reports them. Returns the pair (mapping found, config found).
        /// </summary>
        private (bool, bool) DetectFiles()
        {
            bool hasMapping = false, hasConfig = false;
            foreach (string path in OutputDirectory.Split('#'))
            {
                string extension = System.IO.Path.GetExtension(path);
                string name = System.IO.Path.GetFileNameWithoutExtension(path);
                if (IsFileInUse(path))
                {
                    // The configuration fragment is tested first and the mapping test sits in the
                    // else branch, so a name containing both fragments counts only as
                    // configuration. A later matching path overwrites an earlier one.
                    if (extension == StringTable.LookupString632() && name.IndexOf(StringTable.LookupString826()) >= 0) { configFilePath = path; hasConfig = true; }
                    else
                    if (extension == StringTable.LookupString632() && name.IndexOf(StringTable.LookupString827()) >= 0) { mappingFilePath = path; hasMapping = true; }
                }
            }
            if (hasConfig)
            {
                // Rows come back as '$'-joined fields, and the first field is the one examined
                // below.
                List<string> rows = ReadSheetRows(configFilePath, StringTable.LookupString1241());
                if (rows.Count() > 0)
                {
                    foreach (string row in rows)
                    {
                        string[] parts = row.Split('$');
                        // The inner test needs the sheet string to be absent from the first field,
                        // which already satisfies the outer test, so the inner test alone decides.
                        // Every qualifying row overwrites primaryDeviceName, so the last one wins.
                        // For rows [S…, A$1, B$2], where only the first contains the sheet string,
                        // the result is B.
                        if (parts[0].IndexOf(StringTable.LookupString1241()) != 0 || rows.Count != 1) { if (parts[0].IndexOf(StringTable.LookupString1241()) < 0) { if (parts[0] != StringTable.LookupString23() && parts[0] != null) { primaryDeviceName = parts[0]; } } }
                    }
                }
            }
            return (hasMapping, hasConfig);
        }
        /// <summary>
        /// Classifies the selected paths like DetectFiles does, but reports problems and checks the
        /// files' contents. It returns (mapping found, config found, readable). A path rejected by
        /// IsFileInUse shows missingFileError and stops the scan, so paths after it are never
        /// classified. The readable flag turns false only when modelParser.b's first item is false
        /// for a file that was found.
        /// </summary>
        private (bool, bool, bool) ProcessSelectedFiles()
        {
            bool hasMapping = false, hasConfig = false, readable = true;
            foreach (string path in OutputDirectory.Split('#'))
            {
                string extension = System.IO.Path.GetExtension(path);
                string name = System.IO.Path.GetFileNameWithoutExtension(path);
                if (IsFileInUse(path))
                {
                    if (extension == StringTable.LookupString632() && name.IndexOf(StringTable.LookupString826()) >= 0) { configFilePath = path; hasConfig = true; }
                    else
                    if (extension == StringTable.LookupString632() && name.IndexOf(StringTable.LookupString827()) >= 0)
                    {
                        // The mapping is accepted when the extra fragment is absent or starts the
                        // name. A match at any later position shows sourceFormatError and ends the
                        // scan.
                        if (name.IndexOf(StringTable.LookupString828()) <= 0) { mappingFilePath = path; hasMapping = true; }
                        else { ShowMessage(sourceFormatError, StringTable.LookupString23()); break; }
                    }
                }
                else { ShowMessage(missingFileError, StringTable.LookupString23()); break; }
            }
            // With both files found, both must pass modelParser.b before modelParser.a compares
            // them. Items four to six of the comparison are stored in ProcessNames,
            // RequiredProcessNames and tagNames, which RunConversion later passes to
            // ValidateUniqueNames.
            if (hasMapping && hasConfig != false)
            {
                var mappingCheck = modelParser.b(mappingFilePath); var configCheck = modelParser.b(configFilePath);
                if (mappingCheck.Item1 && configCheck.Item1)
                {
                    var comparison = modelParser.a(configFilePath, mappingFilePath);
                    var firstMatch = comparison.Item1; var secondMatch = comparison.Item2; var thirdMatch = comparison.Item3; ProcessNames = comparison.Item4; RequiredProcessNames = comparison.Item5; tagNames = comparison.Item6;
                    // Because && binds tighter than ||, the dialog opens when any list is
                    // non-empty and its own match flag is false. For example, with two
                    // ProcessNames and firstMatch false, the dialog opens with only its first row
                    // visible. An empty list never triggers the dialog, whatever its flag.
                    if (ProcessNames.Count() != 0 && !firstMatch || (RequiredProcessNames.Count() != 0 && !secondMatch || tagNames.Count() != 0 && !thirdMatch)) { EditSettings(firstMatch, secondMatch, thirdMatch); }
                }
                else { readable = false; ShowMessage(readErrorMessage, StringTable.LookupString23()); }
            }
            else if (hasMapping && hasConfig == false)
            {
                // With only a mapping file, the tuple returned by modelParser.B is discarded, and
                // the name lists and dialog are left untouched.
                if (modelParser.b(mappingFilePath).Item1) { modelParser.B(StringTable.LookupString1227(), mappingFilePath); }
                else { readable = false; ShowMessage(readErrorMessage, StringTable.LookupString23()); }
            }
            else if (!hasMapping)
            {
                // With only a configuration file, modelParser.B supplies the same six-item tuple
                // as the two-file comparison, and the same dialog rule follows. If neither file
                // was found, no branch runs and readable stays true.
                if (hasConfig)
                {
                    if (modelParser.b(configFilePath).Item1)
                    {
                        var comparison = modelParser.B(StringTable.LookupString84(), configFilePath);
                        var firstMatch = comparison.Item1; var secondMatch = comparison.Item2; var thirdMatch = comparison.Item3; ProcessNames = comparison.Item4; RequiredProcessNames = comparison.Item5; tagNames = comparison.Item6;
                        if (ProcessNames.Count() != 0 && !firstMatch || (RequiredProcessNames.Count() != 0 && !secondMatch || tagNames.Count() != 0 && !thirdMatch)) { EditSettings(firstMatch, secondMatch, thirdMatch); }
                    }
                    else { readable = false; ShowMessage(readErrorMessage, StringTable.LookupString23()); }
                }
            }
            // RunConversion receives hasConfig and readable from this result; hasMapping is not
            // among its parameters.
            return (hasMapping, hasConfig, readable);
        }
        /// <summary>
        /// Maps a schema string to a device type by case-insensitive substring tests in a fixed
        /// order. The first fragment found wins, so a schema containing two fragments gets the type
        /// of the earlier test. With no match, the result is the table's default string.
        /// </summary>
        private string GetDeviceType2(string schema)
        {
            string deviceType = StringTable.LookupString23();
            if (schema.IndexOf(StringTable.LookupString1242(), StringComparison.OrdinalIgnoreCase) >= 0) { deviceType = StringTable.LookupString1243(); }
            else if (schema.IndexOf(StringTable.LookupString1244(), StringComparison.OrdinalIgnoreCase) >= 0) { deviceType = StringTable.LookupString1245(); }
            else if (schema.IndexOf(StringTable.LookupString1246(), StringComparison.OrdinalIgnoreCase) >= 0) { deviceType = StringTable.LookupString1247(); }
            else if (schema.IndexOf(StringTable.LookupString1248(), StringComparison.OrdinalIgnoreCase) >= 0) { deviceType = StringTable.LookupString1249(); }
            return deviceType;
        }
        /// <summary>
        /// Checks the device, read and write record lists of one sheet and reports the first
        /// problem found. A null or empty list is logged with the sheet name and ends the check
        /// before any record is examined. Returns true only when every flag checked below holds.
        /// </summary>
        private bool IsFullConfigValid(string sheet, List<Record> devices, List<Record> reads, List<Record> writes)
        {
            bool deviceFirst = true, deviceSecond = true, deviceThird = true, readFirst = true, readSecond = true, readThird = true, readFourth = true, writeFirst = true, writeSecond = true, writeThird = true, writeFourth = true;
            if (devices == null || devices.Count == 0) { LogError(StringTable.LookupString1024() + sheet + StringTable.LookupString1250()); ShowMessage(SheetErrorMessage, StringTable.LookupString23()); return false; }
            if (reads == null || reads.Count == 0) { LogError(StringTable.LookupString1024() + sheet + StringTable.LookupString1251()); ShowMessage(SheetErrorMessage, StringTable.LookupString23()); return false; }
            if (writes == null || writes.Count == 0) { LogError(StringTable.LookupString1024() + sheet + StringTable.LookupString1252()); ShowMessage(SheetErrorMessage, StringTable.LookupString23()); return false; }
            // Each record has A called before its values are compared with the same table string.
            // Since every iteration reassigns the flags, the values that reach the checks come
            // from the last record in each list. Device records have no fourth flag.
            foreach (Record record in devices) { record.A(); deviceFirst = record.a() == StringTable.LookupString1253() ? true : false; deviceSecond = record.B() == StringTable.LookupString1253() ? true : false; deviceThird = record.b() == StringTable.LookupString1253() ? true : false; }
            foreach (Record record in reads) { record.A(); readFirst = record.a() == StringTable.LookupString1253() ? true : false; readSecond = record.B() == StringTable.LookupString1253() ? true : false; readThird = record.b() == StringTable.LookupString1253() ? true : false; readFourth = record.C() == StringTable.LookupString1253() ? true : false; }
            foreach (Record record in writes) { record.A(); writeFirst = record.a() == StringTable.LookupString1253() ? true : false; writeSecond = record.B() == StringTable.LookupString1253() ? true : false; writeThird = record.b() == StringTable.LookupString1253() ? true : false; writeFourth = record.C() == StringTable.LookupString1253() ? true : false; }
            // Both fourth flags false is reported as duplicate data.
            if (!writeFourth && !readFourth) { ShowMessage(DuplicateDataMessage, StringTable.LookupString23()); return false; }
            // Exactly one fourth flag false is a validation error, so the checks below run only
            // when both are true.
            if (!writeFourth && readFourth != false || (writeFourth && !readFourth)) { ShowMessage(ValidationErrorMessage, StringTable.LookupString23()); return false; }
            // The remaining groups are checked in the order second, third, first. Only the first
            // failing group reaches ReportMismatch, together with which of the three lists failed
            // it.
            if (!deviceSecond || !readSecond || !writeSecond) { ReportMismatch(StringTable.LookupString1254(), !deviceSecond, !readSecond, !writeSecond); return false; }
            if (!deviceThird || !readThird || !writeThird) { ReportMismatch(StringTable.LookupString516(), !deviceThird, !readThird, !writeThird); return false; }
            if (!deviceFirst || !readFirst || !writeFirst) { ReportMismatch(StringTable.LookupString452(), !deviceFirst, !readFirst, !writeFirst); return false; }
            return true;
        }
        /// <summary>
        /// Empties every shared list and dictionary that the conversion and save methods read,
        /// including bitwiseLines and the three name lists.
        /// </summary>
        private void ClearAllCollections()
        {
            bitwiseLines.Clear(); ScanRowsByKey.Clear(); ItemsByKey.Clear(); ScanRowsByKeyAlt.Clear(); ItemsByKeyAlt.Clear(); CheckRowsByKey.Clear(); ProcessItems.Clear(); ProcessItemsAlt.Clear(); ProcessItemsThird.Clear(); ProcessItemsFourth.Clear(); InputNames.Clear(); OutputNames.Clear(); ExtraNames.Clear();
        }
        /// <summary>
        /// Returns true only when readable and hasConfig are both true, every validation passes,
        /// and CreateBackup succeeds. A mapping-only selection therefore never converts. SchemaName
        /// is set first, even when the conversion later stops.
        /// </summary>
        private bool RunConversion(string schema, bool hasConfig, bool readable)
        {
            SchemaName = schema;
            bool converted = false;
            if (readable) { 
                if (hasConfig) 
                {   string deviceType = GetDeviceType2(schema);
                    // The mapping workbook is loaded with the derived device type. Its third to
                    // fifth items are the device, read and write lists, and its first item is
                    // checked for duplicate names.
                    var mapping = Validator.LoadWorkbook(mappingFilePath, deviceType);
                    if (IsFullConfigValid(StringTable.LookupString1255(), mapping.Item3, mapping.Item4, mapping.Item5) && CheckDuplicateNames(mapping.Item1, StringTable.LookupString1255())) 
                    {
                        // The configuration workbook is loaded only after the mapping passed, and
                        // its device, read and write lists sit one position later in the tuple.
                        var config = Validator.LoadWorkbookWithSummary(configFilePath, deviceType);
                        if (IsFullConfigValid(StringTable.LookupString84(), config.Item4, config.Item5, config.Item6) && CheckDuplicateNames(config.Item1, StringTable.LookupString84())) 
                        {
                            // The shared fields are replaced only after both workbooks pass, so a
                            // failed check leaves the previous collections in place.
                            ScanRowsByKey = mapping.Item1; ItemsByKey = mapping.Item2; ProcessItems = mapping.Item6; ProcessItemsThird = mapping.Item7;
                            ScanRowsByKeyAlt = config.Item1; ItemsByKeyAlt = config.Item2; CheckRowsByKey = config.Item3; ProcessItemsAlt = config.Item7; ProcessItemsFourth = config.Rest.Item1;
                            // Both uniqueness checks run against the two scan-row dictionaries.
                            // They use the RequiredProcessNames and tagNames lists filled by
                            // ProcessSelectedFiles, which therefore has to run first. outputsValid
                            // starts false, so skipping the output step below leaves no
                            // conversion.
                            bool namesUnique = ValidateUniqueNames(ProcessItems, ProcessItemsAlt, RequiredProcessNames, ScanRowsByKey, ScanRowsByKeyAlt), tagsUnique = ValidateUniqueNames(ProcessItemsThird, ProcessItemsFourth, tagNames, ScanRowsByKey, ScanRowsByKeyAlt), outputsValid = false;
                            if (namesUnique) { 
                                if (tagsUnique) 
                                { 
                                    // Both calls run before either result is tested, so output
                                    // files are written even when the export check fails.
                                    bool exportsValid = ValidateAllExports(); outputsValid = ValidateOutputs();
                                    if (exportsValid) { if (outputsValid) { converted = CreateBackup(schema, StringTable.LookupString1256(), StringTable.LookupString930()); } }
                                } 
                            }
                        }
                    } 
                } 
            }
            return converted;
        }
        /// <summary>
        /// Writes every output file and returns true only if all eight save steps succeed and
        /// ValidateOutputFiles also passes. RecordCounter is reset first, so each run counts from
        /// zero. Every step runs whatever the earlier results, and a failure is logged with the
        /// full set of flags.
        /// </summary>
        private bool ValidateOutputs()
        {
            RecordCounter = 0;
            string folder = StringTable.LookupString1223();
            string root = StringTable.LookupString1257();
            bool readSaved = SaveReadDocument(root, folder + StringTable.LookupString1258());
            bool writeSaved = SaveWriteDocument(root, folder + StringTable.LookupString1259());
            bool scanSaved = SaveScanDocument(root, folder + StringTable.LookupString1260());
            bool xmlExported = ExportXmlDocument(folder);
            bool xmlWritten = WriteXmlDocument(folder + StringTable.LookupString1261(), StringTable.LookupString1262());
            string subFolder = folder + StringTable.LookupString1263();
            bool bitwiseSaved = SaveBitwiseXml(root, subFolder + StringTable.LookupString1264());
            bool mainSaved = SaveMainXml(root, subFolder + StringTable.LookupString1265());
            // subFolder is reassigned, so the linkage file and ValidateOutputFiles use the second
            // subfolder, not the one holding the bitwise and main files.
            subFolder = folder + StringTable.LookupString1266();
            bool linkageSaved = linkageBuilder.SaveXmlFile(subFolder + StringTable.LookupString1267(), ScanRowsByKey, ItemsByKey, ScanRowsByKeyAlt, ItemsByKeyAlt, CheckRowsByKey, ProcessItems, ProcessItemsAlt, ProcessItemsThird, ProcessItemsFourth, InputNames, OutputNames, ExtraNames);
            bool filesValid = ValidateOutputFiles(subFolder);
            // Any false save flag makes the result false; only when all eight succeed does
            // filesValid decide.
            bool allValid = !readSaved || !writeSaved || !scanSaved || !xmlExported || !xmlWritten || !bitwiseSaved || !mainSaved || !linkageSaved ? false : filesValid;
            if (!allValid)
            {
                // All nine flags are written to one log entry, so a failure shows exactly which
                // steps succeeded.
                LogError(string.Format(StringTable.LookupString1268(), readSaved, writeSaved) +
                string.Format(StringTable.LookupString1269(), scanSaved, xmlExported, xmlWritten) +
                string.Format(StringTable.LookupString1270(), bitwiseSaved, mainSaved, linkageSaved) +
                string.Format(StringTable.LookupString1271(), filesValid));
            }
            return allValid;
        }
        /// <summary>
        /// Builds the main XML document and writes it to path. Four fixed text elements come first.
        /// Then come variable groups for three sections: OutputNames, ExtraNames and InputNames, in
        /// that order. The file is written only once the whole document is built. Any exception is
        /// shown and logged, and false is returned.
        /// </summary>
        private bool SaveMainXml(string root, string path)
        {
            bool saved = false;
            try
            {
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                System.Xml.XmlDeclaration declaration = document.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                document.AppendChild(declaration);
                System.Xml.XmlElement rootElement = document.CreateElement(StringTable.LookupString1274());
                System.Xml.XmlElement body = document.CreateElement(StringTable.LookupString1275());
                body.AppendChild(CreateTextElement(document, StringTable.LookupString1276(), StringTable.LookupString1277()));
                body.AppendChild(CreateTextElement(document, StringTable.LookupString1278(), StringTable.LookupString1176()));
                body.AppendChild(CreateTextElement(document, StringTable.LookupString1279(), StringTable.LookupString1176()));
                body.AppendChild(CreateTextElement(document, StringTable.LookupString1280(), StringTable.LookupString1281()));
                // All three sections draw their rows from ItemsByKey, the mapping-side dictionary;
                // only the name list changes.
                AppendVariableElements(document, body, StringTable.LookupString436(), ItemsByKey, OutputNames);
                AppendVariableElements(document, body, StringTable.LookupString437(), ItemsByKey, ExtraNames);
                AppendVariableElements(document, body, StringTable.LookupString433(), ItemsByKey, InputNames);
                rootElement.AppendChild(body);
                // OuterXml serialises the whole tree, including the declaration, as one string.
                document.AppendChild(rootElement); string xml = document.OuterXml;
                System.IO.File.WriteAllText(path, xml); saved = true;
            }
            catch (Exception ex) { ShowMessage(ex.Message, StringTable.LookupString23()); LogError(ex.Message); }
            return saved;
        }
        /// <summary>
        /// Appends one group element per '$'-joined entry in names. In each entry, the first field
        /// is the prefix and the second is the target. A group holds the variable elements for
        /// matching rows, then any scaling elements, then any bitwise elements, because these are
        /// built in three separate passes. An entry with no matching rows still produces a group
        /// containing only its id, type and access elements.
        /// </summary>
        private List<string> AppendVariableElements(XmlDocument document, XmlElement parent, string section, Dictionary<string, List<DelimitedRow>> itemsByKey, List<string> names)
        {
            List<string> result = new List<string>();
            foreach (string entry in names)
            {
                TagEntry tagEntry = new TagEntry(); string[] parts = entry.Split('$'); string prefix = parts[0]; tagEntry.Target = parts[1];
                var rows = itemsByKey.TryGetValue(section, out var found) ? found : null;
                // Rows are filtered by the entry's target. They are then grouped by
                // ToFileRecordKey and reduced to the first row of each group, so duplicate rows
                // produce one variable.
                var distinctRows = rows.Where(tagEntry.MatchesTarget).GroupBy(DelegateCache.Instance.ToFileRecordKey).Select(DelegateCache.Instance.FirstFileRecord).ToList();
                var group = document.CreateElement(StringTable.LookupString1282());
                var nodeId = CreateTextElement(document, StringTable.LookupString1177(), BuildNodeId(section, prefix, tagEntry.Target));
                group.AppendChild(nodeId);
                var groupType = CreateTextElement(document, StringTable.LookupString1283(), StringTable.LookupString1284());
                group.AppendChild(groupType);
                var groupAccess = CreateTextElement(document, StringTable.LookupString1285(), StringTable.LookupString1286());
                group.AppendChild(groupAccess);
                // An entry without rows still yields a group, so every name in the list appears in
                // the output.
                if (!distinctRows.Any()) { parent.AppendChild(group); }
                else
                {
                    foreach (DelimitedRow row in distinctRows)
                    {
                        // Only rows for which TextToBollinger returns true on the lower-cased
                        // Column11 become variables. The same test gates the scaling and bitwise
                        // passes below.
                        if (converter.TextToBollinger(row.Column11.ToLower()))
                        {
                            var variable = document.CreateElement(StringTable.LookupString1287());
                            var address = CreateTextElement(document, StringTable.LookupString1288(), BuildFunctionAddress(converter.FunctionToWord(row.Column06), row.Column05));
                            variable.AppendChild(address);
                            var name = CreateTextElement(document, StringTable.LookupString1177(), row.Column04);
                            variable.AppendChild(name);
                            var variableId = CreateTextElement(document, StringTable.LookupString1289(), converter.OPCUA_NameId(section, row.Column03, row.Column04, prefix, row.Column06));
                            variable.AppendChild(variableId);
                            var readFlag = CreateTextElement(document, StringTable.LookupString1290(), StringTable.LookupString1176());
                            variable.AppendChild(readFlag);
                            var writeFlag = CreateTextElement(document, StringTable.LookupString1291(), StringTable.LookupString1176());
                            variable.AppendChild(writeFlag);
                            // Column10 gives the data type; an empty or null value produces an
                            // empty data type element.
                            AppendDataTypeElement(document, variable, row.Column10);
                            group.AppendChild(variable);
                        }
                    }
                    foreach (DelimitedRow row in distinctRows)
                    {
                        // Rows of the section used for ExtraNames get no scaling or bitwise
                        // elements. Among the other rows, only those whose function word equals
                        // one of two table strings qualify.
                        if (converter.TextToBollinger(row.Column11.ToLower()) && section != StringTable.LookupString437())
                        {
                            if (converter.FunctionToWord(row.Column06) == StringTable.LookupString1292() || converter.FunctionToWord(row.Column06) == StringTable.LookupString1293())
                            {
                                // Scaling additionally needs TextToBollinger to return true on the
                                // lower-cased Column12, and its data type comes from Column16.
                                if (converter.TextToBollinger(row.Column12.ToLower()))
                                {
                                    AppendScalingElement(document, group, section, row.Column03, row.Column04, row.Column05, row.Column06, prefix, row.Column16);
                                }
                            }
                        }
                    }
                    foreach (DelimitedRow row in distinctRows)
                    {
                        if (converter.TextToBollinger(row.Column11.ToLower()) && section != StringTable.LookupString437())
                        {
                            if (converter.FunctionToWord(row.Column06) == StringTable.LookupString1292() || converter.FunctionToWord(row.Column06) == StringTable.LookupString1293()) 
                            { 
                                // Columns 17 to 32 give sixteen bit names in order. Blank or null
                                // entries are skipped inside AppendBitwiseElements.
                                string[] bitNames = { row.Column17, row.Column18, row.Column19, row.Column20, row.Column21, row.Column22, row.Column23, row.Column24, row.Column25, row.Column26, row.Column27, row.Column28, row.Column29, row.Column30, row.Column31, row.Column32 };
                                AppendBitwiseElements(document, group, section, row.Column03, row.Column04, row.Column05, row.Column06, prefix, bitNames);
                            }
                        }
                    }
                    parent.AppendChild(group);
                }
            }
            return result;
        }
        /// <summary>
        /// Writes a data type element under parent. A null value or the table's default string
        /// produces an element with no text, so the element is always present.
        /// </summary>
        private void AppendDataTypeElement(XmlDocument document, XmlElement parent, string dataType)
        {
            if (dataType == StringTable.LookupString23() || dataType == null) { var emptyElement = document.CreateElement(StringTable.LookupString518()); parent.AppendChild(emptyElement); }
            else { var element = CreateTextElement(document, StringTable.LookupString518(), dataType); parent.AppendChild(element); }
        }
        /// <summary>
        /// Appends a single scaling variable to parent. Its address is built from the scaling
        /// marker, the function word and the address. Its name is the fixed prefix joined with
        /// name, and its id comes from OPCUA_ScalingAndBitwise. The returned string is always the
        /// table's default string.
        /// </summary>
        private string AppendScalingElement(XmlDocument document, XmlElement parent, string section, string code, string name, string address, string function, string prefix, string dataType)
        {
            var variable = document.CreateElement(StringTable.LookupString1287());
            string result = StringTable.LookupString23();
            var functionCode = CreateTextElement(document, StringTable.LookupString1288(), BuildFunctionCode(StringTable.LookupString1196(), converter.FunctionToWord(function), address));
            variable.AppendChild(functionCode);
            var variableName = CreateTextElement(document, StringTable.LookupString1177(), StringTable.LookupString1294() + name);
            variable.AppendChild(variableName);
            var variableId = CreateTextElement(document, StringTable.LookupString1289(), converter.OPCUA_ScalingAndBitwise(StringTable.LookupString1196(), section, code, name, prefix, function));
            variable.AppendChild(variableId);
            AppendDataTypeElement(document, variable, dataType);
            parent.AppendChild(variable);
            return result;
        }
        /// <summary>
        /// Appends one variable per bit name that is neither null nor the default string. If only
        /// the first and fourth of the sixteen names are filled, two variables are written, in
        /// array order. Every such variable gets the same address, built from the bitwise marker,
        /// and an empty data type element.
        /// </summary>
        private string AppendBitwiseElements(XmlDocument document, XmlElement parent, string section, string code, string name, string address, string function, string prefix, string[] bitNames)
        {
            string result = StringTable.LookupString23();
            for (int index = 0; index < bitNames.Length; index++) { var bitName = bitNames[index];
                if (bitName != null && bitName != StringTable.LookupString23()) { 
                    var variable = document.CreateElement(StringTable.LookupString1287()); var functionCode = CreateTextElement(document, StringTable.LookupString1288(), BuildFunctionCode(StringTable.LookupString1191(), converter.FunctionToWord(function), address)); variable.AppendChild(functionCode);
                    var variableName = CreateTextElement(document, StringTable.LookupString1177(), bitName); variable.AppendChild(variableName);
                    var variableId = CreateTextElement(document, StringTable.LookupString1289(), converter.OPCUA_BitwiseNameId(section, prefix, code, bitName, function)); variable.AppendChild(variableId);
                    var readFlag = CreateTextElement(document, StringTable.LookupString1290(), StringTable.LookupString1176()); variable.AppendChild(readFlag);
                    var writeFlag = CreateTextElement(document, StringTable.LookupString1291(), StringTable.LookupString1176()); variable.AppendChild(writeFlag);
                    AppendDataTypeElement(document, variable, StringTable.LookupString23()); parent.AppendChild(variable); 
                } }
            return result;
        }
        /// <summary>
        /// Joins section, prefix and target into one id, with a fixed table string before each
        /// part.
        /// </summary>
        private string BuildNodeId(string section, string prefix, string target)
        {
            return StringTable.LookupString1296() + section + StringTable.LookupString1297() + prefix + StringTable.LookupString1118() + target;
        }
        /// <summary>
        /// Builds the document that holds one node per row stored under the checks key in
        /// CheckRowsByKey. Each node gets scan nodes for the output, input and extra sections in
        /// that order, followed by its group element. The index passed along is one-based: the
        /// first check row gets 1. Any exception, including a missing key, is shown and logged, and
        /// false is returned.
        /// </summary>
        private bool SaveBitwiseXml(string root, string path)
        {
            bool saved = false;
            int index = 0;
            bool appended = false;
            try
            {
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                System.Xml.XmlDeclaration declaration = document.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                document.AppendChild(declaration);
                System.Xml.XmlElement rootElement = document.CreateElement(StringTable.LookupString1301());
                var checks = CheckRowsByKey.TryGetValue(StringTable.LookupString1179(), out var found) ? found : null;
                for (int i = 0; i < checks.Count(); i++)
                {index += 1;
                    var node = document.CreateElement(StringTable.LookupString1302()); appended = true;
                    // appended is set true for each new node and threaded through the three
                    // AppendScanNodes calls, each of which receives the previous call's result.
                    // These calls read the configuration-side dictionaries ScanRowsByKeyAlt and
                    // ItemsByKeyAlt.
                    appended = AppendScanNodes(document, node, appended, StringTable.LookupString436(), ScanRowsByKeyAlt, ItemsByKeyAlt, index, checks[i].a(), checks[i].B(), checks[i].b(), checks[i].C(), OutputNames);
                    appended = AppendScanNodes(document, node, appended, StringTable.LookupString433(), ScanRowsByKeyAlt, ItemsByKeyAlt, index, checks[i].a(), checks[i].B(), checks[i].b(), checks[i].C(), InputNames);
                    appended = AppendScanNodes(document, node, appended, StringTable.LookupString437(), ScanRowsByKeyAlt, ItemsByKeyAlt, index, checks[i].a(), checks[i].B(), checks[i].b(), checks[i].C(), ExtraNames);
                    AppendGroupElement(document, node, checks[i].B(), checks[i].b(), checks[i].C());
                    rootElement.AppendChild(node);
                }
                // The file is written only after every check row has been turned into a node.
                document.AppendChild(rootElement); string xml = document.OuterXml;
                System.IO.File.WriteAllText(path, xml);
                saved = true;
            }
            catch (Exception ex) { ShowMessage(ex.Message, StringTable.LookupString23()); LogError(ex.Message); }
            return saved;
        }
        /// <summary>
        /// For one particular name and group pair, writes a single element with a fixed mode, two
        /// empty elements and a flag set to a fixed table string. For any other pair, it searches
        /// bitwiseLines for lines whose first three '$' fields equal group, name and value. Each
        /// matching line adds one element whose detail is the fourth field. No match adds nothing,
        /// and several matches add several elements.
        /// </summary>
        private void AppendGroupElement(XmlDocument document, XmlElement parent, string group, string name, string value)
        {
            if (name == StringTable.LookupString1181() && group == StringTable.LookupString1172())
            {
                var element = document.CreateElement(StringTable.LookupString1179());
                var nameElement = CreateTextElement(document, StringTable.LookupString441(), name);
                element.AppendChild(nameElement);
                var valueElement = CreateTextElement(document, StringTable.LookupString442(), value);
                element.AppendChild(valueElement);
                var modeElement = CreateTextElement(document, StringTable.LookupString1303(), StringTable.LookupString1304());
                element.AppendChild(modeElement);
                var firstEmpty = document.CreateElement(StringTable.LookupString1305());
                element.AppendChild(firstEmpty);
                var secondEmpty = document.CreateElement(StringTable.LookupString139());
                element.AppendChild(secondEmpty);
                var flagElement = CreateTextElement(document, StringTable.LookupString1306(), StringTable.LookupString1176());
                element.AppendChild(flagElement);
                parent.AppendChild(element);
            }
            else
            {
                foreach (string line in bitwiseLines)
                {
                    string[] parts = line.Split('$');
                    if (parts[0] == group && parts[1] == name && parts[2] == value)
                    {
                        var element = document.CreateElement(StringTable.LookupString1179());
                        var nameElement = CreateTextElement(document, StringTable.LookupString441(), name);
                        element.AppendChild(nameElement);
                        var valueElement = CreateTextElement(document, StringTable.LookupString442(), value);
                        element.AppendChild(valueElement);
                        var detailElement = CreateTextElement(document, StringTable.LookupString1307(), parts[3]);
                        element.AppendChild(detailElement);
                        var modeElement = CreateTextElement(document, StringTable.LookupString1303(), StringTable.LookupString1304());
                        element.AppendChild(modeElement);
                        var firstEmpty = document.CreateElement(StringTable.LookupString1305());
                        element.AppendChild(firstEmpty);
                        var secondEmpty = document.CreateElement(StringTable.LookupString139());
                        element.AppendChild(secondEmpty);
                        var thirdEmpty = document.CreateElement(StringTable.LookupString1306());
                        element.AppendChild(thirdEmpty);
                        var fourthEmpty = document.CreateElement(StringTable.LookupString1308());
                        element.AppendChild(fourthEmpty);
                        var fifthEmpty = document.CreateElement(StringTable.LookupString1309());
                        element.AppendChild(fifthEmpty);
                        var sixthEmpty = document.CreateElement(StringTable.LookupString1310());
                        element.AppendChild(sixthEmpty);
                        parent.AppendChild(element);
                    }
                }
            }
        }
    }
}
