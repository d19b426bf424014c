// Stand-in for the parts of iTextSharp 5 that Shell/PdfMeasurementExporter.cs uses (iTextSharp 5 is
// served by no registry; see README). Reading and text extraction are handed on to PdfPig.
using System;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace iTextSharp.text.pdf
{
    public class PdfReader : IDisposable
    {
        internal readonly PdfDocument Document;

        public PdfReader(string filename)
        {
            Document = PdfDocument.Open(filename);
        }

        public int NumberOfPages => Document.NumberOfPages;

        public void Dispose() => Document.Dispose();
    }
}

namespace iTextSharp.text.pdf.parser
{
    public interface ITextExtractionStrategy
    {
    }

    /// <summary>The text in content order, one line per '\n' as iTextSharp gives it.</summary>
    public class SimpleTextExtractionStrategy : ITextExtractionStrategy
    {
    }

    public static class PdfTextExtractor
    {
        /// <summary>pageNumber counts from 1.</summary>
        public static string GetTextFromPage(PdfReader reader, int pageNumber, ITextExtractionStrategy strategy) => ContentOrderTextExtractor.GetText(reader.Document.GetPage(pageNumber)).Replace("\r\n", "\n");
    }
}
