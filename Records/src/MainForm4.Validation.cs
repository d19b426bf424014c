using App.Strings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Records
{
    // Checks of the workbook conversion, written from their callers (ValidateTagGroups,
    // IsFullConfigValid, ActivateMode, RunDataExport).
    public partial class MainForm4
    {
        /// <summary>
        /// Shows which of the three sheets (first, device, label, in the order the callers pass
        /// them) failed the check named by message.
        /// </summary>
        private void ReportMismatch(string message, bool first, bool second, bool third)
        {
            bool[] failed = { first, second, third };
            string sheets = string.Join(StringTable.LookupString429(), new[] { StringTable.LookupString433(), StringTable.LookupString436(), StringTable.LookupString437() }.Where((sheet, index) => failed[index]));
            ShowMessage(message, sheets);
            LogError(message + sheets);
        }

        /// <summary>
        /// Item rows "number$module$name$type$function$channel$address..." as the sheet rows
        /// RowValidator checks (Column03 module to Column08 address).
        /// </summary>
        private static List<DelimitedRow> ToDelimitedRows(List<string> rows)
        {
            return rows.Select(row => row.Split('$')).Select(fields => new DelimitedRow
            {
                Column03 = fields.ElementAtOrDefault(1), Column04 = fields.ElementAtOrDefault(2), Column05 = fields.ElementAtOrDefault(3),
                Column06 = fields.ElementAtOrDefault(4), Column08 = fields.ElementAtOrDefault(6)
            }).ToList();
        }

        // A name used twice within one module (reported under the name heading LookupString452).
        private bool HasAdjacentDuplicates(List<string> rows)
        {
            return !rowValidator.CheckUniqueCodes(ToDelimitedRows(rows));
        }

        // A type and function pair the status rule rejects (reported under LookupString1254).
        private bool HasTypedEntries(List<string> rows)
        {
            return !rowValidator.CheckStatusRows(ToDelimitedRows(rows));
        }

        // One function and address used by two rows of a module (reported under the address
        // heading LookupString516).
        private bool HasCrossRowConflict(List<string> rows)
        {
            return !rowValidator.CheckNestedUniqueCodes(ToDelimitedRows(rows));
        }

        // True when both settings lists name the same value in the field of that level.
        private bool MatchesLevel(List<string> first, List<string> second, int level)
        {
            return first.Select(line => line.Split('$').ElementAtOrDefault(level)).Intersect(second.Select(line => line.Split('$').ElementAtOrDefault(level))).Any(value => !string.IsNullOrEmpty(value));
        }

        /// <summary>
        /// Endpoint lines "number$port$settings..." of the label and device sheets: a port both
        /// sheets name with other settings flags both lists, since only one of the two settings
        /// can reach the module (OpcUaMqttExporter keeps the first).
        /// </summary>
        private (bool, bool) CheckSectionFlags(List<string> labelNames, List<string> deviceNames)
        {
            string Port(string line) => line.Split('$').ElementAtOrDefault(1)?.Trim();
            string Settings(string line) => string.Join(StringTable.LookupString71(), line.Split('$').Skip(2).Take(4));
            var devicePorts = deviceNames.Where(line => !string.IsNullOrWhiteSpace(Port(line))).ToLookup(Port, Settings, StringComparer.OrdinalIgnoreCase);
            bool conflict = labelNames.Any(line => !string.IsNullOrWhiteSpace(Port(line)) && devicePorts[Port(line)].Any(settings => settings != Settings(line)));
            if (conflict)
            {
                ShowMessage(DuplicateDataMessage, StringTable.LookupString23());
            }
            return (conflict, conflict);
        }

        private bool AllPassed(params bool[] results)
        {
            return results.All(result => result);
        }

        /// <summary>
        /// A configuration workbook alone: the configuration half of RunConversion (the mapping
        /// half stays empty); ActivateMode makes the backup.
        /// </summary>
        private bool ValidateBlock(string configPath)
        {
            bool valid = false;
            var config = Validator.LoadWorkbookWithSummary(configPath, GetDeviceType2(SchemaName));
            if (IsFullConfigValid(StringTable.LookupString84(), config.Item4, config.Item5, config.Item6) && CheckDuplicateNames(config.Item1, StringTable.LookupString84()))
            {
                ScanRowsByKeyAlt = config.Item1; ItemsByKeyAlt = config.Item2; CheckRowsByKey = config.Item3; ProcessItemsAlt = config.Item7; ProcessItemsFourth = config.Rest.Item1;
                bool namesUnique = ValidateUniqueNames(ProcessItems, ProcessItemsAlt, RequiredProcessNames, ScanRowsByKey, ScanRowsByKeyAlt);
                bool tagsUnique = ValidateUniqueNames(ProcessItemsThird, ProcessItemsFourth, tagNames, ScanRowsByKey, ScanRowsByKeyAlt);
                if (namesUnique && tagsUnique)
                {
                    bool exportsValid = ValidateAllExports();
                    bool outputsValid = ValidateOutputs();
                    valid = exportsValid && outputsValid;
                }
            }
            return valid;
        }

        // Every chosen file must still open (IsFileInUse is true when it does).
        private bool ValidateFiles(string[] paths)
        {
            return paths.All(IsFileInUse);
        }
    }
}
