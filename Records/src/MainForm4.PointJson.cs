/*
 * Turns per-device tag, note and delimited-row tables into sectioned JSON documents and returns
 * whether each export finished. Every export method follows the same path: split each entry at '$'
 * into a section name and a filter value, gather the device's rows, filter them, and keep one row
 * per group key. Each kept row becomes a JSON object filed under its section, either merged in or
 * added under a key built by `converter`. The finished root goes to `SaveJsonFile` along with a
 * flag saying whether anything was written. Any exception is shown and logged, and the method then
 * returns false. `MergeDistinctByName` stands apart: it collapses four account lists into one,
 * keeping one account per case-insensitive name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Data;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.IO;
using Renci.SshNet.Sftp;
using Org.BouncyCastle.Ocsp;
using System.Data.OleDb;
using System.IO.Ports;
using Org.BouncyCastle.Crypto.Digests;
using NPOI.SS.UserModel;
using Renci.SshNet.Security;
using System.Net.Sockets;
using App.Strings;

namespace Records
{
    public partial class MainForm4 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Builds one JSON object per section from tag records and writes the file. Each matching
        /// tag's object is merged into its section rather than added under its own key, so a
        /// section with several matches keeps one set of properties, and the later tag's values
        /// win.
        /// </summary>
        private bool BuildAndWriteEntries(string deviceKey, List<string> entries, Dictionary<string, List<TagItem>> tagsByDevice, Dictionary<string, List<Note>> notesByDevice, string outputPath)
        {
            // Becomes true only after `SaveJsonFile` returns; any exception before that point
            // leaves it false.
            bool success = false;
            // Passed to `SaveJsonFile`, so the save can tell a root with sections apart from an
            // empty one.
            bool hasData = false;
            // Declared outside the loops but replaced for every tag, so only the array built for
            // the current tag is ever stored.
            JArray addressArray = new JArray();

            try
            {
                JObject root = new JObject();

                // The entries are processed in order, so when two entries share a section name,
                // the later entry's values overwrite the earlier ones through the merge below.
                foreach (var entry in entries)
                {
                    //解析字串格式（EX: 區名$@DataName§ReadContent%DataType&ExtendedLength$Descriptive）
                    string[] parts = entry.Split(new[] { '$' });
                    string sectionName = parts[0]; // 區名
                    string identifier = parts[1]; //DataName§ReadContent%DataType&ExtendedLength

                    // A new filter for each entry, so the predicate below tests against this
                    // entry's identifier only.
                    IdentifierFilter filter = new IdentifierFilter();
                    filter.Identifier = identifier;

                    // The lookup is repeated for every entry with the same key, so every entry
                    // sees the same tag list; a device with no tags gives null here.
                    List<TagItem> tagList = tagsByDevice.TryGetValue(deviceKey, out var found) ? found : null;

                    // Starting from an empty sequence means a missing device gives zero candidates
                    // instead of a null reference, and the entry simply adds nothing.
                    IEnumerable<TagItem> candidates = Enumerable.Empty<TagItem>();
                    if (tagList != null) candidates = candidates.Concat(tagList);

                    // Keeps tags whose identifier passes the filter, groups them by scan key, and
                    // keeps one tag per group, so duplicate scan keys yield a single JSON object.
                    List<TagItem> matches = candidates
                        .Where(new Func<TagItem, bool>(filter.MatchesIdentifier))
                        .GroupBy(new Func<TagItem, Box<string>>(DelegateCache.Instance.SelectScanKey))
                        .Select(new Func<IGrouping<Box<string>, TagItem>, TagItem>(DelegateCache.Instance.FirstRecordOfGroup))
                        .ToList();

                    if (matches.Any())
                    {
                        foreach (var tag in matches)
                        {
                            // The address text from `BuildAddressList` is cut at every comma,
                            // including any comma inside a note's text, and each piece becomes one
                            // array element. A blank result still gives a one-element array.
                            string[] addresses = BuildAddressList(tag.Column12, notesByDevice).Split(new[] { ',' });
                            addressArray = new JArray(addresses);

                            // Both placeholder values come from the same table entry, so the two
                            // properties always start out identical.
                            string firstValue = StringTable.LookupString23();
                            string secondValue = StringTable.LookupString23();

                            JObject item = new JObject();
                            item.Add(StringTable.LookupString446(), tag.Column10);
                            item.Add(StringTable.LookupString447(), tag.Column11);
                            item.Add(StringTable.LookupString1312(), firstValue);
                            item.Add(StringTable.LookupString1313(), secondValue);
                            item.Add(StringTable.LookupString1171(), addressArray);

                            // If the section already exists, the new item is merged into it. With
                            // Replace handling, the address array of a later tag replaces the
                            // earlier array instead of being appended to it.
                            if (root.ContainsKey(sectionName))
                            {
                                hasData = true;
                                ((JObject)root[sectionName]).Merge(item, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                            }
                            else
                            {
                                hasData = true;
                                // The item object itself becomes the section value, so a section's
                                // first tag is stored directly without a nested key.
                                root.Add(new JProperty(sectionName, item));
                            }
                        }
                    }
                }

                // Called even when no entry matched; in that case `hasData` stays false and the
                // root is empty.
                SaveJsonFile(outputPath, root, hasData);
                success = true;
            }
            catch (Exception ex)
            {
                // The same handling is used for a bad entry format, a failed lookup and a failed
                // save. The user sees the message, it is logged, and the method returns false.
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message); //Log Record
            }

            return success;
        }

        /// <summary>
        /// Turns a comma-separated list of note numbers into a joined list of address strings taken
        /// from the notes table. Numbers with no matching note are skipped silently.
        /// </summary>
        private string BuildAddressList(string noteNumbers, Dictionary<string, List<Note>> notesByDevice)
        {
            // A null, empty or whitespace-only number list returns the table's default string
            // instead of splitting.
            if (string.IsNullOrWhiteSpace(noteNumbers))
            {
                return StringTable.LookupString23();
            }

            // The notes list is fetched under a fixed table key, not under a device key, so every
            // device reads the same notes. A missing key returns the default string.
            if (!notesByDevice.TryGetValue(StringTable.LookupString1179(), out var notes))
            {
                return StringTable.LookupString23();
            }

            // Splits on commas and converts each piece through `ParseInt2`; the piece's text is
            // not checked here before conversion.
            var numbers = noteNumbers
                .Split(new[] { ',' })
                .Select(new Func<string, int>(DelegateCache.Instance.ParseInt2))
                .ToArray();

            var results = new List<string>();

            foreach (int number in numbers)
            {
                // A fresh lookup object for each number, so `MatchesNumber` compares notes against
                // this number only.
                AddressLookup lookup = new AddressLookup();
                lookup.ExpectedNumber = number;

                // Only the first note that matches is used; later notes with the same number are
                // ignored.
                var note = notes.FirstOrDefault(new Func<Note, bool>(lookup.MatchesNumber));

                if (note != null)
                {
                    // A case-insensitive match against one table string decides the format.
                    // Matching notes are wrapped between a prefix and a suffix, and all others get
                    // a different suffix only.
                    if (note.Column03.Equals(StringTable.LookupString1172(), StringComparison.OrdinalIgnoreCase))
                    {
                        results.Add(StringTable.LookupString1392() + note.Column03 + StringTable.LookupString213());
                    }
                    else
                    {
                        results.Add(note.Column03 + StringTable.LookupString1393());
                    }
                }
            }

            // The parts are joined with a table separator. The caller in `BuildAndWriteEntries`
            // splits the result on commas, so those two must agree for each address to become its
            // own array element.
            return string.Join(StringTable.LookupString95(), results);
        }

        /// <summary>
        /// Exports rows chosen by function mode. Each section holds one property per row, named by
        /// the combined function/type/address key, whose object carries a single boolean.
        /// </summary>
        private bool ExportFunctionCodes(
            string deviceKey,
            List<string> entries,
            Dictionary<string, List<DelimitedRow>> rowsByDevice,
            string outputPath)
        {
            bool success = false;
            bool hasData = false;

            try
            {
                //建立要回傳的 Json ，內容依照流程判斷塞入需要轉換資訊
                JObject root = new JObject();
                // Every entry is split into a section name and a mode, and the mode is stored on a
                // new filter so the predicate tests this entry only.
                foreach (var entry in entries)
                {
                    FunctionFilter filter = new FunctionFilter();
                    string[] parts = entry.Split(new[] { '$' });
                    string sectionName = parts[0]; //區名
                    filter.Mode = parts[1];

                    // A device with no rows gives null here and, through the empty-sequence start
                    // below, zero candidates.
                    List<DelimitedRow> rowList = rowsByDevice.TryGetValue(deviceKey, out var found) ? found : null;

                    IEnumerable<DelimitedRow> candidates = Enumerable.Empty<DelimitedRow>();
                    if (rowList != null) candidates = candidates.Concat(rowList);

                    // Filters by mode, groups by a four-part row key, and keeps one row from each
                    // group, so rows that share all four key parts produce one property.
                    List<DelimitedRow> matches = candidates
                        .Where(new Func<DelimitedRow, bool>(filter.MatchesMode))
                        .GroupBy(new Func<DelimitedRow, Quadruple<string, string, string, string>>(DelegateCache.Instance.SelectRowKeyE))
                        .Select(new Func<IGrouping<Quadruple<string, string, string, string>, DelimitedRow>, DelimitedRow>(DelegateCache.Instance.SelectGroupKeyAlt))
                        .ToList();


                    if (matches.Any())
                    {
                        foreach (var row in matches)
                        {
                            //[1]Function
                            // 確認功能碼，看是哪個 int or word or bit Read/Write
                            string functionWord = converter.FunctionToWord(row.Column06);
                            //[2]Address
                            int address = int.Parse(row.Column08.ToString());
                            NormalizeEmptyValue(row.Column10);
                            // This combined key names the property within the section.
                            // `JObject.Add` throws when a property name already exists, so two
                            // kept rows that map to the same key make the whole export fail and
                            // return false.
                            string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, row.Column05, address);
                            //[3]Boolean
                            bool flag = converter.TextToBollinger(row.Column11.ToLower());

                            JObject item = new JObject();
                            item.Add(StringTable.LookupString1135(), flag);

                            //if 目前區域名稱已經存在，已往物件繼續添加Json資料
                            //else ，為新的區域，將新的子眾內容封裝到新的區域名陣列
                            if (root.ContainsKey(sectionName))
                            {
                                hasData = true;
                                ((JObject)root[sectionName]).Add(new JProperty(key, item));
                            }
                            else
                            {
                                hasData = true;
                                root.Add(new JProperty(sectionName, new JObject(new JProperty(key, item))));
                            }
                        }
                    }
                }

                // Called even when nothing matched; `hasData` then stays false.
                SaveJsonFile(outputPath, root, hasData);
                success = true;

            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);//Log Record
            }

            return success;
        }

        /// <summary>
        /// Exports write blocks. Candidate rows come from two tables for the same device, and every
        /// row gets the same three fixed values under its combined key.
        /// </summary>
        private bool ExportWriteBlocks(
            string deviceKey,
            List<string> entries,
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>> rowsByDevice,
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>> extraRowsByDevice,
            string outputPath)
        {
            bool success = false;
            bool hasData = false;

            try
            {
                //建立要回傳的 Json ，內容依照流程判斷塞入需要轉換資訊
                JObject root = new JObject();

                // These three values are set once, outside every loop, so every item in the file
                // carries the same values.
                string firstValue = StringTable.LookupString23();
                string secondValue = StringTable.LookupString1394();
                bool flagValue = false;

                foreach (var entry in entries)
                {
                    CodeFilter2 filter = new CodeFilter2();
                    string[] parts = entry.Split(new[] { '$' });
                    string sectionName = parts[0]; //區名
                    filter.Section = parts[1];

                    // Rows from the main table come first and rows from the extra table follow, so
                    // grouping sees them in that order. Either table may lack the device.
                    System.Collections.Generic.List<DelimitedRow> rowList = rowsByDevice.TryGetValue(deviceKey, out var found) ? found : null;
                    System.Collections.Generic.List<DelimitedRow> extraList = extraRowsByDevice.TryGetValue(deviceKey, out var extraFound) ? extraFound : null;

                    IEnumerable<DelimitedRow> candidates = Enumerable.Empty<DelimitedRow>();
                    if (rowList != null) candidates = candidates.Concat(rowList);
                    if (extraList != null) candidates = candidates.Concat(extraList);

                    // Filters by section value, groups by a four-part key, and reduces each group
                    // to one row through `CountGroupItems2`, whose result is used as the row.
                    List<DelimitedRow> matches = candidates
                        .Where(new Func<DelimitedRow, bool>(filter.MatchesSection))
                        .GroupBy(new Func<DelimitedRow, Quadruple<string, string, string, string>>(DelegateCache.Instance.SelectRowKeyF))
                        .Select(new Func<IGrouping<Quadruple<string, string, string, string>, DelimitedRow>, DelimitedRow>(DelegateCache.Instance.CountGroupItems2))
                        .ToList();

                    if (matches.Any())
                    {
                        foreach (var row in matches)
                        {
                            //[1]Function
                            // 確認功能碼，看是哪個 int or word or bit Read/Write
                            string functionWord = converter.FunctionToWord(row.Column06);
                            // The row's values are still converted and parsed, so bad text in
                            // `Column06`, `Column08` or `Column09` makes the export fail even
                            // though none of them go into the item.
                            int functionNumber = converter.FunctionToNumber(row.Column06);
                            //[2]Address
                            int address = int.Parse(row.Column08.ToString());
                            bool flag = converter.TextToBollinger(row.Column09.ToLower());
                            NormalizeEmptyValue(row.Column10);

                            // A repeated key within one section makes `JObject.Add` throw, and the
                            // export returns false.
                            string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, row.Column05, address);

                            JObject item = new JObject();
                            item.Add(StringTable.LookupString1395(), firstValue);
                            item.Add(StringTable.LookupString1396(), secondValue);
                            item.Add(StringTable.LookupString1397(), flagValue);

                            //if 目前區域名稱已經存在，已往物件繼續添加Json資料
                            //else ，為新的區域，將新的子眾內容封裝到新的區域名陣列
                            if (root.ContainsKey(sectionName))
                            {
                                hasData = true;
                                ((JObject)root[sectionName]).Add(new JProperty(key, item));
                            }
                            else
                            {
                                hasData = true;
                                root.Add(new JProperty(sectionName, new JObject(new JProperty(key, item))));
                            }
                        }
                    }
                }

                // The file is saved once, after all entries; a failure part way through writes
                // nothing.
                SaveJsonFile(outputPath, root, hasData);
                success = true;

            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);//Log Record
            }

            return success;
        }

        /// <summary>
        /// Exports one address range per row. The range text joins a device-specific prefix, a
        /// numeric function code, a table separator and the address plus one.
        /// </summary>
        private bool ExportIndexedRanges(
           string deviceKey,
           List<string> entries,
           System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>> rowsByDevice,
           System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>> extraRowsByDevice,
           string outputPath)
        {
            bool success = false;
            bool hasData = false;

            try
            {
                //建立要回傳的 Json ，內容依照流程判斷塞入需要轉換資訊
                JObject root = new JObject();

                foreach (var entry in entries)
                {
                    // Each entry gets its own filter holding that entry's path text.
                    PathFilter filter = new PathFilter();
                    string[] parts = entry.Split(new[] { '$' });
                    string sectionName = parts[0]; //區名
                    filter.Path = parts[1];

                    System.Collections.Generic.List<DelimitedRow> rowList = rowsByDevice.TryGetValue(deviceKey, out var found) ? found : null;
                    System.Collections.Generic.List<DelimitedRow> extraList = extraRowsByDevice.TryGetValue(deviceKey, out var extraFound) ? extraFound : null;

                    IEnumerable<DelimitedRow> candidates = Enumerable.Empty<DelimitedRow>();
                    if (rowList != null) candidates = candidates.Concat(rowList);
                    if (extraList != null) candidates = candidates.Concat(extraList);

                    // Filters by path, groups by a four-part key, and keeps one row from each
                    // group.
                    List<DelimitedRow> matches = candidates
                        .Where(new Func<DelimitedRow, bool>(filter.MatchesPath))
                        .GroupBy(new Func<DelimitedRow, Quadruple<string, string, string, string>>(DelegateCache.Instance.SelectRowKeyG))
                        .Select(new Func<IGrouping<Quadruple<string, string, string, string>, DelimitedRow>, DelimitedRow>(DelegateCache.Instance.FirstRowOfGroup))
                        .ToList();

                    if (matches.Any())
                    {
                        // Reset for each entry but never changed, so every item stores the same
                        // false value.
                        bool flagValue = false;
                        foreach (var row in matches)
                        {
                            //[1]Function
                            // 確認功能碼，看是哪個 int or word or bit Read/Write
                            string functionWord = converter.FunctionToWord(row.Column06);

                            //[2]Address
                            int address = int.Parse(row.Column08.ToString());
                            bool flag = converter.TextToBollinger(row.Column09.ToLower());
                            // The row's text is still normalized and parsed, so bad values there
                            // make the whole export fail.
                            string note = NormalizeEmptyValue(row.Column10);

                            string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, row.Column05, address);
                            // The code is derived from the function word, not from the raw
                            // `Column06` text.
                            int functionCode = MapFunctionToCode(functionWord);
                            // The range ends one past the row's address. For example, address 99
                            // gives 100 after the separator, so the text reads prefix, function
                            // code, separator, 100.
                            int nextAddress = address + 1;
                            // `ResolveDataSuffix` is called once per row with the same device key,
                            // so every range in the file starts with the same prefix.
                            string range = ResolveDataSuffix(deviceKey) + functionCode.ToString() + StringTable.LookupString371() + nextAddress.ToString();

                            //Json PLC 條碼，封裝一個Key的物件
                            JObject item = new JObject();
                            item.Add(StringTable.LookupString1398(), range);
                            item.Add(StringTable.LookupString1399(), flagValue);

                            //if 目前區域名稱已經存在，已往物件繼續添加Json資料
                            //else ，為新的區域，將新的子眾內容封裝到新的區域名陣列
                            if (root.ContainsKey(sectionName))
                            {
                                hasData = true;
                                ((JObject)root[sectionName]).Add(new JProperty(key, item));
                            }
                            else
                            {
                                hasData = true;
                                root.Add(new JProperty(sectionName, new JObject(new JProperty(key, item))));
                            }
                        }
                    }
                }

                // As in the other exports, the save happens once, and only if no row threw.
                SaveJsonFile(outputPath, root, hasData);
                success = true;

            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);//Log Record
            }

            return success;
        }


        /// <summary>
        /// Exports detailed point records with raw and scaled limits. When scaling is off, the
        /// limits keep table defaults; when it is on, they are parsed from `Column13` and
        /// `Column14`.
        /// </summary>
        private bool ExportDetailedPoints(
         string deviceKey,
         List<string> entries,
         System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>> rowsByDevice,
         System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>> extraRowsByDevice,
         string outputPath)
        {
            bool success = false;
            bool hasData = false;

            try
            {
                //建立要回傳的 Json ，內容依照流程判斷塞入需要轉換資訊
                JObject root = new JObject();


                foreach (var entry in entries)
                {
                    // The entry's reference text goes on a fresh filter, and
                    // `IsNonDefaultReference` decides which rows pass.
                    PointFilter filter = new PointFilter();
                    string[] parts = entry.Split(new[] { '$' });
                    string sectionName = parts[0]; //區名
                    filter.Reference = parts[1];

                    System.Collections.Generic.List<DelimitedRow> rowList = rowsByDevice.TryGetValue(deviceKey, out var found) ? found : null;
                    System.Collections.Generic.List<DelimitedRow> extraList = extraRowsByDevice.TryGetValue(deviceKey, out var extraFound) ? extraFound : null;

                    IEnumerable<DelimitedRow> candidates = Enumerable.Empty<DelimitedRow>();
                    if (rowList != null) candidates = candidates.Concat(rowList);
                    if (extraList != null) candidates = candidates.Concat(extraList);

                    // Groups by a five-part key and reduces each group to one row.
                    List<DelimitedRow> matches = candidates
                        .Where(new Func<DelimitedRow, bool>(filter.IsNonDefaultReference))
                        .GroupBy(new Func<DelimitedRow, Quintuple<string, string, string, string, string>>(DelegateCache.Instance.SelectRowKeyH))
                        .Select(new Func<IGrouping<Quintuple<string, string, string, string, string>, DelimitedRow>, DelimitedRow>(DelegateCache.Instance.CountGroupItems2))
                        .ToList();

                    if (matches.Any())
                    {
                        foreach (var row in matches)
                        {
                            //[1]Function
                            // 確認功能碼，看是哪個 int or word or bit Read/Write
                            string functionWord = converter.FunctionToWord(row.Column06);
                            // Called only for its conversion; a `Column06` it rejects still stops
                            // the export here.
                            converter.FunctionToNumber(row.Column06);
                            //[2]Address
                            string prefixedName = StringTable.LookupString1294() + row.Column04;
                            int address = int.Parse(row.Column08.ToString());
                            bool flag = converter.TextToBollinger(row.Column09.ToLower());
                            NormalizeEmptyValue(row.Column10);
                            string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, row.Column05, address);
                            //[3]Boolean

                            bool scaled = converter.TextToBollinger(row.Column12.ToLower());

                            string rawRange = row.Column13;//DB101~105 V100~110
                            string scaledRange = row.Column14;//DB101~105 V100~110
                            // All four limits start at table defaults, and they stay that way
                            // whenever scaling is off.
                            string rawLow = StringTable.LookupString1176();
                            string rawHigh = StringTable.LookupString1324();
                            string scaledLow = StringTable.LookupString1325();
                            string scaledHigh = StringTable.LookupString1326();
                            if (scaled != false)
                            {
                                // With scaling on, raw "100~200" gives low 100 and high 200.
                                // Pieces after the second '~' are ignored, so "1~2~3" gives 1 and
                                // 2.
                                string[] rawParts = rawRange.Split(new[] { '~' });
                                if (rawParts.Length > 1)
                                {
                                    rawLow = rawParts[0];
                                    rawHigh = rawParts[1];
                                }
                                else
                                {
                                    // A raw range with no '~' is taken as the high limit, and the
                                    // low limit stays at the default. For example, "500" gives
                                    // high 500.
                                    rawLow = StringTable.LookupString1176();
                                    rawHigh = rawParts[0];
                                }

                                // The scaled range is read the same way when it contains '~'. A
                                // null `Column14` would throw at the split.
                                string[] scaledParts = scaledRange.Split(new[] { '~' });
                                if (scaledParts.Length > 1)
                                {
                                    scaledLow = scaledParts[0];
                                    scaledHigh = scaledParts[1];
                                }
                                else
                                {
                                    // A single scaled number is parsed as an integer, so
                                    // non-numeric text throws and fails the export. Values under
                                    // 20 become the low limit and larger ones the high limit: "4"
                                    // sets low 4, and "100" sets high 100.
                                    if (int.Parse(scaledParts[0]) < 20)
                                    {
                                        scaledLow = scaledParts[0];
                                        // The table value chosen here is the same one used as the
                                        // initial high default.
                                        scaledHigh = StringTable.LookupString1326();
                                    }
                                    else
                                    {
                                        scaledLow = StringTable.LookupString1325();
                                        scaledHigh = scaledParts[0];
                                    }
                                }


                            }

                            //Json PLC 條碼，封裝一個Key的物件
                            JObject item = new JObject();
                            // The item stores the parsed address as a number, while the function
                            // word and data type only shape the property key.
                            item.Add(StringTable.LookupString516(), address);
                            item.Add(StringTable.LookupString452(), row.Column04);
                            item.Add(StringTable.LookupString1156(), rawLow);
                            item.Add(StringTable.LookupString1157(), rawHigh);
                            item.Add(StringTable.LookupString1195(), prefixedName);
                            item.Add(StringTable.LookupString1159(), scaledLow);
                            item.Add(StringTable.LookupString1160(), scaledHigh);
                            item.Add(StringTable.LookupString1161(), row.Column15);
                            // The scaling flag is written alongside the limits, so a reader can
                            // tell parsed limits from defaults.
                            item.Add(StringTable.LookupString1155(), scaled);
                            item.Add(StringTable.LookupString518(), row.Column16);
                            item.Add(StringTable.LookupString513(), row.Column05);

                            //if 目前區域名稱已經存在，已往物件繼續添加Json資料
                            //else ，為新的區域，將新的子眾內容封裝到新的區域名陣列
                            if (root.ContainsKey(sectionName))
                            {
                                hasData = true;
                                ((JObject)root[sectionName]).Add(new JProperty(key, item));
                            }
                            else
                            {
                                hasData = true;
                                root.Add(new JProperty(sectionName, new JObject(new JProperty(key, item))));
                            }
                        }
                    }
                }

                // The root is saved once after all entries, with `hasData` showing whether any
                // section was written.
                SaveJsonFile(outputPath, root, hasData);
                success = true;
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);//Log Record
            }

            return success;
        }



        /// <summary>
        /// Exports mapped points. Each item carries a combined address built from the function
        /// number and the base address, plus the row's own address, name, flag and note.
        /// </summary>
        private bool ExportMappedPoints(
         string deviceKey,
         List<string> entries,
         System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>> rowsByDevice,
         System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>> extraRowsByDevice,
         string outputPath)
        {
            bool success = false;
            bool hasData = false;

            try
            {
                //建立要回傳的 Json ，內容依照流程判斷塞入需要轉換資訊
                JObject root = new JObject();

                foreach (var entry in entries)
                {
                    // Each entry's source text goes on a fresh filter for `MatchesSource`.
                    DetailFilter filter = new DetailFilter();
                    string[] parts = entry.Split(new[] { '$' });
                    string sectionName = parts[0]; //區名
                    filter.Source = parts[1];

                    System.Collections.Generic.List<DelimitedRow> rowList = rowsByDevice.TryGetValue(deviceKey, out var found) ? found : null;
                    System.Collections.Generic.List<DelimitedRow> extraList = extraRowsByDevice.TryGetValue(deviceKey, out var extraFound) ? extraFound : null;

                    IEnumerable<DelimitedRow> candidates = Enumerable.Empty<DelimitedRow>();
                    if (rowList != null) candidates = candidates.Concat(rowList);
                    if (extraList != null) candidates = candidates.Concat(extraList);

                    // Groups by a five-part key and keeps one row from each group.
                    List<DelimitedRow> matches = candidates
                        .Where(new Func<DelimitedRow, bool>(filter.MatchesSource))
                        .GroupBy(new Func<DelimitedRow, Quintuple<string, string, string, string, string>>(DelegateCache.Instance.SelectRowKeyI))
                        .Select(new Func<IGrouping<Quintuple<string, string, string, string, string>, DelimitedRow>, DelimitedRow>(DelegateCache.Instance.FirstRowOfGroup))
                        .ToList();

                    if (matches.Any())
                    {
                        foreach (var row in matches)
                        {
                            //[1]Function
                            // 確認功能碼，看是哪個 int or word or bit Read/Write
                            string functionWord = converter.FunctionToWord(row.Column06);
                            int functionNumber = converter.FunctionToNumber(row.Column06);
                            //[2]Address
                            int baseAddress = int.Parse(row.Column07.ToString());
                            // The function number, a table separator and the base address are
                            // joined as text and parsed again. For example, function number 3 and
                            // base 100 give "3", the separator, then "100". The parse throws if
                            // the joined text is not a valid Int32, and the export then fails.
                            int combinedAddress = int.Parse(functionNumber.ToString() + StringTable.LookupString1400() + baseAddress.ToString());
                            int address = int.Parse(row.Column08.ToString());
                            bool flag = converter.TextToBollinger(row.Column09.ToLower());
                            // The normalized note is what goes into the item, unlike the exports
                            // above that call this only for its checks.
                            string note = NormalizeEmptyValue(row.Column10);
                            string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, row.Column05, address);

                            JObject item = new JObject();
                            item.Add(StringTable.LookupString1134(), combinedAddress);
                            item.Add(StringTable.LookupString516(), address);
                            item.Add(StringTable.LookupString452(), row.Column04);
                            item.Add(StringTable.LookupString517(), flag);
                            item.Add(StringTable.LookupString518(), note);

                            //if 目前區域名稱已經存在，已往物件繼續添加Json資料
                            //else ，為新的區域，將新的子眾內容封裝到新的區域名陣列
                            if (root.ContainsKey(sectionName))
                            {
                                hasData = true;
                                ((JObject)root[sectionName]).Add(new JProperty(key, item));
                            }
                            else
                            {
                                hasData = true;
                                root.Add(new JProperty(sectionName, new JObject(new JProperty(key, item))));
                            }
                        }
                    }
                }

                // Saved once; a row that throws earlier leaves no file written by this call.
                SaveJsonFile(outputPath, root, hasData);
                success = true;
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);//Log Record
            }

            return success;
        }

        /// <summary>
        /// Merges four account lists into one with one account per distinct text. Concat throws if
        /// any list is null.
        /// </summary>
        public static List<Account> MergeDistinctByName(
            List<Account> firstList, List<Account> secondList, List<Account> thirdList, List<Account> fourthList)
        {
            // Accounts whose text is blank after trimming are dropped. The rest are grouped with
            // `OrdinalIgnoreCase`, so "Bob" and "bob" fall into one group. Groups come out in
            // order of first appearance, first list first, and one account represents each group.
            return
                firstList
                .Concat(secondList)
                .Concat(thirdList)
                .Concat(fourthList)
                .Where(new Func<Account, bool>(DelegateCache.Instance.HasTrimmedText))
                .GroupBy(new Func<Account, string>(DelegateCache.Instance.SelectTrimmedRecordText), StringComparer.OrdinalIgnoreCase)
                .Select(new Func<IGrouping<string, Account>, Account>(DelegateCache.Instance.CountGroupItems))
                .ToList();
        }
    }
}
