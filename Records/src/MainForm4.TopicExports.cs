/*
 * Turns '$'-separated configuration rows into JSON and XML export files and builds the publish and
 * subscribe topic strings those files contain. The JSON writers split each row, build a key
 * through the shared converter and group the entries under the row's first field in a JObject.
 * They write indented JSON only after every row has been processed. Any exception, such as a short
 * row or an unparsable number, is shown, logged and returned as false. BuildTopicTuple takes
 * topics and a prefix either from row columns or from the converter, depending on the gateway
 * value, the row length and the call type. The XML writers walk the IDs from
 * CollectDistinctSortedIds and either pass a header flag through AppendMappedElements for three
 * protocol lists, or group rows by topic pair through AppendGroupedItems and AppendItemElements.
 */
using App.Strings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace Records
{
    public partial class MainForm4 : Form
    {
        /// <summary>
        /// ファイル書き込み
        /// </summary>
        private bool ExportDeviceJson(string filePath, string gatewayId, List<string> lines)
        {
            bool result = false;
            // The try covers parsing as well as writing. A row with too few fields throws
            // IndexOutOfRangeException, and a non-numeric field throws FormatException in
            // int.Parse. Either one leaves the file unwritten, because File.WriteAllText runs only
            // after the loop finishes.
            try
            {
                // JSONオブジェクト作成
                string previousAddress = StringTable.LookupString23();
                JObject root = new JObject();
                foreach (var item in lines)
                {
                    // Each row needs at least 13 fields here, because indices 0 to 12 are read
                    // directly. BuildTopicTuple also reads further columns when the row is long
                    // enough, for example indices 13 to 15 when the row has more than 15 fields.
                    var fields = item.Split('$');
                    string groupKey = fields[0];
                    string ioAddress = fields[1];
                    string startCh = fields[2];
                    string dataType = fields[3];
                    string function = fields[4];
                    // The word form drives both the JSON key and the topic builder. The raw
                    // function text is still passed on separately as the last argument of
                    // BuildTopicTuple.
                    string functionWord = converter.FunctionToWord(function);
                    if (ioAddress != previousAddress)
                    {
                        previousAddress = ioAddress;
                    }
                    int address = int.Parse(fields[6]);
                    // The key is unique only within one group. A second row with the same group,
                    // function word, data type and address makes JObject.Add throw
                    // ArgumentException for the duplicate property name, and the whole export then
                    // returns false.
                    string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, address);
                    // The arguments do not line up with the parameter names: dataType goes into
                    // ArrangementOrder, groupKey into TopicID and the raw function into
                    // wordDataType. The type passed is mI(), so the mL() branches inside
                    // BuildTopicTuple are not taken from here.
                    var topics = BuildTopicTuple(StringTable.mI(), fields, gatewayId, functionWord, ioAddress, startCh, dataType, groupKey, function);
                    string publishTopic = topics.Item1;
                    string subscribeTopic = topics.Item2;
                    string prefix = topics.Item3;
                    // Fields 9 and 10 must be plain integers. Fields 11 and 12 are lower-cased
                    // before conversion, so the converter only ever sees lower-case flag text.
                    int firstSetting = int.Parse(fields[9]);
                    int secondSetting = int.Parse(fields[10]);
                    bool settingFlag = converter.TextToBollinger(fields[11].ToLower());
                    bool scaleFlag = converter.TextToBollinger(fields[12].ToLower());
                    // Property names come from StringTable. Subscribe is added before publish even
                    // though the tuple returns publish first.
                    JObject entry = new JObject();
                    entry.Add(StringTable.FP(), subscribeTopic);
                    entry.Add(StringTable.Fo(), publishTopic);
                    entry.Add(StringTable.Fm(), firstSetting);
                    entry.Add(StringTable.FN(), secondSetting);
                    entry.Add(StringTable.Fn(), settingFlag);
                    entry.Add(StringTable.LM(), scaleFlag);
                    entry.Add(StringTable.eD(), prefix);
                    // The first row of a group creates the nested object, and later rows add to
                    // it. For example, two rows starting "A$" give {"A": {key1: {...}, key2:
                    // {...}}}, in the order the rows arrive, because JObject keeps insertion
                    // order.
                    if (root.ContainsKey(groupKey))
                    {
                        ((JObject)root[groupKey]).Add(new JProperty(key, entry));
                    }
                    else
                    {
                        root.Add(new JProperty(groupKey, new JObject(new JProperty(key, entry))));
                    }
                }
                // Serialization happens once, after all rows are added. An empty lines list
                // therefore still writes a file containing an empty object.
                string json = JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(filePath, json);
                result = true;
            }
            catch (Exception ex)
            {
                // The error text is shown to the user and logged. The caller only sees false and
                // gets no exception.
                result = false;
                // エラーログ出力
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// PUBLISH,SUBSCRIBEトピック文字列を形成する
        /// </summary>
        /// <param name="type">送信・受信タイプ</param>
        /// <param name="dataArray">受信ファイルデータ</param>
        /// <param name="gatewayID">ゲートウェイID</param>
        /// <param name="FunctionCode">機能コード</param>
        /// <param name="IOAddress">IOアドレス</param>
        /// <param name="StartCH">開始CH</param>
        /// <param name="ArrangementOrder">並び順</param>
        /// <param name="TopicID">トピックID</param>
        /// <param name="wordDataType">データ型</param>
        /// <returns>PUBLISH,SUBSCRIBEトピック文字列</returns>
        private ValueTuple<string, string, string> BuildTopicTuple(string type, string[] dataArray, string gatewayID, string FunctionCode, string IOAddress, string StartCH, string ArrangementOrder, string TopicID, string wordDataType)
        {
            // All three results start at the same default string. The subscribe topic keeps that
            // default unless FunctionCode equals nm() or MW(), so callers must accept a default
            // subscribe value for other function codes.
            string publishTopic = StringTable.LookupString23();
            string subscribeTopic = StringTable.LookupString23();
            string prefix = StringTable.LookupString23();
            // Ek() is the same value ExportXmlDocument passes for its OPC_UA list. That gateway
            // uses columns 13 to 15, while every other gateway uses columns 18 to 22.
            if (gatewayID == StringTable.Ek())
            {
                // More than 15 fields means column 15 exists. In that case column 13 supplies the
                // prefix, column 15 the subscribe topic and column 14 the publish topic, each
                // passed through the Build helpers together with the prefix.
                if (dataArray.Length > 15)
                {
                    prefix = dataArray[13];
                    if (FunctionCode == StringTable.nm() || FunctionCode == StringTable.MW())
                    {
                        subscribeTopic = BuildSubscribeTopic(StringTable.mI(), gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType, prefix, dataArray[15]);
                    }
                    publishTopic = BuildPublishTopic(StringTable.mI(), gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType, prefix, dataArray[14]);
                }
                else
                {
                    // Shorter rows carry no topic columns. The prefix is looked up for the
                    // gateway, and the converter composes the rest, which is prepended with the
                    // prefix.
                    prefix = ResolveTopicPrefix(gatewayID);
                    if (FunctionCode == StringTable.nm() || FunctionCode == StringTable.MW())
                    {
                        subscribeTopic = prefix + converter.Mqtt_SubscribeTopicTextCombination(gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType);
                    }
                    publishTopic = prefix + converter.Mqtt_PublishTopicTextCombination(gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType);
                }
            }
            else
            {
                // With 23 or more fields, column 18 is the prefix. An mL() call reads subscribe
                // from 21 and publish from 22, while any other type reads subscribe from 20 and
                // publish from 19. For example, for a 23-field row with type mI(), publish comes
                // from dataArray[19].
                if (dataArray.Length > 22)
                {
                    prefix = dataArray[18];
                    if (type == StringTable.mL())
                    {
                        if (FunctionCode == StringTable.nm() || FunctionCode == StringTable.MW())
                        {
                            subscribeTopic = BuildSubscribeTopic(StringTable.mI(), gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType, prefix, dataArray[21]);
                        }
                        publishTopic = BuildPublishTopic(StringTable.mI(), gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType, prefix, dataArray[22]);
                    }
                    else
                    {
                        if (FunctionCode == StringTable.nm() || FunctionCode == StringTable.MW())
                        {
                            subscribeTopic = BuildSubscribeTopic(StringTable.mI(), gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType, prefix, dataArray[20]);
                        }
                        publishTopic = BuildPublishTopic(StringTable.mI(), gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType, prefix, dataArray[19]);
                    }
                }
                else
                {
                    // Rows of 21 or 22 fields have columns 18 to 20 but not 21 or 22. An mL() call
                    // therefore discards column 18 and falls back to the looked-up prefix and
                    // converter-built topics, while other types still read columns 19 and 20.
                    if (dataArray.Length > 20)
                    {
                        prefix = dataArray[18];
                        if (type == StringTable.mL())
                        {
                            prefix = ResolveTopicPrefix(gatewayID);
                            if (FunctionCode == StringTable.nm() || FunctionCode == StringTable.MW())
                            {
                                subscribeTopic = prefix + converter.Mqtt_SubscribeTopicTextCombination(gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType);
                            }
                            publishTopic = prefix + converter.Mqtt_PublishTopicTextCombination(gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType);
                        }
                        else
                        {
                            if (FunctionCode == StringTable.nm() || FunctionCode == StringTable.MW())
                            {
                                subscribeTopic = BuildSubscribeTopic(StringTable.mI(), gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType, prefix, dataArray[20]);
                            }
                            publishTopic = BuildPublishTopic(StringTable.mI(), gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType, prefix, dataArray[19]);
                        }
                    }
                    else
                    {
                        // With 20 fields or fewer, column 20 cannot exist, so both topics are
                        // composed by the converter behind the looked-up prefix.
                        prefix = ResolveTopicPrefix(gatewayID);
                        if (FunctionCode == StringTable.nm() || FunctionCode == StringTable.MW())
                        {
                            subscribeTopic = prefix + converter.Mqtt_SubscribeTopicTextCombination(gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType);
                        }
                        publishTopic = prefix + converter.Mqtt_PublishTopicTextCombination(gatewayID, IOAddress, StartCH, ArrangementOrder, TopicID, wordDataType);
                    }
                }
            }
            // Order is publish, subscribe, prefix. Callers read Item1 as the publish topic and
            // Item2 as the subscribe topic.
            return new ValueTuple<string, string, string>(publishTopic, subscribeTopic, prefix);
        }

        /// <summary>
        /// ファイル書き込み
        /// </summary>
        private bool ExportSubscriptionJson(string filePath, List<string> lines)
        {
            bool result = false;
            try
            {
                // JSONオブジェクト作成
                string previousAddress = StringTable.LookupString23();
                JObject root = new JObject();
                foreach (var item in lines)
                {
                    // Rows need at least 9 fields, indices 0 to 8. A shorter row throws, and
                    // nothing is written for any row.
                    var fields = item.Split('$');
                    string groupKey = fields[0];
                    string ioAddress = fields[1];
                    if (ioAddress != previousAddress)
                    {
                        previousAddress = ioAddress;
                    }
                    string startCh = fields[2];
                    string dataType = fields[3];
                    string function = fields[4];
                    string functionWord = converter.FunctionToWord(function);
                    int functionNumber = converter.FunctionToNumber(function);
                    string channel = fields[5];
                    // The function number, NY() and the channel text are concatenated and parsed
                    // as one int. If the result is not numeric, int.Parse throws FormatException.
                    // If it exceeds Int32 it throws OverflowException. Either way the export
                    // returns false.
                    int combinedAddress = int.Parse(functionNumber.ToString() + StringTable.NY() + channel);
                    int address = int.Parse(fields[6]);
                    // The flag text is lower-cased before conversion, as in the device export.
                    bool settingFlag = converter.TextToBollinger(fields[7].ToLower());
                    // A note equal to OB() is written as the default string. Any other text is
                    // written unchanged.
                    string note = NormalizeEmptyValue(fields[8]);
                    // The key uses the same combination as ExportDeviceJson. A repeated key within
                    // one group therefore makes JObject.Add throw and fails the export.
                    string key = converter.FunctionCodeDataTypeAddressCombination(functionWord, dataType, address);
                    JObject entry = new JObject();
                    entry.Add(StringTable.kV(), combinedAddress);
                    entry.Add(StringTable.eY(), address);
                    entry.Add(StringTable.ES(), startCh);
                    entry.Add(StringTable.ey(), settingFlag);
                    entry.Add(StringTable.eZ(), note);
                    // Entries are grouped by the first field exactly as in the device export,
                    // keeping row order within each group.
                    if (root.ContainsKey(groupKey))
                    {
                        ((JObject)root[groupKey]).Add(new JProperty(key, entry));
                    }
                    else
                    {
                        root.Add(new JProperty(groupKey, new JObject(new JProperty(key, entry))));
                    }
                }
                string json = JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.Indented);
                // The whole file is replaced in one write after every row has been built.
                File.WriteAllText(filePath, json);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                // エラーログ出力
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return result;
        }

        private bool IsSameTopic(string id, string otherId, string address, string otherAddress, int port, int otherPort, string name, string otherName)
        {
            // Returns true only when all four pairs match. String comparison with == is ordinal
            // and case-sensitive, so "GW1" and "gw1" count as different.
            bool result = false;
            //同じゲートウェイID;IP Address;ポート
            if (id == otherId && port == otherPort && address == otherAddress && name == otherName)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 指定文字列で指定行リスト抽出
        /// </summary>
        private List<string> FilterRowsContaining(List<string> lines, string keyword)
        {
            // A row matches when the keyword appears anywhere in its text, not in a particular '$'
            // field. For example, keyword "1" also matches a row containing "10". An empty keyword
            // matches every row, and row order is preserved.
            List<string> matches = new List<string>();
            foreach (var item in lines)
            {
                // IndexOf(string) uses culture-sensitive comparison under the current culture.
                if (item.IndexOf(keyword) >= 0)
                {
                    matches.Add(item);
                }
            }
            return matches;
        }

        private bool ExportTopicConfigJson(string filePath, List<string> lines)
        {
            // Nothing calls it: J12 writes the brokers file (LN() at the package root, which J8
            // reads) through PublishScanResults (MainForm4.Writers.cs) in ValidateAllExports, with
            // the "name$host$port$id" lines AppendGroupElement reads. The "host$port$id" lines made
            // here serve LookupRowValue, which only the uncalled XML writers below reach.
            bool result = false;
            try
            {
                // JSONオブジェクト作成
                JObject root = new JObject();
                foreach (var item in lines)
                {
                    var fields = item.Split('$');
                    // Rows whose second field is LO() or whose first field is LQ() produce neither
                    // a JSON entry nor a bitwiseLines entry.
                    if (fields[1] != StringTable.LO() && fields[0] != StringTable.LQ())
                    {
                        string groupKey = fields[0];
                        string name = fields[1];
                        string host = fields[2];
                        int port = int.Parse(fields[3]);
                        // ID
                        string clientId = GenerateRandomString(16);
                        Console.WriteLine(clientId);
                        // 再接続間隔
                        int reconnectInterval = 60;
                        // SSLフラグ
                        bool useSsl = false;
                        // CA Certificate
                        string caCertificate = null;
                        // Client Certificate
                        string clientCertificate = null;
                        // PrivateKey
                        string privateKey = null;
                        // INサイズ
                        bool inSize = true;
                        // ユーザー名
                        string userName = StringTable.LookupString23();
                        // パスワード
                        string password = StringTable.LookupString23();
                        JObject entry = new JObject();
                        entry.Add(StringTable.Lq(), name);
                        entry.Add(StringTable.Em(), host);
                        entry.Add(StringTable.EN(), port);                            // ポート
                        entry.Add(StringTable.md(), clientId);                        // ID
                        entry.Add(StringTable.mb(), reconnectInterval);               // 再接続間隔
                        entry.Add(StringTable.NR(), useSsl);                          // SSLフラグ
                        entry.Add(StringTable.Nr(), caCertificate);                   // CA Certificate
                        entry.Add(StringTable.me(), clientCertificate);               // Client Certificate
                        entry.Add(StringTable.mF(), privateKey);                      // PrivateKey
                        entry.Add(StringTable.NS(), inSize);                          // INサイズ
                        entry.Add(StringTable.Ns(), userName);                        // ユーザー名
                        entry.Add(StringTable.LookupString139(), password);           // パスワード
                        // When a group key repeats, Merge overwrites the earlier name, host, port
                        // and ID with the later row's values. With default merge settings the null
                        // certificate fields are ignored. Each row still adds its own line to
                        // bitwiseLines.
                        if (root.ContainsKey(groupKey))
                        {
                            ((JObject)root[groupKey]).Merge(entry);
                        }
                        else
                        {
                            root.Add(new JProperty(groupKey, entry));
                        }
                        // The line joins host, port and the freshly generated ID with
                        // LookupString71(). Lines are appended to the shared bitwiseLines field,
                        // which this method never clears, so repeated calls accumulate entries.
                        string line = host + StringTable.LookupString71() + port.ToString() + StringTable.LookupString71() + clientId;
                        bitwiseLines.Add(line);
                    }
                }
                // filePath is used as a prefix, and LN() is appended to form the actual file name.
                string outputPath = filePath + StringTable.LN();
                string json = JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(outputPath, json);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                // エラーログ出力
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Builds a string of exactly length characters, each drawn from OA() with the shared
        /// random field. Length 0 gives an empty string, and a negative length throws
        /// OverflowException when the array is allocated.
        /// </summary>
        private static string GenerateRandomString(int length)
        {
            char[] chars = new char[length];
            for (int index = 0; index < length; index++)
            {
                // OA() is called twice per character: once for the bound and once for indexing.
                // Both calls must return the same sequence for the index to stay in range.
                chars[index] = StringTable.OA()[random.Next(StringTable.OA().Length)];
            }
            return new string(chars);
        }

        /// <summary>
        /// 指定されたゲートウェイIDのIO変数トピック文字列取得
        /// </summary>
        private string BuildSelectionText(string ids, List<string> lines)
        {
            // Each comma-separated ID is matched against every row. A repeated ID therefore
            // appends the same rows again, in the order the IDs are listed.
            string text = StringTable.LookupString23();
            foreach (string id in ids.Split(','))
            {
                foreach (var item in lines)
                {
                    // A row matches when it starts with the ID text, using a culture-sensitive
                    // comparison. ID "1" also matches rows starting with "10".
                    if (item.IndexOf(id) == 0)
                    {
                        var fields = item.Split('$');
                        // Rows whose second field is LO() are wrapped with NU() and
                        // LookupString213(). Other rows are followed by Nu(). Each kind also uses
                        // its own separator, Oa() or LookupString95(), when it is not the first
                        // entry.
                        if (fields[1] == StringTable.LO())
                        {
                            // An entry counts as the first one while text still equals its initial
                            // value. From then on a separator is placed before each new entry.
                            if (text == StringTable.LookupString23())
                            {
                                text = StringTable.NU() + fields[1] + StringTable.LookupString213();
                            }
                            else
                            {
                                text = text + StringTable.Oa() + fields[1] + StringTable.LookupString213();
                            }
                        }
                        else
                        {
                            if (text == StringTable.LookupString23())
                            {
                                text = fields[1] + StringTable.Nu();
                            }
                            else
                            {
                                text = text + StringTable.LookupString95() + fields[1] + StringTable.Nu();
                            }
                        }
                    }
                }
            }
            return text;
        }

        private string NormalizeEmptyValue(string text)
        {
            string value = StringTable.LookupString23();
            // Only an exact match with OB() is replaced by the default string. Every other value,
            // including whitespace variants, passes through unchanged.
            if (text == StringTable.OB())
            {
                value = StringTable.LookupString23();
            }
            else
            {
                value = text;
            }
            return value;
        }

        /// <summary>
        /// All seven exports run before any result is checked, so one failure does not stop the
        /// others from writing their files. The result is true only if every export succeeded.
        /// Nothing calls it: SaveRecordSet writes these files through ValidateAllOutputs
        /// (MainForm4.DataExport.cs), where WriteAlarmXml and WriteDeviceXml write the two that
        /// SaveConfiguration and ExportTagList write here, and RunConversion through
        /// ValidateOutputs (MainForm4.Conversion.cs). Only the MI() file is extra, and nothing reads it.
        /// </summary>
        private bool ValidateAllConditions(string folder, string valueFolder, string xmlPath, List<string> lines)
        {
            bool result = false;
            bool functionListOk = ExportFunctionList(folder);
            bool configurationOk = SaveConfiguration(folder);
            bool tagListOk = ExportTagList(folder);
            bool allItemsOk = ExportAllItems(folder);
            bool xmlOk = ExportXmlDocument(folder);
            bool valueItemsOk = ExportValueItems(valueFolder);
            // This two-argument call resolves to the overload defined below, which writes the MI()
            // file. The folder-only call two lines above resolves to a different overload.
            bool mappedXmlOk = this.ExportXmlDocument(xmlPath, lines);
            // The nested checks amount to a logical AND of all seven results.
            if (functionListOk)
            {
                if (configurationOk)
                {
                    if (tagListOk)
                    {
                        if (allItemsOk)
                        {
                            if (xmlOk)
                            {
                                if (valueItemsOk)
                                {
                                    if (mappedXmlOk)
                                    {
                                        result = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 指定したゲートウェイ番号、ゲートウェイタイプのみ抽出する。
        /// </summary>
        private List<string> FilterByProperties(List<string> lines, int firstIndex, int secondIndex, string firstValue, string secondValue)
        {
            // The matcher holds two index and value pairs, and its MatchesIndexedValues method
            // serves as the Where predicate for each row.
            var matcher = new IndexedValueMatcher();
            matcher.FirstIndex = firstIndex;
            matcher.FirstValue = firstValue;
            matcher.SecondIndex = secondIndex;
            matcher.SecondValue = secondValue;
            var result = new List<string>();
            // Matches keep their original order and are copied into a new list, so changing the
            // result does not affect lines.
            List<string> matches = lines.Where(matcher.MatchesIndexedValues).ToList();
            result.AddRange(matches);
            return result;
        }

        private bool ExportXmlDocument(string filePath, List<string> lines)
        {
            bool result = false;
            try
            {
                //空のドキュメントを作成
                XmlDocument document = new XmlDocument();
                //ルートにXML宣言を追加
                XmlDeclaration declaration = document.CreateXmlDeclaration(StringTable.MM(), StringTable.Mm(), null);
                // The declaration must be the first child, before the root element, for the
                // document to stay well formed.
                document.AppendChild(declaration);
                //並び順IDの取得
                List<int> sortIds = CollectDistinctSortedIds();
                //ルートノード追加
                XmlElement root = document.CreateElement(StringTable.ma());
                document.AppendChild(root);
                //ゲートウェイ番号
                int groupId = 1;
                //条件フラグ
                bool needsHeader = false;
                // Each distinct sort ID gets one child element. groupId starts at 1 and rises by
                // one per sort ID, whether or not any protocol contributes to that child.
                foreach (var item in sortIds)
                {
                    //Childノード追加
                    XmlElement child = document.CreateElement(StringTable.mB());
                    root.AppendChild(child);
                    // The flag is reset for each child so that the first protocol list matching
                    // this sort ID writes the header elements. AppendMappedElements returns false
                    // once it has done so, and the lists are tried in publish, OPC UA, subscribe
                    // order.
                    needsHeader = true;
                    //MQTT_Publish
                    needsHeader = this.AppendMappedElements(StringTable.EK(), needsHeader, document, child, item, groupId, BitwiseDetails, NameIdRows, lines, 9);
                    //OPC_UA
                    needsHeader = this.AppendMappedElements(StringTable.Ek(), needsHeader, document, child, item, groupId, FunctionItemHeaders, FunctionItemNames, lines, 7);
                    //MQTT_Subscribe
                    needsHeader = this.AppendMappedElements(StringTable.Ei(), needsHeader, document, child, item, groupId, BitwiseColumns, BitwiseRows, lines, 9);
                    //IO変数制御情報
                    this.AppendHostNodes(document, child, item, lines);
                    // The child was already appended above. Under DOM rules, appending an existing
                    // child moves it to the end, so it appears only once.
                    root.AppendChild(child);
                    groupId++;
                }
                string xml = document.OuterXml;
                // OuterXml has no indentation. filePath is again a prefix, and MI() completes the
                // file name.
                System.IO.File.WriteAllText(filePath + StringTable.MI(), xml);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                // エラーログ出力
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// ゲートウェイタイプ名から採番を取得する
        /// </summary>
        private int ResolveAreaIndex(string typeName)
        {
            // The result is used as a field index into a settings row. For example, Ei(), the
            // subscribe protocol, matches items on field 1 and every other protocol matches on
            // field 2.
            int index = 0;
            if (typeName == StringTable.Ei())
            {
                index = 1;
            }
            else
            {
                index = 2;
            }
            return index;
        }

        private bool AppendMappedElements(string protocol, bool needsHeader, XmlDocument document, XmlElement parent, int sortId, int groupId, List<string> settings, List<string> items, List<string> lines, int settingIndex)
        {
            // If either list is empty, nothing is written and the incoming flag is returned
            // unchanged, so the next protocol still gets the chance to write the header.
            if (settings.Count > 0 && items.Count > 0)
            {
                //指定した設定が存在するかチェックする
                for (int i = 0; i < settings.Count(); i++)
                {
                    //文字列を分解する
                    string[] fields = settings[i].Split('$');
                    //PubSubSetting存在チェック
                    foreach (string idText in fields[settingIndex].Split(','))
                    {
                        // The settingIndex column holds comma-separated sort IDs. For example,
                        // "1,3" matches sortId 3 on its second token. A blank or non-numeric token
                        // throws FormatException and fails the whole XML export. A sort ID listed
                        // twice writes its tags twice.
                        if (int.Parse(idText) == sortId)
                        {
                            // PubSubSetting存在チェックはここまで
                            if (needsHeader)// アドレス情報を付与していない場合
                            {
                                // The header is written at most once per child. It holds the group
                                // number, the topic pair chosen by SelectEndpointPair, and host ID
                                // and topic ID elements left at the default string.
                                var pair = this.SelectEndpointPair(fields);
                                string topic = pair.Item1;
                                string replyTopic = pair.Item2;
                                // トピックグループID
                                XmlElement groupElement = this.CreateTextElement(document, StringTable.mf(), groupId.ToString());
                                parent.AppendChild(groupElement);
                                // Topic
                                XmlElement topicElement = this.CreateTextElement(document, StringTable.EP(), topic);
                                parent.AppendChild(topicElement);
                                // ReplyTopic
                                XmlElement replyElement = this.CreateTextElement(document, StringTable.Ep(), replyTopic);
                                parent.AppendChild(replyElement);
                                // HostId
                                XmlElement hostElement = this.CreateTextElement(document, StringTable.mG(), StringTable.LookupString23());
                                parent.AppendChild(hostElement);
                                // TopicId
                                XmlElement topicIdElement = this.CreateTextElement(document, StringTable.mg(), StringTable.LookupString23());
                                parent.AppendChild(topicIdElement);
                                needsHeader = false;
                            }
                            // トピック名とIO変数をマッチングさせるのに使用
                            List<string> matchedRows = this.FilterRowsContaining(items, fields[ResolveAreaIndex(protocol)]);
                            foreach (string matchedRow in matchedRows)
                            {
                                var row = matchedRow.Split('$');
                                // Scallに属するタグだったら
                                if (converter.TextToBollinger(row[12].ToLower()))
                                {
                                    XmlElement tag = document.CreateElement(StringTable.mH());
                                    XmlElement nameElement = this.CreateTextElement(document, StringTable.Lq(), converter.IOVariableID(protocol, row[0], row[1], row[2], row[4]));
                                    tag.AppendChild(nameElement);
                                    string functionWord = converter.FunctionToWord(row[4]);
                                    // The mI() type means the mL() branches of BuildTopicTuple are
                                    // skipped. The protocol goes in as the gateway value, so Ek()
                                    // rows take their topics from columns 13 to 15.
                                    var topics = BuildTopicTuple(StringTable.mI(), row, protocol, functionWord, row[1], row[2], row[3], row[0], row[4]);
                                    string publishTopic = topics.Item1;
                                    XmlElement publishElement = this.CreateTextElement(document, StringTable.mh(), publishTopic);
                                    tag.AppendChild(publishElement);
                                    // Tag children are written in a fixed order: name, publish
                                    // topic, column 10, subscribe topic, column 9, data type
                                    // number, property, then column 11 as an integer string.
                                    XmlElement column10Element = this.CreateTextElement(document, StringTable.mi(), row[10]);
                                    tag.AppendChild(column10Element);
                                    string subscribeTopic = topics.Item2;
                                    XmlElement subscribeElement = this.CreateTextElement(document, StringTable.mj(), subscribeTopic);
                                    tag.AppendChild(subscribeElement);
                                    XmlElement column9Element = this.CreateTextElement(document, StringTable.mK(), row[9]);
                                    tag.AppendChild(column9Element);
                                    XmlElement dataTypeElement = this.CreateTextElement(document, StringTable.ew(), converter.DataTypeToStringNumber(row[3]));
                                    tag.AppendChild(dataTypeElement);
                                    XmlElement propertyElement = this.CreateTextElement(document, StringTable.mk(), converter.GetProperty(functionWord));
                                    tag.AppendChild(propertyElement);
                                    XmlElement flagElement = this.CreateTextElement(document, StringTable.Fn(), converter.BoolStringToIntString(row[11]));
                                    tag.AppendChild(flagElement);
                                    parent.AppendChild(tag);
                                }
                            }
                            // トピック名とIO変数をマッチングさせるのの情報はここまで
                            // Scallに属するコントローラー情報
                            foreach (string matchedRow in matchedRows)
                            {
                                var row = matchedRow.Split('$');
                                // プロトコル＝OPC UAではない時に実施する
                                if (protocol != StringTable.Ek() && converter.TextToBollinger(row[13].ToLower()))
                                {
                                    string functionWord = converter.FunctionToWord(row[4]);
                                    if (functionWord == StringTable.Mw() || functionWord == StringTable.MW())
                                    {
                                        // アドレスを決める
                                        string address = StringTable.MX() + row[2];
                                        XmlElement tag = document.CreateElement(StringTable.mH());
                                        XmlElement nameElement = this.CreateTextElement(document, StringTable.Lq(), converter.OPCUA_ScalingAndBitwise(StringTable.lA(), protocol, row[1], row[2], row[0], row[4]));
                                        tag.AppendChild(nameElement);
                                        // Passing mL() selects the mL() branches of
                                        // BuildTopicTuple. Because the protocol is not Ek(), the
                                        // non-Ek branch applies: columns 21 and 22 are read for
                                        // rows of 23 or more fields, and converter-built topics
                                        // are used otherwise.
                                        var topics = BuildTopicTuple(StringTable.mL(), row, protocol, functionWord, row[1], address, row[3], row[0], row[4]);
                                        string publishTopic = topics.Item1;
                                        XmlElement publishElement = this.CreateTextElement(document, StringTable.mh(), publishTopic);
                                        tag.AppendChild(publishElement);
                                        XmlElement column10Element = this.CreateTextElement(document, StringTable.mi(), row[10]);
                                        tag.AppendChild(column10Element);
                                        string subscribeTopic = topics.Item2;
                                        XmlElement subscribeElement = this.CreateTextElement(document, StringTable.mj(), subscribeTopic);
                                        tag.AppendChild(subscribeElement);
                                        XmlElement column9Element = this.CreateTextElement(document, StringTable.mK(), row[9]);
                                        tag.AppendChild(column9Element);
                                        XmlElement dataTypeElement = this.CreateTextElement(document, StringTable.ew(), converter.DataTypeToStringNumber(row[3]));
                                        tag.AppendChild(dataTypeElement);
                                        XmlElement propertyElement = this.CreateTextElement(document, StringTable.mk(), converter.GetProperty(functionWord));
                                        tag.AppendChild(propertyElement);
                                        XmlElement flagElement = this.CreateTextElement(document, StringTable.Fn(), converter.BoolStringToIntString(row[11]));
                                        tag.AppendChild(flagElement);
                                        parent.AppendChild(tag);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The returned flag tells the caller whether a header is still needed. Once this call
            // writes one, the later protocols for the same child skip theirs.
            return needsHeader;
        }

        private bool ExportAllXml(string filePath, List<string> lines)
        {
            // Nothing calls it: it writes the same MI() file as ExportXmlDocument(filePath, lines)
            // above, which only ValidateAllConditions calls, and nothing reads that file.
            List<string> commonTopics = new List<string>();
            bool result = false;
            try
            {
                //空のドキュメントを作成
                XmlDocument document = new XmlDocument();
                //ルートにXML宣言を追加
                XmlDeclaration declaration = document.CreateXmlDeclaration(StringTable.MM(), StringTable.Mm(), null);
                document.AppendChild(declaration);
                //並び順IDの取得
                List<int> sortIds = CollectDistinctSortedIds();
                //ルートノード追加
                XmlElement root = document.CreateElement(StringTable.ma());
                document.AppendChild(root);
                //ゲートウェイ番号
                int groupNumber = 1;
                // Each sort ID collects its own subscribe, publish and OPC UA rows. commonTopics
                // then gathers the rows shared between protocol pairs.
                foreach (var item in sortIds)
                {
                    // 各プロトコルで指定した並び順でグループにされているか検索
                    List<string> subscribeRows = this.FindMatchingRows(item, StringTable.Ei(), BitwiseColumns);
                    List<string> publishRows = this.FindMatchingRows(item, StringTable.EK(), BitwiseDetails);
                    List<string> opcUaRows = this.FindMatchingRows(item, StringTable.Ek(), FunctionItemHeaders);
                    // 指定の並び順で３つのプロトコル間で共通のトピックが一つでも有れば、
                    // 配列に登録を行う
                    commonTopics.AddRange(CollectServerEntries(subscribeRows, publishRows));
                    commonTopics.AddRange(CollectServerEntries(publishRows, subscribeRows));
                    commonTopics.AddRange(CollectAlternateEntries(opcUaRows, subscribeRows));
                    commonTopics.AddRange(CollectAlternateEntries(opcUaRows, publishRows));
                    commonTopics.AddRange(CollectClientEntries(subscribeRows, opcUaRows));
                    commonTopics.AddRange(CollectClientEntries(publishRows, opcUaRows));
                    // 重複分は削除
                    commonTopics = commonTopics.Distinct().ToList();

                    //Childノード追加
                    var appended = this.AppendGroupedItems(document, root, item, groupNumber, commonTopics, subscribeRows, publishRows, opcUaRows, lines);
                    root = appended.Item1;
                    groupNumber = appended.Item2;
                    // Cleared so that shared rows found for one sort ID do not leak into the next.
                    commonTopics.Clear();
                }
                string xml = document.OuterXml;
                File.WriteAllText(filePath + StringTable.MI(), xml);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                // エラーログ出力
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// IO変数作成部（指定の並び順、プロトコルで存在している場合）
        /// </summary>
        private ValueTuple<XmlElement, int> AppendGroupedItems(XmlDocument document, XmlElement root, int sortId, int groupNumber, List<string> commonTopics, List<string> subscribeRows, List<string> publishRows, List<string> opcUaRows, List<string> lines)
        {
            // When shared rows exist, they are written first as one block. A protocol with at
            // least one row among them is not written separately, so its other rows appear only if
            // they are in commonTopics.
            if (commonTopics.Count > 0)
            {
                // 指定の並び順で３つのプロトコル間で共通のトピックを取得する
                List<string> commonSubscribe = commonTopics.Intersect(subscribeRows).ToList();
                List<string> commonPublish = commonTopics.Intersect(publishRows).ToList();
                List<string> commonOpcUa = commonTopics.Intersect(opcUaRows).ToList();

                /* deviceにトピックを登録していく */
                //共通トピック topic登録＋Tag登録を行う
                var appended = AppendItemElements(document, root, sortId, groupNumber, commonTopics, lines);
                root = appended.Item1;
                groupNumber = appended.Item2;
                // Each block is followed by an increment, so the next block starts on a fresh
                // number. For example, a block starting at 1 whose rows change topic twice returns
                // 3, and the next block starts at 4.
                groupNumber++;
                // In this branch a protocol with an empty row list still reaches
                // AppendItemElements, which writes nothing, and groupNumber still rises by one.
                if (commonSubscribe.Count() == 0)
                {
                    //MQTT_Subscribe topic登録＋Tag登録を行う
                    var next = AppendItemElements(document, root, sortId, groupNumber, subscribeRows, lines);
                    root = next.Item1;
                    groupNumber = next.Item2;
                    groupNumber++;

                }
                if (commonPublish.Count() == 0)
                {
                    //MQTT_Publish topic登録＋Tag登録を行う
                    var next = AppendItemElements(document, root, sortId, groupNumber, publishRows, lines);
                    root = next.Item1;
                    groupNumber = next.Item2;
                    groupNumber++;

                }
                if (commonOpcUa.Count() == 0)
                {
                    //OPCUA topic登録＋Tag登録を行う
                    var next = AppendItemElements(document, root, sortId, groupNumber, opcUaRows, lines);
                    root = next.Item1;
                    groupNumber = next.Item2;
                    groupNumber++;
                }
            }
            else
            {
                // Without shared rows, only protocols that have rows are written, in subscribe,
                // publish, OPC UA order, each advancing the number by one after its block.
                if (subscribeRows.Count() > 0)
                {
                    //MQTT_Subscribe topic登録＋Tag登録を行う
                    var next = AppendItemElements(document, root, sortId, groupNumber, subscribeRows, lines);
                    root = next.Item1;
                    groupNumber = next.Item2;
                    groupNumber++;
                }
                if (publishRows.Count() > 0)
                {
                    //MQTT_Publish topic登録＋Tag登録を行う
                    var next = AppendItemElements(document, root, sortId, groupNumber, publishRows, lines);
                    root = next.Item1;
                    groupNumber = next.Item2;
                    groupNumber++;
                }
                if (opcUaRows.Count() > 0)
                {
                    //OPCUA topic登録＋Tag登録を行う
                    var next = AppendItemElements(document, root, sortId, groupNumber, opcUaRows, lines);
                    root = next.Item1;
                    groupNumber = next.Item2;
                    groupNumber++;
                }
            }
            // Returns the same root element together with the next free group number for the
            // caller to continue from.
            return new ValueTuple<XmlElement, int>(root, groupNumber);
        }

        /// <summary>
        /// IO変数作成部（通信先情報プロトコルを特定しない場合）
        /// </summary>
        private ValueTuple<XmlElement, int> AppendItemElements(XmlDocument document, XmlElement root, int sortId, int groupNumber, List<string> rows, List<string> lines)
        {
            // Rows are expected in topic order. Consecutive rows with the same topic and reply
            // pair share one element, and a pair that reappears later starts a new element with a
            // new number.
            XmlElement element = null;
            string currentTopic = StringTable.LookupString23();
            string currentReplyTopic = StringTable.LookupString23();
            for (int index = 0; index < rows.Count(); index++)
            {
                string[] fields = rows[index].Split('$');
                // Rows after the first compare their topic pair with the current one. A change
                // closes the previous element with host nodes and opens a new element numbered one
                // higher.
                if (index != 0)
                {
                    var pair = this.SelectEndpointPair(fields);
                    string topic = pair.Item1;
                    string replyTopic = pair.Item2;
                    //同じトピックで、トピックグループIDが違うかチェックする。
                    if (topic != currentTopic || replyTopic != currentReplyTopic)
                    {
                        // AppendHostNodes completes the element before it is re-appended. Because
                        // it is already under root and nothing has been added after it, its
                        // position is unchanged.
                        element = this.AppendHostNodes(document, element, sortId, lines);
                        root.AppendChild(element);
                        element = document.CreateElement(StringTable.mB());
                        currentTopic = topic;
                        currentReplyTopic = replyTopic;
                        groupNumber++;
                        element = this.AppendEndpointNode(document, element, groupNumber, fields);
                    }

                }
                else
                {
                    // The first row opens the first element using groupNumber as passed in,
                    // without incrementing it.
                    element = document.CreateElement(StringTable.mB());
                    //取得したい文字列
                    var pair = this.SelectEndpointPair(fields);
                    currentTopic = pair.Item1;
                    currentReplyTopic = pair.Item2;
                    element = this.AppendEndpointNode(document, element, groupNumber, fields);
                }
                // This runs for every row. Appending the same element again only moves it to the
                // end, so root gets one copy per element.
                root.AppendChild(element);
                // The last field of the row selects which rows GetRowsByKind returns and which tag
                // kind AppendTagElements writes.
                string kind = fields[fields.Length - 1];
                //指定したトピックと一致したものかチェックする
                List<string> kindRows = this.GetRowsByKind(fields, kind);
                element = this.AppendTagElements(kind, element, document, kindRows, null);
                // The last row closes the final element with host nodes. An empty rows list skips
                // the loop entirely and returns root and groupNumber unchanged. For example, rows
                // with topics A, A, B starting at 5 give elements numbered 5 and 6 and return 6.
                if (index == rows.Count() - 1)
                {
                    element = this.AppendHostNodes(document, element, sortId, lines);
                    root.AppendChild(element);
                }
            }
            return new ValueTuple<XmlElement, int>(root, groupNumber);
        }
    }
}
