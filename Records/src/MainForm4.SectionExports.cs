/*
 * Builds the XML and JSON export files for this form's tag configuration. SaveScanDocument,
 * SaveWriteDocument and SaveReadDocument each create an XmlDocument with a declaration and one
 * root element, fill it by calling an Append helper once per section key, and write it to a file.
 * AppendScanNodes emits scan records for one section and returns whether its header still has to
 * be written. Every Append helper walks '$'-separated name entries, takes the rows stored under
 * the section key, filters them for the entry, keeps the first row per grouping key, and turns
 * each kept row into child elements. ValidateAllExports, ValidateScanSection and
 * ValidateWriteSection run fixed lists of export steps and return true only when every step they
 * check succeeded. Exceptions are passed to ShowMessage and LogError rather than rethrown, so
 * callers see only the returned value.
 */
using App.Strings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpcUaAndMqttConvertInformation;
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
        /// Appends one record to root for each enabled row of every entry in list whose tag names
        /// text2 among its targets. Rows come from dictionary2 and tags from dictionary, both under
        /// the section key text. flag says whether the header elements still have to be written; it
        /// is cleared after the first header, and the returned value lets a caller feed it into the
        /// next call so that at most one header is written. If an exception occurs, the value
        /// reached so far is returned.
        /// </summary>
        private bool AppendScanNodes(XmlDocument xmlDocument, XmlElement root, bool flag, string text, Dictionary<string, List<TagItem>> dictionary, Dictionary<string, List<DelimitedRow>> dictionary2, int num, string text2, string text3, string text4, string text5, List<string> list)
        {
            // Each row assigns text6 before it is read, so this initial value never reaches the
            // output.
            string text6 = StringTable.LookupString23();
            try
            {
                foreach (string text7 in list)
                {
                    // A new matcher per entry carries that entry's key into the Where predicates
                    // below.
                    var keyMatcher = new DualKeyMatcher();
                    // Entries have the form tagId$key. An entry with no '$' makes array[1] throw
                    // IndexOutOfRangeException, which the catch below reports, and the remaining
                    // entries are then not processed.
                    string[] array = text7.Split(new char[] { '$' });
                    string tagId = array[0];
                    keyMatcher.Key = array[1];
                    List<DelimitedRow> list2;
                    // A missing section key yields an empty list. That makes the Any check below
                    // false, so the entry writes nothing.
                    List<DelimitedRow> list3 = dictionary2.TryGetValue(text, out list2) ? list2 : new List<DelimitedRow>();
                    List<TagItem> list4;
                    list4 = dictionary.TryGetValue(text, out list4) ? list4 : new List<TagItem>();
                    // Rows passing MatchesOKey are grouped by ToFileRecordKeyAlt, and only the
                    // first row of each group is kept. GroupBy keeps groups in order of first
                    // appearance, so output follows the source order and later duplicates are
                    // dropped. Example: rows A1, B1, A2 with keys A, B, A give A1, B1.
                    List<DelimitedRow> list5 = list3.Where<DelimitedRow>(new Func<DelimitedRow, bool>(keyMatcher.MatchesOKey)).GroupBy(DelegateCache.ToFileRecordKeyAlt).Select(DelegateCache.FirstFileRecordAlt).ToList<DelimitedRow>();
                    // Tags are deduplicated the same way, using MatchesNKey and the ToScanKey
                    // grouping.
                    List<TagItem> list6 = list4.Where<TagItem>(new Func<TagItem, bool>(keyMatcher.MatchesNKey)).GroupBy(DelegateCache.ToScanKey).Select(DelegateCache.FirstScanRecord).ToList<TagItem>();
                    // Both a matching row and a matching tag are required; if either list is
                    // empty, the entry contributes nothing.
                    bool flag2 = list5.Any<DelimitedRow>() && list6.Any<TagItem>();
                    if (flag2)
                    {
                        foreach (TagItem n2 in list6)
                        {
                            // Targets are split on ',' and compared to text2 by exact,
                            // case-sensitive equality without trimming. For example, the target
                            // list "a, b" matches "a" but not "b", because its second part is "
                            // b". Each position equal to text2 repeats both row loops, so a target
                            // listed twice emits its records twice.
                            string[] array2 = n2.GetTargets().Split(new char[] { ',' });
                            for (int i = 0; i < array2.Length; i++)
                            {
                                bool flag3 = text2 == array2[i];
                                if (flag3)
                                {
                                    // The header is written only at the first match while flag is
                                    // true. Clearing flag here keeps later tags, later entries
                                    // and, through the return value, later calls from writing it
                                    // again.
                                    bool flag4 = flag;
                                    if (flag4)
                                    {
                                        // The header holds num, the tag's name and title, followed
                                        // by two elements with no content.
                                        XmlElement xmlElement = this.CreateTextElement(xmlDocument, StringTable.LookupString1311(), num.ToString());
                                        root.AppendChild(xmlElement);
                                        XmlElement xmlElement2 = this.CreateTextElement(xmlDocument, StringTable.LookupString446(), n2.GetName());
                                        root.AppendChild(xmlElement2);
                                        XmlElement xmlElement3 = this.CreateTextElement(xmlDocument, StringTable.LookupString447(), n2.GetTitle());
                                        root.AppendChild(xmlElement3);
                                        XmlElement xmlElement4 = xmlDocument.CreateElement(StringTable.LookupString1312());
                                        XmlElement xmlElement5 = xmlDocument.CreateElement(StringTable.LookupString1313());
                                        root.AppendChild(xmlElement4);
                                        root.AppendChild(xmlElement5);
                                        flag = false;
                                    }
                                    // First pass: one record per row whose Column33 converts to
                                    // true through TextToBollinger. Rows that convert to false
                                    // produce nothing here.
                                    foreach (DelimitedRow o in list5)
                                    {
                                        XmlElement xmlElement6 = xmlDocument.CreateElement(StringTable.LookupString1314());
                                        // Column33.ToLower() throws on a null Column33. The catch
                                        // below then ends the whole call, and records appended
                                        // earlier stay in root.
                                        bool flag5 = converter.TextToBollinger(o.Column33.ToLower());
                                        if (flag5)
                                        {
                                            // A Column37 that is non-null and differs from
                                            // LookupString23() overrides the topic prefix.
                                            // Otherwise ResolveTopicPrefix derives the prefix from
                                            // the section key.
                                            bool flag6 = o.Column37 != null && o.Column37 != StringTable.LookupString23();
                                            if (flag6)
                                            {
                                                text6 = o.Column37;
                                            }
                                            else
                                            {
                                                text6 = ResolveTopicPrefix(text);
                                            }
                                            // The record id comes from converter.IOVariableID,
                                            // using the section, the entry's tagId, and Column03,
                                            // Column04 and Column06.
                                            XmlElement xmlElement7 = this.CreateTextElement(xmlDocument, StringTable.LookupString1177(), converter.IOVariableID(text, tagId, o.Column03, o.Column04, o.Column06));
                                            xmlElement6.AppendChild(xmlElement7);
                                            // The publish topic takes LookupString1316() as its
                                            // first argument and Column38 as its last. The second
                                            // pass uses LookupString1322(), a prefixed Column04
                                            // and Column40 instead.
                                            XmlElement xmlElement8 = this.CreateTextElement(xmlDocument, StringTable.LookupString1315(), this.BuildPublishTopic(StringTable.LookupString1316(), text, o.Column03, o.Column04, o.Column05, tagId, o.Column06, text6, o.Column38));
                                            xmlElement6.AppendChild(xmlElement8);
                                            XmlElement xmlElement9 = this.CreateTextElement(xmlDocument, StringTable.LookupString1317(), o.Column35);
                                            xmlElement6.AppendChild(xmlElement9);
                                            // For the two Column06 values LookupString1318() and
                                            // LookupString1142(), no subscribe topic is built. An
                                            // empty element of the same name is added instead, so
                                            // the record has the same child list either way.
                                            bool flag7 = o.Column06 != StringTable.LookupString1318() && o.Column06 != StringTable.LookupString1142();
                                            XmlElement xmlElement10;
                                            if (flag7)
                                            {
                                                xmlElement10 = this.CreateTextElement(xmlDocument, StringTable.LookupString1319(), this.BuildSubscribeTopic(StringTable.LookupString1316(), text, o.Column03, o.Column04, o.Column05, tagId, o.Column06, text6, o.Column39));
                                                xmlElement6.AppendChild(xmlElement10);
                                            }
                                            else
                                            {
                                                xmlElement10 = xmlDocument.CreateElement(StringTable.LookupString1319());
                                                xmlElement6.AppendChild(xmlElement10);
                                            }
                                            // The remaining children are: Column34 as is, the
                                            // numeric data type of Column05 from
                                            // DataTypeToStringNumber, a property derived from the
                                            // function word of Column06, and Column36 converted by
                                            // BoolStringToIntString.
                                            XmlElement xmlElement11 = this.CreateTextElement(xmlDocument, StringTable.LookupString1320(), o.Column34);
                                            xmlElement6.AppendChild(xmlElement11);
                                            XmlElement xmlElement12 = this.CreateTextElement(xmlDocument, StringTable.LookupString513(), converter.DataTypeToStringNumber(o.Column05));
                                            xmlElement6.AppendChild(xmlElement12);
                                            XmlElement xmlElement13 = this.CreateTextElement(xmlDocument, StringTable.LookupString1321(), converter.GetProperty(converter.FunctionToWord(o.Column06)));
                                            xmlElement6.AppendChild(xmlElement13);
                                            XmlElement xmlElement14 = this.CreateTextElement(xmlDocument, StringTable.LookupString547(), converter.BoolStringToIntString(o.Column36));
                                            xmlElement6.AppendChild(xmlElement14);
                                            // The record joins root only inside the enabled-row
                                            // check, after all of its children are added.
                                            root.AppendChild(xmlElement6);
                                        }
                                    }
                                    // The second pass over the same rows runs after all first-pass
                                    // records for this target. It adds extra records only for
                                    // enabled rows in sections other than LookupString437() whose
                                    // Column12 converts to true and whose Column06 maps to one of
                                    // two function words.
                                    foreach (DelimitedRow o2 in list5)
                                    {
                                        XmlElement xmlElement15 = xmlDocument.CreateElement(StringTable.LookupString1314());
                                        bool flag8 = converter.TextToBollinger(o2.Column33.ToLower());
                                        if (flag8)
                                        {
                                            bool flag9 = o2.Column37 != null && o2.Column37 != StringTable.LookupString23();
                                            if (flag9)
                                            {
                                                text6 = o2.Column37;
                                            }
                                            else
                                            {
                                                text6 = ResolveTopicPrefix(text);
                                            }
                                            // For LookupString437() the && stops before Column12
                                            // is read, so a null Column12 can only throw in other
                                            // sections.
                                            bool flag10 = text != StringTable.LookupString437() && converter.TextToBollinger(o2.Column12.ToLower());
                                            if (flag10)
                                            {
                                                // FunctionToWord(Column06) is compared with
                                                // LookupString1293() and LookupString1292(); rows
                                                // with any other function word get no second-pass
                                                // record.
                                                bool flag11 = converter.FunctionToWord(o2.Column06) == StringTable.LookupString1293() || converter.FunctionToWord(o2.Column06) == StringTable.LookupString1292();
                                                if (flag11)
                                                {
                                                    // Here the id comes from OPCUA_ScalingAndBitwise
                                                    // with LookupString1196() rather than IOVariableID.
                                                    // Both topics get Column04 prefixed with
                                                    // LookupString1294(), and Column40 or Column41 as
                                                    // their last argument.
                                                    XmlElement xmlElement16 = this.CreateTextElement(xmlDocument, StringTable.LookupString1177(), converter.OPCUA_ScalingAndBitwise(StringTable.LookupString1196(), text, o2.Column03, o2.Column04, tagId, o2.Column06));
                                                    xmlElement15.AppendChild(xmlElement16);
                                                    XmlElement xmlElement17 = this.CreateTextElement(xmlDocument, StringTable.LookupString1315(), this.BuildPublishTopic(StringTable.LookupString1322(), text, o2.Column03, StringTable.LookupString1294() + o2.Column04, o2.Column05, tagId, o2.Column06, text6, o2.Column40));
                                                    xmlElement15.AppendChild(xmlElement17);
                                                    // Same rule as in the first pass: no subscribe topic
                                                    // is built for the two Column06 values
                                                    // LookupString1318() and LookupString1142().
                                                    bool flag12 = o2.Column06 != StringTable.LookupString1318() && o2.Column06 != StringTable.LookupString1142();
                                                    XmlElement xmlElement18;
                                                    if (flag12)
                                                    {
                                                        XmlElement xmlElement19 = this.CreateTextElement(xmlDocument, StringTable.LookupString1319(), this.BuildSubscribeTopic(StringTable.LookupString1322(), text, o2.Column03, StringTable.LookupString1294() + o2.Column04, o2.Column05, tagId, o2.Column06, text6, o2.Column41));
                                                        xmlElement15.AppendChild(xmlElement19);
                                                    }
                                                    else
                                                    {
                                                        xmlElement18 = xmlDocument.CreateElement(StringTable.LookupString1319());
                                                        xmlElement15.AppendChild(xmlElement18);
                                                    }
                                                    XmlElement xmlElement20 = this.CreateTextElement(xmlDocument, StringTable.LookupString1320(), o2.Column34);
                                                    xmlElement15.AppendChild(xmlElement20);
                                                    XmlElement xmlElement21 = this.CreateTextElement(xmlDocument, StringTable.LookupString513(), converter.DataTypeToStringNumber(o2.Column05));
                                                    xmlElement15.AppendChild(xmlElement21);
                                                    XmlElement xmlElement22 = this.CreateTextElement(xmlDocument, StringTable.LookupString1321(), converter.GetProperty(converter.FunctionToWord(o2.Column06)));
                                                    xmlElement15.AppendChild(xmlElement22);
                                                    XmlElement xmlElement23 = this.CreateTextElement(xmlDocument, StringTable.LookupString547(), converter.BoolStringToIntString(o2.Column36));
                                                    xmlElement15.AppendChild(xmlElement23);
                                                    root.AppendChild(xmlElement15);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole method. Its message is shown with LookupString23()
                // as the second argument and logged, and the elements already appended to root
                // stay there.
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            // Returns flag as updated above, so false means the header has already been written.
            return flag;
        }
        /// <summary>
        /// Builds a document whose root is named by LookupString1323() and fills it with
        /// AppendWriteNodes, first for the LookupString433() section over InputNames and then for
        /// LookupString436() over OutputNames. It then writes the document to filename, replacing
        /// any existing file. Returns true once the file is written. Because AppendWriteNodes
        /// catches its own exceptions, a failure there still yields a file holding whatever was
        /// appended, and a true result.
        /// </summary>
        private bool SaveScanDocument(string str, string filename)
        {
            bool result = false;
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // The declaration's arguments come from LookupString1272() and LookupString1273();
                // no standalone attribute is set.
                XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                xmlDocument.AppendChild(newChild);
                XmlElement xmlElement = xmlDocument.CreateElement(StringTable.LookupString1323());
                // The order of these two calls fixes the order of the records in the file.
                this.AppendWriteNodes(xmlDocument, xmlElement, StringTable.LookupString433(), this.InputNames, this.ItemsByKey, this.ItemsByKeyAlt);
                this.AppendWriteNodes(xmlDocument, xmlElement, StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, this.ItemsByKeyAlt);
                // The root is attached only after it is filled; attaching it first would give the
                // same OuterXml.
                xmlDocument.AppendChild(xmlElement);
                // OuterXml carries no indentation, so the records are not separated by line
                // breaks.
                File.WriteAllText(filename, xmlDocument.OuterXml);
                result = true;
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// For each '$'-separated entry, merges the rows stored under text in both dictionaries and
        /// keeps those passing IsNonDefaultName for the entry's name, taking the first row per
        /// ToFileRecordKeyB key. It appends one element per kept row, holding ids, access, a name
        /// id, two value pairs taken from Column13 and Column14, a value from Column15 and a
        /// data-type element. The returned string is text2, which this method never changes.
        /// </summary>
        private string AppendWriteNodes(XmlDocument xmlDocument, XmlElement root, string text, List<string> list, Dictionary<string, List<DelimitedRow>> dictionary, Dictionary<string, List<DelimitedRow>> dictionary2)
        {
            // These values are set once per call, not once per row. A row that supplies a value
            // replaces it, and later rows that supply nothing reuse the last one. Example: if row
            // 1's Column15 is X and row 2's is unset, both records carry X.
            string text2 = StringTable.LookupString23();
            string NodeId = StringTable.LookupString1176();
            string text3 = StringTable.LookupString1324();
            string text4 = StringTable.LookupString1325();
            string text5 = StringTable.LookupString1326();
            string text6 = StringTable.LookupString1176();
            try
            {
                foreach (string text7 in list)
                {
                    var nameFilter = new NonDefaultNameFilter();
                    string[] array = text7.Split(new char[] { '$' });
                    string tagId = array[0];
                    nameFilter.Name = array[1];
                    List<DelimitedRow> list2;
                    // A missing key gives null, which the checks below skip, so either dictionary
                    // may lack the section.
                    list2 = dictionary.TryGetValue(text, out list2) ? list2 : null;
                    List<DelimitedRow> list3;
                    list3 = dictionary2.TryGetValue(text, out list3) ? list3 : null;
                    IEnumerable<DelimitedRow> source = Enumerable.Empty<DelimitedRow>();
                    bool flag = list2 != null;
                    if (flag)
                    {
                        // Rows from dictionary come before rows from dictionary2. When both hold a
                        // row with the same grouping key, the row from dictionary is the one kept.
                        source = source.Concat(list2);
                    }
                    bool flag2 = list3 != null;
                    if (flag2)
                    {
                        source = source.Concat(list3);
                    }
                    List<DelimitedRow> list4 = source.Where(new Func<DelimitedRow, bool>(nameFilter.IsNonDefaultName)).GroupBy(DelegateCache.ToFileRecordKeyB).Select(DelegateCache.FirstFileRecordB).ToList<DelimitedRow>();
                    bool flag3 = list4.Any<DelimitedRow>();
                    if (flag3)
                    {
                        foreach (DelimitedRow o in list4)
                        {
                            XmlElement xmlElement = xmlDocument.CreateElement(StringTable.LookupString1327());
                            // The first child's id comes from OPCUA_ScalingAndBitwise with
                            // LookupString1196(). The next child holds the access derived from
                            // Column06, and the third holds the name id from OPCUA_NameId.
                            XmlElement xmlElement2 = this.CreateTextElement(xmlDocument, StringTable.LookupString1328(), converter.OPCUA_ScalingAndBitwise(StringTable.LookupString1196(), text, o.Column03, o.Column04, tagId, o.Column06));
                            xmlElement.AppendChild(xmlElement2);
                            XmlElement xmlElement3 = this.CreateTextElement(xmlDocument, StringTable.LookupString1329(), converter.FuntionCodeToAccess(o.Column06));
                            xmlElement.AppendChild(xmlElement3);
                            XmlElement xmlElement4 = this.CreateTextElement(xmlDocument, StringTable.LookupString1330(), converter.OPCUA_NameId(text, o.Column03, o.Column04, tagId, o.Column06));
                            xmlElement.AppendChild(xmlElement4);
                            // Column13 goes through SplitOnDelimiter with '~'. When both parts are
                            // non-null and differ from LookupString23(), they replace NodeId and
                            // text3; when only the second part qualifies, only text3 changes.
                            // Example: parts (P, Q) set NodeId to P and text3 to Q, while parts
                            // (null, Q) keep NodeId and set text3 to Q. A qualifying first part on
                            // its own changes nothing.
                            ValueTuple<string, string> valueTuple = this.SplitOnDelimiter(o.Column13, '~');
                            bool flag4 = valueTuple.Item2 != null && valueTuple.Item2 != StringTable.LookupString23() && valueTuple.Item1 != null && valueTuple.Item1 != StringTable.LookupString23();
                            if (flag4)
                            {
                                NodeId = valueTuple.Item1;
                                text3 = valueTuple.Item2;
                            }
                            else
                            {
                                bool flag5 = valueTuple.Item2 != null && valueTuple.Item2 != StringTable.LookupString23();
                                if (flag5)
                                {
                                    text3 = valueTuple.Item2;
                                }
                            }
                            // Column14 follows the same rule for text4 and text5.
                            ValueTuple<string, string> valueTuple2 = this.SplitOnDelimiter(o.Column14, '~');
                            bool flag6 = valueTuple2.Item2 != null && valueTuple2.Item2 != StringTable.LookupString23() && valueTuple2.Item1 != null && valueTuple2.Item1 != StringTable.LookupString23();
                            if (flag6)
                            {
                                text4 = valueTuple2.Item1;
                                text5 = valueTuple2.Item2;
                            }
                            else
                            {
                                bool flag7 = valueTuple2.Item2 != null && valueTuple2.Item2 != StringTable.LookupString23();
                                if (flag7)
                                {
                                    text5 = valueTuple2.Item2;
                                }
                            }
                            XmlElement xmlElement5 = this.CreateTextElement(xmlDocument, StringTable.LookupString1331(), NodeId);
                            xmlElement.AppendChild(xmlElement5);
                            XmlElement xmlElement6 = this.CreateTextElement(xmlDocument, StringTable.LookupString1332(), text3);
                            xmlElement.AppendChild(xmlElement6);
                            XmlElement xmlElement7 = this.CreateTextElement(xmlDocument, StringTable.LookupString1333(), text4);
                            xmlElement.AppendChild(xmlElement7);
                            XmlElement xmlElement8 = this.CreateTextElement(xmlDocument, StringTable.LookupString1334(), text5);
                            xmlElement.AppendChild(xmlElement8);
                            // Column15 replaces text6 only when it is non-null and differs from
                            // LookupString23().
                            bool flag8 = o.Column15 != StringTable.LookupString23() && o.Column15 != null;
                            if (flag8)
                            {
                                text6 = o.Column15;
                            }
                            XmlElement xmlElement9 = this.CreateTextElement(xmlDocument, StringTable.LookupString1335(), text6);
                            xmlElement.AppendChild(xmlElement9);
                            // AppendDataTypeElement adds the data-type child from Column10 before
                            // the element is attached to root.
                            this.AppendDataTypeElement(xmlDocument, xmlElement, o.Column10);
                            root.AppendChild(xmlElement);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops all remaining entries of this section. Records appended
                // before it stay in root, and the calling Save method still writes them.
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return text2;
        }
        /// <summary>
        /// Same shape as SaveScanDocument, except that the root comes from LookupString1336() and
        /// AppendReadNodes runs for three sections in this order: LookupString436() with
        /// OutputNames, LookupString437() with ExtraNames, then LookupString433() with InputNames.
        /// </summary>
        private bool SaveWriteDocument(string str, string filename)
        {
            bool result = false;
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                xmlDocument.AppendChild(newChild);
                XmlElement xmlElement = xmlDocument.CreateElement(StringTable.LookupString1336());
                this.AppendReadNodes(xmlDocument, xmlElement, StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, this.ItemsByKeyAlt);
                this.AppendReadNodes(xmlDocument, xmlElement, StringTable.LookupString437(), this.ExtraNames, this.ItemsByKey, this.ItemsByKeyAlt);
                this.AppendReadNodes(xmlDocument, xmlElement, StringTable.LookupString433(), this.InputNames, this.ItemsByKey, this.ItemsByKeyAlt);
                xmlDocument.AppendChild(xmlElement);
                File.WriteAllText(filename, xmlDocument.OuterXml);
                result = true;
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Selects rows the way AppendWriteNodes does, but with rowBuilder.MatchesValue and the
        /// ToFileRecordKeyC grouping. Each record holds a fixed LookupString1176() value, the name
        /// id, the access, the numeric data type, a fixed LookupString1284() value, another fixed
        /// LookupString1176() value and the data-type element. Of the row, only Column03 to
        /// Column06 and Column10 are read. Returns LookupString23() in every case.
        /// </summary>
        private string AppendReadNodes(XmlDocument xmlDocument, XmlElement root, string text, List<string> list, Dictionary<string, List<DelimitedRow>> dictionary, Dictionary<string, List<DelimitedRow>> dictionary2)
        {
            string result = StringTable.LookupString23();
            try
            {
                foreach (string text2 in list)
                {
                    var rowBuilder = new ReadRowBuilder();
                    string[] array = text2.Split(new char[] { '$' });
                    string tagId = array[0];
                    rowBuilder.Value = array[1];
                    List<DelimitedRow> list2;
                    list2 = dictionary.TryGetValue(text, out list2) ? list2 : null;
                    List<DelimitedRow> list3;
                    list3 = dictionary2.TryGetValue(text, out list3) ? list3 : null;
                    IEnumerable<DelimitedRow> source = Enumerable.Empty<DelimitedRow>();
                    bool flag = list2 != null;
                    if (flag)
                    {
                        source = source.Concat(list2);
                    }
                    bool flag2 = list3 != null;
                    if (flag2)
                    {
                        source = source.Concat(list3);
                    }
                    // Filtering, grouping and taking the first row per key all finish before any
                    // element is built, so each distinct key yields one record per entry.
                    List<DelimitedRow> list4 = source.Where(new Func<DelimitedRow, bool>(rowBuilder.MatchesValue)).GroupBy(DelegateCache.ToFileRecordKeyC).Select(DelegateCache.FirstFileRecordC).ToList<DelimitedRow>();
                    bool flag3 = list4.Any<DelimitedRow>();
                    if (flag3)
                    {
                        foreach (DelimitedRow o in list4)
                        {
                            XmlElement xmlElement = xmlDocument.CreateElement(StringTable.LookupString1337());
                            // This child, and the two others built from fixed table strings, carry
                            // the same text in every record.
                            XmlElement xmlElement2 = this.CreateTextElement(xmlDocument, StringTable.LookupString1338(), StringTable.LookupString1176());
                            xmlElement.AppendChild(xmlElement2);
                            XmlElement xmlElement3 = this.CreateTextElement(xmlDocument, StringTable.LookupString1328(), converter.OPCUA_NameId(text, o.Column03, o.Column04, tagId, o.Column06));
                            xmlElement.AppendChild(xmlElement3);
                            XmlElement xmlElement4 = this.CreateTextElement(xmlDocument, StringTable.LookupString1329(), converter.FuntionCodeToAccess(o.Column06));
                            xmlElement.AppendChild(xmlElement4);
                            // The data type is the numeric form of Column05 from
                            // DataTypeToStringNumber, as in AppendScanNodes.
                            XmlElement xmlElement5 = this.CreateTextElement(xmlDocument, StringTable.LookupString1339(), converter.DataTypeToStringNumber(o.Column05));
                            xmlElement.AppendChild(xmlElement5);
                            XmlElement xmlElement6 = this.CreateTextElement(xmlDocument, StringTable.LookupString1340(), StringTable.LookupString1284());
                            xmlElement.AppendChild(xmlElement6);
                            XmlElement xmlElement7 = this.CreateTextElement(xmlDocument, StringTable.LookupString1291(), StringTable.LookupString1176());
                            xmlElement.AppendChild(xmlElement7);
                            this.AppendDataTypeElement(xmlDocument, xmlElement, o.Column10);
                            root.AppendChild(xmlElement);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Writes bit records for the LookupString433() and LookupString436() sections under a root
        /// named by LookupString1341(), reading rows only from ItemsByKey. The return value and
        /// error handling match the other Save methods.
        /// </summary>
        private bool SaveReadDocument(string str, string filename)
        {
            bool result = false;
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
                xmlDocument.AppendChild(newChild);
                XmlElement xmlElement = xmlDocument.CreateElement(StringTable.LookupString1341());
                this.AppendBitNodes(xmlDocument, xmlElement, StringTable.LookupString433(), this.InputNames, this.ItemsByKey);
                this.AppendBitNodes(xmlDocument, xmlElement, StringTable.LookupString436(), this.OutputNames, this.ItemsByKey);
                xmlDocument.AppendChild(xmlElement);
                File.WriteAllText(filename, xmlDocument.OuterXml);
                result = true;
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// For each entry, takes the rows under text from a single dictionary and keeps those
        /// passing IsNonDefaultLabel, one per ToFileRecordKeyD key. It emits one element for each
        /// filled bit column of each kept row. Returns LookupString23() in every case.
        /// </summary>
        private string AppendBitNodes(XmlDocument xmlDocument, XmlElement root, string text, List<string> list, Dictionary<string, List<DelimitedRow>> dictionary)
        {
            string result = StringTable.LookupString23();
            try
            {
                foreach (string text2 in list)
                {
                    var bitBuilder = new BitRowBuilder();
                    string[] array = text2.Split(new char[] { '$' });
                    string tagId = array[0];
                    bitBuilder.Label = array[1];
                    List<DelimitedRow> list2;
                    list2 = dictionary.TryGetValue(text, out list2) ? list2 : null;
                    IEnumerable<DelimitedRow> source = Enumerable.Empty<DelimitedRow>();
                    bool flag = list2 != null;
                    if (flag)
                    {
                        source = source.Concat(list2);
                    }
                    // Only the one dictionary passed in is read here, unlike the two-dictionary
                    // merge of the other helpers.
                    List<DelimitedRow> list3 = source.Where(new Func<DelimitedRow, bool>(bitBuilder.IsNonDefaultLabel)).GroupBy(DelegateCache.ToFileRecordKeyD).Select(DelegateCache.FirstFileRecordD).ToList<DelimitedRow>();
                    bool flag2 = list3.Any<DelimitedRow>();
                    if (flag2)
                    {
                        foreach (DelimitedRow o in list3)
                        {
                            // Column17 through Column32 hold sixteen labels; array position i,
                            // from 0 to 15, is the index written into each element below.
                            string[] array2 = new string[]
                            {
                                o.Column17,
                                o.Column18,
                                o.Column19,
                                o.Column20,
                                o.Column21,
                                o.Column22,
                                o.Column23,
                                o.Column24,
                                o.Column25,
                                o.Column26,
                                o.Column27,
                                o.Column28,
                                o.Column29,
                                o.Column30,
                                o.Column31,
                                o.Column32
                            };
                            for (int i = 0; i < array2.Length; i++)
                            {
                                string text3 = array2[i];
                                string.Format(StringTable.LookupString1295(), i);
                                // A label counts when it is non-null and differs from
                                // LookupString23(). Unset positions are skipped without shifting
                                // the index. Example: labels only in Column17 and Column20 give
                                // two elements, with indexes 0 and 3.
                                bool flag3 = text3 != null && text3 != StringTable.LookupString23();
                                if (flag3)
                                {
                                    XmlElement xmlElement = xmlDocument.CreateElement(StringTable.LookupString1342());
                                    // The element id comes from OPCUA_BitwiseNameId, combining
                                    // section, tagId, Column03, the label and Column06. The second
                                    // child repeats the row's own name id, so every bit element of
                                    // one row carries the same value there.
                                    XmlElement xmlElement2 = this.CreateTextElement(xmlDocument, StringTable.LookupString1328(), converter.OPCUA_BitwiseNameId(text, tagId, o.Column03, text3, o.Column06));
                                    xmlElement.AppendChild(xmlElement2);
                                    XmlElement xmlElement3 = this.CreateTextElement(xmlDocument, StringTable.LookupString1330(), converter.OPCUA_NameId(text, o.Column03, o.Column04, tagId, o.Column06));
                                    xmlElement.AppendChild(xmlElement3);
                                    XmlElement xmlElement4 = this.CreateTextElement(xmlDocument, StringTable.LookupString1343(), i.ToString());
                                    xmlElement.AppendChild(xmlElement4);
                                    this.AppendDataTypeElement(xmlDocument, xmlElement, o.Column10);
                                    root.AppendChild(xmlElement);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Returns false when a title used by a tag under LookupString436() equals a class name
        /// used under LookupString437(). The comparison is exact and case-sensitive. A missing key
        /// counts as an empty list, which leaves no overlap.
        /// </summary>
        private bool CheckDuplicateNames(Dictionary<string, List<TagItem>> dictionary, string str)
        {
            bool result = true;
            // Titles come from the LookupString436() tags via SelectScanTitle, and class names
            // from the LookupString437() tags via SelectScanClassName.
            List<string> list = dictionary.ContainsKey(StringTable.LookupString436()) ? dictionary[StringTable.LookupString436()].Select(DelegateCache.SelectScanTitle).ToList<string>() : new List<string>();
            List<string> list2 = dictionary.ContainsKey(StringTable.LookupString437()) ? dictionary[StringTable.LookupString437()].Select(DelegateCache.SelectScanClassName).ToList<string>() : new List<string>();
            // Intersect returns each shared value once, in the order of the first list, so repeats
            // within one list don't repeat in the message. Example: titles [A, B, A] and class
            // names [A, C] give [A].
            List<string> list3 = (from c in list.Intersect(list2)
                                  select c).ToList<string>();
            bool flag = list3.Any<string>();
            if (flag)
            {
                // The message combines str with ReportPrefix and lists the shared names joined
                // with LookupString429().
                this.ShowMessage(str + ReportPrefix, string.Join(StringTable.LookupString429(), list3));
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Writes to path str either the indented serialization of jobject, when flag is true, or
        /// the fixed text LookupString1344() otherwise. When flag is false, jobject is not read.
        /// Any existing file is replaced. A write error is shown and logged and gives false.
        /// </summary>
        private bool SaveJsonFile(string str, JObject jobject, bool flag)
        {
            string text = StringTable.LookupString1344();
            bool result = false;
            try
            {
                bool flag2 = flag;
                if (flag2)
                {
                    text = JsonConvert.SerializeObject(jobject, Newtonsoft.Json.Formatting.Indented);
                }
                File.WriteAllText(str, text);
                result = true;
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
                this.LogError(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Runs five export steps in a fixed order and returns true only when all five succeed.
        /// Every step runs even after an earlier one fails, because each result is stored before
        /// the combined check. The last three steps receive prefixes taken from the string table.
        /// </summary>
        private bool ValidateAllExports()
        {
            string text = StringTable.LookupString1218();
            string text2 = StringTable.LookupString1219();
            string text3 = StringTable.LookupString1220();
            bool flag = false;
            // ExportRecordsAsJson receives the four process item collections, and
            // PublishScanResults receives CheckRowsByKey.
            bool flag2 = this.ExportRecordsAsJson(this.ProcessItems, this.ProcessItemsAlt, this.ProcessItemsThird, this.ProcessItemsFourth);
            bool flag3 = this.PublishScanResults(this.CheckRowsByKey);
            bool flag4 = this.ValidateScanSection(text);
            bool flag5 = this.ValidateWriteSection(text2);
            bool flag6 = this.RunDeviceCycle(text3);
            if (flag2 && flag3 && flag4 && flag5 && flag6)
            {
                flag = true;
            }
            return flag;
        }
        /// <summary>
        /// Runs the export set for the LookupString433() section with InputNames. WriteDefaultFile
        /// runs first, then SaveNumberedList with str itself, then fifteen further exports whose
        /// file names are str plus a suffix from the string table. Every call runs regardless of
        /// earlier failures. The result is true only when all sixteen checked results are true; the
        /// outcome of WriteDefaultFile is not part of it.
        /// </summary>
        private bool ValidateScanSection(string str)
        {
            bool result = false;
            WriteDefaultFile(str);
            bool flag = this.SaveNumberedList(this.ProcessNames, str);
            // BuildAndWriteEntries runs twice: here with the ScanRowsByKey pair, and later with
            // ScanRowsByKeyAlt and CheckRowsByKey.
            bool flag2 = this.BuildAndWriteEntries(StringTable.LookupString433(), this.InputNames, this.ScanRowsByKey, this.ScanRowsByKeyAlt, str + StringTable.LookupString1345());
            bool flag3 = this.ExportMappedPoints(StringTable.LookupString433(), this.InputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1346());
            bool flag4 = this.ExportDetailedPoints(StringTable.LookupString433(), this.InputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1347());
            bool flag5 = this.ExportIndexedRanges(StringTable.LookupString433(), this.InputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1348());
            // ExportWriteBlocks runs three times with the same data, using the suffixes from
            // LookupString1349(), LookupString1350() and LookupString1356().
            bool flag6 = this.ExportWriteBlocks(StringTable.LookupString433(), this.InputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1349());
            bool flag7 = this.ExportWriteBlocks(StringTable.LookupString433(), this.InputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1350());
            bool flag8 = this.ExportFunctionCodes(StringTable.LookupString433(), this.InputNames, this.ItemsByKey, str + StringTable.LookupString1351());
            bool flag9 = this.BuildAndWriteEntries(StringTable.LookupString433(), this.InputNames, this.ScanRowsByKeyAlt, this.CheckRowsByKey, str + StringTable.LookupString1352());
            bool flag10 = this.PublishStatusTags(StringTable.LookupString433(), this.InputNames, this.ItemsByKeyAlt, str + StringTable.LookupString1353());
            bool flag11 = this.PublishReadWriteTags(StringTable.LookupString433(), this.InputNames, this.ItemsByKeyAlt, str + StringTable.LookupString1354());
            bool flag12 = this.PublishWriteTags(StringTable.LookupString433(), this.InputNames, this.ItemsByKeyAlt, str + StringTable.LookupString1355());
            bool flag13 = this.ExportWriteBlocks(StringTable.LookupString433(), this.InputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1356());
            bool flag14 = this.PublishBooleanTags(StringTable.LookupString433(), this.InputNames, this.ItemsByKeyAlt, str + StringTable.LookupString1357());
            // The two PublishTagBatch calls pair LookupString1358() with LookupString1359() and
            // LookupString1360() with LookupString1361(). ValidateWriteSection pairs these last
            // arguments in the opposite order.
            bool flag15 = this.PublishTagBatch(StringTable.LookupString433(), this.InputNames, this.ItemsByKey, str + StringTable.LookupString1358(), StringTable.LookupString1359());
            bool flag16 = this.PublishTagBatch(StringTable.LookupString433(), this.InputNames, this.ItemsByKey, str + StringTable.LookupString1360(), StringTable.LookupString1361());
            bool flag17 = flag && flag2 && flag3 && flag4 && flag5 && flag6 && flag7 && flag8 && flag9 && flag10 && flag11 && flag12 && flag13 && flag14 && flag15 && flag16;
            if (flag17)
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Same pattern for the LookupString436() section with OutputNames. The one difference is
        /// the first checked step: in place of SaveNumberedList, WriteGroupedJsonFile writes to str
        /// itself, receiving the process item collections, RequiredProcessNames and the
        /// ScanRowsByKey pair.
        /// </summary>
        private bool ValidateWriteSection(string str)
        {
            bool result = false;
            WriteDefaultFile(str);
            bool flag = this.WriteGroupedJsonFile(StringTable.LookupString436(), this.ProcessItems, this.ProcessItemsAlt, this.RequiredProcessNames, this.ScanRowsByKey, this.ScanRowsByKeyAlt, str);
            bool flag2 = this.BuildAndWriteEntries(StringTable.LookupString436(), this.OutputNames, this.ScanRowsByKey, this.ScanRowsByKeyAlt, str + StringTable.LookupString1362());
            bool flag3 = this.ExportMappedPoints(StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1363());
            bool flag4 = this.ExportDetailedPoints(StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1364());
            bool flag5 = this.ExportIndexedRanges(StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1365());
            bool flag6 = this.ExportWriteBlocks(StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1366());
            bool flag7 = this.ExportWriteBlocks(StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1367());
            bool flag8 = this.ExportFunctionCodes(StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, str + StringTable.LookupString1368());
            bool flag9 = this.BuildAndWriteEntries(StringTable.LookupString436(), this.OutputNames, this.ScanRowsByKeyAlt, this.CheckRowsByKey, str + StringTable.LookupString1369());
            bool flag10 = this.PublishStatusTags(StringTable.LookupString436(), this.OutputNames, this.ItemsByKeyAlt, str + StringTable.LookupString1370());
            bool flag11 = this.PublishReadWriteTags(StringTable.LookupString436(), this.OutputNames, this.ItemsByKeyAlt, str + StringTable.LookupString1371());
            bool flag12 = this.PublishWriteTags(StringTable.LookupString436(), this.OutputNames, this.ItemsByKeyAlt, str + StringTable.LookupString1372());
            bool flag13 = this.ExportWriteBlocks(StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, this.ItemsByKeyAlt, str + StringTable.LookupString1373());
            bool flag14 = this.PublishBooleanTags(StringTable.LookupString436(), this.OutputNames, this.ItemsByKeyAlt, str + StringTable.LookupString1374());
            // Here LookupString1375() goes with LookupString1361(), and LookupString1376() goes
            // with LookupString1359().
            bool flag15 = this.PublishTagBatch(StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, str + StringTable.LookupString1375(), StringTable.LookupString1361());
            bool flag16 = this.PublishTagBatch(StringTable.LookupString436(), this.OutputNames, this.ItemsByKey, str + StringTable.LookupString1376(), StringTable.LookupString1359());
            // As in the scan section, every call above has already run when this check is made, so
            // a failing step does not keep later steps from running.
            bool flag17 = flag && flag2 && flag3 && flag4 && flag5 && flag6 && flag7 && flag8 && flag9 && flag10 && flag11 && flag12 && flag13 && flag14 && flag15 && flag16;
            if (flag17)
            {
                result = true;
            }
            return result;
        }
    }
}
