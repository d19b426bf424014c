using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Records
{
    public partial class MainForm4
    {
        /// <summary>
        /// The lambdas MainForm4 hands to LINQ (and to Task.Run at start-up) under one name each.
        /// DelimitedRow points are told apart by module, name, type and function (Column03 to
        /// Column06), with the address (Column08) for the five-part key, as OpcUaMqttExporter
        /// does; TagItem and Account records by their key column (IpAddress, B).
        /// </summary>
        private sealed class DelegateCache
        {
            public static readonly DelegateCache Instance = new DelegateCache();

            // Account groups (BuildGroupedItem): the last non-blank value of each field wins.
            public bool HasNonBlankRecordName(Account record) => !string.IsNullOrWhiteSpace(record.GRUP_name);
            public string SelectRecordName(Account record) => record.GRUP_name;
            public bool HasPositiveCount(Account record) => record.User_number > 0;
            public int SelectRecordCount(Account record) => record.User_number;
            public bool HasNonBlankRecordValue(Account record) => !string.IsNullOrWhiteSpace(record.b());
            public string SelectRecordValue(Account record) => record.b();
            public bool HasNonBlankRecordKind(Account record) => !string.IsNullOrWhiteSpace(record.BaudRate());
            public string SelectRecordKind(Account record) => record.BaudRate();
            public bool HasNonBlankRecordTag(Account record) => !string.IsNullOrWhiteSpace(record.C());
            public string SelectRecordTag(Account record) => record.C();
            public bool HasNonBlankRecordLabel(Account record) => !string.IsNullOrWhiteSpace(record.RtsCts());
            public string SelectRecordLabel(Account record) => record.RtsCts();
            public bool HasNonBlankRecordCode(Account record) => !string.IsNullOrWhiteSpace(record.c());
            public string SelectRecordCode(Account record) => record.c();
            public bool HasNonBlankRecordId(Account record) => !string.IsNullOrWhiteSpace(record.Parity());
            public string SelectRecordId(Account record) => record.Parity();
            public bool HasNonBlankRecordTitle(Account record) => !string.IsNullOrWhiteSpace(record.D());
            public string SelectRecordTitle(Account record) => record.D();
            public bool HasNonBlankRecordSubtitle(Account record) => !string.IsNullOrWhiteSpace(record.XonXoff());
            public string SelectRecordSubtitle(Account record) => record.XonXoff();
            public bool HasNonBlankRecordNote(Account record) => !string.IsNullOrWhiteSpace(record.Avatar);
            public string SelectRecordNote(Account record) => record.Avatar;

            // Accounts keyed by their trimmed key column.
            public string SelectTrimmedOrNull(Account record) => record.B()?.Trim();
            public string SelectTrimmedOrNullAlt(Account record) => record.B()?.Trim();
            public bool HasTrimmedText(Account record) => !string.IsNullOrWhiteSpace(record.B());
            public string SelectTrimmedRecordText(Account record) => record.B().Trim();
            public Account FirstRecordOfGroup(IGrouping<string, Account> group) => group.First();
            public Account FirstRecordOfGroupAlt(IGrouping<string, Account> group) => group.First();
            public Account CountGroupItems(IGrouping<string, Account> group) => BuildGroupedItem(group);

            // TagItem tables flattened and keyed by name.
            public IEnumerable<TagItem> ScanRecordsOfPair(KeyValuePair<string, List<TagItem>> pair) => pair.Value;
            public IEnumerable<TagItem> ScanRecordsOfPairAlt(KeyValuePair<string, List<TagItem>> pair) => pair.Value;
            public IEnumerable<TagItem> ScanRecordsOfPairB(KeyValuePair<string, List<TagItem>> pair) => pair.Value;
            public IEnumerable<TagItem> ScanRecordsOfPairC(KeyValuePair<string, List<TagItem>> pair) => pair.Value;
            public IEnumerable<TagItem> ScanRecordsOfPairD(KeyValuePair<string, List<TagItem>> pair) => pair.Value;
            public IEnumerable<TagItem> ScanRecordsOfPairE(KeyValuePair<string, List<TagItem>> pair) => pair.Value;
            public string SelectScanRecordName(TagItem item) => item.IpAddress();
            public string SelectScanRecordNameAlt(TagItem item) => item.IpAddress();
            public string SelectScanRecordNameB(TagItem item) => item.IpAddress();
            public string SelectScanRecordNameC(TagItem item) => item.IpAddress();
            public string SelectScanRecordNameD(TagItem item) => item.IpAddress();
            public string SelectScanRecordNameE(TagItem item) => item.IpAddress();
            public TagItem IdentityScanRecordF(TagItem item) => item;
            public TagItem IdentityScanRecordG(TagItem item) => item;
            public TagItem IdentityScanRecordH(TagItem item) => item;
            public TagItem IdentityScanRecordI(TagItem item) => item;
            public TagItem IdentityScanRecordJ(TagItem item) => item;
            public TagItem IdentityScanRecordK(TagItem item) => item;
            public Box<string> SelectScanKey(TagItem item) => new Box<string>(item.IpAddress());
            public TagItem FirstRecordOfGroup(IGrouping<Box<string>, TagItem> group) => group.First();
            public static string ToScanKey(TagItem item) => item.IpAddress();
            public static TagItem FirstScanRecord(IGrouping<string, TagItem> group) => group.First();
            public static string SelectScanTitle(TagItem item) => item.GetTitle();
            public static string SelectScanClassName(TagItem item) => item.GetName();

            // DelimitedRow points of one module, first row of each point.
            public string ToFileRecordKey(DelimitedRow row) => row.Column04;
            public DelimitedRow FirstFileRecord(IGrouping<string, DelimitedRow> group) => group.First();
            public static string ToFileRecordKeyAlt(DelimitedRow row) => row.Column04;
            public static DelimitedRow FirstFileRecordAlt(IGrouping<string, DelimitedRow> group) => group.First();
            public static string ToFileRecordKeyB(DelimitedRow row) => row.Column04;
            public static DelimitedRow FirstFileRecordB(IGrouping<string, DelimitedRow> group) => group.First();
            public static string ToFileRecordKeyC(DelimitedRow row) => row.Column04;
            public static DelimitedRow FirstFileRecordC(IGrouping<string, DelimitedRow> group) => group.First();
            public static string ToFileRecordKeyD(DelimitedRow row) => row.Column04;
            public static DelimitedRow FirstFileRecordD(IGrouping<string, DelimitedRow> group) => group.First();
            public Quadruple<string, string, string, string> SelectRowKeyE(DelimitedRow row) => new Quadruple<string, string, string, string>(row.Column03, row.Column04, row.Column05, row.Column06);
            public Quadruple<string, string, string, string> SelectRowKeyF(DelimitedRow row) => new Quadruple<string, string, string, string>(row.Column03, row.Column04, row.Column05, row.Column06);
            public Quadruple<string, string, string, string> SelectRowKeyG(DelimitedRow row) => new Quadruple<string, string, string, string>(row.Column03, row.Column04, row.Column05, row.Column06);
            public Quintuple<string, string, string, string, string> SelectRowKeyH(DelimitedRow row) => new Quintuple<string, string, string, string, string>(row.Column03, row.Column04, row.Column05, row.Column06, row.Column08);
            public Quintuple<string, string, string, string, string> SelectRowKeyI(DelimitedRow row) => new Quintuple<string, string, string, string, string>(row.Column03, row.Column04, row.Column05, row.Column06, row.Column08);
            public DelimitedRow SelectGroupKeyAlt(IGrouping<Quadruple<string, string, string, string>, DelimitedRow> group) => group.First();
            public DelimitedRow CountGroupItems2(IGrouping<Quadruple<string, string, string, string>, DelimitedRow> group) => group.First();
            public DelimitedRow CountGroupItems2(IGrouping<Quintuple<string, string, string, string, string>, DelimitedRow> group) => group.First();
            public DelimitedRow FirstRowOfGroup(IGrouping<Quadruple<string, string, string, string>, DelimitedRow> group) => group.First();
            public DelimitedRow FirstRowOfGroup(IGrouping<Quintuple<string, string, string, string, string>, DelimitedRow> group) => group.First();

            // Rows "...$...$address" ordered by their address (field 6), lowest first.
            public int ParseSixthField(string row) => int.Parse(row.Split('$')[6]);
            public int ParseInt2(string text) => int.Parse(text);
            public string GetExtensionLowerAlt(string path) => Path.GetExtension(path).ToLower();
            public string ReplaceSeparator(string text) => text.Replace(',', '、');
            public bool IsCommittedRow(DataGridViewRow row) => !row.IsNewRow;
            public string ReadSelectableLabel(DelimitedValueSet set) => set.Name;
            public DelimitedValueSet PassSelectableItem(DelimitedValueSet set) => set;

            // Start-up: derives the AesCrypto key off the UI thread before its first use.
            public void RunDefaultAction() => AesCrypto.PreloadKey();
        }

        // GroupBy keys with value equality over every item.
        private sealed class Box<T> : Tuple<T>
        {
            public Box(T item) : base(item) { }
        }

        private sealed class Quadruple<T1, T2, T3, T4> : Tuple<T1, T2, T3, T4>
        {
            public Quadruple(T1 item1, T2 item2, T3 item3, T4 item4) : base(item1, item2, item3, item4) { }
        }

        private sealed class Quintuple<T1, T2, T3, T4, T5> : Tuple<T1, T2, T3, T4, T5>
        {
            public Quintuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5) : base(item1, item2, item3, item4, item5) { }
        }
    }
}
