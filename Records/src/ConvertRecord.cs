namespace Records
{
    /// <summary>
    /// One '$'-separated conversion line split into its six fields (MainForm4
    /// ParseConversionItem / BuildGroupedItem): A, a, B, b, C, c in line order.
    /// </summary>
    public class ConvertRecord
    {
        private string field1;
        private string field2;
        private string field3;
        private string field4;
        private string field5;
        private string field6;

        public void A(string value) { field1 = value; }
        public string A() { return field1; }
        public void a(string value) { field2 = value; }
        public string a() { return field2; }
        public void B(string value) { field3 = value; }
        public string B() { return field3; }
        public void b(string value) { field4 = value; }
        public string b() { return field4; }
        public void C(string value) { field5 = value; }
        public string C() { return field5; }
        public void c(string value) { field6 = value; }
        public string c() { return field6; }
    }
}
