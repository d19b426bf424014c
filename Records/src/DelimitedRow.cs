using App.Strings;

namespace Records
{
    /// <summary>
    /// One data row formatted as a single delimited line for reports and exports. The properties
    /// carry no validation, so any value, including null, is accepted and formatted as is.
    /// </summary>
    public class DelimitedRow
    {
        public string Column01 { get; set; }
        public int Column02 { get; set; }
        public string Column03 { get; set; }
        public string Column04 { get; set; }
        public string Column05 { get; set; }
        public string Column06 { get; set; }
        public string Column07 { get; set; }
        public string Column08 { get; set; }
        public string Column09 { get; set; }
        public string Column10 { get; set; }
        public string Column11 { get; set; }
        public string Column12 { get; set; }
        public string Column13 { get; set; }
        public string Column14 { get; set; }
        public string Column15 { get; set; }
        public string Column16 { get; set; }
        public string Column17 { get; set; }
        public string Column18 { get; set; }
        public string Column19 { get; set; }
        public string Column20 { get; set; }
        public string Column21 { get; set; }
        public string Column22 { get; set; }
        public string Column23 { get; set; }
        public string Column24 { get; set; }
        public string Column25 { get; set; }
        public string Column26 { get; set; }
        public string Column27 { get; set; }
        public string Column28 { get; set; }
        public string Column29 { get; set; }
        public string Column30 { get; set; }
        public string Column31 { get; set; }
        public string Column32 { get; set; }
        public string Column33 { get; set; }
        public string Column34 { get; set; }
        public string Column35 { get; set; }
        public string Column36 { get; set; }
        public string Column37 { get; set; }
        public string Column38 { get; set; }
        public string Column39 { get; set; }
        public string Column40 { get; set; }
        public string Column41 { get; set; }

         /// <summary>
         /// Output order is not column-number order: 01, 03 to 11, 33 to 37, 12 to 16, 38 to 41,
         /// then 17 to 32. Anything that parses this line depends on that order, so reordering the
         /// terms breaks it. Column02 is not written.
         /// </summary>
         public override string ToString()
            {
                // The separators come from StringTable. Each gap has its own separator, except
                // Column33 to 34 and 34 to 35, which share TK. Columns 17 to 32 are all joined by
                // Eg, with Tq closing the line.
                if(this.Column01==StringTable.Ei())
                    return StringTable.sZ()+this.Column01+StringTable.TF()+this.Column03+StringTable.Tf()+this.Column04+StringTable.TG()+this.Column05+StringTable.Tg()+this.Column06+StringTable.TH()+this.Column07+StringTable.Th()+this.Column08+StringTable.TI()+this.Column09+StringTable.Ti()+this.Column10+StringTable.TJ()+this.Column11+StringTable.Tj()+this.Column33+StringTable.TK()+this.Column34+StringTable.TK()+this.Column35+StringTable.Tk()+this.Column36+StringTable.TL()+this.Column37+StringTable.Tl()+this.Column12+StringTable.TM()+this.Column13+StringTable.Tm()+this.Column14+StringTable.TN()+this.Column15+StringTable.Tn()+this.Column16+StringTable.TO()+this.Column38+StringTable.To()+this.Column39+StringTable.TP()+this.Column40+StringTable.Tp()+this.Column41+StringTable.TQ()+this.Column17+StringTable.Eg()+this.Column18+StringTable.Eg()+this.Column19+StringTable.Eg()+this.Column20+StringTable.Eg()+this.Column21+StringTable.Eg()+this.Column22+StringTable.Eg()+this.Column23+StringTable.Eg()+this.Column24+StringTable.Eg()+this.Column25+StringTable.Eg()+this.Column26+StringTable.Eg()+this.Column27+StringTable.Eg()+this.Column28+StringTable.Eg()+Column29+StringTable.Eg()+this.Column30+StringTable.Eg()+this.Column31+StringTable.Eg()+this.Column32+StringTable.Tq();
                else
                    return StringTable.sZ()+this.Column01+StringTable.TF()+this.Column03+StringTable.Tf()+this.Column04+StringTable.TG()+this.Column05+StringTable.Tg()+this.Column06+StringTable.TH()+this.Column07+StringTable.Th()+this.Column08+StringTable.TI()+this.Column09+StringTable.Ti()+this.Column10+StringTable.TJ()+this.Column11+StringTable.Tj()+this.Column33+StringTable.TK()+this.Column34+StringTable.TK()+this.Column35+StringTable.Tk()+this.Column36+StringTable.TL()+this.Column37+StringTable.Tl()+this.Column12+StringTable.TM()+this.Column13+StringTable.Tm()+this.Column14+StringTable.TN()+this.Column15+StringTable.Tn()+this.Column16+StringTable.TO()+this.Column38+StringTable.To()+this.Column39+StringTable.TP()+this.Column40+StringTable.Tp()+this.Column41+StringTable.TQ()+this.Column17+StringTable.Eg()+this.Column18+StringTable.Eg()+this.Column19+StringTable.Eg()+this.Column20+StringTable.Eg()+this.Column21+StringTable.Eg()+this.Column22+StringTable.Eg()+this.Column23+StringTable.Eg()+this.Column24+StringTable.Eg()+this.Column25+StringTable.Eg()+this.Column26+StringTable.Eg()+this.Column27+StringTable.Eg()+this.Column28+StringTable.Eg()+Column29+StringTable.Eg()+this.Column30+StringTable.Eg()+this.Column31+StringTable.Eg()+this.Column32+StringTable.Tq();
            }
    }
}
