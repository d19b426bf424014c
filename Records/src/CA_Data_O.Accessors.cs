namespace Records
{
    /// <summary>
    /// The method accessors SheetImporter, OpcUaMqttExporter and MainForm4 use on Note, over the
    /// properties in CA_Data_O.cs, in declaration order: A, a, B, b, C. SheetImporter.ReadNotes
    /// sets A to the sheet name and a to the EQ number column.
    /// </summary>
    public partial class Note
    {
        public void A(string value) { GRUP_name = value; }
        public void a(string value) { User_number = value; }
        public string a() { return User_number; }
        public void B(string value) { User_ID = value; }
        public string B() { return User_ID; }
        public void b(string value) { User_name = value; }
        public string b() { return User_name; }
        public void C(string value) { Log_time = value; }
        public string C() { return Log_time; }
        public string Column03 { get { return User_ID; } }
    }

    /// <summary>
    /// The method accessors on Account, over the properties in CA_Data_O.cs in declaration order:
    /// setters A(string), A(int), a, B, b, C, c, D. As in TagItem, after the int User_number a
    /// value's getter carries the next letter (set with a, read with B; ...), which is how
    /// MainForm4 writes them out (b() under the Fk key, C() under FL, ...). Set with D, Avatar is
    /// read as the property. As a serial-port record (OpcUaMqttExporter), the port is the key
    /// column and the settings follow it.
    /// </summary>
    public partial class Account
    {
        public void A(string value) { GRUP_name = value; }
        public void A(int value) { User_number = value; }
        public void a(string value) { User_ID = value; }
        public void B(string value) { User_name = value; }
        public void b(string value) { Log_time = value; }
        public void C(string value) { Log_status = value; }
        public void c(string value) { Log_info = value; }
        public void D(string value) { Avatar = value; }

        public string B() { return User_ID; }
        public string b() { return User_name; }
        public string C() { return Log_time; }
        public string c() { return Log_status; }
        public string D() { return Log_info; }

        public string Port() { return User_ID; }
        public string BaudRate() { return User_name; }
        public string RtsCts() { return Log_time; }
        public string Parity() { return Log_status; }
        public string XonXoff() { return Log_info; }
    }
}
