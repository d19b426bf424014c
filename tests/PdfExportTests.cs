using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using App.Strings;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class PdfExportTests
    {
        [Fact]
        public void ExportsTheOriginBlockOfTheFirstRotorSectionAsJson()
        {
            string pdf = Path.GetTempFileName();
            string json = Path.GetTempFileName();
            WritePdf(pdf, "AmbientTemperature: 25", "1轉軸轉速(Rpm): 1800", "MotorSpec:", "額定轉速：HighSpeed(Rpm):",
                "REMARK/Specification", "ENERGYEFFICIENCYLEVELFORTHREE-PH", "1500 60 1800 50");
            // The exporter is internal to Records.
            Type exporterType = typeof(Shell.ZipExtractor).Assembly.GetType("Shell.PdfMeasurementExporter");
            object exporter = Activator.CreateInstance(exporterType);
            exporterType.GetMethod("ExportReport").Invoke(exporter, new object[] { pdf, json });
            JToken origin = JObject.Parse(File.ReadAllText(json))["Section"]["Body"]["Layout"]["Origin"];
            Assert.Equal(1500, (double)origin["X"]);
            Assert.Equal(60, (double)origin["Y"]);
            File.Delete(pdf);
            File.Delete(json);

            // A margin marker with no number after it, in a rotor section and in a detail
            // section: the scan goes on from the marker and ends.
            foreach (string section in new[] { "1轉軸轉速(Rpm):", "8轉軸轉速(Rpm):" })
            {
                WritePdf(pdf, "AmbientTemperature:", section, "MotorSpec:", StringTable.MarginMarker());
                var export = new Thread(() => exporterType.GetMethod("ExportReport").Invoke(exporter, new object[] { pdf, json })) { IsBackground = true };
                export.Start();
                Assert.True(export.Join(10000));
                File.Delete(pdf);
                File.Delete(json);
            }
        }

        /// <summary>
        /// One page, one line of text per string. Each character gets a one-byte code in order of
        /// first use and the font's ToUnicode map gives the text back, so no font file is needed.
        /// </summary>
        internal static void WritePdf(string path, params string[] lines)
        {
            List<char> chars = new List<char>();
            StringBuilder text = new StringBuilder("BT /F1 10 Tf 14 TL 40 800 Td\n");
            foreach (string line in lines)
            {
                text.Append('<');
                foreach (char c in line)
                {
                    if (!chars.Contains(c))
                        chars.Add(c);
                    text.Append((chars.IndexOf(c) + 1).ToString("X2"));
                }
                text.Append("> Tj T*\n");
            }
            text.Append("ET");
            StringBuilder map = new StringBuilder("/CIDInit /ProcSet findresource begin 12 dict begin begincmap /CMapName /T def 1 begincodespacerange <00> <FF> endcodespacerange " + chars.Count + " beginbfchar\n");
            for (int i = 0; i < chars.Count; i++)
                map.Append("<" + (i + 1).ToString("X2") + "> <" + ((int)chars[i]).ToString("X4") + ">\n");
            map.Append("endbfchar endcmap CMapName currentdict /CMap defineresource pop end end");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /F /FontDescriptor 7 0 R /ToUnicode 6 0 R >>",
                "<< /Length " + map.Length + " >>\nstream\n" + map + "\nendstream",
                "<< /Type /FontDescriptor /FontName /F /Flags 4 >>"
            };
            StringBuilder file = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(file.Length);
                file.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = file.Length;
            file.Append("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                file.Append(offset.ToString("D10") + " 00000 n \n");
            file.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(file.ToString()));
        }
    }
}
