/*
 * Turns '$'-separated tag rows into indented JSON files with Newtonsoft.Json, and splits
 * marker-delimited text into numbered lists. ExportTagGroup picks output paths by section name and
 * calls the per-format writers. Each writer splits every row, builds a key from the function word,
 * data type and index, groups the entries under the row's field 0, and writes the file only after
 * every row has been processed. Each writer catches its own exceptions, reports them through
 * ShowMessage and LogError, and returns false, and ExportTagGroup combines those results into one.
 * The split methods walk the lines once, using CollectNumberedLines to gather numbered rows up to
 * a marker and CollectMatchedEntries to pair earlier rows with later lines by name, and they
 * append the results to form-level lists.
 */
using App.Strings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Records
{
    public partial class MainForm4 : Form
    {
        #region 成員方法
        /// <summary>
        /// 依區段名稱，將標籤資料輸出為各用途的.json檔案。
        /// </summary>
        /// <param name="basePath">輸出路徑前綴</param>
        /// <param name="section">區段名稱</param>
        /// <param name="rows">以'$'分隔的標籤資料</param>
        /// <returns>全部輸出成功時為true</returns>
        private bool ExportTagGroup(string basePath, string section, List<string> rows)
        {
            // Stays false unless every write that the section requires reports success.
            bool exported = false;
            // All nine paths start from the same lookup value, and a section branch replaces only
            // the paths it uses. For the third section only flagPath and activePath change, and
            // for an unrecognized section none of them do.
            string typedPath = StringTable.LookupString23();
            string wordPath = StringTable.LookupString23();
            string boolPath = StringTable.LookupString23();
            string simplePath = StringTable.LookupString23();
            string flagPath = StringTable.LookupString23();
            string statusPath = StringTable.LookupString23();
            string secondStatusPath = StringTable.LookupString23();
            string activePath = StringTable.LookupString23();
            string nestedPath = StringTable.LookupString23();
            // These two flags decide which writers run and which results the final check requires.
            // The if/else chain sets at most one of them.
            bool isFirstSection = false;
            bool isDeviceSection = false;
            // A writer that does not run for the section leaves its flag false. The final check
            // reads the seven section-only flags just for the two full sections.
            bool nestedSaved = false;
            bool typedSaved = false;
            bool wordSaved = false;
            bool boolSaved = false;
            bool simpleSaved = false;
            bool statusSaved = false;
            bool secondStatusSaved = false;
            bool flagSaved = false;
            bool activeSaved = false;
            // The first two sections fill the same nine paths from different suffix lookups. They
            // write the nested file inside the branch because that writer needs the section name
            // to build addresses.
            if (section == StringTable.LookupString433())
            {
                typedPath = basePath + StringTable.LookupString1358();
                wordPath = basePath + StringTable.LookupString1360();
                boolPath = basePath + StringTable.LookupString1357();
                simplePath = basePath + StringTable.LookupString1356();
                flagPath = basePath + StringTable.LookupString1353();
                statusPath = basePath + StringTable.LookupString1349();
                secondStatusPath = basePath + StringTable.LookupString1350();
                activePath = basePath + StringTable.LookupString1351();
                nestedPath = basePath + StringTable.LookupString1348();
                // The nested file is written before the others. Its failure does not stop the
                // remaining writes; it only makes the final result false.
                nestedSaved = this.SaveNestedJsonFile(section, nestedPath, rows);
                isFirstSection = true;
            }
            else if (section == StringTable.LookupString436())
            {
                typedPath = basePath + StringTable.LookupString1376();
                wordPath = basePath + StringTable.LookupString1375();
                boolPath = basePath + StringTable.LookupString1374();
                simplePath = basePath + StringTable.LookupString1373();
                flagPath = basePath + StringTable.LookupString1370();
                statusPath = basePath + StringTable.LookupString1366();
                secondStatusPath = basePath + StringTable.LookupString1367();
                activePath = basePath + StringTable.LookupString1368();
                nestedPath = basePath + StringTable.LookupString1365();
                nestedSaved = this.SaveNestedJsonFile(section, nestedPath, rows);
                isDeviceSection = true;
            }
            else if (section == StringTable.LookupString437())
            {
                // The third section gets only the flag and active paths, so no nested, typed,
                // word, bool, simple or status file is written for it.
                activePath = basePath + StringTable.LookupString1379();
                flagPath = basePath + StringTable.LookupString1381();
            }
            // Both status calls receive the same rows and SaveStatusJsonFile reads nothing else,
            // so statusPath and secondStatusPath end up with identical content.
            if (isDeviceSection || isFirstSection)
            {
                typedSaved = this.SaveTypedJsonFile(typedPath, rows);
                wordSaved = this.SaveWordJsonFile(wordPath, rows);
                boolSaved = this.SaveBoolJsonFile(boolPath, rows);
                simpleSaved = this.SaveSimpleJsonFile(simplePath, rows);
                statusSaved = this.SaveStatusJsonFile(statusPath, rows);
                secondStatusSaved = this.SaveStatusJsonFile(secondStatusPath, rows);
            }
            // The flag and active writers run for every section, including unrecognized ones, with
            // whatever values the two paths hold at this point.
            flagSaved = this.SaveFlagJsonFile(flagPath, rows);
            activeSaved = this.SaveActiveJsonFile(activePath, rows);
            // Example: for the third section, a successful flag write plus a failed active write
            // returns false. For the first two sections all nine must succeed. Files already
            // written stay on disk when a later one fails.
            if (!isDeviceSection && !isFirstSection)
            {
                if (flagSaved && activeSaved)
                {
                    exported = true;
                }
            }
            else if (typedSaved && wordSaved && boolSaved && simpleSaved && nestedSaved && statusSaved && secondStatusSaved && flagSaved && activeSaved)
            {
                exported = true;
            }
            return exported;
        }

        /// <summary>
        /// 輸出含位址的巢狀.json檔案。
        /// </summary>
        private bool SaveNestedJsonFile(string section, string filePath, List<string> rows)
        {
            // Each entry holds the computed address and a false flag. Only the first two sections
            // reach this method.
            bool saved = false;
            try
            {
                string address = StringTable.LookupString23();
                // Never reassigned, so every entry gets false under its second property.
                bool enabled = false;
                JObject root = new JObject();
                string json;
                foreach (string row in rows)
                {
                    // Fields used: 0 group, 3 data type, 4 function, 6 index, 8 value. Field 8 is
                    // read below, so a row needs at least nine fields. A shorter row throws
                    // IndexOutOfRangeException, which the catch handles, and then no file is
                    // written.
                    string[] fields = row.Split(new char[] { '$' });
                    string function = fields[4];
                    string functionWord = converter.FunctionToWord(function);
                    converter.FunctionToNumber(function);
                    // Yields 0 when the function word matches none of the four words
                    // MapFunctionToCode checks.
                    int functionCode = MapFunctionToCode(functionWord);
                    string groupName = fields[0];
                    string dataType = fields[3];
                    int index = int.Parse(fields[6]);
                    NormalizeEmptyValue(fields[8]);
                    string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, index);
                    // The row index is zero-based and the address register is one-based, so index
                    // 0 becomes register 1.
                    int registerNumber = index + 1;
                    // Example: in the first section, a function word that maps to 3 with index 9
                    // gives the first section's prefix, then 3, then the LookupString371
                    // separator, then 10.
                    address = ResolveDataSuffix(section) + functionCode.ToString() + StringTable.LookupString371() + registerNumber.ToString();
                    JObject entry = new JObject();
                    entry.Add(StringTable.LookupString1398(), address);
                    entry.Add(StringTable.LookupString1399(), enabled);
                    // The first row of a group creates the inner object and later rows add to it.
                    // JObject.Add throws ArgumentException for a key that already exists, so two
                    // rows with the same group, function word, data type and index fail the whole
                    // file.
                    if (root.ContainsKey(groupName))
                    {
                        ((JObject)root[groupName]).Add(new JProperty(key, entry));
                    }
                    else
                    {
                        root.Add(new JProperty(groupName, new JObject(new JProperty(key, entry))));
                    }
                }
                // Serialization and the write happen only after the loop, so any failing row
                // leaves the target file unchanged. File.WriteAllText replaces an existing file.
                json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
                saved = true;
            }
            catch (Exception ex)
            {
                // The caller sees only false. The detail goes to ShowMessage and LogError.
                saved = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return saved;
        }

        /// <summary>
        /// 依區段名稱取得位址前綴。
        /// </summary>
        private string ResolveDataSuffix(string section)
        {
            // Only the two full sections get a prefix; any other name returns the initial lookup
            // value. SaveNestedJsonFile is called only for those two sections.
            string suffix = StringTable.LookupString23();
            if (section == StringTable.LookupString433())
            {
                suffix = StringTable.LookupString1451();
            }
            else if (section == StringTable.LookupString436())
            {
                suffix = StringTable.LookupString1452();
            }
            return suffix;
        }

        /// <summary>
        /// 將功能名稱轉為功能碼，無對應時為0。
        /// </summary>
        private int MapFunctionToCode(string functionWord)
        {
            // Checks run in order and the first match wins. Example: a word equal to
            // LookupString1293 gives 3. The two words that the typed, word and bool writers accept
            // map to 3 and 4.
            int code = 0;
            if (functionWord == StringTable.LookupString1430())
            {
                code = 1;
            }
            else if (functionWord == StringTable.LookupString1429())
            {
                code = 2;
            }
            else if (functionWord == StringTable.LookupString1293())
            {
                code = 3;
            }
            else if (functionWord == StringTable.LookupString1292())
            {
                code = 4;
            }
            return code;
        }

        /// <summary>
        /// Writes one entry per row whose function word is LookupString1292 or LookupString1293,
        /// with the index text, name, data type and normalized value. Other rows are skipped
        /// without error. If no row qualifies, the file still gets written with an empty object.
        /// </summary>
        private bool SaveTypedJsonFile(string filePath, List<string> rows)
        {
            bool saved = false;
            try
            {
                JObject root = new JObject();
                string json;
                foreach (string row in rows)
                {
                    string[] fields = row.Split(new char[] { '$' });
                    string function = fields[4];
                    string functionWord = converter.FunctionToWord(function);
                    // Skipped rows never have their index parsed, so a malformed index on a
                    // skipped row cannot fail this file.
                    if (functionWord == StringTable.LookupString1292() || functionWord == StringTable.LookupString1293())
                    {
                        converter.FunctionToNumber(function);
                        string groupName = fields[0];
                        string name = fields[2];
                        string dataType = fields[3];
                        // The text is kept as given, and the parse on the next line still rejects
                        // a non-numeric index with FormatException.
                        string indexText = fields[6];
                        int index = int.Parse(indexText);
                        string value = NormalizeEmptyValue(fields[8]);
                        string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, index);
                        JObject entry = new JObject();
                        // Stored as the original string, so "07" stays "07" here while the word
                        // file stores it as the number 7.
                        entry.Add(StringTable.LookupString516(), indexText);
                        entry.Add(StringTable.LookupString452(), name);
                        entry.Add(StringTable.LookupString513(), dataType);
                        entry.Add(StringTable.LookupString518(), value);
                        if (root.ContainsKey(groupName))
                        {
                            ((JObject)root[groupName]).Add(new JProperty(key, entry));
                        }
                        else
                        {
                            root.Add(new JProperty(groupName, new JObject(new JProperty(key, entry))));
                        }
                    }
                }
                json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
                saved = true;
            }
            catch (Exception ex)
            {
                saved = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return saved;
        }

        /// <summary>
        /// Uses the same filter, fields, key and grouping as SaveTypedJsonFile. The only difference
        /// is that the index is stored as a parsed int, so it serializes as a JSON number.
        /// </summary>
        private bool SaveWordJsonFile(string filePath, List<string> rows)
        {
            bool saved = false;
            try
            {
                JObject root = new JObject();
                string json;
                foreach (string row in rows)
                {
                    string[] fields = row.Split(new char[] { '$' });
                    string function = fields[4];
                    string functionWord = converter.FunctionToWord(function);
                    if (functionWord == StringTable.LookupString1292() || functionWord == StringTable.LookupString1293())
                    {
                        converter.FunctionToNumber(function);
                        string groupName = fields[0];
                        string name = fields[2];
                        string dataType = fields[3];
                        int index = int.Parse(fields[6]);
                        string value = NormalizeEmptyValue(fields[8]);
                        string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, index);
                        JObject entry = new JObject();
                        // Example: index text "07" is written as 7 and "-1" as -1, since int.Parse
                        // accepts a leading sign.
                        entry.Add(StringTable.LookupString516(), index);
                        entry.Add(StringTable.LookupString452(), name);
                        entry.Add(StringTable.LookupString513(), dataType);
                        entry.Add(StringTable.LookupString518(), value);
                        if (root.ContainsKey(groupName))
                        {
                            ((JObject)root[groupName]).Add(new JProperty(key, entry));
                        }
                        else
                        {
                            root.Add(new JProperty(groupName, new JObject(new JProperty(key, entry))));
                        }
                    }
                }
                json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
                saved = true;
            }
            catch (Exception ex)
            {
                saved = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return saved;
        }

        /// <summary>
        /// Uses the same filter as the typed file. Each entry holds one false property under
        /// LookupString1135, the same name the active file uses for every row.
        /// </summary>
        private bool SaveBoolJsonFile(string filePath, List<string> rows)
        {
            bool saved = false;
            // Never reassigned, so every entry's only value is false.
            bool flag = false;
            try
            {
                JObject root = new JObject();
                string json;
                foreach (string row in rows)
                {
                    string[] fields = row.Split(new char[] { '$' });
                    string function = fields[4];
                    string functionWord = converter.FunctionToWord(function);
                    if (functionWord == StringTable.LookupString1292() || functionWord == StringTable.LookupString1293())
                    {
                        converter.FunctionToNumber(function);
                        string groupName = fields[0];
                        string dataType = fields[3];
                        int index = int.Parse(fields[6]);
                        string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, index);
                        JObject entry = new JObject();
                        entry.Add(StringTable.LookupString1135(), flag);
                        if (root.ContainsKey(groupName))
                        {
                            ((JObject)root[groupName]).Add(new JProperty(key, entry));
                        }
                        else
                        {
                            root.Add(new JProperty(groupName, new JObject(new JProperty(key, entry))));
                        }
                    }
                }
                json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
                saved = true;
            }
            catch (Exception ex)
            {
                saved = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return saved;
        }

        /// <summary>
        /// Same row filter as the typed file. The first and fifth defaults come from the same
        /// lookup, so those two fields always start equal. Nothing calls it: the point details file
        /// of this shape, which J8 reads, is written by ExportDetailedPoints (MainForm4.SectionExports.cs).
        /// </summary>
        private bool SaveFullJsonFile(string filePath, List<string> rows)
        {
            bool saved = false;
            string firstDefault = StringTable.LookupString1176();
            string secondDefault = StringTable.LookupString1324();
            string thirdDefault = StringTable.LookupString1325();
            string fourthDefault = StringTable.LookupString1326();
            string fifthDefault = StringTable.LookupString1176();
            bool flag = false;
            try
            {
                JObject root = new JObject();
                string json;
                foreach (string row in rows)
                {
                    string[] fields = row.Split(new char[] { '$' });
                    string function = fields[4];
                    string functionWord = converter.FunctionToWord(function);
                    if (functionWord == StringTable.LookupString1292() || functionWord == StringTable.LookupString1293())
                    {
                        converter.FunctionToNumber(function);
                        string groupName = fields[0];
                        string name = fields[2];
                        string dataType = fields[3];
                        int index = int.Parse(fields[6]);
                        string value = NormalizeEmptyValue(fields[8]);
                        string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, index);
                        // The display name is the LookupString1294 prefix joined directly to the
                        // row's name.
                        string displayName = StringTable.LookupString1294() + name;
                        // JObject keeps insertion order, so the eleven properties serialize in the
                        // order they are added below.
                        JObject entry = new JObject();
                        entry.Add(StringTable.LookupString516(), index);
                        entry.Add(StringTable.LookupString452(), name);
                        entry.Add(StringTable.LookupString1156(), firstDefault);
                        entry.Add(StringTable.LookupString1157(), secondDefault);
                        entry.Add(StringTable.LookupString1195(), displayName);
                        entry.Add(StringTable.LookupString1159(), thirdDefault);
                        entry.Add(StringTable.LookupString1160(), fourthDefault);
                        entry.Add(StringTable.LookupString1161(), fifthDefault);
                        entry.Add(StringTable.LookupString1155(), flag);
                        entry.Add(StringTable.LookupString518(), value);
                        entry.Add(StringTable.LookupString513(), dataType);
                        if (root.ContainsKey(groupName))
                        {
                            ((JObject)root[groupName]).Add(new JProperty(key, entry));
                        }
                        else
                        {
                            root.Add(new JProperty(groupName, new JObject(new JProperty(key, entry))));
                        }
                    }
                }
                json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
                saved = true;
            }
            catch (Exception ex)
            {
                saved = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return saved;
        }

        /// <summary>
        /// No function filter: every row gets an entry with one false property under
        /// LookupString1384. Field 8 is not read, so seven fields per row are enough.
        /// </summary>
        private bool SaveSimpleJsonFile(string filePath, List<string> rows)
        {
            bool saved = false;
            bool flag = false;
            try
            {
                JObject root = new JObject();
                string json;
                foreach (string row in rows)
                {
                    string[] fields = row.Split(new char[] { '$' });
                    string function = fields[4];
                    string functionWord = converter.FunctionToWord(function);
                    converter.FunctionToNumber(function);
                    string groupName = fields[0];
                    string dataType = fields[3];
                    int index = int.Parse(fields[6]);
                    string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, index);
                    JObject entry = new JObject();
                    entry.Add(StringTable.LookupString1384(), flag);
                    if (root.ContainsKey(groupName))
                    {
                        ((JObject)root[groupName]).Add(new JProperty(key, entry));
                    }
                    else
                    {
                        root.Add(new JProperty(groupName, new JObject(new JProperty(key, entry))));
                    }
                }
                json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
                saved = true;
            }
            catch (Exception ex)
            {
                saved = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return saved;
        }

        /// <summary>
        /// No function filter: every row gets the lookup text, a false flag, and the row's own name
        /// under LookupString641. Seven fields per row are enough.
        /// </summary>
        private bool SaveFlagJsonFile(string filePath, List<string> rows)
        {
            bool saved = false;
            bool flag = false;
            try
            {
                // Created once, so every entry carries the same text.
                string text = StringTable.LookupString23();
                JObject root = new JObject();
                string json;
                foreach (string row in rows)
                {
                    string[] fields = row.Split(new char[] { '$' });
                    string function = fields[4];
                    string functionWord = converter.FunctionToWord(function);
                    string groupName = fields[0];
                    converter.FunctionToNumber(function);
                    string name = fields[2];
                    string dataType = fields[3];
                    int index = int.Parse(fields[6]);
                    string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, index);
                    JObject entry = new JObject();
                    entry.Add(StringTable.LookupString1390(), text);
                    entry.Add(StringTable.LookupString1391(), flag);
                    entry.Add(StringTable.LookupString641(), name);
                    if (root.ContainsKey(groupName))
                    {
                        ((JObject)root[groupName]).Add(new JProperty(key, entry));
                    }
                    else
                    {
                        root.Add(new JProperty(groupName, new JObject(new JProperty(key, entry))));
                    }
                }
                json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
                saved = true;
            }
            catch (Exception ex)
            {
                saved = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return saved;
        }

        /// <summary>
        /// No function filter: each entry holds the same three constants, so apart from group names
        /// and keys the file carries no per-row data.
        /// </summary>
        private bool SaveStatusJsonFile(string filePath, List<string> rows)
        {
            bool saved = false;
            bool flag = false;
            string text = StringTable.LookupString23();
            // Read once before the loop and shared by every entry.
            string statusDefault = StringTable.LookupString1394();
            try
            {
                JObject root = new JObject();
                string json;
                foreach (string row in rows)
                {
                    string[] fields = row.Split(new char[] { '$' });
                    string function = fields[4];
                    string functionWord = converter.FunctionToWord(function);
                    converter.FunctionToNumber(function);
                    string groupName = fields[0];
                    string dataType = fields[3];
                    int index = int.Parse(fields[6]);
                    string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, index);
                    JObject entry = new JObject();
                    entry.Add(StringTable.LookupString1395(), text);
                    entry.Add(StringTable.LookupString1396(), statusDefault);
                    entry.Add(StringTable.LookupString1397(), flag);
                    if (root.ContainsKey(groupName))
                    {
                        ((JObject)root[groupName]).Add(new JProperty(key, entry));
                    }
                    else
                    {
                        root.Add(new JProperty(groupName, new JObject(new JProperty(key, entry))));
                    }
                }
                json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
                saved = true;
            }
            catch (Exception ex)
            {
                saved = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return saved;
        }

        /// <summary>
        /// No function filter, and the single property matches the bool file's. For rows that pass
        /// the bool filter, the two files hold identical entries.
        /// </summary>
        private bool SaveActiveJsonFile(string filePath, List<string> rows)
        {
            bool saved = false;
            bool flag = false;
            try
            {
                JObject root = new JObject();
                string json;
                foreach (string row in rows)
                {
                    string[] fields = row.Split(new char[] { '$' });
                    string function = fields[4];
                    string functionWord = converter.FunctionToWord(function);
                    converter.FunctionToNumber(function);
                    string groupName = fields[0];
                    string dataType = fields[3];
                    int index = int.Parse(fields[6]);
                    string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, index);
                    JObject entry = new JObject();
                    entry.Add(StringTable.LookupString1135(), flag);
                    if (root.ContainsKey(groupName))
                    {
                        ((JObject)root[groupName]).Add(new JProperty(key, entry));
                    }
                    else
                    {
                        root.Add(new JProperty(groupName, new JObject(new JProperty(key, entry))));
                    }
                }
                json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
                saved = true;
            }
            catch (Exception ex)
            {
                saved = false;
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return saved;
        }

        /// <summary>
        /// 依區段標記，將輸入文字分為三個清單。
        /// </summary>
        public (List<string>, List<string>, List<string>) SplitSectionsByMarker(List<string> lines)
        {
            // The first section runs from the LookupString1453 marker to the LookupString1454
            // marker, and the second from there to sectionEndMarker. The third pairs
            // second-section entries with lines after sectionEndMarker. This method only appends
            // to BitwiseDetails and NameIdRows, so repeated calls accumulate rows there. Nothing
            // calls it: ParseMqttSections (MainForm4.TagMaps.cs) fills the same lists in SaveRecordSet.
            List<string> firstSection = new List<string>();
            List<string> secondSection = new List<string>();
            List<string> matchedSection = new List<string>();
            try
            {
                // Empty input reports emptyInputText and returns three empty lists without
                // touching BitwiseDetails or NameIdRows.
                if (lines.Count > 0)
                {
                    // Markers are tested in this order, so a line containing both the first and
                    // second markers is handled as the first.
                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (lines[i].IndexOf(StringTable.LookupString1453()) >= 0)
                        {
                            // Moves past the marker line so the marker itself is not collected.
                            i++;
                            (List<string>, int) collected = this.CollectNumberedLines(i, lines, StringTable.LookupString1454());
                            // The returned index is the line before the end marker. The loop's i++
                            // then lands on the marker line, which the next iteration examines,
                            // and that starts the following section.
                            i = collected.Item2;
                            firstSection.AddRange(collected.Item1);
                        }
                        else if (lines[i].IndexOf(StringTable.LookupString1454()) >= 0)
                        {
                            i++;
                            (List<string>, int) collected = this.CollectNumberedLines(i, lines, sectionEndMarker);
                            i = collected.Item2;
                            secondSection.AddRange(collected.Item1);
                            // Appends the whole accumulated secondSection. If the second marker
                            // appears twice, rows from the first occurrence are appended again.
                            BitwiseDetails.AddRange(secondSection);
                        }
                        else if (lines[i].IndexOf(sectionEndMarker) >= 0)
                        {
                            i++;
                            // Matching uses secondSection as collected so far. If sectionEndMarker
                            // comes before the second marker, nothing matches. Passing
                            // LookupString436 makes CollectMatchedEntries compare field 2 of each
                            // entry.
                            matchedSection.AddRange(this.CollectMatchedEntries(i, lines, secondSection, StringTable.LookupString436()));
                            NameIdRows.AddRange(matchedSection);
                            // Stops the scan, so any markers after the matching step are ignored.
                            break;
                        }
                    }
                }
                else
                {
                    this.ShowMessage(emptyInputText, StringTable.LookupString23());
                }
            }
            catch (Exception ex)
            {
                // An exception after an AddRange leaves the form-level lists partly filled, and
                // the returned lists hold whatever had been gathered.
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return (firstSection, secondSection, matchedSection);
        }

        /// <summary>
        /// 從指定行開始，將名稱相符的資料前面加上編號後回傳。
        /// </summary>
        private List<string> CollectMatchedEntries(int start, List<string> lines, List<string> entries, string section)
        {
            List<string> matched = new List<string>();
            List<string> remaining = new List<string>();
            // Copies every line from start to the end, including any later marker lines.
            for (int i = start; i < lines.Count; i++)
            {
                remaining.Add(lines[i]);
            }
            // Output is ordered by entry, then by line. Each matching pair adds one string, so a
            // name found on two lines gives two results and an unmatched entry gives none.
            foreach (string entry in entries)
            {
                string[] entryFields = entry.Split(new char[] { '$' });
                foreach (string line in remaining)
                {
                    string[] lineFields = line.Split(new char[] { '$' });
                    string name = StringTable.LookupString23();
                    // Field positions are counted on the entry string as passed in, numbered
                    // prefix included. LookupString433 compares field 1 and any other section
                    // compares field 2.
                    if (section == StringTable.LookupString433())
                    {
                        name = entryFields[1];
                    }
                    else
                    {
                        name = entryFields[2];
                    }
                    // Plain string equality against the line's first field, so case and
                    // surrounding spaces must match exactly.
                    if (name == lineFields[0])
                    {
                        // The entry's field 0 is kept as the head. For lists from
                        // CollectNumberedLines, this starts with the number added there.
                        string combined = entryFields[0] + StringTable.LookupString71() + line;
                        matched.Add(combined);
                    }
                }
            }
            return matched;
        }

        /// <summary>
        /// 從指定行開始收集資料並加上編號，遇到結束標記時停止。
        /// </summary>
        /// <returns>收集的資料與結束標記的前一行</returns>
        private (List<string>, int) CollectNumberedLines(int start, List<string> lines, string endMarker)
        {
            List<string> collected = new List<string>();
            // Numbering restarts at 1 on every call, so two sections collected in one pass are
            // numbered independently.
            int number = 1;
            for (int i = start; i < lines.Count; i++)
            {
                if (lines[i].IndexOf(endMarker) >= 0)
                {
                    start = i - 1;
                    break;
                }
                string numbered = number.ToString() + StringTable.LookupString71() + lines[i];
                collected.Add(numbered);
                number++;
            }
            // If no end marker is found, start is returned unchanged. The caller then resumes at
            // start + 1 and checks the lines it just collected for markers again.
            return (collected, start);
        }

        /// <summary>
        /// 依功能項目標記，將輸入文字分為三個清單。
        /// </summary>
        public (List<string>, List<string>, List<string>) SplitSectionsByKeyword(List<string> lines)
        {
            // Same scheme as SplitSectionsByMarker with other markers. The first section ends at
            // LookupString1455, and the header section runs from LookupString565 to
            // LookupString558. LookupString558 also starts the matching step. Results are appended
            // to FunctionItemHeaders and FunctionItemNames. Nothing calls it: ParseOpcUaSections
            // (MainForm4.TagMaps.cs) fills the same lists in SaveRecordSet.
            List<string> firstSection = new List<string>();
            List<string> headerSection = new List<string>();
            List<string> matchedSection = new List<string>();
            try
            {
                if (lines.Count > 0)
                {
                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (lines[i].IndexOf(StringTable.LookupString1453()) >= 0)
                        {
                            i++;
                            (List<string>, int) collected = this.CollectNumberedLines(i, lines, StringTable.LookupString1455());
                            // Uses the same resume rule: the end-marker line is examined on the
                            // next iteration.
                            i = collected.Item2;
                            firstSection.AddRange(collected.Item1);
                        }
                        else if (lines[i].IndexOf(StringTable.LookupString565()) >= 0)
                        {
                            i++;
                            (List<string>, int) collected = this.CollectNumberedLines(i, lines, StringTable.LookupString558());
                            i = collected.Item2;
                            headerSection.AddRange(collected.Item1);
                            // Appends the whole accumulated headerSection, so a repeated
                            // LookupString565 marker re-appends earlier rows.
                            FunctionItemHeaders.AddRange(headerSection);
                        }
                        else if (lines[i].IndexOf(StringTable.LookupString558()) >= 0)
                        {
                            i++;
                            // Pairs header rows by field 2 with the lines after the
                            // LookupString558 marker. An empty headerSection gives no matches.
                            matchedSection.AddRange(this.CollectMatchedEntries(i, lines, headerSection, StringTable.LookupString436()));
                            FunctionItemNames.AddRange(matchedSection);
                            // Ends the scan after the matching step, as in SplitSectionsByMarker.
                            break;
                        }
                    }
                }
                else
                {
                    this.ShowMessage(emptyInputText, StringTable.LookupString23());
                }
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return (firstSection, headerSection, matchedSection);
        }

        /// <summary>
        /// 有完整資料時輸出全部格式，否則只輸出名稱檔案。
        /// </summary>
        private bool ExportSections(string path, List<string> extraRows, List<string> rows, List<string> firstList, List<string> secondList)
        {
            bool exported = false;
            // The full export needs both lists non-empty. If either is empty, only the named files
            // are written and extraRows is not used. Nothing calls it: SaveRecordSet exports the
            // same section through IsReadConfigValid (MainForm4.TagMaps.cs), whose full branch writes
            // every file ExportNamedFiles names.
            if (firstList.Count > 0 && secondList.Count > 0)
            {
                // Note the argument order: extraRows is passed last here, while it comes first in
                // this method's own parameters.
                exported = this.ExportAllFormats(path, rows, firstList, secondList, extraRows);
            }
            else
            {
                exported = this.ExportNamedFiles(path, rows);
            }
            return exported;
        }
        #endregion
    }
}
