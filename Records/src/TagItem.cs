namespace Records
{
    /// <summary>
    /// One row of the item section of a workbook sheet, filled by SheetImporter and read by
    /// OpcUaMqttExporter and MainForm4. Values are kept in sheet-column order; the setter letters
    /// are those SheetImporter writes with.
    /// After the int row number, a value's getter carries the letter after its setter's
    /// (set with B, read with b; set with b, read with C; ...): that is how MainForm4 reads them,
    /// e.g. it writes C() under the Em key and c() under the EN key, the columns SheetImporter
    /// gives to b and C. Account has the same shape (see CA_Data_O.Accessors.cs).
    /// </summary>
    public class TagItem
    {
        private string sheet;
        private int row;
        private string networkModuleName;
        private string ipAddress;
        private string moduleName;
        private string portAddress;
        private string stationNumber;
        private string cpuNumber;
        private string value09;
        private string comPort;
        private string bit;
        private string value15;

        public string Column10 { get; set; }
        public string Column11 { get; set; }
        public string Column12 { get; set; }

        public void A(string value) { sheet = value; }
        public void A(int value) { row = value; }
        public void a(string value) { networkModuleName = value; }
        public void B(string value) { ipAddress = value; }
        public void b(string value) { moduleName = value; }
        public void C(string value) { portAddress = value; }
        public void c(string value) { stationNumber = value; }
        public void D(string value) { cpuNumber = value; }
        public void d(string value) { value09 = value; }
        public void E(string value) { Column10 = value; }
        public void e(string value) { Column11 = value; }
        public void F(string value) { Column12 = value; }
        public void f(string value) { comPort = value; }
        public void G(string value) { bit = value; }
        public void g(string value) { value15 = value; }

        public string b() { return ipAddress; }
        public string C() { return moduleName; }
        public string c() { return portAddress; }
        public string D() { return stationNumber; }
        public string d() { return cpuNumber; }
        public string E() { return value09; }
        public string G() { return comPort; }
        public string g() { return bit; }
        public string H() { return value15; }

        public string NetworkModuleName() { return networkModuleName; }
        public string IpAddress() { return ipAddress; }
        public string ModuleName() { return moduleName; }
        public string PortAddress() { return portAddress; }
        public string StationNumber() { return stationNumber; }
        public string CpuNumber() { return cpuNumber; }
        public string GetName() { return Column10; }
        public string GetTitle() { return Column11; }
        public string GetTargets() { return Column12; }
        public string ComPort() { return comPort; }
        public string Bit() { return bit; }
    }
}
