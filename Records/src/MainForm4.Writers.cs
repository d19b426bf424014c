using App.Strings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Records
{
    // XML and JSON writers of the configuration export, written from their callers and modelled on
    // the writers beside them (ExportFunctionCodes, SaveFlagJsonFile, OpcUaMqttExporter, ...).
    public partial class MainForm4
    {
        private XmlElement CreateTextElement(XmlDocument document, string name, string text)
        {
            XmlElement element = document.CreateElement(name);
            element.InnerText = text;
            return element;
        }

        /// <summary>
        /// Writes a document holding only the declaration and an empty root element: the
        /// placeholder for an XML file that has no entries.
        /// </summary>
        private bool WriteXmlDocument(string path, string rootName)
        {
            bool written = false;
            try
            {
                XmlDocument document = new XmlDocument();
                document.AppendChild(document.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null));
                document.AppendChild(document.CreateElement(rootName));
                File.WriteAllText(path, document.OuterXml);
                written = true;
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return written;
        }

        /// <summary>
        /// Writes the empty-content text SaveJsonFile also writes when there is nothing to save.
        /// </summary>
        private bool WriteBlankFile(string path)
        {
            bool written = false;
            try
            {
                File.WriteAllText(path, StringTable.LookupString1344());
                written = true;
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return written;
        }

        /// <summary>
        /// Puts the device list file, which every section folder holds, into the folder before the
        /// exports of that section write beside it.
        /// </summary>
        private void WriteDefaultFile(string folder)
        {
            WriteBlankFile(folder + StringTable.nD());
        }

        /// <summary>
        /// The first section without columns or rows: every file of that section is written as a
        /// placeholder, as ExportNamedFiles and ExportBaseFiles do for the other two.
        /// </summary>
        private bool CreateConfigFiles(string folder)
        {
            var names = new List<string>
            {
                StringTable.nD(), StringTable.NF(), StringTable.mX(), StringTable.mz(), StringTable.Nc(), StringTable.mx(), StringTable.NE(), StringTable.ND(),
                StringTable.NB(), StringTable.NC(), StringTable.Na(), StringTable.my(), StringTable.mZ(), StringTable.mY(), StringTable.NA()
            };
            return names.Select(name => WriteBlankFile(folder + name)).ToList().All(written => written);
        }

        /// <summary>
        /// Numbered columns "number$name$text$text$n$n$n$..." of the first section, one entry per
        /// number, in the shape BuildAndWriteEntries gives the same section (AppendEntry). The file
        /// takes the name the second section's settings file (ExportBooleanJson) has in its folder.
        /// </summary>
        private bool WriteDeviceJson(string folder, List<string> columns)
        {
            bool written = false;
            try
            {
                JObject root = new JObject();
                foreach (string column in columns)
                {
                    string[] fields = column.Split('$');
                    root.Add(new JProperty(fields[0], new JObject(
                        new JProperty(StringTable.Em(), fields[2]), new JProperty(StringTable.EN(), fields[3]), new JProperty(StringTable.kX(), int.Parse(fields[4])),
                        new JProperty(StringTable.EO(), int.Parse(fields[5])), new JProperty(StringTable.Eo(), int.Parse(fields[6])))));
                }
                File.WriteAllText(folder + StringTable.NF(), JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.Indented));
                written = true;
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return written;
        }

        /// <summary>
        /// The numbered names of the first section, in the shape SaveNumberedList writes.
        /// </summary>
        private bool WriteNodeJson(string folder, List<string> columns)
        {
            bool written = false;
            try
            {
                JObject nodes = new JObject();
                foreach (string column in columns)
                {
                    string[] fields = column.Split('$');
                    nodes.Add(new JProperty(fields[0], new JObject(new JProperty(StringTable.EM(), fields[1]))));
                }
                JObject root = new JObject(new JProperty(StringTable.LD(), nodes));
                File.WriteAllText(folder + StringTable.nD(), JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.Indented));
                written = true;
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return written;
        }

        /// <summary>
        /// One JSON file per section and entry list: rows of the entry's module (Column03), one per
        /// point, keyed by function, data type and address under the entry number.
        /// </summary>
        private bool PublishRows(string section, List<string> names, Dictionary<string, List<DelimitedRow>> rowsBySection, string path, Func<DelimitedRow, bool> include, Func<DelimitedRow, JObject> build)
        {
            try
            {
                bool hasData = false;
                JObject root = new JObject();
                List<DelimitedRow> rows = rowsBySection.TryGetValue(section, out var found) ? found : new List<DelimitedRow>();
                foreach (string name in names)
                {
                    string[] parts = name.Split('$');
                    var matches = rows.Where(row => row.Column03 == parts[1] && include(row))
                        .GroupBy(row => new { row.Column03, row.Column04, row.Column05, row.Column06, row.Column08 }).Select(group => group.First());
                    foreach (DelimitedRow row in matches)
                    {
                        string key = converter.FunctionCodeDataTypeAddressCombination(converter.FunctionToWord(row.Column06), row.Column05, int.Parse(row.Column08));
                        if (!root.ContainsKey(parts[0]))
                        {
                            root.Add(new JProperty(parts[0], new JObject()));
                        }
                        ((JObject)root[parts[0]]).Add(new JProperty(key, build(row)));
                        hasData = true;
                    }
                }
                return SaveJsonFile(path, root, hasData);
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
                return false;
            }
        }

        private bool IsWordFunction(DelimitedRow row)
        {
            string functionWord = converter.FunctionToWord(row.Column06);
            return functionWord == StringTable.LookupString1292() || functionWord == StringTable.LookupString1293();
        }

        // Every point, as SaveFlagJsonFile writes it.
        private bool PublishStatusTags(string section, List<string> names, Dictionary<string, List<DelimitedRow>> rowsBySection, string path)
        {
            return PublishRows(section, names, rowsBySection, path, row => true, row => new JObject(
                new JProperty(StringTable.LookupString1390(), StringTable.LookupString23()), new JProperty(StringTable.LookupString1391(), false), new JProperty(StringTable.LookupString641(), row.Column04)));
        }

        // Every point with its access code.
        private bool PublishReadWriteTags(string section, List<string> names, Dictionary<string, List<DelimitedRow>> rowsBySection, string path)
        {
            return PublishRows(section, names, rowsBySection, path, row => true, row => new JObject(
                new JProperty(StringTable.LookupString1329(), converter.FuntionCodeToAccess(row.Column06))));
        }

        // The writable points: every function code except the two that get no subscribe topic.
        private bool PublishWriteTags(string section, List<string> names, Dictionary<string, List<DelimitedRow>> rowsBySection, string path)
        {
            return PublishRows(section, names, rowsBySection, path, row => row.Column06 != StringTable.LookupString1318() && row.Column06 != StringTable.LookupString1142(), row => new JObject(
                new JProperty(StringTable.LookupString1390(), StringTable.LookupString23()), new JProperty(StringTable.LookupString1391(), false), new JProperty(StringTable.LookupString641(), row.Column04)));
        }

        // Word points, as SaveBoolJsonFile writes them.
        private bool PublishBooleanTags(string section, List<string> names, Dictionary<string, List<DelimitedRow>> rowsBySection, string path)
        {
            return PublishRows(section, names, rowsBySection, path, IsWordFunction, row => new JObject(new JProperty(StringTable.LookupString1135(), false)));
        }

        /// <summary>
        /// Word points, as SaveTypedJsonFile (kind LookupString1359: the address as its text) or
        /// SaveWordJsonFile (any other kind: the address as a number) writes them.
        /// </summary>
        private bool PublishTagBatch(string section, List<string> names, Dictionary<string, List<DelimitedRow>> rowsBySection, string path, string kind)
        {
            return PublishRows(section, names, rowsBySection, path, IsWordFunction, row => new JObject(
                new JProperty(StringTable.LookupString516(), kind == StringTable.LookupString1359() ? (JToken)row.Column08 : int.Parse(row.Column08)),
                new JProperty(StringTable.LookupString452(), row.Column04), new JProperty(StringTable.LookupString513(), row.Column05),
                new JProperty(StringTable.LookupString518(), NormalizeEmptyValue(row.Column10))));
        }

        /// <summary>
        /// Writes the broker notes of the workbook, each with a new client id, and records
        /// "group$host$port$clientId" in bitwiseLines, where AppendGroupElement looks them up.
        /// </summary>
        private bool PublishScanResults(Dictionary<string, List<Note>> notesBySheet)
        {
            bool written = false;
            try
            {
                JObject root = new JObject();
                List<Note> notes = notesBySheet.TryGetValue(StringTable.LookupString1179(), out var found) ? found : new List<Note>();
                foreach (Note note in notes)
                {
                    string clientId = GenerateRandomString(16);
                    root.Add(new JProperty(note.a(), new JObject(new JProperty(StringTable.Lq(), note.B()), new JProperty(StringTable.Em(), note.b()),
                        new JProperty(StringTable.EN(), int.Parse(note.C())), new JProperty(StringTable.md(), clientId))));
                    bitwiseLines.Add(note.B() + StringTable.LookupString71() + note.b() + StringTable.LookupString71() + note.C() + StringTable.LookupString71() + clientId);
                }
                File.WriteAllText(StringTable.LookupString1218() + StringTable.LN(), JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.Indented));
                written = true;
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return written;
        }

        /// <summary>
        /// The third section (LookupString437) of ValidateAllExports, beside ValidateScanSection and
        /// ValidateWriteSection: its names (ExtraNames), the files ExportTagGroup writes for it, and
        /// the module, point and schedule files that J8 reads back for this section's sheet.
        /// </summary>
        private bool RunDeviceCycle(string folder)
        {
            WriteDefaultFile(folder);
            bool namesSaved = WriteGroupedJsonFile(StringTable.LookupString437(), ProcessItemsThird, ProcessItemsFourth, tagNames, ScanRowsByKey, ScanRowsByKeyAlt, folder);
            bool modulesSaved = BuildAndWriteEntries(StringTable.LookupString437(), ExtraNames, ScanRowsByKey, ScanRowsByKeyAlt, folder + StringTable.LookupString1378());
            bool pointsSaved = ExportMappedPoints(StringTable.LookupString437(), ExtraNames, ItemsByKey, ItemsByKeyAlt, folder + StringTable.LookupString1377());
            bool scheduleSaved = BuildAndWriteEntries(StringTable.LookupString437(), ExtraNames, ScanRowsByKeyAlt, CheckRowsByKey, folder + StringTable.LookupString1380());
            bool activeSaved = ExportFunctionCodes(StringTable.LookupString437(), ExtraNames, ItemsByKey, folder + StringTable.LookupString1379());
            bool flagSaved = PublishStatusTags(StringTable.LookupString437(), ExtraNames, ItemsByKeyAlt, folder + StringTable.LookupString1381());
            return namesSaved && modulesSaved && pointsSaved && scheduleSaved && activeSaved && flagSaved;
        }

        /// <summary>
        /// Starts a station of the value-items file: version, index and module, and the address
        /// element naming the settings entry (its number) the module belongs to.
        /// </summary>
        private XmlElement BuildSectionXml(string name, string language, XmlDocument document, XmlElement station, XmlElement address, List<string> settings)
        {
            station.AppendChild(CreateTextElement(document, StringTable.Version(), StringTable.Ver()));
            station.AppendChild(CreateTextElement(document, StringTable.Index(), RecordCounter.ToString()));
            station.AppendChild(CreateTextElement(document, StringTable.ModuleName(), name));
            address.AppendChild(CreateTextElement(document, StringTable.PortAddress(), converter.GetListString(settings, name).Split('$')[0]));
            station.AppendChild(address);
            return station;
        }

        /// <summary>
        /// Adds one point of a row "number$module$name$type$function$channel$address$flag..." to the
        /// device block.
        /// </summary>
        private XmlElement BuildTagXml(string language, XmlDocument document, XmlElement station, XmlElement device, string[] fields)
        {
            XmlElement point = document.CreateElement(StringTable.Mitsibushi_Materials());
            point.AppendChild(CreateTextElement(document, StringTable.MaterialsName(), fields[6]));
            point.AppendChild(CreateTextElement(document, StringTable.DataType(), converter.DataTypeToStringNumber(fields[3])));
            point.AppendChild(CreateTextElement(document, StringTable.Variable(), converter.BoolStringToIntString(fields[7])));
            point.AppendChild(CreateTextElement(document, StringTable.OPC_Nameid(), converter.OPCUA_NameId(language, fields[1], fields[2], fields[0], fields[4])));
            device.AppendChild(point);
            return station;
        }

        /// <summary>
        /// Closes a device block: the first row (lowest address) gives the start point, the group
        /// the number of points; the block joins the station.
        /// </summary>
        private XmlElement BuildItemXml(string language, XmlDocument document, XmlElement station, XmlElement device, List<string> first, List<string> group, List<string> settings)
        {
            string[] fields = first[0].Split('$');
            device.AppendChild(CreateTextElement(document, StringTable.OPC_Nameid(), fields[0]));
            device.AppendChild(CreateTextElement(document, StringTable.Function(), converter.FunctionNarrativeToNumber(converter.FunctionToTextNarrative(fields[4]))));
            device.AppendChild(CreateTextElement(document, StringTable.StartPoint(), fields[6]));
            device.AppendChild(CreateTextElement(document, StringTable.TotalNumber(), group.Count.ToString()));
            station.AppendChild(device);
            return station;
        }

        // A topic given in the row's own column replaces the one built from the row.
        private string BuildPublishTopic(string type, string gatewayId, string ioAddress, string startCh, string arrangementOrder, string topicId, string wordDataType, string prefix, string topic)
        {
            return prefix + (string.IsNullOrEmpty(topic) ? converter.Mqtt_PublishTopicTextCombination(gatewayId, ioAddress, startCh, arrangementOrder, topicId, wordDataType) : topic);
        }

        private string BuildSubscribeTopic(string type, string gatewayId, string ioAddress, string startCh, string arrangementOrder, string topicId, string wordDataType, string prefix, string topic)
        {
            return prefix + (string.IsNullOrEmpty(topic) ? converter.Mqtt_SubscribeTopicTextCombination(gatewayId, ioAddress, startCh, arrangementOrder, topicId, wordDataType) : topic);
        }

        /// <summary>
        /// The topic prefix of a section: the three values EditSettings reads for the first
        /// (LookupString433 / Ei), second (LookupString436 / EK) and third section.
        /// </summary>
        private string ResolveTopicPrefix(string section)
        {
            if (section == StringTable.LookupString433() || section == StringTable.Ei())
            {
                return firstOutputPath;
            }
            if (section == StringTable.LookupString436() || section == StringTable.EK())
            {
                return secondOutputPath;
            }
            return SlaveName;
        }

        /// <summary>
        /// The sort ids named in the settings of the three protocols (comma lists in the column
        /// AppendMappedElements reads), once each, in ascending order.
        /// </summary>
        private List<int> CollectDistinctSortedIds()
        {
            var ids = new List<int>();
            foreach (var (settings, column) in new[] { (BitwiseDetails, 9), (FunctionItemHeaders, 7), (BitwiseColumns, 9) })
            {
                foreach (string line in settings)
                {
                    ids.AddRange(line.Split('$')[column].Split(',').Select(int.Parse));
                }
            }
            return ids.Distinct().OrderBy(id => id).ToList();
        }
    }
}
