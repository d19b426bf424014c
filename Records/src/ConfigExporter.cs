/*
 * Parses device I/O descriptions from text reports or JSON documents into DeviceConfig objects and
 * writes them as two NPOI Excel workbooks. The import methods split a '#'-separated path list,
 * parse each file, and export only when every Title starts with one fixed prefix. ExportWorkbooks
 * builds a Modbus workbook, then a gateway workbook, each with a device sheet and port/settings
 * sheets. Device-row writers append keys to deviceKeys and channel-row writers look them up for
 * instance numbers, so device rows must come first. Text parsing shares hasChannelDetails with
 * ApplyChannelDetails to choose its second pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using App.Strings;

namespace Records
{
    /// <summary>
    /// Calls on one instance share state: deviceKeys grows with every export, and hasChannelDetails
    /// is reset at the start of each text parse's second pass. Two imports running at once on one
    /// instance would therefore share both fields.
    /// </summary>
    public class ConfigExporter
    {
        /// <summary>
        /// ParseTextDeviceFile sets this to false just before ApplyChannelDetails runs.
        /// ApplyChannelDetails sets it to true as soon as one comma-separated line passes its
        /// first-field pattern, and ParseTextDeviceFile falls back to ApplyDefaultValues only when
        /// it is still false.
        /// </summary>
        private bool hasChannelDetails;

        /// <summary>
        /// Header lists for each sheet layout. Header i is written into column i, so each list's
        /// order fixes which column a data cell lands under. The Modbus device list has six
        /// entries, matching the six cells WriteModbusDeviceRows writes per device.
        /// </summary>
        private List<string> modbusDeviceHeaders = new List<string> { StringTable.EM(), StringTable.Em(), StringTable.EN(), StringTable.En(), StringTable.EO(), StringTable.Eo() };
        /// <summary>
        /// Thirty columns shared by the Modbus device sheet's channel block and the Modbus extended
        /// settings sheet. The Modbus channel rows written by WriteChannelRow fill only columns 0
        /// to 12 beneath it.
        /// </summary>
        private List<string> modbusChannelHeaders = new List<string> { StringTable.EM(), StringTable.ES(), StringTable.ew(), StringTable.eX(), StringTable.ex(), StringTable.eY(), StringTable.ey(), StringTable.eZ(), StringTable.ez(), StringTable.FA(), StringTable.Fa(), StringTable.FB(), StringTable.Fb(), StringTable.FC(), StringTable.Fc(), StringTable.FD(), StringTable.Fd(), StringTable.FE(), StringTable.Fe(), StringTable.FF(), StringTable.Ff(), StringTable.FG(), StringTable.Fg(), StringTable.FH(), StringTable.Fh(), StringTable.FI(), StringTable.Fi(), StringTable.FJ(), StringTable.Fj(), StringTable.FK() };
        /// <summary>
        /// Six columns, matching the six cells WritePortRows writes per module name. It is the
        /// first row of every settings sheet in both workbooks.
        /// </summary>
        private List<string> portHeaders = new List<string> { StringTable.Eq(), StringTable.Fk(), StringTable.FL(), StringTable.Fl(), StringTable.FM(), StringTable.Eo() };
        /// <summary>
        /// Header rows for the extended and standard settings blocks of the gateway workbook.
        /// AddSettingsSheet writes only these header rows, with no data rows beneath them.
        /// </summary>
        private List<string> extendedSettingsHeaders = new List<string> { StringTable.Eq(), StringTable.EM(), StringTable.En(), StringTable.EO(), StringTable.ER(), StringTable.Er(), StringTable.EP(), StringTable.Ep(), StringTable.EQ() };
        private List<string> standardSettingsHeaders = new List<string> { StringTable.Eq(), StringTable.EM(), StringTable.En(), StringTable.EO(), StringTable.EP(), StringTable.Ep(), StringTable.EQ() };
        /// <summary>
        /// Channel header for the gateway standard settings sheet. Only the header row is written
        /// there.
        /// </summary>
        private List<string> standardChannelHeaders = new List<string> { StringTable.EM(), StringTable.ES(), StringTable.ew(), StringTable.eX(), StringTable.ex(), StringTable.eY(), StringTable.ey(), StringTable.eZ(), StringTable.Fm(), StringTable.FN(), StringTable.Fn(), StringTable.FO(), StringTable.eD(), StringTable.Fo(), StringTable.FP() };
        /// <summary>
        /// Nine columns, matching cells 0 to 8 written by WriteGatewayDeviceRows.
        /// </summary>
        private List<string> gatewayDeviceHeaders = new List<string> { StringTable.EM(), StringTable.Em(), StringTable.EN(), StringTable.En(), StringTable.EO(), StringTable.Eo(), StringTable.EP(), StringTable.Ep(), StringTable.EQ() };
        /// <summary>
        /// Twenty-two columns, matching cells 0 to 21 of the gateway form of WriteChannelRow. Its
        /// last four entries are also the defaults BuildNodeIds returns, so a row whose type
        /// matches none of the four type codes repeats these header texts in its last four cells.
        /// </summary>
        private List<string> gatewayChannelHeaders = new List<string> { StringTable.EM(), StringTable.ES(), StringTable.ew(), StringTable.eX(), StringTable.ex(), StringTable.eY(), StringTable.ey(), StringTable.eZ(), StringTable.Fm(), StringTable.FN(), StringTable.Fn(), StringTable.FO(), StringTable.FA(), StringTable.Fa(), StringTable.FB(), StringTable.Fb(), StringTable.FC(), StringTable.eD(), StringTable.Fo(), StringTable.FP(), StringTable.Fp(), StringTable.FQ() };
        /// <summary>
        /// Modbus workbook settings headers. AddModbusExtendedSheet and AddModbusStandardSheet
        /// write these with no data rows below them.
        /// </summary>
        private List<string> modbusExtendedHeaders = new List<string> { StringTable.Eq(), StringTable.EM(), StringTable.En(), StringTable.EO(), StringTable.ER(), StringTable.Er() };
        private List<string> modbusStandardHeaders = new List<string> { StringTable.Eq(), StringTable.EM(), StringTable.En(), StringTable.EO() };
        private List<string> modbusStandardChannelHeaders = new List<string> { StringTable.EM(), StringTable.ES(), StringTable.ew(), StringTable.eX(), StringTable.ex(), StringTable.eY(), StringTable.ey(), StringTable.eZ(), StringTable.ez() };
        /// <summary>
        /// Within one ExportWorkbooks call, the Modbus pass appends one key per config and the
        /// gateway pass appends the same keys again. Because lookups compare whole keys, the
        /// duplicates resolve to the same instance number.
        /// </summary>
        private List<string> deviceKeys = new List<string>();

        /// <summary>
        /// Parses each text file in the '#'-separated path with ParseTextDeviceFile, then exports
        /// both workbooks using name as the page string. It returns true only when every file
        /// parsed and every Title passed the prefix check. Any exception from parsing or exporting
        /// is shown in a message box and turns into false. All files are parsed before anything is
        /// written, so a parse failure writes no file.
        /// </summary>
        public bool ImportTextAndExport(string path, string route, string name)
        {
            try
            {
                // Example: "a.txt#b.txt#" splits into "a.txt", "b.txt" and an empty piece. The
                // blank piece is skipped below, so a trailing separator is harmless.
                string[] files = path.Split('#');
                List<DeviceConfig> list = new List<DeviceConfig>();
                foreach (string file in files)
                {
                    if (!string.IsNullOrWhiteSpace(file))
                    {
                        DeviceConfig config = this.ParseTextDeviceFile(file);
                        list.Add(config);
                    }
                }
                bool result = true;
                // Every config is checked, and each bad Title gets its own message box, so the
                // user sees all failures before false is returned.
                foreach (DeviceConfig config in list)
                {
                    // IndexOf returns 0 only when the prefix starts the Title. A missing prefix
                    // (-1) and a prefix found later in the text (above 0) both fail. A null Title,
                    // from a file whose first line lacks the title marker, throws here and is
                    // reported through the catch below.
                    if (config.Title.IndexOf(StringTable.tH()) != 0)
                    {
                        MessageBox.Show(StringTable.th() + config.Title);
                        result = false;
                    }
                }
                if (result)
                {
                    // name is passed on as the page string that SelectModuleNames searches for its
                    // marker substrings.
                    this.ExportWorkbooks(list, name);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Missing files, parse errors and IO errors from the export all arrive here. The
                // message prefix differs from the one used by the JSON import.
                MessageBox.Show(StringTable.tI() + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Maps a model string to two range strings, each built as low + LH + high. Several models
        /// share one pair of values. Any model not listed lands in the final else branch, including
        /// the LookupString23 value WriteChannel passes when its pattern fails, unless that value
        /// equals a listed model.
        /// </summary>
        private (string, string) ResolveModelValues(string model)
        {
            string firstLow;
            string firstHigh;
            string secondLow;
            string secondHigh;
            // Models are compared by exact, case-sensitive string equality in this order, and the
            // first match wins.
            if (model == StringTable.ti())
            {
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.tx();
                secondHigh = StringTable.tY();
            }
            else if (model == StringTable.tJ())
            {
                firstLow = StringTable.LQ();
                firstHigh = StringTable.tX();
                secondLow = StringTable.LQ();
                secondHigh = StringTable.Ud();
            }
            else if (model == StringTable.tj())
            {
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.ty();
                secondHigh = StringTable.tZ();
            }
            else if (model == StringTable.tK())
            {
                firstLow = StringTable.LQ();
                firstHigh = StringTable.tX();
                secondLow = StringTable.Ue();
                secondHigh = StringTable.Ud();
            }
            else if (model == StringTable.tk())
            {
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.tz();
                secondHigh = StringTable.UA();
            }
            else if (model == StringTable.tL())
            {
                firstLow = StringTable.LQ();
                firstHigh = StringTable.tX();
                secondLow = StringTable.LQ();
                secondHigh = StringTable.mM();
            }
            else if (model == StringTable.tl() || model == StringTable.tS())
            {
                // Two model strings share this branch. Later branches likewise group up to four
                // models onto one pair of ranges.
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.Ua();
                secondHigh = StringTable.UB();
            }
            else if (model == StringTable.tm() || model == StringTable.tR())
            {
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.Ub();
                secondHigh = StringTable.MS();
            }
            else if (model == StringTable.tN())
            {
                firstLow = StringTable.LQ();
                firstHigh = StringTable.tX();
                secondLow = StringTable.LQ();
                secondHigh = StringTable.UG();
            }
            else if (model == StringTable.tn())
            {
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.UC();
                secondHigh = StringTable.Uc();
            }
            else if (model == StringTable.tO() || model == StringTable.tq())
            {
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.Uf();
                secondHigh = StringTable.UG();
            }
            else if (model == StringTable.to() || model == StringTable.tu() || model == StringTable.tU() || model == StringTable.tv())
            {
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.UD();
                secondHigh = StringTable.Ud();
            }
            else if (model == StringTable.tP())
            {
                firstLow = StringTable.LQ();
                firstHigh = StringTable.tX();
                secondLow = StringTable.LQ();
                secondHigh = StringTable.mm();
            }
            else if (model == StringTable.tp() || model == StringTable.tV())
            {
                firstLow = StringTable.LQ();
                firstHigh = StringTable.UE();
                secondLow = StringTable.Ue();
                secondHigh = StringTable.Ud();
            }
            else if (model == StringTable.tr() || model == StringTable.tW())
            {
                firstLow = StringTable.LQ();
                firstHigh = StringTable.UE();
                secondLow = StringTable.LQ();
                secondHigh = StringTable.Ud();
            }
            else if (model == StringTable.ts())
            {
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.Uh();
                secondHigh = StringTable.UI();
            }
            else if (model == StringTable.tT())
            {
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.Ug();
                secondHigh = StringTable.UH();
            }
            else if (model == StringTable.tt())
            {
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.Ui();
                secondHigh = StringTable.mN();
            }
            else
            {
                // Fallback for any unlisted model, so every input gets a pair of ranges.
                firstLow = StringTable.tw();
                firstHigh = StringTable.tX();
                secondLow = StringTable.UF();
                secondHigh = StringTable.mM();
            }
            // Example: a model in the first branch returns (tw + LH + tX, tx + LH + tY).
            // WriteChannelRow places the first string in the low column and the second in the high
            // column.
            return (firstLow + StringTable.LH() + firstHigh, secondLow + StringTable.LH() + secondHigh);
        }

        /// <summary>
        /// Builds and saves the Modbus workbook, then builds and saves the gateway workbook, both
        /// in one folder below the application base directory. Each build writes device rows before
        /// channel rows, so the keys a channel pass looks up already exist. page is passed through
        /// unchanged to SelectModuleNames for the port rows.
        /// </summary>
        private void ExportWorkbooks(List<DeviceConfig> configs, string page)
        {
            // The folder is not created here. FileStream throws DirectoryNotFoundException when it
            // is missing, and the import methods catch and report that.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.oe(), StringTable.Pl());
            string filename = Path.Combine(folder, StringTable.UJ());
            IWorkbook workbook = new XSSFWorkbook();
            this.BuildModbusWorkbook(configs, workbook, page);
            // FileMode.Create replaces any existing file, so each export overwrites the previous
            // one. If the gateway save fails, the Modbus file from this run has already been
            // written.
            using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fileStream, false);
            }
            // A fresh workbook for the second file. Reusing the first would carry its sheets over.
            workbook = new XSSFWorkbook();
            this.BuildGatewayWorkbook(configs, workbook, page);
            using (FileStream fileStream2 = new FileStream(Path.Combine(folder, StringTable.Uj()), FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fileStream2, false);
            }
        }

        /// <summary>
        /// Gateway workbook sheets in order: broker, devices with channels, extended settings,
        /// standard settings. Each helper adds a sheet to the same workbook and returns it.
        /// </summary>
        private IWorkbook BuildGatewayWorkbook(List<DeviceConfig> configs, IWorkbook workbook, string page)
        {
            workbook = this.AddBrokerSheet(workbook);
            workbook = this.AddDeviceSheet(configs, workbook);
            workbook = this.AddExtendedSettingsSheet(workbook, page);
            workbook = this.AddStandardSettingsSheet(workbook, page);
            return workbook;
        }

        /// <summary>
        /// Sheet named Ek. AddSettingsSheet picks its headers by comparing the sheet name against
        /// EK, so this name selects the standard header pair.
        /// </summary>
        private IWorkbook AddStandardSettingsSheet(IWorkbook workbook, string page)
        {
            workbook = this.AddSettingsSheet(StringTable.Ek(), workbook, page);
            return workbook;
        }

        /// <summary>
        /// Sheet named EK. This is the exact name AddSettingsSheet compares against to pick the
        /// extended header pair.
        /// </summary>
        private IWorkbook AddExtendedSettingsSheet(IWorkbook workbook, string page)
        {
            workbook = this.AddSettingsSheet(StringTable.EK(), workbook, page);
            return workbook;
        }

        /// <summary>
        /// Lays out a settings sheet: port headers at row 0, one port row per module name, one
        /// blank row, the settings header, two blank rows, then the channel header. Example with
        /// three module names: port rows 1 to 3, settings header at row 6, channel header at row 9.
        /// No data rows follow either header.
        /// </summary>
        private IWorkbook AddSettingsSheet(string sheetName, IWorkbook workbook, string page)
        {
            ISheet sheet = workbook.CreateSheet(sheetName);
            IRow row = sheet.CreateRow(0);
            this.WriteHeaderRow(row, workbook, portHeaders);
            int num = 1;
            List<string> list = this.SelectModuleNames(page);
            num = this.WritePortRows(num, sheet, list);
            // The loop leaves num at the next free row, so adding 2 leaves exactly one blank row
            // before the settings header.
            num += 2;
            row = sheet.CreateRow(num);
            // Only the exact EK name gets the extended headers. Any other sheet name falls through
            // to the standard pair.
            if (sheetName == StringTable.EK())
            {
                this.WriteHeaderRow(row, workbook, extendedSettingsHeaders);
                // Adding 3 leaves two blank rows before the channel header.
                num += 3;
                row = sheet.CreateRow(num);
                this.WriteHeaderRow(row, workbook, gatewayChannelHeaders);
                num++;
            }
            else
            {
                this.WriteHeaderRow(row, workbook, standardSettingsHeaders);
                num += 3;
                row = sheet.CreateRow(num);
                this.WriteHeaderRow(row, workbook, standardChannelHeaders);
                num++;
            }
            return workbook;
        }

        /// <summary>
        /// Writes one row per name starting at row num and returns the next free row index. The
        /// name goes in column 0, and every row gets the same fixed values in columns 1 to 5. An
        /// empty list writes nothing and returns num unchanged.
        /// </summary>
        public int WritePortRows(int num, ISheet sheet, List<string> list)
        {
            foreach (string text in list)
            {
                IRow row = sheet.CreateRow(num);
                row.CreateCell(0).SetCellValue(text);
                row.CreateCell(1).SetCellValue(9600.0);
                row.CreateCell(2).SetCellValue(8.0);
                row.CreateCell(3).SetCellValue(StringTable.UK());
                row.CreateCell(4).SetCellValue(1.0);
                row.CreateCell(5).SetCellValue(500.0);
                num++;
            }
            return num;
        }

        /// <summary>
        /// Chooses port module names by searching the page string for marker substrings. Markers
        /// are tested in the order lX, lY, MA, lZ, and only the first one found is used; under lY
        /// and lZ a second marker, UM, selects a longer list. Example: a page containing both lX
        /// and lZ gets the three-name lX list. A page with none of the markers yields an empty
        /// list, and a null page throws.
        /// </summary>
        public List<string> SelectModuleNames(string page)
        {
            List<string> list = new List<string>();
            if (page.IndexOf(StringTable.lX()) >= 0)
            {
                List<string> collection = new List<string>
                {
                    StringTable.Uk(),
                    StringTable.UL(),
                    StringTable.Ul()
                };
                list.AddRange(collection);
            }
            else if (page.IndexOf(StringTable.lY()) >= 0)
            {
                // With UM present, the lY list grows from three names to seven, starting with the
                // same three.
                if (page.IndexOf(StringTable.UM()) >= 0)
                {
                    List<string> collection2 = new List<string>
                    {
                        StringTable.Uk(),
                        StringTable.UL(),
                        StringTable.Ul(),
                        StringTable.Um(),
                        StringTable.UN(),
                        StringTable.Un(),
                        StringTable.UO()
                    };
                    list.AddRange(collection2);
                }
                else
                {
                    List<string> collection3 = new List<string>
                    {
                        StringTable.Uk(),
                        StringTable.UL(),
                        StringTable.Ul()
                    };
                    list.AddRange(collection3);
                }
            }
            else if (page.IndexOf(StringTable.MA()) >= 0)
            {
                // The MA marker yields a single name, kw.
                List<string> collection4 = new List<string>
                {
                    StringTable.kw()
                };
                list.AddRange(collection4);
            }
            else if (page.IndexOf(StringTable.lZ()) >= 0)
            {
                // With UM, the lZ list has eight names starting with kw. Without UM it has three
                // names, none of which is kw.
                if (page.IndexOf(StringTable.UM()) >= 0)
                {
                    List<string> collection5 = new List<string>
                    {
                        StringTable.kw(),
                        StringTable.Uo(),
                        StringTable.UP(),
                        StringTable.Up(),
                        StringTable.UQ(),
                        StringTable.Uq(),
                        StringTable.UR(),
                        StringTable.Ur()
                    };
                    list.AddRange(collection5);
                }
                else
                {
                    List<string> collection6 = new List<string>
                    {
                        StringTable.Uo(),
                        StringTable.UP(),
                        StringTable.Up()
                    };
                    list.AddRange(collection6);
                }
            }
            return list;
        }

        /// <summary>
        /// Adds the broker sheet: a four-cell header row and one data row of fixed values. It does
        /// not depend on the configs.
        /// </summary>
        private IWorkbook AddBrokerSheet(IWorkbook workbook)
        {
            int num = 1;
            ISheet sheet = workbook.CreateSheet(StringTable.Lr());
            IRow row = sheet.CreateRow(0);
            IRow row2 = sheet.CreateRow(num);
            WriteHeaderCell(row, 0, StringTable.EQ(), workbook);
            WriteHeaderCell(row, 1, StringTable.LS(), workbook);
            WriteHeaderCell(row, 2, StringTable.Em(), workbook);
            WriteHeaderCell(row, 3, StringTable.EN(), workbook);
            row2.CreateCell(0).SetCellValue(0.0);
            row2.CreateCell(1).SetCellValue(StringTable.LO());
            row2.CreateCell(2).SetCellValue(StringTable.Ls());
            row2.CreateCell(3).SetCellValue(1883.0);
            return workbook;
        }

        /// <summary>
        /// Writes gateway device rows from row 1, leaves one blank row, writes the channel header,
        /// then the channel rows. Example with two configs: devices at rows 1 and 2, blank row 3,
        /// header at row 4, channels from row 5. Device rows go first because they fill deviceKeys,
        /// which the channel rows search.
        /// </summary>
        private IWorkbook AddDeviceSheet(List<DeviceConfig> configs, IWorkbook workbook)
        {
            ISheet sheet = workbook.CreateSheet(StringTable.Ei());
            IRow row = sheet.CreateRow(0);
            this.WriteHeaderRow(row, workbook, gatewayDeviceHeaders);
            int num = 1;
            num = this.WriteGatewayDeviceRows(num, sheet, configs);
            num++;
            row = sheet.CreateRow(num);
            this.WriteHeaderRow(row, workbook, gatewayChannelHeaders);
            num++;
            this.WriteGatewayChannelRows(num, sheet, configs);
            return workbook;
        }

        /// <summary>
        /// Writes one gateway-form row per listed channel point of every config. Rows follow config
        /// order, then mapping order within a config, then the primary, secondary, tertiary and
        /// quaternary groups in that order. Returns the next free row.
        /// </summary>
        private int WriteGatewayChannelRows(int num, ISheet sheet, List<DeviceConfig> configs)
        {
            // position counts configs from 1 in the same order in which WriteGatewayDeviceRows
            // assigned instance numbers, so keyStart + position rebuilds the key stored for this
            // config.
            int position = 0;
            foreach (DeviceConfig config in configs)
            {
                position++;
                string prefix;
                // Same rule as the device rows: DeviceType when it is non-null and differs from
                // LookupString23, otherwise Identifier. Keeping the two rules identical is what
                // lets the keys match.
                if (config.DeviceType != null && config.DeviceType != StringTable.LookupString23())
                {
                    prefix = config.DeviceType;
                }
                else
                {
                    prefix = config.Identifier;
                }
                string version = config.Version;
                string keyStart = prefix + StringTable.LookupString71() + version + StringTable.LookupString71();
                // Matches the whole key, including this config's position, so configs that share
                // a prefix and version each find their own device row.
                string deviceKey = deviceKeys.FirstOrDefault(k => k == keyStart + position);
                // Stays 0 when no stored key matches, which gives names ending in kN + 0.
                int instance = 0;
                if (deviceKey != null)
                {
                    // Instance number is the text after the last '$' in the matching stored key.
                    // int.Parse throws if that text is not numeric, and the caller's catch turns
                    // that into a message.
                    instance = int.Parse(deviceKey.Split('$').Last());
                }
                // prefix now equals the name in column 0 of this config's device row (for example
                // DeviceType + kN + 2 for the second config) and is written to column 0 of each
                // channel row.
                prefix = prefix + StringTable.kN() + instance;
                foreach (ChannelMapping mapping in config.Entries)
                {
                    // node is US followed by the mapping key. It is used only in generated channel
                    // names.
                    string node = StringTable.US() + mapping.Key;
                    string description = mapping.Description;
                    // A count of 0 or the -1 default skips the block. The loop runs once per entry
                    // in PrimaryAddresses, and index i also reads PrimaryStarts, PrimaryChannels
                    // and PrimaryLabels, so those lists must be at least as long or an
                    // ArgumentOutOfRangeException ends the export. Within this class, only
                    // ApplyMappings adds to the Addresses lists.
                    if (mapping.PrimaryCount > 0)
                    {
                        string type = StringTable.nN();
                        int count = mapping.PrimaryCount;
                        for (int i = 0; i < mapping.PrimaryAddresses.Count; i++)
                        {
                            // Each point's address becomes a zero-based offset through
                            // ToRegisterOffset. Example: "10005" under nN gives 4.
                            int offset = this.ToRegisterOffset(type, mapping.PrimaryAddresses[i]);
                            // The Starts entry is passed as WriteChannel's address argument, the
                            // Channels entry as the tag name and the Labels entry as the label.
                            // LookupString84 selects the 22-cell gateway form in WriteChannelRow.
                            num = this.WriteChannel(StringTable.LookupString84(), i, type, num, sheet, config, offset, count, prefix, description, node, mapping.PrimaryStarts[i], mapping.PrimaryChannels[i], mapping.PrimaryLabels[i]);
                        }
                    }
                    // The secondary, tertiary and quaternary blocks repeat the primary pattern
                    // with their own type code. The type passed on selects the offset rule, the
                    // value type and which node-id columns are filled.
                    if (mapping.SecondaryCount > 0)
                    {
                        string type = StringTable.nm();
                        int count = mapping.SecondaryCount;
                        for (int j = 0; j < mapping.SecondaryAddresses.Count; j++)
                        {
                            int offset = this.ToRegisterOffset(type, mapping.SecondaryAddresses[j]);
                            num = this.WriteChannel(StringTable.LookupString84(), j, type, num, sheet, config, offset, count, prefix, description, node, mapping.SecondaryStarts[j], mapping.SecondaryChannels[j], mapping.SecondaryLabels[j]);
                        }
                    }
                    if (mapping.TertiaryCount > 0)
                    {
                        string type = StringTable.Mw();
                        int count = mapping.TertiaryCount;
                        for (int k = 0; k < mapping.TertiaryAddresses.Count; k++)
                        {
                            int offset = this.ToRegisterOffset(type, mapping.TertiaryAddresses[k]);
                            num = this.WriteChannel(StringTable.LookupString84(), k, type, num, sheet, config, offset, count, prefix, description, node, mapping.TertiaryStarts[k], mapping.TertiaryChannels[k], mapping.TertiaryLabels[k]);
                        }
                    }
                    if (mapping.QuaternaryCount > 0)
                    {
                        string type = StringTable.MW();
                        int count = mapping.QuaternaryCount;
                        for (int l = 0; l < mapping.QuaternaryAddresses.Count; l++)
                        {
                            int offset = this.ToRegisterOffset(type, mapping.QuaternaryAddresses[l]);
                            num = this.WriteChannel(StringTable.LookupString84(), l, type, num, sheet, config, offset, count, prefix, description, node, mapping.QuaternaryStarts[l], mapping.QuaternaryChannels[l], mapping.QuaternaryLabels[l]);
                        }
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Builds the four node-id strings for columns 18 to 21 of a gateway channel row, each as
        /// prefix + kO + name + a suffix. The type code decides which of the four are filled: nN
        /// fills the first only, nm the first and second, Mw the first and third, and MW all four.
        /// Unfilled ones become LookupString23.
        /// </summary>
        private (string, string, string, string) BuildNodeIds(string type, string prefix, string name)
        {
            // These defaults survive only for a type matching none of the four codes. In that case
            // all four cells repeat the last four gateway channel header texts.
            string first = StringTable.Fo();
            string second = StringTable.FP();
            string third = StringTable.Fp();
            string fourth = StringTable.FQ();
            if (type == StringTable.nN())
            {
                first = prefix + StringTable.kO() + name + StringTable.Us();
                second = StringTable.LookupString23();
                third = StringTable.LookupString23();
                fourth = StringTable.LookupString23();
            }
            else if (type == StringTable.nm())
            {
                first = prefix + StringTable.kO() + name + StringTable.UT();
                second = prefix + StringTable.kO() + name + StringTable.Ut();
                third = StringTable.LookupString23();
                fourth = StringTable.LookupString23();
            }
            else if (type == StringTable.Mw())
            {
                first = prefix + StringTable.kO() + name + StringTable.UU();
                third = prefix + StringTable.kO() + name + StringTable.Uu();
                second = StringTable.LookupString23();
                fourth = StringTable.LookupString23();
            }
            else if (type == StringTable.MW())
            {
                first = prefix + StringTable.kO() + name + StringTable.UV();
                second = prefix + StringTable.kO() + name + StringTable.Uv();
                third = prefix + StringTable.kO() + name + StringTable.UW();
                fourth = prefix + StringTable.kO() + name + StringTable.Uw();
            }
            return (first, second, third, fourth);
        }

        /// <summary>
        /// Writes one nine-cell row per config and appends that config's key to deviceKeys.
        /// instance starts at 1 and rises by one per config regardless of name, so two configs with
        /// the same DeviceType get names ending in 1 and 2, and every key stays distinct through
        /// its trailing instance number.
        /// </summary>
        private int WriteGatewayDeviceRows(int num, ISheet sheet, List<DeviceConfig> configs)
        {
            int instance = 1;
            string deviceName = StringTable.LookupString23();
            string deviceKey = StringTable.LookupString23();
            foreach (DeviceConfig config in configs)
            {
                IRow row = sheet.CreateRow(num);
                // DeviceType names the device when it is set and not equal to LookupString23;
                // otherwise the Identifier is used. Both branches write the same cell values apart
                // from the name and key.
                if (config.DeviceType != null && config.DeviceType != StringTable.LookupString23())
                {
                    deviceName = config.DeviceType + StringTable.kN() + instance;
                    row.CreateCell(0).SetCellValue(deviceName);
                    row.CreateCell(1).SetCellValue(config.Version);
                    row.CreateCell(2).SetCellValue(502.0);
                    row.CreateCell(3).SetCellValue(config.Revision);
                    row.CreateCell(4).SetCellValue(500.0);
                    row.CreateCell(5).SetCellValue(500.0);
                    row.CreateCell(6).SetCellValue(1.0);
                    row.CreateCell(7).SetCellValue(500.0);
                    row.CreateCell(8).SetCellValue(0.0);
                    // The key joins the name source, Version and instance with LookupString71. The
                    // channel writers rebuild the part before the instance and append their
                    // position counter, so both sides must use the same separator and the same
                    // name rule.
                    deviceKey = config.DeviceType + StringTable.LookupString71() + config.Version + StringTable.LookupString71() + instance;
                }
                else
                {
                    deviceName = config.Identifier + StringTable.kN() + instance;
                    row.CreateCell(0).SetCellValue(deviceName);
                    row.CreateCell(1).SetCellValue(config.Version);
                    row.CreateCell(2).SetCellValue(502.0);
                    row.CreateCell(3).SetCellValue(config.Revision);
                    row.CreateCell(4).SetCellValue(500.0);
                    row.CreateCell(5).SetCellValue(500.0);
                    row.CreateCell(6).SetCellValue(1.0);
                    row.CreateCell(7).SetCellValue(500.0);
                    row.CreateCell(8).SetCellValue(0.0);
                    deviceKey = config.Identifier + StringTable.LookupString71() + config.Version + StringTable.LookupString71() + instance;
                }
                num++;
                // Appended after the row is written: one key per config, in config order.
                deviceKeys.Add(deviceKey);
                instance++;
            }
            return num;
        }

        /// <summary>
        /// Modbus workbook sheets in order: devices with channels, extended settings, standard
        /// settings. Unlike the gateway workbook, it has no broker sheet.
        /// </summary>
        private IWorkbook BuildModbusWorkbook(List<DeviceConfig> configs, IWorkbook workbook, string page)
        {
            workbook = this.AddModbusDeviceSheet(configs, workbook, page);
            workbook = this.AddModbusExtendedSheet(workbook, page);
            workbook = this.AddModbusStandardSheet(workbook, page);
            return workbook;
        }

        /// <summary>
        /// Same layout as AddSettingsSheet in its standard case, but with the shorter Modbus
        /// headers. Example with one module name: port row 1, settings header at row 4, channel
        /// header at row 7.
        /// </summary>
        private IWorkbook AddModbusStandardSheet(IWorkbook workbook, string page)
        {
            ISheet sheet = workbook.CreateSheet(StringTable.Ek());
            IRow row = sheet.CreateRow(0);
            this.WriteHeaderRow(row, workbook, portHeaders);
            int num = 1;
            List<string> list = this.SelectModuleNames(page);
            num = this.WritePortRows(num, sheet, list);
            num += 2;
            row = sheet.CreateRow(num);
            this.WriteHeaderRow(row, workbook, modbusStandardHeaders);
            num += 3;
            row = sheet.CreateRow(num);
            this.WriteHeaderRow(row, workbook, modbusStandardChannelHeaders);
            num++;
            return workbook;
        }

        /// <summary>
        /// Extended counterpart of AddModbusStandardSheet. Its channel header is the thirty-column
        /// Modbus list.
        /// </summary>
        private IWorkbook AddModbusExtendedSheet(IWorkbook workbook, string page)
        {
            ISheet sheet = workbook.CreateSheet(StringTable.EK());
            IRow row = sheet.CreateRow(0);
            this.WriteHeaderRow(row, workbook, portHeaders);
            int num = 1;
            List<string> list = this.SelectModuleNames(page);
            num = this.WritePortRows(num, sheet, list);
            num += 2;
            row = sheet.CreateRow(num);
            this.WriteHeaderRow(row, workbook, modbusExtendedHeaders);
            num += 3;
            row = sheet.CreateRow(num);
            this.WriteHeaderRow(row, workbook, modbusChannelHeaders);
            num++;
            return workbook;
        }

        /// <summary>
        /// Row layout matches AddDeviceSheet: devices from row 1, one blank row, the channel
        /// header, then channel rows in the short Modbus form.
        /// </summary>
        private IWorkbook AddModbusDeviceSheet(List<DeviceConfig> configs, IWorkbook workbook, string page)
        {
            ISheet sheet = workbook.CreateSheet(StringTable.Ei());
            IRow row = sheet.CreateRow(0);
            this.WriteHeaderRow(row, workbook, modbusDeviceHeaders);
            int num = 1;
            num = this.WriteModbusDeviceRows(num, sheet, configs);
            num++;
            row = sheet.CreateRow(num);
            this.WriteHeaderRow(row, workbook, modbusChannelHeaders);
            num++;
            num = this.WriteModbusChannelRows(num, sheet, configs);
            return workbook;
        }

        /// <summary>
        /// Six-cell counterpart of WriteGatewayDeviceRows. Names, instance numbers and keys are
        /// built by the same rules, which the Modbus channel rows rely on.
        /// </summary>
        private int WriteModbusDeviceRows(int num, ISheet sheet, List<DeviceConfig> configs)
        {
            int instance = 1;
            string deviceName = StringTable.LookupString23();
            string deviceKey = StringTable.LookupString23();
            foreach (DeviceConfig config in configs)
            {
                IRow row = sheet.CreateRow(num);
                if (config.DeviceType != null && config.DeviceType != StringTable.LookupString23())
                {
                    deviceName = config.DeviceType + StringTable.kN() + instance;
                    row.CreateCell(0).SetCellValue(deviceName);
                    row.CreateCell(1).SetCellValue(config.Version);
                    row.CreateCell(2).SetCellValue(502.0);
                    row.CreateCell(3).SetCellValue(config.Revision);
                    row.CreateCell(4).SetCellValue(500.0);
                    row.CreateCell(5).SetCellValue(500.0);
                    deviceKey = config.DeviceType + StringTable.LookupString71() + config.Version + StringTable.LookupString71() + instance;
                }
                else
                {
                    deviceName = config.Identifier + StringTable.kN() + instance;
                    row.CreateCell(0).SetCellValue(deviceName);
                    row.CreateCell(1).SetCellValue(config.Version);
                    row.CreateCell(2).SetCellValue(502.0);
                    row.CreateCell(3).SetCellValue(config.Revision);
                    row.CreateCell(4).SetCellValue(500.0);
                    row.CreateCell(5).SetCellValue(500.0);
                    deviceKey = config.Identifier + StringTable.LookupString71() + config.Version + StringTable.LookupString71() + instance;
                }
                num++;
                deviceKeys.Add(deviceKey);
                instance++;
            }
            return num;
        }

        /// <summary>
        /// Modbus counterpart of WriteGatewayChannelRows, with the same key lookup and loops. Rows
        /// are written with row kind lp.
        /// </summary>
        private int WriteModbusChannelRows(int num, ISheet sheet, List<DeviceConfig> configs)
        {
            // Counts configs from 1, in step with the instance numbers WriteModbusDeviceRows
            // assigned.
            int position = 0;
            foreach (DeviceConfig config in configs)
            {
                position++;
                string prefix;
                if (config.DeviceType != null && config.DeviceType != StringTable.LookupString23())
                {
                    prefix = config.DeviceType;
                }
                else
                {
                    prefix = config.Identifier;
                }
                string version = config.Version;
                string keyStart = prefix + StringTable.LookupString71() + version + StringTable.LookupString71();
                // deviceKeys is an instance field that is never cleared. Keys from earlier exports
                // on this object stay in it, but the match includes this config's position, so
                // any match gives this config's own instance.
                string deviceKey = deviceKeys.FirstOrDefault(k => k == keyStart + position);
                int instance = 0;
                if (deviceKey != null)
                {
                    instance = int.Parse(deviceKey.Split('$').Last());
                }
                prefix = prefix + StringTable.kN() + instance;
                foreach (ChannelMapping mapping in config.Entries)
                {
                    string node = StringTable.US() + mapping.Key;
                    string description = mapping.Description;
                    if (mapping.PrimaryCount > 0)
                    {
                        string type = StringTable.nN();
                        int count = mapping.PrimaryCount;
                        for (int i = 0; i < mapping.PrimaryAddresses.Count; i++)
                        {
                            int offset = this.ToRegisterOffset(type, mapping.PrimaryAddresses[i]);
                            // WriteChannelRow writes its short form for any row kind other than
                            // LookupString84, so these rows carry no node ids.
                            num = this.WriteChannel(StringTable.lp(), i, type, num, sheet, config, offset, count, prefix, description, node, mapping.PrimaryStarts[i], mapping.PrimaryChannels[i], mapping.PrimaryLabels[i]);
                        }
                    }
                    if (mapping.SecondaryCount > 0)
                    {
                        string type = StringTable.nm();
                        int count = mapping.SecondaryCount;
                        for (int j = 0; j < mapping.SecondaryAddresses.Count; j++)
                        {
                            int offset = this.ToRegisterOffset(type, mapping.SecondaryAddresses[j]);
                            num = this.WriteChannel(StringTable.lp(), j, type, num, sheet, config, offset, count, prefix, description, node, mapping.SecondaryStarts[j], mapping.SecondaryChannels[j], mapping.SecondaryLabels[j]);
                        }
                    }
                    if (mapping.TertiaryCount > 0)
                    {
                        string type = StringTable.Mw();
                        int count = mapping.TertiaryCount;
                        for (int k = 0; k < mapping.TertiaryAddresses.Count; k++)
                        {
                            int offset = this.ToRegisterOffset(type, mapping.TertiaryAddresses[k]);
                            num = this.WriteChannel(StringTable.lp(), k, type, num, sheet, config, offset, count, prefix, description, node, mapping.TertiaryStarts[k], mapping.TertiaryChannels[k], mapping.TertiaryLabels[k]);
                        }
                    }
                    if (mapping.QuaternaryCount > 0)
                    {
                        string type = StringTable.MW();
                        int count = mapping.QuaternaryCount;
                        for (int l = 0; l < mapping.QuaternaryAddresses.Count; l++)
                        {
                            int offset = this.ToRegisterOffset(type, mapping.QuaternaryAddresses[l]);
                            num = this.WriteChannel(StringTable.lp(), l, type, num, sheet, config, offset, count, prefix, description, node, mapping.QuaternaryStarts[l], mapping.QuaternaryChannels[l], mapping.QuaternaryLabels[l]);
                        }
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Writes one channel row at row num and returns num + 1. The name is the supplied tag name
        /// when non-empty; otherwise it is generated from the parts. For types other than nN and
        /// nm, it sets flag to true and derives the low and high range strings from a model found
        /// in address. For nN and nm, the range and switch cells stay LookupString23.
        /// </summary>
        private int WriteChannel(string rowKind, int index, string type, int num, ISheet sheet, DeviceConfig device, int offset, int count, string prefix, string description, string node, string address = null, string tagName = null, string label = null)
        {
            string valueType = GetValueType(type);
            string typeLabel = GetTypeLabel(type);
            IRow row = sheet.CreateRow(num);
            string name;
            if (!string.IsNullOrEmpty(tagName))
            {
                name = tagName;
            }
            else
            {
                // The generated name joins prefix, description, node, type and index with kN. The
                // second point (index 1) of a block therefore differs from the first only in its
                // last part.
                name = prefix + StringTable.kN() + description + StringTable.kN() + node + StringTable.kN() + type + StringTable.kN() + index;
            }
            bool batch = false;
            bool flag = false;
            bool readable = true;
            string lowValue = StringTable.LookupString23();
            string highValue = StringTable.LookupString23();
            string scaleSwitch = StringTable.LookupString23();
            if (type != StringTable.nN() && type != StringTable.nm())
            {
                flag = true;
                // address here is the point's Starts entry, and group 1 of the Ux pattern supplies
                // the model. Regex.Match throws ArgumentNullException if address is null.
                Match match = Regex.Match(address, StringTable.Ux());
                // Both outcomes set the switch cell to LQ. A failed match still yields ranges,
                // from ResolveModelValues called with LookupString23.
                if (match.Success)
                {
                    string model = match.Groups[1].Value;
                    (lowValue, highValue) = this.ResolveModelValues(model);
                    scaleSwitch = StringTable.LQ();
                }
                else
                {
                    (lowValue, highValue) = this.ResolveModelValues(StringTable.LookupString23());
                    scaleSwitch = StringTable.LQ();
                }
            }
            // Offset, batch, readable and flag are passed as strings, so those cells hold text
            // such as "4" or "True" rather than numbers or booleans.
            this.WriteChannelRow(rowKind, row, type, prefix, name, valueType, typeLabel, offset.ToString(), batch.ToString(), label, readable.ToString(), flag.ToString(), lowValue, highValue, scaleSwitch);
            num++;
            return num;
        }

        /// <summary>
        /// Fills columns 0 to 7 the same way for both forms. It then writes either the 22-cell
        /// gateway form (row kind LookupString84) or the 13-cell Modbus form. The gateway form adds
        /// two cells of 2.0, a boolean cell, the readable, flag, range and switch strings, two
        /// LookupString23 cells, and four node ids from BuildNodeIds.
        /// </summary>
        private void WriteChannelRow(string rowKind, IRow row, string type, string tag, string name, string valueType, string typeLabel, string offset, string batch, string label, string readable, string flag, string lowValue, string highValue, string scaleSwitch)
        {
            row.CreateCell(0).SetCellValue(tag);
            row.CreateCell(1).SetCellValue(name);
            row.CreateCell(2).SetCellValue(valueType);
            row.CreateCell(3).SetCellValue(typeLabel);
            row.CreateCell(4).SetCellValue(1.0);
            row.CreateCell(5).SetCellValue(offset);
            row.CreateCell(6).SetCellValue(batch);
            row.CreateCell(7).SetCellValue(label);
            if (rowKind == StringTable.LookupString84())
            {
                (string first, string second, string third, string fourth) = this.BuildNodeIds(type, tag, name);
                // disabled is a real boolean, so column 10 holds a boolean cell, while the
                // readable and flag columns beside it hold the text "True" or "False".
                bool disabled = false;
                row.CreateCell(8).SetCellValue(2.0);
                row.CreateCell(9).SetCellValue(2.0);
                row.CreateCell(10).SetCellValue(disabled);
                row.CreateCell(11).SetCellValue(readable);
                row.CreateCell(12).SetCellValue(flag);
                row.CreateCell(13).SetCellValue(lowValue);
                row.CreateCell(14).SetCellValue(highValue);
                row.CreateCell(15).SetCellValue(scaleSwitch);
                row.CreateCell(16).SetCellValue(StringTable.LookupString23());
                row.CreateCell(17).SetCellValue(StringTable.LookupString23());
                row.CreateCell(18).SetCellValue(first);
                row.CreateCell(19).SetCellValue(second);
                row.CreateCell(20).SetCellValue(third);
                row.CreateCell(21).SetCellValue(fourth);
            }
            else
            {
                // Modbus form: the five values the gateway form puts in columns 11 to 15 land in
                // columns 8 to 12.
                row.CreateCell(8).SetCellValue(readable);
                row.CreateCell(9).SetCellValue(flag);
                row.CreateCell(10).SetCellValue(lowValue);
                row.CreateCell(11).SetCellValue(highValue);
                row.CreateCell(12).SetCellValue(scaleSwitch);
            }
        }

        /// <summary>
        /// Converts a point's address text to a zero-based offset: the value modulo 10000 for nN,
        /// the value itself for nm, modulo 30000 for Mw and modulo 40000 for MW, minus one in every
        /// case. Examples: "10005" as nN gives 5 - 1 = 4; "40001" as MW gives 0; "5" as nm gives 4.
        /// An unknown type gives -1, and non-numeric text makes int.Parse throw.
        /// </summary>
        private int ToRegisterOffset(string type, string address)
        {
            int num = 0;
            if (type == StringTable.nN())
            {
                num = int.Parse(address) % 10000;
            }
            else if (type == StringTable.nm())
            {
                num = int.Parse(address);
            }
            else if (type == StringTable.Mw())
            {
                num = int.Parse(address) % 30000;
            }
            else if (type == StringTable.MW())
            {
                num = int.Parse(address) % 40000;
            }
            // The decrement applies to all types, so an address whose remainder is 0, such as
            // "30000" as Mw, gives -1.
            num--;
            return num;
        }

        /// <summary>
        /// Writes header i into column i, so the order of the header list fixes the column
        /// positions.
        /// </summary>
        private void WriteHeaderRow(IRow row, IWorkbook workbook, List<string> headers)
        {
            for (int i = 0; i < headers.Count; i++)
            {
                WriteHeaderCell(row, i, headers[i], workbook);
            }
        }

        /// <summary>
        /// Each header cell gets its own new font (bold, 11 point) and its own grey solid-fill
        /// style. The style objects are not shared between cells.
        /// </summary>
        private static void WriteHeaderCell(IRow row, int cellIndex, string text, IWorkbook workbook)
        {
            ICell cell = row.CreateCell(cellIndex);
            cell.SetCellValue(text);
            IFont font = workbook.CreateFont();
            font.Boldweight = 700;
            font.FontHeightInPoints = 11.0;
            font.FontName = StringTable.LookupString21();
            ICellStyle cellStyle = workbook.CreateCellStyle();
            cellStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            cellStyle.FillPattern = FillPattern.SolidForeground;
            cellStyle.SetFont(font);
            cell.CellStyle = cellStyle;
        }

        /// <summary>
        /// Parses a text device report in two passes. The first pass reads the title, identifier,
        /// revision, version, raw line and module table, merging table rows that repeat a key. The
        /// second pass, ApplyChannelDetails, adds per-channel values from comma-separated lines;
        /// when it finds none, ApplyDefaultValues adds values from pattern-split lines instead.
        /// Both second passes need unique mapping keys, which the merge guarantees.
        /// </summary>
        public DeviceConfig ParseTextDeviceFile(string path)
        {
            // A missing file throws before anything is read. The import methods report it through
            // their catch.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(StringTable.UY(), path);
            }
            DeviceConfig config = new DeviceConfig();
            string[] lines = File.ReadAllLines(path);
            bool inTable = false;
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines are trimmed before every test, and blank lines are skipped without ending
                // the table.
                string text = lines[i].Trim();
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }
                if (i == 0 && text.Contains(StringTable.Uy()))
                {
                    config.Title = text.Split(new string[] { StringTable.UZ() }, StringSplitOptions.None).Last().Trim();
                }
                // The tests below are independent ifs, so one line can set several fields and
                // still be considered as a table row. Identifier is the first whitespace-separated
                // token and Revision the text after the last '='. A later matching line overwrites
                // both.
                if (text.Contains(StringTable.Uz()))
                {
                    string[] parts = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    config.Identifier = parts[0];
                    config.Revision = text.Split('=').Last().Trim();
                }
                // Version is the text after the last ':' on a line that starts with uA, compared
                // case-insensitively.
                if (text.StartsWith(StringTable.uA(), StringComparison.OrdinalIgnoreCase))
                {
                    config.Version = text.Split(':').Last().Trim();
                }
                // RawLine keeps the last line containing ua.
                if (text.Contains(StringTable.ua()))
                {
                    config.RawLine = text;
                }
                // A uB line starts the table and skips two more lines: i += 2 plus the loop's i++
                // means the next line examined is i + 3. The two skipped lines are never tested
                // for the title, version or other markers either.
                if (text.Contains(StringTable.uB()))
                {
                    inTable = true;
                    i += 2;
                }
                else if (inTable && text.StartsWith(StringTable.ub()))
                {
                    // The table ends at the first line starting with ub. A later uB line would
                    // start a new table.
                    inTable = false;
                }
                else if (inTable)
                {
                    // Rows split by the uC pattern need at least two fields and a numeric first
                    // field. Anything else inside the table is ignored.
                    string[] fields = Regex.Split(text, StringTable.uC());
                    if (fields.Length >= 2 && int.TryParse(fields[0], out _))
                    {
                        string key = fields[0].Trim();
                        string description = fields[1].Trim();
                        // Fields 2 to 9 are unit and count pairs for the four types. A missing
                        // unit becomes LookupString289, and a missing or non-numeric count becomes
                        // -1. Example: a row with only key, description, unit and "8" gives
                        // primary count 8 and the other three counts -1.
                        string primaryUnit = (fields.Length > 2) ? fields[2].Trim() : StringTable.LookupString289();
                        int result;
                        int primaryCount = (fields.Length > 3 && int.TryParse(fields[3], out result)) ? result : (-1);
                        string secondaryUnit = (fields.Length > 4) ? fields[4].Trim() : StringTable.LookupString289();
                        int result2;
                        int secondaryCount = (fields.Length > 5 && int.TryParse(fields[5], out result2)) ? result2 : (-1);
                        string tertiaryUnit = (fields.Length > 6) ? fields[6].Trim() : StringTable.LookupString289();
                        int result3;
                        int tertiaryCount = (fields.Length > 7 && int.TryParse(fields[7], out result3)) ? result3 : (-1);
                        string quaternaryUnit = (fields.Length > 8) ? fields[8].Trim() : StringTable.LookupString289();
                        int result4;
                        int quaternaryCount = (fields.Length > 9 && int.TryParse(fields[9], out result4)) ? result4 : (-1);
                        // Rows repeating a key are merged into the first mapping rather than
                        // added. This keeps Entries keys unique for the ToDictionary calls in the
                        // second passes.
                        ChannelMapping existing = config.Entries.FirstOrDefault(m => m.Key == key);
                        if (existing == null)
                        {
                            ChannelMapping mapping = new ChannelMapping();
                            mapping.Key = key;
                            mapping.Description = description;
                            mapping.PrimaryUnit = primaryUnit;
                            mapping.PrimaryCount = primaryCount;
                            mapping.SecondaryUnit = secondaryUnit;
                            mapping.SecondaryCount = secondaryCount;
                            mapping.TertiaryUnit = tertiaryUnit;
                            mapping.TertiaryCount = tertiaryCount;
                            mapping.QuaternaryUnit = quaternaryUnit;
                            mapping.QuaternaryCount = quaternaryCount;
                            config.Entries.Add(mapping);
                        }
                        else
                        {
                            // A group is filled only when the existing one is empty (placeholder
                            // unit, or count at most 0) and the new count is positive. Example:
                            // key 3 first seen with primary count -1 and then with 8 takes 8; if
                            // the first row already had 4, a later 8 is ignored.
                            if ((existing.PrimaryUnit == StringTable.LookupString289() || existing.PrimaryCount <= 0) && primaryCount > 0)
                            {
                                existing.PrimaryUnit = primaryUnit;
                                existing.PrimaryCount = primaryCount;
                            }
                            if ((existing.SecondaryUnit == StringTable.LookupString289() || existing.SecondaryCount <= 0) && secondaryCount > 0)
                            {
                                existing.SecondaryUnit = secondaryUnit;
                                existing.SecondaryCount = secondaryCount;
                            }
                            if ((existing.TertiaryUnit == StringTable.LookupString289() || existing.TertiaryCount <= 0) && tertiaryCount > 0)
                            {
                                existing.TertiaryUnit = tertiaryUnit;
                                existing.TertiaryCount = tertiaryCount;
                            }
                            if ((existing.QuaternaryUnit == StringTable.LookupString289() || existing.QuaternaryCount <= 0) && quaternaryCount > 0)
                            {
                                existing.QuaternaryUnit = quaternaryUnit;
                                existing.QuaternaryCount = quaternaryCount;
                            }
                        }
                    }
                }
            }
            // Reset before each second pass because the field is shared across calls on this
            // instance.
            hasChannelDetails = false;
            this.ApplyChannelDetails(lines, config);
            if (!hasChannelDetails)
            {
                this.ApplyDefaultValues(lines, config);
            }
            return config;
        }

        /// <summary>
        /// Reads a JSON device document. It throws InvalidDataException when the document is null,
        /// lacks device_info, has no modules, or has no entries across all four mapping lists.
        /// Otherwise it builds one ChannelMapping per module slot and fills it from the mapping
        /// lists. Newtonsoft exceptions from malformed JSON propagate to the caller.
        /// </summary>
        public DeviceConfig ParseJsonDeviceFile(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(StringTable.UY(), path);
            }
            DeviceDocument document = JsonConvert.DeserializeObject<DeviceDocument>(File.ReadAllText(path, Encoding.UTF8));
            if (document == null)
            {
                throw new InvalidDataException(StringTable.uc() + path);
            }
            if (document.DeviceInfo == null)
            {
                throw new InvalidDataException(StringTable.uD() + path);
            }
            if (document.Modules == null || document.Modules.Count == 0)
            {
                throw new InvalidDataException(StringTable.ud() + path);
            }
            // All four lists are counted together, so one non-empty list is enough. Null lists
            // count as 0.
            int total = ((document.DiMappings != null) ? document.DiMappings.Count : 0) + ((document.DoMappings != null) ? document.DoMappings.Count : 0) + ((document.AiMappings != null) ? document.AiMappings.Count : 0) + ((document.AoMappings != null) ? document.AoMappings.Count : 0);
            if (total == 0)
            {
                throw new InvalidDataException(StringTable.uE() + path);
            }
            DeviceConfig config = new DeviceConfig();
            // Title comes from the protocol field, so that is what the import's prefix check
            // tests. Identifier, Revision, Version and DeviceType come from model, net_id,
            // ip_address and alias, which the export writes into device rows and key names. Every
            // device_info field is also copied into Attributes.
            if (document.DeviceInfo != null)
            {
                config.Title = document.DeviceInfo.Protocol;
                config.Identifier = document.DeviceInfo.Model;
                config.Revision = document.DeviceInfo.NetId;
                config.Version = document.DeviceInfo.IpAddress;
                config.DeviceType = document.DeviceInfo.Alias;
                config.Section = document.DeviceInfo.ModbusLibVersion;
                config.Label = document.DeviceInfo.IoLibVersion;
                config.Attributes[StringTable.ue()] = document.DeviceInfo.Title;
                config.Attributes[StringTable.uF()] = document.DeviceInfo.Model;
                config.Attributes[StringTable.uf()] = document.DeviceInfo.Alias;
                config.Attributes[StringTable.uG()] = document.DeviceInfo.Protocol;
                config.Attributes[StringTable.ug()] = document.DeviceInfo.NetId;
                config.Attributes[StringTable.uH()] = document.DeviceInfo.IpAddress;
                config.Attributes[StringTable.uh()] = document.DeviceInfo.ModbusLibVersion;
                config.Attributes[StringTable.uI()] = document.DeviceInfo.IoLibVersion;
            }
            // slotMap is keyed by the slot number as text, the same form the mapping entries carry
            // in their slot field.
            Dictionary<string, ChannelMapping> slotMap = new Dictionary<string, ChannelMapping>();
            List<string> list = new List<string>();
            if (document.Modules != null)
            {
                // Modules are visited in slot order. A named module adds its ui + name + uJ + slot
                // + LookupString213 text to the list that becomes RawLine.
                foreach (ModuleEntry module in document.Modules.OrderBy(m => m.SlotNumber))
                {
                    string slot = module.SlotNumber.ToString();
                    if (!string.IsNullOrWhiteSpace(module.ModuleName))
                    {
                        list.Add(StringTable.ui() + module.ModuleName + StringTable.uJ() + slot + StringTable.LookupString213());
                    }
                    // When two modules share a slot, the first one listed keeps the mapping and
                    // its description. The later module's name still appears in RawLine.
                    if (!slotMap.ContainsKey(slot))
                    {
                        // An unnamed module gets the LookupString289 description.
                        slotMap[slot] = this.CreateChannelMapping(slot, string.IsNullOrWhiteSpace(module.ModuleName) ? StringTable.LookupString289() : (StringTable.ui() + module.ModuleName));
                    }
                }
            }
            config.RawLine = string.Join(StringTable.uj(), list);
            // Each mapping list fills one group of the slot's mapping: mapping_di the primary
            // group, mapping_do the secondary, mapping_ai the tertiary and mapping_ao the
            // quaternary.
            this.ApplyMappings(slotMap, document.DiMappings, StringTable.nN());
            this.ApplyMappings(slotMap, document.DoMappings, StringTable.nm());
            this.ApplyMappings(slotMap, document.AiMappings, StringTable.Mw());
            this.ApplyMappings(slotMap, document.AoMappings, StringTable.MW());
            // Entries are sorted by numeric key, with non-numeric keys after all numeric ones.
            // Example: keys "10", "2" and "x" become 2, 10, x.
            config.Entries = slotMap.Values.OrderBy(m => int.TryParse(m.Key, out int slot) ? slot : int.MaxValue).ToList();
            return config;
        }

        /// <summary>
        /// Starts a slot with all four groups empty: placeholder units LookupString289 and counts
        /// -1, the same defaults the text parser uses for missing columns. A count of -1 makes the
        /// export skip that group.
        /// </summary>
        private ChannelMapping CreateChannelMapping(string slot, string description)
        {
            return new ChannelMapping
            {
                Key = slot,
                Description = description,
                PrimaryUnit = StringTable.LookupString289(),
                PrimaryCount = -1,
                SecondaryUnit = StringTable.LookupString289(),
                SecondaryCount = -1,
                TertiaryUnit = StringTable.LookupString289(),
                TertiaryCount = -1,
                QuaternaryUnit = StringTable.LookupString289(),
                QuaternaryCount = -1
            };
        }

        /// <summary>
        /// Fills one group of each slot's mapping from one JSON list. Points whose channel is not
        /// an integer are dropped; the rest are grouped by slot text, sorted by channel number, and
        /// appended to that group's per-point lists. The group's unit becomes the first point's
        /// address, and its count becomes the number of kept points.
        /// </summary>
        private void ApplyMappings(Dictionary<string, ChannelMapping> slotMap, List<IoMapping> mappings, string type)
        {
            if (mappings == null || mappings.Count == 0)
            {
                return;
            }
            // Example: channels "0", "1" and "spare" keep two points. A list with no numeric
            // channel changes nothing.
            List<IoMapping> valid = mappings.Where(point => int.TryParse(point.Channel, out _)).ToList();
            if (valid.Count == 0)
            {
                return;
            }
            foreach (IGrouping<string, IoMapping> group in valid.GroupBy(point => point.Slot))
            {
                string key = group.Key;
                // A slot that no module declared gets a new mapping with the LookupString289
                // description. Slot text must match exactly: a mapping slot "01" does not match
                // module slot 1, whose key is "1", and creates a separate entry.
                if (!slotMap.TryGetValue(key, out ChannelMapping mapping))
                {
                    mapping = this.CreateChannelMapping(key, StringTable.LookupString289());
                    slotMap[key] = mapping;
                }
                // Example: channels "2", "0" and "1" are ordered 0, 1, 2, so the unit is the
                // address of channel 0 and the count is 3.
                List<IoMapping> ordered = group.OrderBy(point => int.TryParse(point.Channel, out int channel) ? channel : int.MaxValue).ToList();
                string firstAddress = ordered.First().Address;
                int count = ordered.Count;
                if (type == StringTable.nN())
                {
                    mapping.PrimaryUnit = firstAddress;
                    mapping.PrimaryCount = count;
                    foreach (IoMapping point in ordered)
                    {
                        // The lists are appended in step, one entry per point, so index i refers
                        // to the same point in each. Null fields become LookupString23.
                        mapping.PrimaryAddresses.Add(point.Address ?? StringTable.LookupString23());
                        mapping.PrimaryStarts.Add(point.Comment ?? StringTable.LookupString23());
                        mapping.PrimaryChannels.Add(point.Tag ?? StringTable.LookupString23());
                        mapping.PrimaryLabels.Add(point.Description ?? StringTable.LookupString23());
                    }
                }
                else if (type == StringTable.nm())
                {
                    mapping.SecondaryUnit = firstAddress;
                    mapping.SecondaryCount = count;
                    foreach (IoMapping point in ordered)
                    {
                        mapping.SecondaryAddresses.Add(point.Address ?? StringTable.LookupString23());
                        mapping.SecondaryStarts.Add(point.Comment ?? StringTable.LookupString23());
                        // For nm, safe_value goes to SecondaryOffsets and poweron_value goes to
                        // SecondaryRanges.
                        mapping.SecondaryOffsets.Add(point.SafeValue ?? StringTable.LookupString23());
                        mapping.SecondaryRanges.Add(point.PowerOnValue ?? StringTable.LookupString23());
                        mapping.SecondaryChannels.Add(point.Tag ?? StringTable.LookupString23());
                        mapping.SecondaryLabels.Add(point.Description ?? StringTable.LookupString23());
                    }
                }
                else if (type == StringTable.Mw())
                {
                    mapping.TertiaryUnit = firstAddress;
                    mapping.TertiaryCount = count;
                    foreach (IoMapping point in ordered)
                    {
                        mapping.TertiaryAddresses.Add(point.Address ?? StringTable.LookupString23());
                        mapping.TertiaryStarts.Add(point.Comment ?? StringTable.LookupString23());
                        mapping.TertiaryChannels.Add(point.Tag ?? StringTable.LookupString23());
                        mapping.TertiaryLabels.Add(point.Description ?? StringTable.LookupString23());
                    }
                }
                else if (type == StringTable.MW())
                {
                    mapping.QuaternaryUnit = firstAddress;
                    mapping.QuaternaryCount = count;
                    foreach (IoMapping point in ordered)
                    {
                        mapping.QuaternaryAddresses.Add(point.Address ?? StringTable.LookupString23());
                        mapping.QuaternaryStarts.Add(point.Comment ?? StringTable.LookupString23());
                        // For MW the placement is the other way round from nm: safe_value goes to
                        // QuaternaryRanges and poweron_value goes to QuaternaryOffsets.
                        mapping.QuaternaryRanges.Add(point.SafeValue ?? StringTable.LookupString23());
                        mapping.QuaternaryOffsets.Add(point.PowerOnValue ?? StringTable.LookupString23());
                        mapping.QuaternaryChannels.Add(point.Tag ?? StringTable.LookupString23());
                        mapping.QuaternaryLabels.Add(point.Description ?? StringTable.LookupString23());
                    }
                }
            }
        }

        /// <summary>
        /// JSON counterpart of ImportTextAndExport. It takes the same '#'-separated path list and
        /// uses the same all-or-nothing export. The Title check is case-insensitive, and an empty
        /// or null Title is reported instead of throwing.
        /// </summary>
        public bool ImportJsonAndExport(string path, string route, string name)
        {
            try
            {
                string[] files = path.Split('#');
                List<DeviceConfig> list = new List<DeviceConfig>();
                foreach (string file in files)
                {
                    if (!string.IsNullOrWhiteSpace(file))
                    {
                        DeviceConfig config = this.ParseJsonDeviceFile(file);
                        list.Add(config);
                    }
                }
                bool result = true;
                foreach (DeviceConfig config in list)
                {
                    // StartsWith with OrdinalIgnoreCase: the prefix must begin the Title, but its
                    // letter case may differ.
                    if (string.IsNullOrEmpty(config.Title) || !config.Title.StartsWith(StringTable.tH(), StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBox.Show(StringTable.th() + config.Title);
                        result = false;
                    }
                }
                if (result)
                {
                    this.ExportWorkbooks(list, name);
                }
                return result;
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.uK() + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Second pass over all lines of a text report. Section marker lines set the current type.
        /// Comma-separated lines after a marker add the PLC address, comment, safe value and
        /// power-on value to the mapping whose key is in field 2. Lines before the first marker, or
        /// whose key is not in Entries, add nothing.
        /// </summary>
        private void ApplyChannelDetails(string[] lines, DeviceConfig config)
        {
            // ToDictionary throws on duplicate keys. The merge in ParseTextDeviceFile keeps keys
            // unique.
            Dictionary<string, ChannelMapping> dictionary = config.Entries.ToDictionary(m => m.Key);
            string type = null;
            foreach (string line in lines)
            {
                string text = line.Trim();
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }
                // A marker line only switches the type and is not parsed as data. The type stays
                // in force until the next marker.
                if (text.StartsWith(StringTable.uk()))
                {
                    type = StringTable.nN();
                }
                else if (text.StartsWith(StringTable.uL()))
                {
                    type = StringTable.nm();
                }
                else if (text.StartsWith(StringTable.ul()))
                {
                    type = StringTable.Mw();
                }
                else if (text.StartsWith(StringTable.uM()))
                {
                    type = StringTable.MW();
                }
                else if (!text.StartsWith(StringTable.eY()) && !text.StartsWith(StringTable.um()) && !text.StartsWith(StringTable.uN()) && type != null)
                {
                    // Lines starting with eY, um or uN are skipped as non-data. The rest are split
                    // on commas; a line with fewer than four fields, or whose first field does not
                    // match the un pattern, is skipped.
                    string[] fields = text.Split(',');
                    if (fields.Length < 4 || !Regex.IsMatch(fields[0].Trim(), StringTable.un()))
                    {
                        continue;
                    }
                    // Set before the field 3 and key checks, so a line that passes the pattern but
                    // is then skipped still stops ApplyDefaultValues from running.
                    hasChannelDetails = true;
                    string key = fields[2].Trim();
                    if (!int.TryParse(fields[3].Trim(), out _))
                    {
                        continue;
                    }
                    string plcAddress;
                    string safeValue;
                    string powerOnValue;
                    string comment;
                    // Column positions depend on the field count. With 9 fields: PLC address 5,
                    // safe value 7, power-on value 8, no comment. With 10: PLC address 5, comment
                    // 6, safe value 8, power-on value 9.
                    if (fields.Length == 9)
                    {
                        plcAddress = (fields.Length > 5) ? fields[5].Trim() : StringTable.LookupString23();
                        safeValue = (fields.Length > 7) ? fields[7].Trim() : StringTable.LookupString23();
                        powerOnValue = (fields.Length > 8) ? fields[8].Trim() : StringTable.LookupString23();
                        comment = StringTable.LookupString23();
                    }
                    else if (fields.Length == 10)
                    {
                        plcAddress = (fields.Length > 5) ? fields[5].Trim() : StringTable.LookupString23();
                        comment = (fields.Length > 6) ? fields[6].Trim() : StringTable.LookupString23();
                        safeValue = (fields.Length > 8) ? fields[8].Trim() : StringTable.LookupString23();
                        powerOnValue = (fields.Length > 9) ? fields[9].Trim() : StringTable.LookupString23();
                    }
                    else
                    {
                        // Any other field count: PLC address 5, safe value 6, power-on value 7.
                        // Each becomes LookupString23 when the line is too short to hold it.
                        plcAddress = (fields.Length > 5) ? fields[5].Trim() : StringTable.LookupString23();
                        safeValue = (fields.Length > 6) ? fields[6].Trim() : StringTable.LookupString23();
                        powerOnValue = (fields.Length > 7) ? fields[7].Trim() : StringTable.LookupString23();
                        comment = StringTable.LookupString23();
                    }
                    if (!dictionary.TryGetValue(key, out ChannelMapping mapping))
                    {
                        continue;
                    }
                    // Values are appended, so each data line adds one entry per list, in line
                    // order. The export reads these lists by the point index of the Addresses
                    // list.
                    if (type == StringTable.nN())
                    {
                        mapping.PrimaryStarts.Add(plcAddress);
                        mapping.PrimaryChannels.Add(safeValue);
                        mapping.PrimaryLabels.Add(powerOnValue);
                    }
                    else if (type == StringTable.nm())
                    {
                        mapping.SecondaryStarts.Add(plcAddress);
                        // The comment goes to SecondaryOffsets for nm and to QuaternaryRanges for
                        // MW. The nN and Mw groups keep no comment.
                        mapping.SecondaryOffsets.Add(comment);
                        mapping.SecondaryChannels.Add(safeValue);
                        mapping.SecondaryLabels.Add(powerOnValue);
                    }
                    else if (type == StringTable.Mw())
                    {
                        mapping.TertiaryStarts.Add(plcAddress);
                        mapping.TertiaryChannels.Add(safeValue);
                        mapping.TertiaryLabels.Add(powerOnValue);
                    }
                    else if (type == StringTable.MW())
                    {
                        mapping.QuaternaryStarts.Add(plcAddress);
                        mapping.QuaternaryRanges.Add(comment);
                        mapping.QuaternaryChannels.Add(safeValue);
                        mapping.QuaternaryLabels.Add(powerOnValue);
                    }
                }
            }
        }

        /// <summary>
        /// Fallback second pass, used when ApplyChannelDetails found no comma-separated data. It
        /// splits each data line with the uC pattern and appends one default value per line to the
        /// Starts list of the current type's group.
        /// </summary>
        private void ApplyDefaultValues(string[] lines, DeviceConfig config)
        {
            Dictionary<string, ChannelMapping> dictionary = config.Entries.ToDictionary(m => m.Key);
            string type = null;
            foreach (string line in lines)
            {
                string text = line.Trim();
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }
                if (text.StartsWith(StringTable.uk()))
                {
                    type = StringTable.nN();
                }
                else if (text.StartsWith(StringTable.uL()))
                {
                    type = StringTable.nm();
                }
                else if (text.StartsWith(StringTable.ul()))
                {
                    type = StringTable.Mw();
                }
                else if (text.StartsWith(StringTable.uM()))
                {
                    type = StringTable.MW();
                }
                else if (!text.StartsWith(StringTable.eY()) && !text.StartsWith(StringTable.um()) && type != null)
                {
                    // Unlike ApplyChannelDetails, this pass does not exclude uN lines, and it
                    // tests field 0 against the pattern untrimmed.
                    string[] fields = Regex.Split(text, StringTable.uC());
                    if (fields.Length < 4 || !Regex.IsMatch(fields[0], StringTable.un()))
                    {
                        continue;
                    }
                    string key = fields[2].Trim();
                    // The default value is field 5 when there are six or more fields, field 4 when
                    // there are exactly five, and LookupString23 when there are exactly four.
                    string defaultData = (fields.Length >= 6) ? fields[5].Trim() : ((fields.Length == 5) ? fields[4].Trim() : StringTable.LookupString23());
                    // A line counts only when field 3 is an integer and field 2 is a known key.
                    if (int.TryParse(fields[3].Trim(), out _) && dictionary.TryGetValue(key, out ChannelMapping mapping))
                    {
                        if (type == StringTable.nN())
                        {
                            mapping.PrimaryStarts.Add(defaultData);
                        }
                        else if (type == StringTable.nm())
                        {
                            mapping.SecondaryStarts.Add(defaultData);
                        }
                        else if (type == StringTable.Mw())
                        {
                            mapping.TertiaryStarts.Add(defaultData);
                        }
                        else if (type == StringTable.MW())
                        {
                            mapping.QuaternaryStarts.Add(defaultData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a type code to a number: nm gives 1, nN 2, MW 3, Mw 4, and anything else 0. The
        /// input is upper-cased before comparing, and a null type throws.
        /// </summary>
        public static int GetTypeCode(string type)
        {
            int result = 0;
            string text = type.ToUpper();
            if (text == StringTable.nm())
            {
                result = 1;
            }
            else if (text == StringTable.nN())
            {
                result = 2;
            }
            else if (text == StringTable.Mw())
            {
                result = 4;
            }
            else if (text == StringTable.MW())
            {
                result = 3;
            }
            return result;
        }

        /// <summary>
        /// Maps a type code to its display label, or to LookupString23 for an unknown code. Like
        /// GetTypeCode, it upper-cases the input first.
        /// </summary>
        public static string GetTypeLabel(string type)
        {
            string result = StringTable.LookupString23();
            string text = type.ToUpper();
            if (text == StringTable.nm())
            {
                result = StringTable.Ib();
            }
            else if (text == StringTable.nN())
            {
                result = StringTable.mJ();
            }
            else if (text == StringTable.Mw())
            {
                result = StringTable.kZ();
            }
            else if (text == StringTable.MW())
            {
                result = StringTable.kz();
            }
            return result;
        }

        /// <summary>
        /// nN and nm share value type no, Mw and MW share nn, and any other code gets uO.
        /// </summary>
        private static string GetValueType(string type)
        {
            string text = type.ToUpper();
            if (text == StringTable.nN() || text == StringTable.nm())
            {
                return StringTable.no();
            }
            if (text == StringTable.Mw() || text == StringTable.MW())
            {
                return StringTable.nn();
            }
            return StringTable.uO();
        }

        /// <summary>
        /// Single-pass variant of ParseTextDeviceFile's first pass. It reads the same header fields
        /// and table, but adds every table row as its own mapping without merging repeated keys,
        /// and it runs neither second pass, so the per-point lists stay empty.
        /// </summary>
        public DeviceConfig ReadDeviceTextFile(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(StringTable.UY(), path);
            }
            DeviceConfig config = new DeviceConfig();
            string[] lines = File.ReadAllLines(path);
            bool inTable = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string text = lines[i].Trim();
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }
                if (i == 0 && text.Contains(StringTable.Uy()))
                {
                    config.Title = text.Split(new string[] { StringTable.UZ() }, StringSplitOptions.None).Last().Trim();
                }
                if (text.Contains(StringTable.Uz()))
                {
                    string[] parts = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    config.Identifier = parts[0];
                    config.Revision = text.Split('=').Last().Trim();
                }
                if (text.StartsWith(StringTable.uA(), StringComparison.OrdinalIgnoreCase))
                {
                    config.Version = text.Split(':').Last().Trim();
                }
                if (text.Contains(StringTable.ua()))
                {
                    config.RawLine = text;
                }
                if (text.Contains(StringTable.uB()))
                {
                    inTable = true;
                    i += 2;
                }
                else if (inTable && text.StartsWith(StringTable.ub()))
                {
                    inTable = false;
                }
                else if (inTable)
                {
                    string[] fields = Regex.Split(text, StringTable.uC());
                    if (fields.Length >= 2 && int.TryParse(fields[0], out _))
                    {
                        List<ChannelMapping> list = config.Entries;
                        ChannelMapping mapping = new ChannelMapping();
                        mapping.Key = fields[0].Trim();
                        mapping.Description = fields[1].Trim();
                        mapping.PrimaryUnit = (fields.Length > 2) ? fields[2].Trim() : StringTable.LookupString289();
                        int result;
                        mapping.PrimaryCount = (fields.Length > 3 && int.TryParse(fields[3], out result)) ? result : (-1);
                        mapping.SecondaryUnit = (fields.Length > 4) ? fields[4].Trim() : StringTable.LookupString289();
                        int result2;
                        mapping.SecondaryCount = (fields.Length > 5 && int.TryParse(fields[5], out result2)) ? result2 : (-1);
                        mapping.TertiaryUnit = (fields.Length > 6) ? fields[6].Trim() : StringTable.LookupString289();
                        int result3;
                        mapping.TertiaryCount = (fields.Length > 7 && int.TryParse(fields[7], out result3)) ? result3 : (-1);
                        mapping.QuaternaryUnit = (fields.Length > 8) ? fields[8].Trim() : StringTable.LookupString289();
                        int result4;
                        mapping.QuaternaryCount = (fields.Length > 9 && int.TryParse(fields[9], out result4)) ? result4 : (-1);
                        list.Add(mapping);
                    }
                }
            }
            return config;
        }

        /// <summary>
        /// Parsed form of one device, shared by both parsers and the workbook writers. Title is
        /// checked against the prefix, Identifier or DeviceType names the device, Version and
        /// Revision fill device-row cells and key text, and Entries holds one mapping per table key
        /// or module slot.
        /// </summary>
        public class DeviceConfig
        {
            public string Title { get; set; }

            public string Identifier { get; set; }

            public string Revision { get; set; }

            public string Version { get; set; }

            public string RawLine { get; set; }

            /// <summary>
            /// Starts empty so the parsers can add mappings directly. ParseJsonDeviceFile replaces
            /// the list with the sorted slot mappings.
            /// </summary>
            public List<ChannelMapping> Entries { get; set; } = new List<ChannelMapping>();

            public string DeviceType { get; set; }

            public string Section { get; set; }

            public string Label { get; set; }

            /// <summary>
            /// Within this class, only the JSON parser fills it, with one entry per device_info
            /// field, keyed by StringTable names.
            /// </summary>
            public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
        }

        /// <summary>
        /// Property bag of module fields whose lists start empty, so callers can add to them
        /// without null checks.
        /// </summary>
        public class ModuleDefinition
        {
            public string ModuleName { get; set; }

            public string ModuleAddress { get; set; }

            public string ModuleType { get; set; }

            public int ModuleSlot { get; set; }

            public List<string> ModuleTags { get; set; } = new List<string>();

            public string ModuleDescription { get; set; }

            public int ModuleWidth { get; set; }

            public List<string> ModuleInputs { get; set; } = new List<string>();

            public string ModuleLabel { get; set; }

            public int ModuleChannelCount { get; set; }

            public List<string> ModuleOutputs { get; set; } = new List<string>();

            public string ModuleUnit { get; set; }

            public int ModuleOrder { get; set; }

            public List<string> ModuleValues { get; set; } = new List<string>();
        }

        /// <summary>
        /// One table key or module slot, with four parallel groups of channel data, one per type
        /// code. Each group has a unit, a count and per-point lists. The writers read index i of
        /// the Addresses, Starts, Channels and Labels lists together, so those lists must grow in
        /// step.
        /// </summary>
        public class ChannelMapping
        {
            public string Key { get; set; }

            public string Description { get; set; }

            /// <summary>
            /// Holds the LookupString289 placeholder when absent. In JSON input it is the address
            /// of the first point.
            /// </summary>
            public string PrimaryUnit { get; set; }

            /// <summary>
            /// Must be positive for the export to write this group; -1 means absent.
            /// </summary>
            public int PrimaryCount { get; set; }

            public List<string> PrimaryAddresses { get; set; } = new List<string>();

            public List<string> PrimaryStarts { get; set; } = new List<string>();

            public List<string> PrimaryRanges { get; set; } = new List<string>();

            public List<string> PrimaryChannels { get; set; } = new List<string>();

            public List<string> PrimaryLabels { get; set; } = new List<string>();

            public string SecondaryUnit { get; set; }

            public int SecondaryCount { get; set; }

            public List<string> SecondaryAddresses { get; set; } = new List<string>();

            public List<string> SecondaryStarts { get; set; } = new List<string>();

            public List<string> SecondaryOffsets { get; set; } = new List<string>();

            public List<string> SecondaryRanges { get; set; } = new List<string>();

            public List<string> SecondaryChannels { get; set; } = new List<string>();

            public List<string> SecondaryLabels { get; set; } = new List<string>();

            public string TertiaryUnit { get; set; }

            public int TertiaryCount { get; set; }

            public List<string> TertiaryAddresses { get; set; } = new List<string>();

            public List<string> TertiaryStarts { get; set; } = new List<string>();

            public List<string> TertiaryOffsets { get; set; } = new List<string>();

            public List<string> TertiaryChannels { get; set; } = new List<string>();

            public List<string> TertiaryLabels { get; set; } = new List<string>();

            public string QuaternaryUnit { get; set; }

            public int QuaternaryCount { get; set; }

            public List<string> QuaternaryAddresses { get; set; } = new List<string>();

            public List<string> QuaternaryRanges { get; set; } = new List<string>();

            public List<string> QuaternaryOffsets { get; set; } = new List<string>();

            public List<string> QuaternaryStarts { get; set; } = new List<string>();

            public List<string> QuaternaryChannels { get; set; } = new List<string>();

            public List<string> QuaternaryLabels { get; set; } = new List<string>();
        }

        /// <summary>
        /// JSON shape of device_info. Property names map to snake_case keys through JsonProperty.
        /// </summary>
        private class DeviceInfo
        {
            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("model")]
            public string Model { get; set; }

            [JsonProperty("alias")]
            public string Alias { get; set; }

            [JsonProperty("protocol")]
            public string Protocol { get; set; }

            [JsonProperty("net_id")]
            public string NetId { get; set; }

            [JsonProperty("ip_address")]
            public string IpAddress { get; set; }

            [JsonProperty("modbus_lib_version")]
            public string ModbusLibVersion { get; set; }

            [JsonProperty("io_lib_version")]
            public string IoLibVersion { get; set; }
        }

        /// <summary>
        /// A module entry. slot is an integer here but a string in IoMapping, and the parser
        /// bridges the two with ToString.
        /// </summary>
        private class ModuleEntry
        {
            [JsonProperty("name")]
            public string ModuleName { get; set; }

            [JsonProperty("slot")]
            public int SlotNumber { get; set; }
        }

        /// <summary>
        /// One point in a mapping list. channel must parse as an integer for the point to be kept,
        /// and slot text must equal a module's slot number as text for the point to join that
        /// module's mapping.
        /// </summary>
        private class IoMapping
        {
            [JsonProperty("address")]
            public string Address { get; set; }

            [JsonProperty("module")]
            public string Module { get; set; }

            [JsonProperty("slot")]
            public string Slot { get; set; }

            [JsonProperty("channel")]
            public string Channel { get; set; }

            [JsonProperty("comment")]
            public string Comment { get; set; }

            [JsonProperty("safe_value")]
            public string SafeValue { get; set; }

            [JsonProperty("poweron_value")]
            public string PowerOnValue { get; set; }

            [JsonProperty("tag")]
            public string Tag { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }
        }

        /// <summary>
        /// Root of the JSON document. Any of the four mapping lists may be absent, but at least one
        /// entry is required across all of them, and modules must be non-empty.
        /// </summary>
        private class DeviceDocument
        {
            [JsonProperty("device_info")]
            public DeviceInfo DeviceInfo { get; set; }

            [JsonProperty("modules")]
            public List<ModuleEntry> Modules { get; set; }

            [JsonProperty("mapping_di")]
            public List<IoMapping> DiMappings { get; set; }

            [JsonProperty("mapping_do")]
            public List<IoMapping> DoMappings { get; set; }

            [JsonProperty("mapping_ai")]
            public List<IoMapping> AiMappings { get; set; }

            [JsonProperty("mapping_ao")]
            public List<IoMapping> AoMappings { get; set; }
        }
    }
}
