/*
 * Builds an XML configuration document from tag tables keyed by protocol and writes it to a file.
 * SaveXmlFile resets the module counter and then calls AddModule once for each of three protocol
 * keys. The ENET and 232C calls use the overload that also takes serial-setting lists, while the
 * EIP call uses the one that does not. For each address entry, AddModule merges the regular and
 * status lists, keeps the rows and tag items that match the address, and writes a module only when
 * both sides match. NewModule then writes the header and the PLC element, and SearchingAction
 * splits the matched rows into communication tables.
 */
using OpcUaAndMqttConvertInformation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using App.Strings;

namespace Records
{
    public class OpcUaMqttExporter
    {
        /// <summary>
        /// Shared converter that turns protocol names, data types, functions, parity and booleans
        /// into the text the output expects. Every element builder below calls it.
        /// </summary>
        OpcUaAndMqttFunction OpcUaFunction = new OpcUaAndMqttFunction();
        /// <summary>
        /// Running count of modules written in the current save. NewModule writes it as the module
        /// Index before AddModule increments it, so indexes run 0, 1, 2 and so on across all three
        /// protocol passes.
        /// </summary>
        int TotalTable = 0;
        /// <summary>
        /// Returns true only when the whole document was built and written. Any exception thrown on
        /// the way, such as a malformed address entry or a non-numeric start value, is shown in a
        /// message box and gives false. In that case File.WriteAllText is never reached, because it
        /// is the last step.
        /// </summary>
        public bool SaveXmlFile(string FileName,
                              Dictionary<string, List<TagItem>> Class_Mitsibushi_Dictionary,
                              Dictionary<string, List<DelimitedRow>> Class_Siemens_Dictionary,
                              Dictionary<string, List<TagItem>> Class_Mitsubishi_Status_Dictionary,
                              Dictionary<string, List<DelimitedRow>> Class_Siemens_Status_Dictionary,
                              Dictionary<string, List<Note>> Class_ReciprocatingCommand_Dictionary,
                              List<Account> Class_Mitsubishi_SerialList, 
                              List<Account> Class_Siemens_SerialList,
                              List<Account> Class_Mitsubishi_StatusSerialList,
                              List<Account> Class_Siemens_StatusSerialList,
                              List<string> EIPAddress, List<string> ENETAddress, List<string> _232CAddress)
        {
            // The counter must be reset here because the exporter instance keeps it between calls.
            // Without the reset, a second save would continue numbering from where the first one
            // stopped.
            TotalTable = 0;
            bool Result = false;

            try
            {

                XmlDocument Doc = new XmlDocument();

                XmlDeclaration D = Doc.CreateXmlDeclaration(StringTable.XmlVersion(), StringTable.Code(), null);
                Doc.AppendChild(D);

                // Every module from all three protocol passes is appended under this single root
                // element. They appear in the order ENET, then 232C, then EIP.
                XmlElement Root = Doc.CreateElement(StringTable.Configuration());
                Doc.AppendChild(Root);

                // The named serial-list arguments make this call, and the 232C call below, bind to
                // the overload that builds a serial block. ENET modules therefore also get COM
                // port and baud settings rather than a network element.
                AddModule(Root, Doc, StringTable.ENET(),
                          Class_Siemens_SearchDictionary: Class_Siemens_Dictionary,
                          Class_Siemens_Status_SearchDictionary: Class_Siemens_Status_Dictionary,
                          Class_Mitsib_SearchDictionary: Class_Mitsibushi_Dictionary,
                          Class_Mitsib_Status_SearchDictionary: Class_Mitsubishi_Status_Dictionary,
                          IPAddress_Distinguish: ENETAddress,
                          Class_SerialList_1: Class_Mitsubishi_SerialList,
                          Class_SerialList_2: Class_Siemens_SerialList);

                // The 232C pass gets the status serial lists, whereas the ENET pass above gets the
                // regular ones. Each pass builds its own port lookup from the pair it receives.
                AddModule(Root, Doc, StringTable._232C(), 
                          Class_Siemens_SearchDictionary: Class_Siemens_Dictionary,
                          Class_Siemens_Status_SearchDictionary: Class_Siemens_Status_Dictionary,
                          Class_Mitsib_SearchDictionary: Class_Mitsibushi_Dictionary,
                          Class_Mitsib_Status_SearchDictionary: Class_Mitsubishi_Status_Dictionary,
                          IPAddress_Distinguish: _232CAddress,
                          Class_SerialList_1: Class_Mitsubishi_StatusSerialList,
                          Class_SerialList_2: Class_Siemens_StatusSerialList);

                /* 이더넷아이피 */
                AddModule(Root, Doc, StringTable.EIP(),
                          Class_Siemens_SearchDictionary: Class_Siemens_Dictionary,
                          Class_Siemens_Status_SearchDictionary: Class_Siemens_Status_Dictionary,
                          Class_Mitsib_SearchDictionary: Class_Mitsibushi_Dictionary,
                          Class_Mitsib_Status_SearchDictionary: Class_Mitsubishi_Status_Dictionary,
                          IPAddress_Distinguish: EIPAddress);

                // OuterXml gives the document without indentation, including the declaration added
                // first. WriteAllText replaces any existing file at that path.
                string Value = Doc.OuterXml;
                File.WriteAllText(FileName, Value);
                Result = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return Result;
        }

        /* EIP */
        private void AddModule(XmlElement ModuleElement, XmlDocument Doc, string Pro_Verify,
                               Dictionary<string, List<DelimitedRow>> Class_Siemens_SearchDictionary,
                               Dictionary<string, List<DelimitedRow>> Class_Siemens_Status_SearchDictionary,
                               Dictionary<string, List<TagItem>> Class_Mitsib_SearchDictionary, 
                               Dictionary<string, List<TagItem>> Class_Mitsib_Status_SearchDictionary,
                               List<string> IPAddress_Distinguish)
        {

            // Each entry is expected in the form "X$Y". Y is the key that tags and rows are
            // matched against, and X is the address text written into the module. An entry with no
            // '$' throws an IndexOutOfRangeException at the index below, which aborts the whole
            // save.
            foreach (string address_Temp in IPAddress_Distinguish)
            {
                var info = new List<string>();
                string[] Split_Address = address_Temp.Split('$');
                info.Add(Split_Address[1]);

                string IpAddress = Split_Address[0];

                // TryGetValue leaves the list null when the protocol key is absent. The null
                // checks below then skip it, so a protocol with no data produces empty sequences
                // instead of an exception.
                List<DelimitedRow> Siemens_SearchList = null;
                Class_Siemens_SearchDictionary.TryGetValue(Pro_Verify, out Siemens_SearchList);

                List<DelimitedRow> SiemensStatus_SearchList = null;
                Class_Siemens_Status_SearchDictionary.TryGetValue(Pro_Verify, out SiemensStatus_SearchList);

                IEnumerable<DelimitedRow> MergedData_Siemens = Enumerable.Empty<DelimitedRow>();
                if (Siemens_SearchList != null)
                {
                    MergedData_Siemens = MergedData_Siemens.Concat(Siemens_SearchList);
                }
                if (SiemensStatus_SearchList != null)
                {
                    MergedData_Siemens = MergedData_Siemens.Concat(SiemensStatus_SearchList);
                }

                // Rows from the main list come before the status rows because of the Concat order,
                // so in each duplicate group the main-list row is the one kept. Two rows count as
                // duplicates only when Column03, 04, 05, 06 and 08 all match. Column07 and
                // Column09 are not part of the key, so a row differing only there is dropped.
                var ConvertData_Siemens = MergedData_Siemens
                                          .Where(data => data.Column03 == info[0]) // IP 일치하는 항목 필터링
                                          .GroupBy(data => new { data.Column03, data.Column04, data.Column05, data.Column06, data.Column08 })
                                          .Select(group => group.First()) // 각 그룹에서 첫 번째 항목 선택
                                          .ToList();


                List<TagItem> Mitsubishi_SearchList = null;
                Class_Mitsib_SearchDictionary.TryGetValue(Pro_Verify, out Mitsubishi_SearchList);

                List<TagItem> MitsubishiStatus_SearchList = null;
                Class_Mitsib_Status_SearchDictionary.TryGetValue(Pro_Verify, out MitsubishiStatus_SearchList);

                IEnumerable<TagItem> MergedData_Mitsubish = Enumerable.Empty<TagItem>();
                if (Mitsubishi_SearchList != null)
                {
                    MergedData_Mitsubish = MergedData_Mitsubish.Concat(Mitsubishi_SearchList);
                }
                if (MitsubishiStatus_SearchList != null)
                {
                    MergedData_Mitsubish = MergedData_Mitsubish.Concat(MitsubishiStatus_SearchList);
                }

                // Every item that passes the filter has the same IpAddress, so the grouping yields
                // at most one group. The result therefore holds at most one item: the first
                // matching tag item, with the main list checked before the status list.
                var ConvertData_Mitsubish = MergedData_Mitsubish
                                           .Where(data => data.IpAddress() == info[0]) // IP 일치하는 항목 필터링
                                           .GroupBy(data => new { IpAddress = data.IpAddress() }) // IP 기준으로 그룹화
                                           .Select(group => group.First()) // 각 그룹에서 첫 번째 항목 선택
                                           .ToList();

                // A module is written only when the address has both matching rows and a matching
                // tag item. If either side is empty, the entry is silently skipped and the counter
                // does not advance.
                if (ConvertData_Siemens.Any() && ConvertData_Mitsubish.Any())
                {
                    this.NewModule(ModuleElement, Doc, Pro_Verify, ConvertData_Mitsubish[0], ConvertData_Siemens, IpAddress);
                    TotalTable++;
                }

            }
        }

        /* ENET, 232C */
        private void AddModule(XmlElement ModuleElement, XmlDocument Doc, string Pro_Verify,
                               Dictionary<string, List<DelimitedRow>> Class_Siemens_SearchDictionary,
                               Dictionary<string, List<DelimitedRow>> Class_Siemens_Status_SearchDictionary,
                               Dictionary<string, List<TagItem>> Class_Mitsib_SearchDictionary,
                               Dictionary<string, List<TagItem>> Class_Mitsib_Status_SearchDictionary,
                               List<string> IPAddress_Distinguish,
                               List<Account> Class_SerialList_1,
                               List<Account> Class_SerialList_2)
        {
            // Builds the port-to-setting lookup used for every module in this pass. Entries from
            // the first list win over the second, because grouping on the trimmed port (ignoring
            // case) keeps the first item of each group. For example, "COM1 " in list one and
            // "com1" in list two leave only the list-one entry under key "COM1". Blank ports are
            // then dropped, and because the keys are already unique, ToDictionary cannot meet a
            // duplicate.
            Dictionary<string, Account> SerialSetting_SearchDictionary = Class_SerialList_1.Concat(Class_SerialList_2)
                                                                         .GroupBy(data => data.Port()?.Trim(), StringComparer.OrdinalIgnoreCase)
                                                                         .Select(group => group.First())
                                                                         .ToList()
                                                                         .Where(data => !string.IsNullOrWhiteSpace(data.Port()))
                                                                         .ToDictionary(data => data.Port().Trim(), data => data, StringComparer.OrdinalIgnoreCase);

            foreach (string address_Temp in IPAddress_Distinguish)
            {
                var info = new List<string>();
                // Same "X$Y" split as in the EIP overload. A missing '$' throws here and ends the
                // save.
                string[] Split_Address = address_Temp.Split('$');
                info.Add(Split_Address[1]);

                string IpAddress = Split_Address[0];

                List<DelimitedRow> Siemens_SearchList = null;
                Class_Siemens_SearchDictionary.TryGetValue(Pro_Verify, out Siemens_SearchList);

                List<DelimitedRow> SiemensStatus_SearchList = null;
                Class_Siemens_Status_SearchDictionary.TryGetValue(Pro_Verify, out SiemensStatus_SearchList);

                IEnumerable<DelimitedRow> MergedData_Siemens = Enumerable.Empty<DelimitedRow>();
                if (Siemens_SearchList != null)
                {
                    MergedData_Siemens = MergedData_Siemens.Concat(Siemens_SearchList);
                }
                if (SiemensStatus_SearchList != null)
                {
                    MergedData_Siemens = MergedData_Siemens.Concat(SiemensStatus_SearchList);
                }

                var ConvertData_Siemens = MergedData_Siemens
                                          .Where(data => data.Column03 == info[0]) // IP 일치하는 항목 필터링
                                          .GroupBy(data => new { data.Column03, data.Column04, data.Column05, data.Column06, data.Column08 })
                                          .Select(group => group.First()) // 각 그룹에서 첫 번째 항목 선택
                                          .ToList();


                List<TagItem> Mitsubishi_SearchList = null;
                Class_Mitsib_SearchDictionary.TryGetValue(Pro_Verify, out Mitsubishi_SearchList);

                List<TagItem> MitsubishiStatus_SearchList = null;
                Class_Mitsib_Status_SearchDictionary.TryGetValue(Pro_Verify, out MitsubishiStatus_SearchList);

                IEnumerable<TagItem> MergedData_Mitsubish = Enumerable.Empty<TagItem>();
                if (Mitsubishi_SearchList != null)
                {
                    MergedData_Mitsubish = MergedData_Mitsubish.Concat(Mitsubishi_SearchList);
                }
                if (MitsubishiStatus_SearchList != null)
                {
                    MergedData_Mitsubish = MergedData_Mitsubish.Concat(MitsubishiStatus_SearchList);
                }

                var ConvertData_Mitsubish = MergedData_Mitsubish
                                           .Where(data => data.IpAddress() == info[0]) // IP 일치하는 항목 필터링
                                           .GroupBy(data => new { IpAddress = data.IpAddress() }) // IP 기준으로 그룹화
                                           .Select(group => group.First()) // 각 그룹에서 첫 번째 항목 선택
                                           .ToList();

                // From here on the overload differs from the EIP one only in looking up a serial
                // setting and passing it on.
                if (ConvertData_Siemens.Any() && ConvertData_Mitsubish.Any())
                {

                    Account SerialSetting = null;
                    // The port is trimmed to match the trimmed dictionary keys. When the tag item
                    // has no port, or the port is not in the lookup, SerialSetting stays null and
                    // the serial block falls back to its defaults.
                    if (!string.IsNullOrWhiteSpace(ConvertData_Mitsubish[0].ComPort()))
                    {
                        SerialSetting_SearchDictionary.TryGetValue(ConvertData_Mitsubish[0].ComPort().Trim(), out SerialSetting);
                    }

                    /* 시리얼 설정 넘김 */
                    this.NewModule(ModuleElement, Doc, Pro_Verify, ConvertData_Mitsubish[0], ConvertData_Siemens, IpAddress, SerialSetting);
                    TotalTable++;
                }

            }
        }

        /// <summary>
        /// Writes one module for the EIP pass. The PLC element comes from the network overload of
        /// Mitsibushi_PLC, using the tag item's port address and network module name.
        /// </summary>
        private void NewModule(XmlElement ModuleElement, XmlDocument Doc, string Pro_Verify, TagItem info, List<DelimitedRow> Data_List, string IP_Address)
        {

            XmlElement ModuleEL = Doc.CreateElement(StringTable.Module());

                XmlElement VersionEL = Doc.CreateElement(StringTable.Version());
                VersionEL.InnerText = StringTable.Ver();
            ModuleEL.AppendChild(VersionEL);

                XmlElement IndexEL = Doc.CreateElement(StringTable.Index());
                IndexEL.InnerText = TotalTable.ToString();
            ModuleEL.AppendChild(IndexEL);

                XmlElement ModuleNameEL = Doc.CreateElement(StringTable.ModuleName());
                // When the tag item gives no module name, the string table default is written.
                ModuleNameEL.InnerText = info.ModuleName() ?? StringTable.In();
            ModuleEL.AppendChild(ModuleNameEL);

                XmlElement Mitsibushi_PLCEL = Mitsibushi_PLC(Doc, Pro_Verify, info.PortAddress(), info.NetworkModuleName());
            ModuleEL.AppendChild(Mitsibushi_PLCEL);

                SearchingAction(Doc, ModuleEL, Data_List, IP_Address, info, Pro_Verify);

            ModuleElement.AppendChild(ModuleEL);
        }

        /// <summary>
        /// Writes one module for the ENET and 232C passes. It matches the other overload except for
        /// the module name and the serial PLC element.
        /// </summary>
        private void NewModule(XmlElement ModuleElement, XmlDocument Doc, string Pro_Verify, TagItem info, List<DelimitedRow> Data_List, string IP_Address, Account Command)
        {

            XmlElement ModuleEL = Doc.CreateElement(StringTable.Module());

                XmlElement VersionEL = Doc.CreateElement(StringTable.Version());
                VersionEL.InnerText = StringTable.Ver();
            ModuleEL.AppendChild(VersionEL);

                XmlElement IndexEL = Doc.CreateElement(StringTable.Index());
                IndexEL.InnerText = TotalTable.ToString();
            ModuleEL.AppendChild(IndexEL);

                XmlElement ModuleNameEL = Doc.CreateElement(StringTable.ModuleName());
                // The name comes first from the serial setting's Avatar, then from the tag item,
                // and then from the string table default. A null setting skips straight to the tag
                // item.
                ModuleNameEL.InnerText = Command?.Avatar ?? info.ModuleName() ?? StringTable.In();
            ModuleEL.AppendChild(ModuleNameEL);

                // The tag item's COM port is passed in as the port text, and the serial setting
                // supplies the line parameters.
                XmlElement Mitsibushi_PLCEL = Mitsibushi_PLC(Doc, Pro_Verify, info.ComPort(), Command);
            ModuleEL.AppendChild(Mitsibushi_PLCEL);

                SearchingAction(Doc, ModuleEL, Data_List, IP_Address, info, Pro_Verify);

            ModuleElement.AppendChild(ModuleEL);
        }

        /// <summary>
        /// Builds the network form of the PLC element: a protocol number derived from the protocol
        /// key, then a block holding the port address and module name. Null values fall back to
        /// string table defaults.
        /// </summary>
        private XmlElement Mitsibushi_PLC(XmlDocument Doc, string Method, string PL_Center, string ModuleName)
        {
            XmlElement Mitsibushi_PLCEL = Doc.CreateElement(StringTable.Mitsibushi_PLC());

                XmlElement Communcation_Format_1EL = Doc.CreateElement(StringTable.Communcation_Format_1());
                Communcation_Format_1EL.InnerText = OpcUaFunction.CommunicationFormatToProtocolTypeNumber(Method);
            Mitsibushi_PLCEL.AppendChild(Communcation_Format_1EL);

                XmlElement NetworkHighEL = Doc.CreateElement(StringTable.NetworkHigh());

                    XmlElement PortAddressEL = Doc.CreateElement(StringTable.PortAddress());
                    PortAddressEL.InnerText = PL_Center ?? StringTable.IPAddress();
                NetworkHighEL.AppendChild(PortAddressEL);

                    XmlElement ModuleNameNewEL = Doc.CreateElement(StringTable.ModuleNameNew());
                    ModuleNameNewEL.InnerText = ModuleName ?? StringTable.DefaultModuleName();
                NetworkHighEL.AppendChild(ModuleNameNewEL);

            Mitsibushi_PLCEL.AppendChild(NetworkHighEL);

            return Mitsibushi_PLCEL;
        }

        /// <summary>
        /// Builds the serial form of the PLC element. The protocol number comes from the key, as in
        /// the network form, and a serial block follows it. Every line parameter falls back to a
        /// string table default when the setting is null or returns null.
        /// </summary>
        private XmlElement Mitsibushi_PLC(XmlDocument Doc, string Method, string PL_Center, Account Command)
        {

            XmlElement Mitsibushi_PLCEL = Doc.CreateElement(StringTable.Mitsibushi_PLC());

                XmlElement Communcation_Format_1EL = Doc.CreateElement(StringTable.Communcation_Format_1());
                Communcation_Format_1EL.InnerText = OpcUaFunction.CommunicationFormatToProtocolTypeNumber(Method);
            Mitsibushi_PLCEL.AppendChild(Communcation_Format_1EL);

                XmlElement _232CEL = Doc.CreateElement(StringTable.Serial232C());

                    XmlElement COM_PortEL = Doc.CreateElement(StringTable.COM_Port());
                    // The prefix and the port are concatenated. A null port adds nothing, so the
                    // element then holds the prefix alone.
                    COM_PortEL.InnerText = StringTable.COMPort() + PL_Center;
                _232CEL.AppendChild(COM_PortEL);

                    XmlElement BaudRateEL = Doc.CreateElement(StringTable.BaudRate());
                    BaudRateEL.InnerText = Command?.BaudRate() ?? StringTable.CommunicationSpeed();
                _232CEL.AppendChild(BaudRateEL);

                    XmlElement ParityBitEL = Doc.CreateElement(StringTable.ParityBit());
                    // Like the neighbouring fields, a null Command gives the default, here the
                    // parity that ConfigExporter writes for a new serial row.
                    ParityBitEL.InnerText = OpcUaFunction.ParityReturnLetter(Command?.Parity() ?? StringTable.UK());
                _232CEL.AppendChild(ParityBitEL);

                    XmlElement FlowControl_CTS_RTSEL = Doc.CreateElement(StringTable.FlowControl_RTS_CTS());
                    FlowControl_CTS_RTSEL.InnerText = Command?.RtsCts() ?? StringTable._232WhetherToSet();
                _232CEL.AppendChild(FlowControl_CTS_RTSEL);

                    XmlElement FlowControl_XOn_XOffEL = Doc.CreateElement(StringTable.FlowControl_XOn_XOff());
                    FlowControl_XOn_XOffEL.InnerText = Command?.XonXoff() ?? StringTable.IndividualWhetherToSpecify();
                _232CEL.AppendChild(FlowControl_XOn_XOffEL);

            Mitsibushi_PLCEL.AppendChild(_232CEL);

            return Mitsibushi_PLCEL;
        }

        /// <summary>
        /// Splits the matched rows into consecutive runs that share Column05, Column06 and
        /// Column07, writing one communication table per run. The runs follow list order and
        /// nothing is sorted. Keys A, A, B, A therefore give three tables, holding 2, 1 and 1 rows,
        /// and the two A runs are not merged.
        /// </summary>
        private void SearchingAction(XmlDocument Doc, XmlElement ModuleEL, List<DelimitedRow> Data_List, string IP_Address, TagItem FirstInfo, string Pro_Verify)
        {
            List<XmlElement> Mitsibushi_DataSearchEL = new List<XmlElement>();

            // Before_Data holds the smallest Column08 seen so far in the current run. It starts
            // from this string table value and is reset to it after each table.
            string Before_Data = StringTable.LookupString23();
            int Count = 0;
            for (int i = 0; i < Data_List.Count; i++)
            {
                XmlElement ActionEL = this.ActionSearching(Doc, Data_List[i], IP_Address, Pro_Verify);
                Mitsibushi_DataSearchEL.Add(ActionEL);
                Count++;

                // If any Column08 in a run is not an integer, GetMinNum throws and the whole save
                // fails.
                Before_Data = GetMinNum(Before_Data, Data_List[i].Column08);

                bool Bool = false;
                // A run ends when the next row differs in any of the three columns, or when this
                // row is the last one. The last row therefore always closes the final table.
                if (i + 1 < Data_List.Count)
                {
                    if (Data_List[i].Column05 != Data_List[i + 1].Column05 ||
                        Data_List[i].Column06 != Data_List[i + 1].Column06 ||
                        Data_List[i].Column07 != Data_List[i + 1].Column07)
                    {
                        Bool = true;
                    }
                }
                else
                {
                    Bool = true;
                }

                if (Bool)
                {
                    // The current row is passed as the run's representative, so the table's
                    // function is taken from the run's last row. Count is the number of rows in
                    // the run.
                    XmlElement CommunicationTableEL = this.NewCommunicationTable(Doc, Mitsibushi_DataSearchEL, IP_Address, Data_List[i], FirstInfo, Before_Data, Count);
                    ModuleEL.AppendChild(CommunicationTableEL);
                    // Clear is safe here because NewCommunicationTable has already appended every
                    // collected element to the new block node. The block node holds its own
                    // references to them, so clearing the list removes nothing from the document.
                    Mitsibushi_DataSearchEL.Clear();
                    Before_Data = StringTable.LookupString23();
                    Count = 0;
                }
            }
        }

        /// <summary>
        /// Turns one row into a materials element. Column08 becomes the name, Column05 the mapped
        /// data type, and Column09 the converted variable flag. The OPC name id is built from the
        /// protocol, Column03, Column04, the address text and Column06.
        /// </summary>
        private XmlElement ActionSearching(XmlDocument Doc, DelimitedRow info, string IP_Address, string Method)
        {
            XmlElement Mitsibushi_MaterialsEL = Doc.CreateElement(StringTable.Mitsibushi_Materials());

                XmlElement MaterialsNameEL = Doc.CreateElement(StringTable.MaterialsName());
                MaterialsNameEL.InnerText = info.Column08;
            Mitsibushi_MaterialsEL.AppendChild(MaterialsNameEL);

                XmlElement DataTypeEL = Doc.CreateElement(StringTable.DataType());
                DataTypeEL.InnerText = OpcUaFunction.DataTypeToStringNumber(info.Column05);
            Mitsibushi_MaterialsEL.AppendChild(DataTypeEL);

                XmlElement VariableEL = Doc.CreateElement(StringTable.Variable());
                VariableEL.InnerText = OpcUaFunction.BoolStringToIntString(info.Column09);
            Mitsibushi_MaterialsEL.AppendChild(VariableEL);

                XmlElement OPC_NameidEL = Doc.CreateElement(StringTable.OPC_Nameid());
                OPC_NameidEL.InnerText = OpcUaFunction.OPCUA_NameId(Method, info.Column03, info.Column04, IP_Address, info.Column06);
            Mitsibushi_MaterialsEL.AppendChild(OPC_NameidEL);

            return Mitsibushi_MaterialsEL;
        }

        /// <summary>
        /// Moves the run's materials elements under a new data-search element and then appends the
        /// table-level fields after them. Bit, station number and CPU number come from the module's
        /// tag item, with a string table default for each null value.
        /// </summary>
        private XmlElement NewCommunicationTable(XmlDocument Doc, List<XmlElement> ActionEL, string IP_Address, DelimitedRow info, TagItem FirstInfo, string Before_Data, int Count)
        {
            XmlElement Mitsibushi_DataSearchEL = Doc.CreateElement(StringTable.Mitsibushi_Datasearch());

            foreach (XmlElement Data in ActionEL)
            {
                Mitsibushi_DataSearchEL.AppendChild(Data);
            }

            XmlElement OPC_NameidEL = Doc.CreateElement(StringTable.OPC_Nameid());
            // The table's OPC name id is the address part before '$', not a per-row id.
            OPC_NameidEL.InnerText = IP_Address;
            Mitsibushi_DataSearchEL.AppendChild(OPC_NameidEL);

            XmlElement FunctionEL = Doc.CreateElement(StringTable.Function());
            // Column06 is converted to a narrative first and then to a number. Column06 is
            // constant within a run, so using the last row gives the same result as using any
            // other row.
            FunctionEL.InnerText = OpcUaFunction.FunctionNarrativeToNumber(OpcUaFunction.FunctionToTextNarrative(info.Column06));
            Mitsibushi_DataSearchEL.AppendChild(FunctionEL);

            XmlElement BitEL = Doc.CreateElement(StringTable.Bit());
            BitEL.InnerText = FirstInfo.Bit() ?? StringTable.IndividualWhetherToSpecify();
            Mitsibushi_DataSearchEL.AppendChild(BitEL);

            XmlElement StationNumberEL = Doc.CreateElement(StringTable.StationNumber());
            StationNumberEL.InnerText = FirstInfo.StationNumber() ?? StringTable.In();
            Mitsibushi_DataSearchEL.AppendChild(StationNumberEL);

            XmlElement CPU_NumberEL = Doc.CreateElement(StringTable.CPU_Number());
            CPU_NumberEL.InnerText = FirstInfo.CpuNumber() ?? StringTable.IndividualWhetherToSpecify();
            Mitsibushi_DataSearchEL.AppendChild(CPU_NumberEL);

            XmlElement StartPointEL = Doc.CreateElement(StringTable.StartPoint());
            // This is the smallest Column08 of the run, worked out in SearchingAction.
            StartPointEL.InnerText = Before_Data;
            Mitsibushi_DataSearchEL.AppendChild(StartPointEL);

            XmlElement TotalNumberEL = Doc.CreateElement(StringTable.TotalNumber());
            TotalNumberEL.InnerText = Count.ToString();
            Mitsibushi_DataSearchEL.AppendChild(TotalNumberEL);

            return Mitsibushi_DataSearchEL;
        }

        /// <summary>
        /// Returns the smaller of two integer strings, re-formatted by int.ToString. For example,
        /// "120" and "100" give "100", and "007" and "9" give "7".
        /// </summary>
        private string GetMinNum(string Num1, string Num2)
        {
            // A blank running value means there is nothing to compare yet, so Num2 is returned as
            // is, without being parsed or re-formatted.
            if (string.IsNullOrWhiteSpace(Num1))
            {
                return Num2;
            }

            // int.Parse throws on non-numeric, empty or out-of-range text. Nothing here catches
            // that, so the exception travels up to SaveXmlFile.
            int Read1 = int.Parse(Num1);
            int Read2 = int.Parse(Num2);

            if (Read1 >= Read2)
            {
                return Read2.ToString();
            }
            else
            {
                return Read1.ToString();
            }
        }
        
    }
}
