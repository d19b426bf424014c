namespace Records
{
    /// <summary>
    /// Check status of one workbook sheet, built by SheetImporter.BuildStatus: the sheet name and
    /// four check results as text (A: sheet, a: keys, B: codes, b: flags, C: accounts).
    /// </summary>
    public class Record
    {
        private string sheet;
        private string keys;
        private string codes;
        private string flags;
        private string accounts;

        public void A(string value) { sheet = value; }
        public string A() { return sheet; }
        public void a(string value) { keys = value; }
        public string a() { return keys; }
        public void B(string value) { codes = value; }
        public string B() { return codes; }
        public void b(string value) { flags = value; }
        public string b() { return flags; }
        public void C(string value) { accounts = value; }
        public string C() { return accounts; }
    }
}
