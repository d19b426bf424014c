/*
 * Runs a data export: after the user picks files and they pass the checks, each host in hostList
 * is converted, a server connection is queued and a record is written. Workbook import reads three
 * named sheets into lists of row strings. Those lists are parsed and validated, then written as
 * config files and a set of XML documents in three folders. The XML writers build from shared row
 * lists (BitwiseRows, NameIdRows, FunctionItemNames), and each one first deduplicates AllRows and
 * resets RecordCounter. Every point, scaling and bit element gets its node id from the converter
 * field, and the arguments are taken from the same '$'-separated field positions in each writer.
 * Most steps return a bool, and a caller succeeds only when every step it ran returned true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using App.Strings;

namespace Records {
    public partial class MainForm4 : Form {
        /// <summary>
        /// Steps run in this order: browse files, process the selection, apply the profile, resolve
        /// the upload target, validate the files, start the row sync, then convert each host. Each
        /// step is gated by the result of the step before it. A FinishProcessing thread is started
        /// at the end on every path except the two early returns after the file checks.
        /// </summary>
        private void RunDataExport() {
            BrowseFiles(StringTable.LookupString1411());
            bool converted = false;
            if (IsActive) {
                var selection = ProcessSelectedFiles();
                // Item3 of the selection tuple gates the whole export, and it is checked again in
                // the Evaluator condition below. Item1 and Item2 are passed on to every per-host
                // mode call.
                if (selection.Item3) {
                    var profileCode = StringTable.LookupString1004();
                    this.ApplyProfileByCode(profileCode);
                    CurrentMessage = StringTable.LookupString23();
                    CurrentMessage = StringTable.LookupString23();
                    var target = StringTable.LookupString1019();
                    var uploadResult = this.ResolveUploadTarget(target);
                    // The string returned by ResolveUploadTarget picks the branch: one value
                    // continues the export, two others show a read or write failure message, and
                    // any other value does nothing.
                    if (uploadResult == StringTable.LookupString365()) {
                        // The number of '#'-separated parts decides the conversion path for every
                        // host. For example, "a#b" gives two parts and uses RunConversion, while
                        // "a" gives one part and uses ActivateMode.
                        var outputParts = OutputDirectory.Split('#');
                        if (!ValidateFileEnds()) {
                            this.ShowMessage(AccessDeniedMessage, StringTable.LookupString23());
                            return;
                        }
                        if (!this.ValidateFiles(outputParts)) {
                            return;
                        }
                        // IsActive is cleared before the sync thread starts, so SyncSelectedRows
                        // runs at the same time as the per-host loop below and is not joined.
                        IsActive = false;
                        var syncThread = new System.Threading.Thread(this.SyncSelectedRows);
                        syncThread.Start();
                        // Both Evaluator checks must succeed before ConversionResult is computed.
                        // Item3 is already known to be true at this point.
                        if (Evaluator.B(StringTable.LookupString140(), ActivationCode) && Evaluator.a(StringTable.LookupString140(), DeviceId) && selection.Item3) {
                            ConversionResult = Evaluator.A(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348());
                            // Three values of ConversionResult stop the loop. An error message is
                            // shown for two of them, and the value from LookupString349 stops it
                            // with no message.
                            if (ConversionResult != StringTable.LookupString12() && ConversionResult != StringTable.LookupString23() && ConversionResult != StringTable.LookupString349()) {
                                this.RunOnUiThread(profileCode);
                                this.DisableTransferControls();
                                IsDataLoaded = false;
                                // The same argument, the profile code and ConversionResult joined
                                // by LookupString71, is queued for every host that converts
                                // successfully.
                                var connectArgument = profileCode + StringTable.LookupString71() + ConversionResult;
                                CurrentSessionId = Recorder.ResolveCategory(profileCode);
                                // PendingItemKeys is indexed in step with hostList, so it must
                                // have at least as many entries as hostList has hosts.
                                for (int index = 0; index < hostList.Count; index++) {
                                    CurrentItemName = hostList[index];
                                    this.AppendLog(CurrentItemName + StartFlagSuffix);
                                    this.AppendLog(CurrentItemName + FirstSectionKey);
                                    // The mode state is refreshed before each host, so the
                                    // conversion call for that host sees the selection values.
                                    this.RefreshModeState(selection.Item2, selection.Item1);
                                    if (outputParts.Length >= 2) {
                                        HasExtendedColumns = true;
                                        converted = this.RunConversion(PendingItemKeys[index], selection.Item2, selection.Item1);
                                    } else {
                                        HasExtendedColumns = false;
                                        converted = this.ActivateMode(PendingItemKeys[index], selection.Item2, selection.Item1);
                                    }
                                    // When a host converts, the connection is queued on the thread
                                    // pool without waiting for it. A record is then appended with
                                    // the current session, key, host, operator and a timestamp,
                                    // and a 500 ms pause comes before the done marker is logged.
                                    if (converted) {
                                        ThreadPool.QueueUserWorkItem(this.ConnectToServer, connectArgument);
                                        LastRunTimestamp = DateTime.Now.ToString(StringTable.LookupString355());
                                        Recorder.AppendRecord(CurrentSessionId, PendingItemKeys[index], hostList[index], StringTable.LookupString356(), OperatorName, LastRunTimestamp);
                                        System.Threading.Thread.Sleep(500);
                                        this.AppendLog(CurrentItemName + DoneFlagSuffix);
                                    } else {
                                        // A failed host only sets LastStatus. It gets no record
                                        // and no done marker, and the loop goes on to the next
                                        // host.
                                        LastStatus = StringTable.LookupString651();
                                    }
                                }
                            } else if (ConversionResult != StringTable.LookupString349()) {
                                this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
                            }
                        }
                    } else if (uploadResult == StringTable.LookupString369()) {
                        this.ShowMessage(ReadFailedMessage, StringTable.LookupString23());
                        // A read failure clears IsActive, but the finish thread is still started
                        // below.
                        IsActive = false;
                    } else if (uploadResult == StringTable.LookupString1010()) {
                        this.ShowMessage(WriteFailedMessage, StringTable.LookupString23());
                        IsActive = false;
                    }
                }
            }
            // This thread starts whether or not any host was converted, including when IsActive
            // was false at the start.
            var finishThread = new System.Threading.Thread(this.FinishProcessing);
            finishThread.Start();
        }
        /// <summary>
        /// A failed delete is reported both in a message box and in the error log, and it is not
        /// rethrown. A missing file is skipped silently.
        /// </summary>
        private void DeleteFileIfExists(string path) {
            if (System.IO.File.Exists(path) != false) {
                try {
                    System.IO.File.Delete(path);
                } catch (System.Exception ex) {
                    this.ShowMessage(LogPrefix + StringTable.LookupString290() + ex.Message, StringTable.LookupString23());
                    this.LogError(LogPrefix + StringTable.LookupString290() + ex.Message);
                }
            }
        }
        /// <summary>
        /// Returns true only when all three sheets pass CountMatchingTags and SaveRecordSet then
        /// succeeds. The blank file is written before any sheet is read, so it exists even when
        /// validation fails.
        /// </summary>
        private bool ConvertWorkbookFile(string workbookPath) {
            bool converted = false;
            var blankFile = StringTable.LookupString1385();
            WriteBlankFile(blankFile);
            var tagNames = new List<string> { StringTable.LookupString1412(), StringTable.LookupString563(), StringTable.LookupString1413(), StringTable.LookupString1414(), StringTable.LookupString1415(), StringTable.LookupString1416(), StringTable.LookupString1417() };
            var firstOutput = StringTable.LookupString1218();
            var secondOutput = StringTable.LookupString1219();
            var thirdOutput = StringTable.LookupString1220();
            // Each ReadSheetRows call opens the workbook again. The tag check's third argument is
            // 2 for this sheet and 3 for the device and label sheets.
            var firstRows = this.ReadSheetRows(workbookPath, StringTable.LookupString433());
            bool firstValid = this.CountMatchingTags(tagNames, firstRows, 2);
            var deviceRows = this.ReadSheetRows(workbookPath, StringTable.LookupString436());
            bool deviceValid = this.CountMatchingTags(tagNames, deviceRows, 3);
            var labelRows = this.ReadSheetRows(workbookPath, StringTable.LookupString437());
            bool labelValid = this.CountMatchingTags(tagNames, labelRows, 3);
            // All three sheet checks must pass. Otherwise SheetErrorMessage is shown and false is
            // returned without writing any output.
            if (firstValid && deviceValid != false && labelValid != false) {
                converted = this.SaveRecordSet(firstOutput, secondOutput, thirdOutput, firstRows, deviceRows, labelRows);
            } else {
                this.ShowMessage(SheetErrorMessage, StringTable.LookupString23());
            }
            return converted;
        }
        /// <summary>
        /// Builds one string per sheet row that has content, ending each kept cell with
        /// LookupString71. A row's string is added to the list only when the next row index starts,
        /// and the last row is added after the loop. Non-empty cells are always kept. Empty cells
        /// are kept only in column 7 or columns 9 to 29, and only when the row already has content,
        /// so those column positions stay fixed. Empty cells elsewhere are dropped, and later
        /// values move left.
        /// </summary>
        private List<string> ReadSheetRows(string workbookPath, string sheetName) {
            List<string> rows = new List<string>();
            // Opening the workbook and looking up the sheet happen outside the try block. Only
            // errors raised while walking the rows are caught.
            NPOI.SS.UserModel.IWorkbook workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(workbookPath);
            NPOI.SS.UserModel.ISheet sheet = workbook.GetSheet(sheetName);
            string line = StringTable.LookupString23();
            bool hasContent = false;
            try {
                // If the sheet name is not found, sheet is null. The first LastRowNum access then
                // throws inside the try, the error is shown and logged, and an empty or partial
                // list is returned.
                for (int rowIndex = 0; rowIndex <= sheet.LastRowNum; rowIndex++) {
                    // Adding the line at the start of the next row index is what flushes the
                    // previous row's string. Rows that add no cells leave hasContent false, so
                    // they add nothing to the list.
                    if (hasContent) {
                        hasContent = false;
                        rows.Add(line);
                        line = StringTable.LookupString23();
                    }
                    var row = sheet.GetRow(rowIndex);
                    if (row != null) {
                        for (int cellIndex = 0; cellIndex < row.LastCellNum; cellIndex++) {
                            if (row.GetCell(cellIndex) != null && !string.IsNullOrEmpty(row.GetCell(cellIndex).ToString())) {
                                line = line + row.GetCell(cellIndex)?.ToString() + StringTable.LookupString71();
                                hasContent = true;
                            } else if (cellIndex == 7 || (cellIndex >= 9 && cellIndex <= 29)) {
                                if (line != StringTable.LookupString23()) {
                                    // For the sheet named by LookupString437, empty cells are kept
                                    // only at column 7. Empty cells in columns 9 to 29 are dropped
                                    // for that sheet.
                                    if (sheetName != StringTable.LookupString437()) {
                                        line = line + row.GetCell(cellIndex)?.ToString() + StringTable.LookupString71();
                                        hasContent = true;
                                    } else if (sheetName == StringTable.LookupString437() && cellIndex == 7) {
                                        line = line + row.GetCell(cellIndex)?.ToString() + StringTable.LookupString71();
                                        hasContent = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // This adds the final row, which the loop's start-of-row flush never reaches.
                if (line != StringTable.LookupString23()) {
                    rows.Add(line);
                }
                workbook.Close();
            } catch (System.Exception ex) {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return rows;
        }
        /// <summary>
        /// The three output files are reset to defaults before parsing. Merged names are added to
        /// AllRows whether or not validation passes, so AllRows collects entries across calls until
        /// the XML writers remove duplicates.
        /// </summary>
        private bool SaveRecordSet(string firstPath, string secondPath, string thirdPath, List<string> firstRows, List<string> deviceRows, List<string> labelRows) {
            bool result = false;
            WriteDefaultFile(firstPath);
            WriteDefaultFile(secondPath);
            WriteDefaultFile(thirdPath);
            var (firstKeys, firstItems) = this.ParseSectionPairs(firstRows);
            var (deviceNames, deviceTags, deviceItems) = this.ParseMqttSections(deviceRows);
            var (labelNames, labelTags, labelItems) = this.ParseOpcUaSections(labelRows);
            // ValidateTagGroups decides whether anything is exported. Its result is replaced below
            // by the combined result of every save and output step.
            result = this.ValidateTagGroups(labelNames, deviceNames, deviceTags, labelTags, firstItems, deviceItems, labelItems);
            AllRows.AddRange(MergeItemLists(deviceNames, labelNames));
            if (result) {
                this.ExportConversionJson(deviceNames, labelNames);
                var firstSaved = this.IsDeviceConfigValid(firstPath, firstKeys, firstItems);
                var secondSaved = this.IsReadConfigValid(secondPath, deviceNames, deviceTags, deviceItems);
                var thirdSaved = this.IsFullConfigValid(thirdPath, labelNames, labelTags, labelItems);
                var outputsValid = true;
                var mainFolder = StringTable.LookupString1223();
                // RetryUntilSuccess runs for each of the three folders before ValidateAllOutputs
                // writes into them.
                RetryUntilSuccess(mainFolder);
                var secondaryFolder = StringTable.LookupString1225();
                RetryUntilSuccess(secondaryFolder);
                var thirdFolder = StringTable.LookupString1226();
                RetryUntilSuccess(thirdFolder);
                outputsValid = this.ValidateAllOutputs(mainFolder, secondaryFolder, thirdFolder);
                // AllPassed receives true and the four step results. The method returns that value
                // only when validation passed earlier.
                result = this.AllPassed(true, firstSaved, secondSaved, thirdSaved, outputsValid);
            }
            return result;
        }
        /// <summary>
        /// Returns true if any two rows in the same run of rows have an equal non-empty value in
        /// fields 14 and up. A run is a set of consecutive rows with the same fields[1]. Only the
        /// first row of each run is stored, so every later row in the run is compared with that
        /// first row, and any position is compared with any other position. For example, a first
        /// row with "5" in field 14 and a later row with "5" in field 16 counts as one conflict.
        /// Each row needs at least two '$'-separated fields.
        /// </summary>
        private bool HasOverlappingAddresses(List<string> rows) {
            bool result = false;
            string currentGroup = StringTable.LookupString23();
            List<string> groupRows = new List<string>();
            int conflicts = 0;
            foreach (string row in rows) {
                string[] fields = row.Split('$');
                if (fields[1] != currentGroup) {
                    // The stored rows are cleared when fields[1] changes. Rows with the same group
                    // that are not next to each other are therefore never compared.
                    groupRows.Clear();
                    currentGroup = fields[1];
                    groupRows.Add(row);
                } else {
                    currentGroup = fields[1];
                    foreach (string previous in groupRows) {
                        string[] previousFields = previous.Split('$');
                        for (int i = 14; i < previousFields.Length; i++) {
                            for (int j = 14; j < fields.Length; j++) {
                                if (previousFields[i] != StringTable.LookupString23() && fields[j] != StringTable.LookupString23() && previousFields[i] == fields[j]) {
                                    conflicts++;
                                }
                            }
                        }
                    }
                }
            }
            // Only whether any conflict was found matters. The count itself is not returned.
            if (conflicts > 0) {
                result = true;
            } else {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// All checks are computed first and then tested in a fixed order. Only the first check
        /// that fails is reported, through a message or ReportMismatch. The order is: type
        /// validation of both name lists, section flags, level match, adjacent duplicates, typed
        /// entries, cross-row conflicts, then address overlaps.
        /// </summary>
        private bool ValidateTagGroups(List<string> labelNames, List<string> deviceNames, List<string> deviceTags, List<string> labelTags, List<string> firstItems, List<string> deviceItems, List<string> labelItems) {
            bool valid = true;
            var levelMatch = this.MatchesLevel(deviceTags, labelTags, 1);
            var firstDuplicates = this.HasAdjacentDuplicates(firstItems);
            var deviceDuplicates = this.HasAdjacentDuplicates(deviceItems);
            var labelDuplicates = this.HasAdjacentDuplicates(labelItems);
            var firstTyped = this.HasTypedEntries(firstItems);
            var deviceTyped = this.HasTypedEntries(deviceItems);
            var labelTyped = this.HasTypedEntries(labelItems);
            var firstConflicts = this.HasCrossRowConflict(firstItems);
            var deviceConflicts = this.HasCrossRowConflict(deviceItems);
            var labelConflicts = this.HasCrossRowConflict(labelItems);
            // Overlaps are checked only for the first-sheet and device items. The label overlap
            // slot is reported as false.
            var firstOverlaps = this.HasOverlappingAddresses(firstItems);
            var deviceOverlaps = this.HasOverlappingAddresses(deviceItems);
            var deviceType = GetDeviceType2(SchemaName);
            if (Validator.ValidateByType(labelNames, deviceType) && Validator.ValidateByType(deviceNames, deviceType)) {
                // When either name list is flagged, the result is false and this method shows no
                // message.
                var (labelFlagged, deviceFlagged) = this.CheckSectionFlags(labelNames, deviceNames);
                if (!labelFlagged && !deviceFlagged) {
                    // This check fails only when MatchesLevel returns true and both tag lists are
                    // non-empty. In that case DuplicateDataMessage is shown.
                    if (!levelMatch || labelTags.Count == 0 || deviceTags.Count == 0) {
                        if (!firstDuplicates && !deviceDuplicates && !labelDuplicates) {
                            if (!firstTyped && !deviceTyped && !labelTyped) {
                                if (!firstConflicts && !deviceConflicts && !labelConflicts) {
                                    if (!firstOverlaps && !deviceOverlaps) {
                                        valid = true;
                                    } else {
                                        this.ReportMismatch(StringTable.LookupString1418(), firstOverlaps, deviceOverlaps, false);
                                        valid = false;
                                    }
                                } else {
                                    this.ReportMismatch(StringTable.LookupString516(), firstConflicts, deviceConflicts, labelConflicts);
                                    valid = false;
                                }
                            } else {
                                this.ReportMismatch(StringTable.LookupString1254(), firstTyped, deviceTyped, labelTyped);
                                valid = false;
                            }
                        } else {
                            this.ReportMismatch(StringTable.LookupString452(), firstDuplicates, deviceDuplicates, labelDuplicates);
                            valid = false;
                        }
                    } else {
                        this.ShowMessage(DuplicateDataMessage, StringTable.LookupString23());
                        valid = false;
                    }
                } else {
                    valid = false;
                }
            } else {
                this.ShowMessage(ValidationErrorMessage, StringTable.LookupString23());
                valid = false;
            }
            return valid;
        }
        /// <summary>
        /// All four documents are written before any result is tested, so a failure in one does not
        /// stop the others. The result is true only if all four succeeded. The folder text is
        /// joined directly to each file name, so it must already end with a path separator.
        /// </summary>
        private bool ValidateOutputFiles(string folder) {
            bool valid = false;
            bool configOk = CheckConfigDocument(folder);
            bool alarmOk = CheckAlarmDocument(folder);
            bool tagOk = CheckTagDocument(folder);
            bool detailOk = CheckDetailDocument(folder);
            if (configOk) {
                if (alarmOk) {
                    if (tagOk) {
                        if (detailOk) {
                            valid = true;
                        }
                    }
                }
            }
            return valid;
        }
        /// <summary>
        /// Both documents are written before either result is tested, and the result is true only
        /// when both succeeded.
        /// </summary>
        private bool ValidateSecondaryOutputs(string folder) {
            bool valid = false;
            bool headerOk = CheckHeaderDocument(folder);
            bool indexOk = CheckIndexDocument(folder);
            if (headerOk) {
                if (indexOk) {
                    valid = true;
                }
            }
            return valid;
        }
        /// <summary>
        /// Each Check...Document method writes one XML document at folder plus a fixed name, passes
        /// a second table string to WriteXmlDocument, and returns its result.
        /// </summary>
        private bool CheckIndexDocument(string folder) {
            return this.WriteXmlDocument(folder + StringTable.LookupString1264(), StringTable.LookupString1301());
        }
        private bool CheckHeaderDocument(string folder) {
            return this.WriteXmlDocument(folder + StringTable.LookupString1419(), StringTable.LookupString1420());
        }
        private bool CheckDetailDocument(string folder) {
            return this.WriteXmlDocument(folder + StringTable.LookupString1421(), StringTable.LookupString1422());
        }
        private bool CheckTagDocument(string folder) {
            return this.WriteXmlDocument(folder + StringTable.LookupString1423(), StringTable.LookupString1424());
        }
        private bool CheckAlarmDocument(string folder) {
            return this.WriteXmlDocument(folder + StringTable.LookupString1425(), StringTable.LookupString1426());
        }
        private bool CheckConfigDocument(string folder) {
            return this.WriteXmlDocument(folder + StringTable.LookupString1427(), StringTable.LookupString1428());
        }
        /// <summary>
        /// Writes into three folders. The main folder gets the function list, an XML document, all
        /// items, the alarm XML and the device XML. The secondary folder gets the value items and
        /// four documents. The third folder gets the main XML and two documents. All nine steps run
        /// first, and the result is true only if every one returned true.
        /// </summary>
        private bool ValidateAllOutputs(string mainFolder, string secondaryFolder, string thirdFolder) {
            bool valid = false;
            bool functionsOk = ExportFunctionList(mainFolder);
            bool xmlOk = ExportXmlDocument(mainFolder);
            bool itemsOk = ExportAllItems(mainFolder);
            bool valuesOk = ExportValueItems(secondaryFolder);
            bool outputsOk = ValidateOutputFiles(secondaryFolder);
            bool alarmOk = WriteAlarmXml(mainFolder);
            bool deviceOk = WriteDeviceXml(mainFolder);
            bool mainOk = WriteMainXml(thirdFolder);
            bool secondaryOk = ValidateSecondaryOutputs(thirdFolder);
            if (functionsOk) {
                if (alarmOk) {
                    if (deviceOk) {
                        if (itemsOk) {
                            if (xmlOk) {
                                if (valuesOk) {
                                    if (mainOk) {
                                        if (outputsOk) {
                                            if (secondaryOk) {
                                                valid = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return valid;
        }
        /// <summary>
        /// Removes duplicates from AllRows, keeping the first occurrences in order, and resets
        /// RecordCounter. It then builds one section with four fixed header elements and three tag
        /// blocks in a set order: NameIdRows, then FunctionItemNames, then BitwiseRows. An empty
        /// list adds no block. The unindented OuterXml is written to folder plus a fixed name. Any
        /// exception is shown and logged, and the method returns false.
        /// </summary>
        private bool WriteMainXml(string folder) {
            bool written = false;
            try {
                AllRows = AllRows.Distinct().ToList();
                RecordCounter = 0;
                var document = new System.Xml.XmlDocument();
                // A null standalone argument leaves the standalone attribute out of the
                // declaration.
                var declaration = document.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                document.AppendChild(declaration);
                var root = document.CreateElement(StringTable.LookupString1274());
                document.AppendChild(root);
                var section = document.CreateElement(StringTable.LookupString1275());
                root.AppendChild(section);
                var firstHeader = this.CreateTextElement(document, StringTable.LookupString1276(), StringTable.LookupString1277());
                section.AppendChild(firstHeader);
                var secondHeader = this.CreateTextElement(document, StringTable.LookupString1278(), StringTable.LookupString1176());
                section.AppendChild(secondHeader);
                var thirdHeader = this.CreateTextElement(document, StringTable.LookupString1279(), StringTable.LookupString1176());
                section.AppendChild(thirdHeader);
                var fourthHeader = this.CreateTextElement(document, StringTable.LookupString1280(), StringTable.LookupString1281());
                section.AppendChild(fourthHeader);
                if (NameIdRows.Count != 0) {
                    // Each block is labelled with the sheet name used in ConvertWorkbookFile for
                    // the matching sheet, and that name is passed down into every node id and
                    // description.
                    section = this.AppendTagElements(StringTable.LookupString436(), section, document, NameIdRows, BitwiseDetails);
                }
                if (FunctionItemNames.Count != 0) {
                    section = this.AppendTagElements(StringTable.LookupString437(), section, document, FunctionItemNames, FunctionItemHeaders);
                }
                if (BitwiseRows.Count != 0) {
                    section = this.AppendTagElements(StringTable.LookupString433(), section, document, BitwiseRows, BitwiseColumns);
                }
                string xml = document.OuterXml;
                System.IO.File.WriteAllText(folder + StringTable.LookupString1265(), xml);
                written = true;
            } catch (System.Exception ex) {
                written = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return written;
        }
        /// <summary>
        /// A new group element is started, appended and given a description and two fixed settings
        /// each time fields[1] differs from the previous row. The description combines the sheet
        /// name, fields[0] and fields[1]. Rows are expected in group order, because a group that
        /// appears again later gets a second element.
        /// </summary>
        private System.Xml.XmlElement AppendTagElements(string sheetName, System.Xml.XmlElement parent, System.Xml.XmlDocument document, List<string> rows, List<string> details) {
            string currentGroup = StringTable.LookupString23();
            System.Xml.XmlElement group = document.CreateElement(StringTable.LookupString1282());
            foreach (string row in rows) {
                string[] fields = row.Split('$');
                if (currentGroup != fields[1]) {
                    currentGroup = fields[1];
                    group = document.CreateElement(StringTable.LookupString1282());
                    parent.AppendChild(group);
                    var description = StringTable.LookupString1296() + sheetName + StringTable.LookupString1297() + fields[0] + StringTable.LookupString1118() + fields[1];
                    var descriptionElement = this.CreateTextElement(document, StringTable.LookupString1177(), description);
                    group.AppendChild(descriptionElement);
                    var firstSetting = this.CreateTextElement(document, StringTable.LookupString1283(), StringTable.LookupString1284());
                    group.AppendChild(firstSetting);
                    var secondSetting = this.CreateTextElement(document, StringTable.LookupString1285(), StringTable.LookupString1286());
                    group.AppendChild(secondSetting);
                }
                // fields[9] is lower-cased before the compare, so only rows with a matching tenth
                // field produce point elements. Other rows still start groups.
                if (fields[9].ToLower() == StringTable.LookupString365()) {
                    group = this.AppendFunctionElement(sheetName, document, group, fields);
                    parent.AppendChild(group);
                }
            }
            return parent;
        }
        /// <summary>
        /// The function code in fields[4] is mapped to a word, which picks one of two families. The
        /// first family gets a single plain point. The second family gets a plain point, then at
        /// most one scaling point, then one bit point per non-empty field from index 14. Fields map
        /// as: 0 device, 1 group, 2 address, 3 data type, 4 function code, 8 note.
        /// </summary>
        private System.Xml.XmlElement AppendFunctionElement(string sheetName, System.Xml.XmlDocument document, System.Xml.XmlElement group, string[] fields) {
            var element = document.CreateElement(StringTable.LookupString1287());
            var functionWord = converter.FunctionToWord(fields[4]);
            if (functionWord == StringTable.LookupString1429() || functionWord == StringTable.LookupString1430()) {
                element = this.AppendPointElements(StringTable.LookupString23(), sheetName, document, element, functionWord, fields[3], fields[2], fields[4], fields[1], fields[0], fields[8]);
                group.AppendChild(element);
            } else if (functionWord == StringTable.LookupString1292() || functionWord == StringTable.LookupString1293()) {
                element = document.CreateElement(StringTable.LookupString1287());
                element = this.AppendPointElements(StringTable.LookupString23(), sheetName, document, element, functionWord, fields[3], fields[2], fields[4], fields[1], fields[0], fields[8]);
                group.AppendChild(element);
                // Rows from the sheet named by LookupString437 get no scaling or bit points.
                if (fields.Length > 11 && sheetName != StringTable.LookupString437()) {
                    // The scaling test always reads fields[10], whatever the loop index is. Once
                    // the scaling element is appended, index += 4 moves the index past 13 and ends
                    // the loop. For example, a non-empty fields[10] that passes the test adds one
                    // element at index 10, and the loop exits.
                    for (int index = 10; index < 14; index++) {
                        if (fields[index] != StringTable.LookupString23()) {
                            element = document.CreateElement(StringTable.LookupString1287());
                            if (converter.TextToBollinger(fields[10].ToLower())) {
                                element = this.AppendPointElements(StringTable.LookupString1196(), sheetName, document, element, functionWord, fields[3], fields[2], fields[4], fields[1], fields[0], fields[8]);
                                group.AppendChild(element);
                                index += 4;
                            }
                        }
                    }
                }
                if (fields.Length > 14 && sheetName != StringTable.LookupString437()) {
                    // For bit points, the bit field's value takes the place of fields[2] as the
                    // address. For example, fields[15] = "3" adds a bit point with address "3".
                    for (int bitIndex = 14; bitIndex < fields.Length; bitIndex++) {
                        if (fields[bitIndex] != StringTable.LookupString23()) {
                            element = document.CreateElement(StringTable.LookupString1287());
                            element = this.AppendPointElements(StringTable.LookupString1191(), sheetName, document, element, functionWord, fields[3], fields[bitIndex], fields[4], fields[1], fields[0], fields[8]);
                            group.AppendChild(element);
                        }
                    }
                }
            }
            return group;
        }
        /// <summary>
        /// Both branches produce the direction, LookupString1118, then a suffix. The suffix changes
        /// from its default only when dataType equals LookupString1431, and it uses
        /// LookupString1432 for the scaling kind and LookupString1433 for every other kind.
        /// </summary>
        private string BuildFunctionCode(string kind, string functionWord, string dataType) {
            var direction = converter.FunctionWordToOutputAndInput(functionWord);
            var code = StringTable.LookupString23();
            var suffix = StringTable.LookupString23();
            if (kind == StringTable.LookupString1196()) {
                if (dataType == StringTable.LookupString1431()) {
                    suffix = StringTable.LookupString1432();
                }
                code = direction + StringTable.LookupString1118() + suffix;
            } else {
                if (dataType == StringTable.LookupString1431()) {
                    suffix = StringTable.LookupString1433();
                }
                code = direction + StringTable.LookupString1118() + suffix;
            }
            return code;
        }
        /// <summary>
        /// There are three kinds: LookupString1196 for scaling, LookupString1191 for bit, and any
        /// other value for a plain point. Each kind builds its code, description and node id in its
        /// own way. The converter methods take their arguments in different orders:
        /// ScalingAndBitwise takes kind, sheet, group, address, device and code. BitwiseNameId
        /// takes sheet, device, group, address and code. NameId takes sheet, group, address, device
        /// and code.
        /// </summary>
        private System.Xml.XmlElement AppendPointElements(string kind, string sheetName, System.Xml.XmlDocument document, System.Xml.XmlElement element, string functionWord, string dataType, string address, string functionCode, string groupName, string deviceName, string note) {
            var nodeId = StringTable.LookupString23();
            var description = StringTable.LookupString23();
            var code = StringTable.LookupString23();
            if (kind == StringTable.LookupString1196()) {
                code = this.BuildFunctionCode(kind, functionWord, dataType);
                description = converter.FunctionToTextNarrative(functionCode) + StringTable.LookupString1434() + address;
                nodeId = converter.OPCUA_ScalingAndBitwise(kind, sheetName, groupName, address, deviceName, functionCode);
            } else if (kind == StringTable.LookupString1191()) {
                code = this.BuildFunctionCode(kind, functionWord, dataType);
                description = converter.FunctionToTextNarrative(functionCode) + StringTable.LookupString1435() + address;
                nodeId = converter.OPCUA_BitwiseNameId(sheetName, deviceName, groupName, address, functionCode);
            } else {
                // Plain points use BuildFunctionAddress, which appends the raw data type instead
                // of a suffix chosen from it.
                code = BuildFunctionAddress(functionWord, dataType);
                description = converter.FunctionToTextNarrative(functionCode) + StringTable.LookupString371() + address;
                nodeId = converter.OPCUA_NameId(sheetName, groupName, address, deviceName, functionCode);
            }
            // Children are appended in a fixed order: code, description, node id, two default
            // values from LookupString1176, then the note.
            var codeElement = this.CreateTextElement(document, StringTable.LookupString1288(), code);
            element.AppendChild(codeElement);
            var descriptionElement = this.CreateTextElement(document, StringTable.LookupString1177(), description);
            element.AppendChild(descriptionElement);
            var nodeIdElement = this.CreateTextElement(document, StringTable.LookupString1289(), nodeId);
            element.AppendChild(nodeIdElement);
            var firstDefault = this.CreateTextElement(document, StringTable.LookupString1290(), StringTable.LookupString1176());
            element.AppendChild(firstDefault);
            var secondDefault = this.CreateTextElement(document, StringTable.LookupString1291(), StringTable.LookupString1176());
            element.AppendChild(secondDefault);
            var noteElement = this.CreateTextElement(document, StringTable.LookupString518(), note);
            element.AppendChild(noteElement);
            return element;
        }
        /// <summary>
        /// Joins the input/output direction for the function word to the data type with
        /// LookupString1118.
        /// </summary>
        private string BuildFunctionAddress(string functionWord, string dataType) {
            var address = converter.FunctionWordToOutputAndInput(functionWord) + StringTable.LookupString1118() + dataType;
            return address;
        }
        /// <summary>
        /// Uses the same deduplicate-and-reset start as WriteMainXml. It writes bit entries for
        /// BitwiseRows first and NameIdRows second, which is the reverse of the main XML block
        /// order. Errors are shown and logged, and the method returns false.
        /// </summary>
        private bool WriteDeviceXml(string folder) {
            bool written = false;
            try {
                AllRows = AllRows.Distinct().ToList();
                RecordCounter = 0;
                var document = new System.Xml.XmlDocument();
                var declaration = document.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                document.AppendChild(declaration);
                var root = document.CreateElement(StringTable.LookupString1341());
                document.AppendChild(root);
                if (BitwiseRows.Count != 0) {
                    root = this.AppendBitwiseElements(StringTable.LookupString433(), root, document, BitwiseRows, BitwiseColumns);
                }
                if (NameIdRows.Count != 0) {
                    root = this.AppendBitwiseElements(StringTable.LookupString436(), root, document, NameIdRows, BitwiseDetails);
                }
                string xml = document.OuterXml;
                System.IO.File.WriteAllText(folder + StringTable.LookupString1258(), xml);
                written = true;
            } catch (System.Exception ex) {
                written = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return written;
        }
        /// <summary>
        /// Only second-family rows whose fields[3] equals LookupString1431 and that have at least
        /// 14 fields get entries. The data type test is the same one that selects a suffix in
        /// BuildFunctionCode. With exactly 14 fields the loop does not run.
        /// </summary>
        private System.Xml.XmlElement AppendBitwiseElements(string sheetName, System.Xml.XmlElement parent, System.Xml.XmlDocument document, List<string> rows, List<string> details) {
            foreach (string row in rows) {
                string[] fields = row.Split('$');
                string functionCode = fields[4];
                string functionWord = converter.FunctionToWord(functionCode);
                if (functionWord == StringTable.LookupString1292() || functionWord == StringTable.LookupString1293()) {
                    if (fields.Length >= 14 && fields[3] == StringTable.LookupString1431()) {
                        for (int bitIndex = 14; bitIndex < fields.Length; bitIndex++) {
                            if (fields[bitIndex] != StringTable.LookupString23()) {
                                var entry = document.CreateElement(StringTable.LookupString1342());
                                // The bit node id and the parent node id are built from the same
                                // field positions that AppendFunctionElement uses for its bit and
                                // plain points. Each entry therefore refers to the ids written in
                                // the main XML for the same row and sheet.
                                var bitNodeId = converter.OPCUA_BitwiseNameId(sheetName, fields[0], fields[1], fields[bitIndex], fields[4]);
                                var bitNodeElement = this.CreateTextElement(document, StringTable.LookupString1328(), bitNodeId);
                                entry.AppendChild(bitNodeElement);
                                var nodeId = converter.OPCUA_NameId(sheetName, fields[1], fields[2], fields[0], functionCode);
                                var nodeElement = this.CreateTextElement(document, StringTable.LookupString1330(), nodeId);
                                entry.AppendChild(nodeElement);
                                // The bit number is the field's offset from index 14. For example,
                                // field 14 is bit 0 and field 17 is bit 3.
                                int bitNumber = bitIndex - 14;
                                var bitNumberElement = this.CreateTextElement(document, StringTable.LookupString1343(), bitNumber.ToString());
                                entry.AppendChild(bitNumberElement);
                                var noteElement = this.CreateTextElement(document, StringTable.LookupString518(), StringTable.LookupString23());
                                entry.AppendChild(noteElement);
                                parent.AppendChild(entry);
                            }
                        }
                    }
                }
            }
            return parent;
        }
        /// <summary>
        /// Uses the same start as WriteDeviceXml. It writes scaling entries for BitwiseRows and
        /// then NameIdRows to folder plus its own file name. Any exception from the scaling entries
        /// is caught here, including a failed integer parse or a missing field, and the method
        /// returns false.
        /// </summary>
        private bool WriteAlarmXml(string folder) {
            bool written = false;
            try {
                AllRows = AllRows.Distinct().ToList();
                RecordCounter = 0;
                var document = new System.Xml.XmlDocument();
                var declaration = document.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                document.AppendChild(declaration);
                var root = document.CreateElement(StringTable.LookupString1323());
                document.AppendChild(root);
                if (BitwiseRows.Count != 0) {
                    root = this.AppendScalingElements(StringTable.LookupString433(), root, document, BitwiseRows, BitwiseColumns);
                }
                if (NameIdRows.Count != 0) {
                    root = this.AppendScalingElements(StringTable.LookupString436(), root, document, NameIdRows, BitwiseDetails);
                }
                string xml = document.OuterXml;
                System.IO.File.WriteAllText(folder + StringTable.LookupString1260(), xml);
                written = true;
            } catch (System.Exception ex) {
                written = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return written;
        }
        /// <summary>
        /// Splits the text on the delimiter and returns the first two parts. Text with no delimiter
        /// goes into the second slot, and text equal to LookupString23 leaves both slots at that
        /// default. For example, "0~100" gives ("0", "100"), "100" gives (default, "100"), and
        /// "1~2~3" gives ("1", "2").
        /// </summary>
        private (string, string) SplitOnDelimiter(string text, char delimiter) {
            var first = StringTable.LookupString23();
            var second = StringTable.LookupString23();
            if (text != StringTable.LookupString23()) {
                var parts = text.Split(delimiter);
                if (parts.Length > 1) {
                    first = parts[0];
                    second = parts[1];
                } else {
                    second = parts[0];
                }
            }
            return (first, second);
        }
        /// <summary>
        /// An entry is added only under the same condition as the scaling point in
        /// AppendFunctionElement: a second-family function, more than 11 fields, and fields[10]
        /// passing TextToBollinger. The scaling node id is built from the same arguments, so it
        /// matches that point. The range, limit and extra values are reset from table defaults for
        /// each row.
        /// </summary>
        private System.Xml.XmlElement AppendScalingElements(string sheetName, System.Xml.XmlElement parent, System.Xml.XmlDocument document, List<string> rows, List<string> details) {
            foreach (string row in rows) {
                string rangeLow = StringTable.LookupString1176();
                string rangeHigh = StringTable.LookupString1324();
                string limitLow = StringTable.LookupString1325();
                string limitHigh = StringTable.LookupString1326();
                string extraValue = StringTable.LookupString1176();
                string note = StringTable.LookupString23();
                string[] fields = row.Split('$');
                string functionCode = fields[4];
                string functionWord = converter.FunctionToWord(functionCode);
                if (functionWord == StringTable.LookupString1292() || functionWord == StringTable.LookupString1293()) {
                    if (fields.Length > 11 && converter.TextToBollinger(fields[10].ToLower())) {
                        var entry = document.CreateElement(StringTable.LookupString1327());
                        var scalingNodeId = converter.OPCUA_ScalingAndBitwise(StringTable.LookupString1196(), sheetName, fields[1], fields[2], fields[0], fields[4]);
                        var scalingNodeElement = this.CreateTextElement(document, StringTable.LookupString1328(), scalingNodeId);
                        entry.AppendChild(scalingNodeElement);
                        var access = converter.FuntionCodeToAccess(fields[4]);
                        var accessElement = this.CreateTextElement(document, StringTable.LookupString1329(), access);
                        entry.AppendChild(accessElement);
                        var nodeId = converter.OPCUA_NameId(sheetName, fields[1], fields[2], fields[0], functionCode);
                        var nodeElement = this.CreateTextElement(document, StringTable.LookupString1330(), nodeId);
                        entry.AppendChild(nodeElement);
                        // A range in fields[11] with both parts sets both ends. A single value
                        // sets only the high end, and the low end keeps its default.
                        var (rangeFirst, rangeSecond) = this.SplitOnDelimiter(fields[11], '~');
                        if (rangeFirst != StringTable.LookupString23() && rangeSecond != StringTable.LookupString23()) {
                            rangeLow = rangeFirst;
                            rangeHigh = rangeSecond;
                        } else if (rangeSecond != StringTable.LookupString23()) {
                            rangeHigh = rangeSecond;
                        }
                        var rangeLowElement = this.CreateTextElement(document, StringTable.LookupString1331(), rangeLow);
                        entry.AppendChild(rangeLowElement);
                        var rangeHighElement = this.CreateTextElement(document, StringTable.LookupString1332(), rangeHigh);
                        entry.AppendChild(rangeHighElement);
                        // A single limit value is placed by size: above 20 it becomes the high
                        // limit, and otherwise it becomes the low limit. For example, "15" sets
                        // the low limit, "80" sets the high limit, and "10~90" sets both.
                        // int.Parse throws on text that is not an integer.
                        var (limitFirst, limitSecond) = this.SplitOnDelimiter(fields[12], '~');
                        if (limitFirst != StringTable.LookupString23() && limitSecond != StringTable.LookupString23()) {
                            limitLow = limitFirst;
                            limitHigh = limitSecond;
                        } else if (limitSecond != StringTable.LookupString23()) {
                            if (int.Parse(limitSecond) > 20) {
                                limitHigh = limitSecond;
                            } else {
                                limitLow = limitSecond;
                            }
                        }
                        var limitLowElement = this.CreateTextElement(document, StringTable.LookupString1333(), limitLow);
                        entry.AppendChild(limitLowElement);
                        var limitHighElement = this.CreateTextElement(document, StringTable.LookupString1334(), limitHigh);
                        entry.AppendChild(limitHighElement);
                        // A non-empty fields[13] replaces the default extra value.
                        if (fields[13] != StringTable.LookupString23()) {
                            extraValue = fields[13];
                        }
                        var extraElement = this.CreateTextElement(document, StringTable.LookupString1335(), extraValue);
                        entry.AppendChild(extraElement);
                        // fields[14] is read for every entry, so rows reaching this point need at
                        // least 15 fields. Otherwise the exception goes up to the caller's catch
                        // block.
                        note = fields[14];
                        var noteElement = this.CreateTextElement(document, StringTable.LookupString518(), note);
                        entry.AppendChild(noteElement);
                        parent.AppendChild(entry);
                    }
                }
            }
            return parent;
        }
    }
}
