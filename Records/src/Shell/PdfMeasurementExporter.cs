/*
 * Reads the text of a PDF report with iTextSharp, picks numbers out of two rotor sections and
 * writes them to a second file as one JSON object. ExportReport calls judgeFile, which walks every
 * page line by line. Once a torque or ambient-temperature heading has been seen, judgeFile hands
 * the whole page to Knowledge for the first rotor section or to KnowledgeDetail for the second.
 * Those two methods track which block they are in and call the Read*Void readers. Each reader
 * collects numbers in match order from MatchRegex, stores them in instance fields and returns the
 * row where it stopped, so the caller's loop resumes after that row. ExportJSON then copies the
 * fields into the nested report classes and serializes them with Newtonsoft.Json, so the read must
 * finish before the write.
 */
using App.Strings;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Shell
{
    /// <summary>
    /// Keeps no state except the parsed fields below, which live as long as the instance and are
    /// never cleared, so only a new instance per file gives output that depends on that file alone.
    /// </summary>
    class PdfMeasurementExporter
    {
        #region 匯入Result JSON檔案成員
        /// <summary>
        /// Root of the JSON written by ExportJSON. No property here or in the nested classes has a
        /// serializer attribute, so each property name becomes its JSON key, and a property left
        /// null is dropped from the output.
        /// </summary>
        public class MeasurementReport
        {
            /// <summary>
            /// Filled from StringTable.ReportTitle() at export time, not from the PDF.
            /// </summary>
            public string Title { get; set; }
            /// <summary>
            /// Holds the values that Knowledge reads from the first rotor section.
            /// </summary>
            public ReportBody Section { get; set; }
            /// <summary>
            /// Holds the values that KnowledgeDetail reads from the second rotor section.
            /// </summary>
            public ReportDetails Details { get; set; }
        }
        /// <summary>
        /// Wraps the first section's page under the key Body, while ReportDetails wraps the same
        /// page type under Content, so the two sections differ in key name but share their inner
        /// shape.
        /// </summary>
        public class ReportBody
        {
            public ReportPage Body { get; set; }
        }
        public class ReportDetails
        {
            public ReportPage Content { get; set; }
        }
        /// <summary>
        /// Page shape used by both sections, with layout numbers in Layout and table values in
        /// Cells.
        /// </summary>
        public class ReportPage
        {
            public PageLayout Layout { get; set; }
            public PageContent Cells { get; set; }
        }
        public class PageLayout
        {
            public PointValue Origin { get; set; }
            /// <summary>
            /// This is the only nullable number in the model. The Section layout sets it from
            /// sectionOffset, and the Details layout sets it to null, so the key is left out there.
            /// </summary>
            public double? Offset { get; set; }
            /// <summary>
            /// Only the Details layout sets this, from detailTop and detailBottom. The Section
            /// layout leaves it null, so no Size key is written for that page.
            /// </summary>
            public VerticalRange Size { get; set; }
            public SizeValue Margin { get; set; }
            public HorizontalRange Padding { get; set; }
        }
        /// <summary>
        /// This class and the small classes below use non-nullable doubles, so a value the PDF
        /// never supplied is written as 0 rather than left out.
        /// </summary>
        public class PointValue
        {
            public double X { get; set; }
            public double Y { get; set; }
        }
        public class SizeValue
        {
            public double Width { get; set; }
            public double Height { get; set; }
        }
        public class VerticalRange
        {
            public double Top { get; set; }
            public double Bottom { get; set; }
        }
        public class HorizontalRange
        {
            public double Left { get; set; }
            public double Right { get; set; }
        }
        /// <summary>
        /// Groups the table values. ExportJSON fills Rows, Columns and Summary for both sections,
        /// but the members it sets inside Rows differ between the two sections.
        /// </summary>
        public class PageContent
        {
            public TableSection Rows { get; set; }
            public ColumnSection Columns { get; set; }
            public ValueSummary Summary { get; set; }
        }
        public class TableSection
        {
            public LabelValues Labels { get; set; }
            /// <summary>
            /// Only the Details page fills Totals. On the Section page it stays null and is
            /// dropped.
            /// </summary>
            public QuantityValues Totals { get; set; }
            public PriceValues Notes { get; set; }
        }
        public class ColumnSection
        {
            public QuantityValues Subtotals { get; set; }
            public PriceValues Comments { get; set; }
        }
        public class ValueSummary
        {
            public double Amount { get; set; }
            public double Tax { get; set; }
        }
        /// <summary>
        /// Each of these classes holds two string-keyed dictionaries whose keys come from
        /// StringTable at export time. Newtonsoft writes each dictionary as a JSON object with one
        /// property per key.
        /// </summary>
        public class LabelValues
        {
            public Dictionary<string, double> Values { get; set; }
            /// <summary>
            /// The Details labels leave this null, so that page writes only Values for its labels.
            /// </summary>
            public Dictionary<string, double> Alternates { get; set; }
        }
        public class QuantityValues
        {
            public Dictionary<string, double> Quantities { get; set; }
            public Dictionary<string, double> QuantityAlternates { get; set; }
        }
        public class PriceValues
        {
            public Dictionary<string, double> Prices { get; set; }
            public Dictionary<string, double> PriceAlternates { get; set; }
        }
        #endregion

        #region 宣告匯入指定PDF位置變數
        /// <summary>
        /// The readers that Knowledge calls set these section fields, and ExportJSON reads them for
        /// the Section page. Each starts at 0 and changes only when a reader reaches its match
        /// index, so a block missing from the PDF leaves the earlier value in place.
        /// </summary>
        double sectionOriginX;
        double sectionOriginY;
        double sectionOriginX2;
        double sectionOriginY2;
        double sectionOffset;
        double sectionOffset2;
        double sectionMarginWidth;
        double sectionMarginHeight;
        double sectionMarginWidth2;
        double sectionMarginHeight2;
        double sectionPaddingLeft;
        double sectionPaddingRight;
        /// <summary>
        /// Row fields come in pairs. The main reader sets the Value field, and the alternate
        /// reader, which starts one row after the main reader stopped, sets the Alternate field.
        /// </summary>
        double rowLabelValue;
        double rowLabelExtra;
        double rowLabelAlternate;
        double rowLabelAlternateExtra;
        double rowPriceValue;
        double rowPriceExtra;
        double rowPriceAlternate;
        double rowPriceAlternateExtra;
        /// <summary>
        /// Column fields are set only while the PG block flag is on in Knowledge.
        /// </summary>
        double columnQuantityValue;
        double columnQuantityAlternate;
        double columnPriceValue;
        double columnPriceAlternate;
        /// <summary>
        /// ReadSummaryVoid sets these from the first two numbers found from the start of the
        /// inspection block onward.
        /// </summary>
        double summaryAmount;
        double summaryTax;
        /// <summary>
        /// The readers that KnowledgeDetail calls during its first stage set these detail fields,
        /// and they feed the Details page.
        /// </summary>
        double detailOriginX;
        double detailOriginY;
        double detailTop;
        double detailBottom;
        double detailMarginWidth;
        double detailMarginHeight;
        double detailPaddingLeft;
        double detailPaddingRight;
        double detailLabelValue;
        double detailQuantityValue;
        double detailQuantityAlternate;
        double detailPriceValue;
        double detailPriceAlternate;
        double detailColumnQuantityValue;
        double detailColumnQuantityAlternate;
        double detailColumnPriceValue;
        double detailColumnPriceAlternate;
        double detailSummaryAmount;
        double detailSummaryTax;
        #endregion

        #region 測試項目名稱分項
        /// <summary>
        /// 讀取檔案，並比對路徑位置
        /// </summary>
        /// <param name="sText">原始需要添加計測名稱檔案位置</param>
        /// <param name="sSaveText">轉變後檔案位置</param>
        public void ExportReport(string sText,
                      string sSaveText)
        {
            //讀取與判斷是檔案
            if (judgeFile(sText))
            {
                // This runs only when the PDF was read without an exception. The values come from
                // fields set during that read, so a reused instance carries over any values the
                // current file does not set.
                ExportJSON(sSaveText);
            }
        }

        /// <summary>
        /// 判斷檔案內容后導出JSON
        /// </summary>
        /// <param name="sText"></param>
        private void ExportJSON(string sText)
        {
            #region 輸出JSON定義及順序
            // The tree is built from the fields as they stand at this call. The dictionaries use
            // index initializers, which call the indexer setter, so if two StringTable methods
            // return the same key the later entry replaces the earlier one instead of throwing.
            // Where a min key and a max key take the same field, both entries carry that one
            // value.
            MeasurementReport details = new MeasurementReport
            {
                Title = StringTable.ReportTitle(),
                Section = new ReportBody
                {
                    Body = new ReportPage
                    {
                        Layout = new PageLayout
                        {
                            Origin = new PointValue
                            {
                                X = sectionOriginX,
                                Y = sectionOriginY
                            },
                            Offset = sectionOffset,
                            Margin = new SizeValue
                            {
                                Width = sectionMarginWidth,
                                Height = sectionMarginHeight
                            },
                            Padding = new HorizontalRange
                            {
                                Left = sectionPaddingLeft,
                                Right = sectionPaddingRight
                            }
                        },
                        Cells = new PageContent
                        {
                            Rows = new TableSection
                            {
                                Labels = new LabelValues
                                {
                                    Values = new Dictionary<string, double>
                                    {
                                        [StringTable.ValueKey()] = rowLabelValue
                                    },
                                    Alternates = new Dictionary<string, double>
                                    {
                                        [StringTable.MinKey()] = rowLabelAlternate,
                                        [StringTable.MaxKey()] = rowLabelAlternate
                                    }
                                },
                                Notes = new PriceValues
                                {
                                    Prices = new Dictionary<string, double>
                                    {
                                        [StringTable.PriceKey()] = rowPriceValue
                                    },
                                    PriceAlternates = new Dictionary<string, double>
                                    {
                                        [StringTable.PriceMinKey()] = rowPriceAlternate,
                                        [StringTable.PriceMaxKey()] = rowPriceAlternate
                                    }
                                }
                            },
                            Columns = new ColumnSection
                            {
                                Subtotals = new QuantityValues
                                {
                                    Quantities = new Dictionary<string, double>
                                    {
                                        [StringTable.ValueKey()] = columnQuantityValue
                                    },
                                    QuantityAlternates = new Dictionary<string, double>
                                    {
                                        [StringTable.MinKey()] = columnQuantityAlternate,
                                        [StringTable.MaxKey()] = columnQuantityAlternate
                                    }
                                },
                                Comments = new PriceValues
                                {
                                    Prices = new Dictionary<string, double>
                                    {
                                        [StringTable.PriceKey()] = columnPriceValue
                                    },
                                    PriceAlternates = new Dictionary<string, double>
                                    {
                                        [StringTable.PriceMinKey()] = columnPriceAlternate,
                                        [StringTable.PriceMaxKey()] = columnPriceAlternate
                                    }
                                }
                            },
                            Summary = new ValueSummary
                            {
                                Amount = summaryAmount,
                                Tax = summaryTax
                            }
                        }
                    }
                },
                Details = new ReportDetails
                {
                    Content = new ReportPage
                    {
                        Layout = new PageLayout
                        {
                            Origin = new PointValue
                            {
                                X = detailOriginX,
                                Y = detailOriginY
                            },
                            Offset = null,
                            Size = new VerticalRange
                            {
                                Top = detailTop,
                                Bottom = detailBottom
                            },
                            Margin = new SizeValue
                            {
                                Width = detailMarginWidth,
                                Height = detailMarginHeight
                            },
                            Padding = new HorizontalRange
                            {
                                Left = detailPaddingLeft,
                                Right = detailPaddingRight
                            }
                        },
                        Cells = new PageContent
                        {
                            Rows = new TableSection
                            {
                                Labels = new LabelValues
                                {
                                    Values = new Dictionary<string, double>
                                    {
                                        [StringTable.LabelKey()] = detailLabelValue
                                    }
                                },
                                Totals = new QuantityValues
                                {
                                    Quantities = new Dictionary<string, double>
                                    {
                                        [StringTable.QuantityMinKey()] = detailQuantityValue,
                                        [StringTable.QuantityMaxKey()] = detailQuantityValue
                                    },
                                    QuantityAlternates = new Dictionary<string, double>
                                    {
                                        [StringTable.AlternateMinKey()] = detailQuantityAlternate,
                                        [StringTable.MaxKey()] = detailQuantityAlternate
                                    }
                                },
                                Notes = new PriceValues
                                {
                                    Prices = new Dictionary<string, double>
                                    {
                                        [StringTable.PriceKey()] = detailPriceValue
                                    },
                                    PriceAlternates = new Dictionary<string, double>
                                    {
                                        [StringTable.PriceMinKey()] = detailPriceAlternate,
                                        [StringTable.PriceMaxKey()] = detailPriceAlternate
                                    }
                                }
                            },
                            Columns = new ColumnSection
                            {
                                Subtotals = new QuantityValues
                                {
                                    Quantities = new Dictionary<string, double>
                                    {
                                        [StringTable.ValueKey()] = detailColumnQuantityValue
                                    },
                                    QuantityAlternates = new Dictionary<string, double>
                                    {
                                        [StringTable.MinKey()] = detailColumnQuantityAlternate,
                                        [StringTable.MaxKey()] = detailColumnQuantityAlternate
                                    }
                                },
                                Comments = new PriceValues
                                {
                                    Prices = new Dictionary<string, double>
                                    {
                                        [StringTable.PriceKey()] = detailColumnPriceValue
                                    },
                                    PriceAlternates = new Dictionary<string, double>
                                    {
                                        [StringTable.PriceMinKey()] = detailColumnPriceAlternate,
                                        [StringTable.PriceMaxKey()] = detailColumnPriceAlternate
                                    }
                                }
                            },
                            Summary = new ValueSummary
                            {
                                Amount = detailSummaryAmount,
                                Tax = detailSummaryTax
                            }
                        }
                    }
                }
            };
            #endregion

            // Nulls are dropped, so the Details layout has no Offset key, and sections left unset,
            // such as Totals in Section or Alternates in the Details labels, do not appear in the
            // output.
            string result = JsonConvert.SerializeObject(details, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            // WriteAllText creates the file or replaces an existing one and writes UTF-8 text.
            // This call is outside judgeFile's try block, so an exception during the write is not
            // caught in this class and reaches the caller of ExportReport.
            File.WriteAllText(sText, result);
        }

        /// <summary>
        /// Reads every page of the PDF at sText and runs the section parsers on the matching pages.
        /// Returns true only when the whole scan ends without an exception. The parsed values stay
        /// in the fields and are not returned.
        /// </summary>
        private bool judgeFile(string sText)
        {
            #region 判斷是檔案、取值
            bool rBool = false;
            try
            {
                // Counts rotor sections parsed across the whole document, not per page.
                int RotorCount = 0;
                // A heading line opens this gate and the second rotor section closes it. Rotor
                // lines count only while it is open.
                bool IsTorqueReadTextAbove = false;            //扭力文字上方
                // Set after a parse so the rest of the page is skipped, and cleared again before
                // the next page begins.
                bool IsTorqueReadRowunderText = false;         //判斷扭力轉速下面
                // The using block closes the reader on every path, including when a parser throws.
                using (PdfReader pdfReader = new PdfReader(sText))
                {
                    // iTextSharp numbers pages from 1, so the loop runs from 1 through
                    // NumberOfPages inclusive.
                    for (int PageIndex = 1; PageIndex <= pdfReader.NumberOfPages; PageIndex++)
                    {
                        // A fresh strategy is made for each page because the simple strategy adds
                        // to its text as it is fed. Reusing one would carry earlier pages into
                        // this page's lines.
                        ITextExtractionStrategy textExtractionStrategy = new SimpleTextExtractionStrategy();
                        // Splitting on '\n' alone gives the line array that both parsers index by
                        // row, and each parser receives the whole array.
                        string[] ss = PdfTextExtractor.GetTextFromPage
                                      (pdfReader, PageIndex, textExtractionStrategy).Split('\n');
                        foreach (var str in ss)
                        {
                            // Only ordinary spaces are removed. Headings therefore match however
                            // the PDF spaced them, while tabs or other whitespace can still stop a
                            // match.
                            var res = str.Replace(" ", "");
                            // Either heading anywhere in the line opens the gate. This test runs
                            // on every line, even after the gate has been closed.
                            if ((res.IndexOf("停轉扭力(Nm):") >= 0) ||
                                (res.IndexOf("AmbientTemperature:") >= 0))
                            {
                                // A heading line that also carries the average-torque label does
                                // not open the gate.
                                if (res.IndexOf("AverageTorque(Nm)") < 0)
                                {
                                    IsTorqueReadTextAbove = true;
                                }
                            }
                            // Rotor sections are looked for only after a torque or
                            // ambient-temperature heading has been seen. The gate closes after two
                            // rotor sections, so any later rotor lines are ignored.
                            if (IsTorqueReadTextAbove)
                            {
                                // res1 holds the same space-free text as res.
                                var res1 = str.Replace(" ", "");
                                // The detail pattern is tested only in the else branch, so a line
                                // that matches this first pattern never starts the detail parse.
                                if (res1.IndexOf("1轉軸轉速(Rpm):") >= 0)
                                {
                                    // A "1" rotor line that also carries the outlet-temperature
                                    // text is skipped, so only the rotor header line starts a
                                    // first-section parse.
                                    if (res1.IndexOf("OutletTemperature") < 0)
                                    {
                                        // For example, with the gate open, the first rotor line on
                                        // page 2 raises the count to 1 and parses page 2. The page
                                        // is left right after that parse, so the second rotor line
                                        // can only be found on a later page, such as page 3, where
                                        // it raises the count to 2.
                                        RotorCount++;
                                        // Both parse methods scan the whole page array from index
                                        // 0, not from the line that triggered them. Values are
                                        // found by section headers anywhere on the page.
                                        Knowledge(ss);
                                        IsTorqueReadRowunderText = true;
                                    }
                                }
                                else if (res1.IndexOf("8轉軸轉速(Rpm):") >= 0)
                                {
                                    RotorCount++;
                                    // This parse fills the detail fields for the Details page. A
                                    // detail line found before any first rotor line still counts
                                    // toward the two sections.
                                    KnowledgeDetail(ss);
                                    IsTorqueReadRowunderText = true;
                                }

                                // RotorCount never resets between pages, so the two sections may
                                // be on different pages. Once it reaches 2, a third matching line
                                // only raises the count further and triggers nothing.
                                if (RotorCount == 2)
                                {
                                    // A heading line seen later opens the gate again. The count is
                                    // then past 2, so this test no longer closes the gate, and
                                    // later rotor lines are parsed again and overwrite the fields.
                                    IsTorqueReadTextAbove = false;
                                }
                            }
                            // After a rotor section has been parsed, the rest of this page's lines
                            // are skipped and the scan moves to the next page. A page therefore
                            // yields at most one parse call.
                            if (IsTorqueReadRowunderText)
                            {
                                IsTorqueReadRowunderText = false;
                                // The break leaves only the line loop. The page loop goes on with
                                // the next page, and the gate and the count keep their values.
                                break;
                            }
                        }
                    }
                }
                // Success is reported even when no section was found. In that case every field
                // keeps its default of 0, and ExportJSON still writes a file.
                rBool = true;
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable file or a number that double.Parse rejects,
                // ends the scan here. ExportReport then writes nothing. Fields that were parsed
                // before the failure keep their new values on this instance.
                MessageBox.Show("Exception - judgeFile" + ex.Message);
                // The file counts as unread, so ExportReport skips the JSON write.
                rBool = false;
            }
            #endregion

            return rBool;
        }

        /// <summary>
        /// Parses the first rotor section from the full line array of one page. It walks the rows
        /// from 0 and keeps three block flags that header lines switch on and off. For each
        /// recognised label it calls a reader, which stores numbers in the section fields and
        /// returns the row where it stopped. xt is set to that row, and the loop's own increment
        /// then moves one row past it, so rows already read are not dispatched again.
        /// </summary>
        private void Knowledge(string[] w
                              )
        {
            // Set once the summary has been read. The test after each row then ends the whole
            // parse.
            bool IsJump = false;
            bool TrueOrFalse1 = false;                                    //判斷xm資訊位置
            bool TrueOrFalse2 = false;                                    //判斷pm資訊位置
            bool TrueOrFalse3 = false;                                    //判斷檢查屬性位置

            // For example, if ReadRowPriceAlternateVoid returns 14, xt becomes 14 and the next row
            // checked is 15.
            for (int xt = 0; xt < w.Length; xt++)
            {
                // Only a line that is exactly one space is skipped. An empty line still goes
                // through: it matches no header, but inside the inspection block it counts as a
                // row.
                if (w[xt] != " ")
                {
                    // Spaces are removed before every header test, so "Motor Spec:" and
                    // "MotorSpec:" both count.
                    string h = w[xt].Replace(" ", "");
                    #region TrueOrFalse = true 內容
                    // The section flags are checked with == 0, so a header counts only at the
                    // start of a line once spaces are removed. A later header clears the one
                    // before it. MotorSpec turns off the inspection flag but not the PG flag, so
                    // both blocks could be active at once.
                    if (h.IndexOf("MotorSpec:") == 0)
                    {
                        TrueOrFalse3 = false;
                        TrueOrFalse1 = true;
                    }
                    else if (h.IndexOf("PGSpec:") == 0)
                    {
                        TrueOrFalse1 = false;
                        TrueOrFalse2 = true;
                    }
                    else if (h.IndexOf("InspectionStandardInfomation:") == 0)
                    {
                        TrueOrFalse2 = false;
                        TrueOrFalse3 = true;
                    }
                    #endregion

                    // An origin block is read only when the speed label line is followed by
                    // exactly these two lines. This check reads w[xt + 1] and w[xt + 2] without a
                    // bounds check, so a label on one of the last two lines throws an exception,
                    // which ends up in the catch block of judgeFile.
                    if (h.IndexOf("額定轉速：HighSpeed(Rpm):") >= 0)
                    {
                        h = w[xt + 1].Replace(" ", "");
                        if (h == "REMARK/Specification")
                        {
                            h = w[xt + 2].Replace(" ", "");
                            if (h == "ENERGYEFFICIENCYLEVELFORTHREE-PH")
                            {
                                // The origin reader starts on the speed label line itself, so a
                                // number printed after its colon is taken first. The two check
                                // lines hold no digits and add no matches. If either check line
                                // differs, nothing is read and the loop moves on.
                                xt = ReadOriginVoid(xt, w);
                            }
                        }
                    }
                    else if (h.IndexOf(StringTable.OffsetMarker()) >= 0)
                    {
                        // The marker tests run before any block flag is checked. A line that holds
                        // a marker therefore goes to that marker's reader whichever block is
                        // active. StringTable supplies the marker text.
                        xt = ReadOffsetVoid(xt, w);
                    }
                    else if (h.IndexOf(StringTable.MarginMarker()) >= 0)
                    {
                        // The margin marker, like the offset and padding markers, may appear
                        // anywhere in the line. Label, price and quantity markers must start the
                        // line.
                        xt = ReadMarginVoid(xt, w);
                        // The PG block stops collecting after the margin block, so quantity or
                        // price labels after it are no longer taken as column values.
                        TrueOrFalse2 = false;
                    }
                    else if (h.IndexOf(StringTable.PaddingMarker()) >= 0)
                    {
                        xt = ReadPaddingVoid(xt, w);
                    }
                    else if (TrueOrFalse1)
                    {
                        // TrueOrFalse1 is tested before TrueOrFalse2. While both are set, a label
                        // or price line goes to the row readers and the column readers are never
                        // reached.
                        if (h.IndexOf(StringTable.LabelMarker()) == 0)
                        {
                            // For example, suppose the label text has no digits, the label line
                            // ends with "10 0 12 0" and the next line is "1 2 3 4". rowLabelValue
                            // becomes 10 and rowLabelExtra 12. The alternate reader then starts on
                            // the next line and sets rowLabelAlternate to 2.
                            xt = ReadRowLabelVoid(xt, w);
                            xt++;
                            // The alternate reader starts at the line after the one where the
                            // first reader stopped. Its values must not be on that same line.
                            xt = ReadRowLabelAlternateVoid(xt, w);
                        }
                        else if (h.IndexOf(StringTable.PriceMarker()) == 0)
                        {
                            // A price line in the Motor block uses the same two-reader pattern
                            // with the row price fields. The price marker is shared with the PG
                            // block, and the active flag decides which fields it fills.
                            xt = ReadRowPriceVoid(xt, w);
                            xt++;
                            xt = ReadRowPriceAlternateVoid(xt, w);
                        }
                    }
                    else if (TrueOrFalse2)
                    {
                        // In the PG block only quantity and price lines are acted on. Other rows
                        // in the block are passed over.
                        if (h.IndexOf(StringTable.QuantityMarker()) == 0)
                        {
                            // The column readers stop at the second number. With "7 8" on the
                            // quantity line and "5 6" on the next line, columnQuantityValue is 7
                            // and columnQuantityAlternate is 6.
                            xt = ReadColumnQuantityVoid(xt, w);
                            xt++;
                            xt = ReadColumnQuantityAlternateVoid(xt, w);
                        }
                        else if (h.IndexOf(StringTable.PriceMarker()) == 0)
                        {
                            xt = ReadColumnPriceVoid(xt, w);
                            xt++;
                            xt = ReadColumnPriceAlternateVoid(xt, w);
                        }
                    }
                    else if (TrueOrFalse3)
                    {
                        // Any line inside the inspection block starts the summary read, and the
                        // parse then ends. Only the first two numbers from that line onward are
                        // kept.
                        xt = ReadSummaryVoid(xt, w);
                        // Because any row in the inspection block starts the summary read, the
                        // header row itself starts it, unless that row also matched one of the
                        // markers above.
                        IsJump = true;
                    }
                }
                // This test sits outside the non-space check, so the break happens on the same row
                // as the summary read.
                if (IsJump)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Parses the second rotor section from the full line array of one page into the detail
        /// fields, with the same row cursor as Knowledge. Here the inspection header may appear
        /// anywhere in the line, a range marker at the start of a line sets Top and Bottom,
        /// quantity and price markers may appear anywhere in the line, and the label line uses a
        /// single reader. The stage markers decide whether a block fills fields or is only stepped
        /// over with ReadTemRetVoid.
        /// </summary>
        private void KnowledgeDetail(string[] w)
        {
            // Only the second stage's inspection block sets this. A first-stage summary does not
            // end the parse.
            bool IsJump = false;
            bool TrueOrFalse1 = false;                                    //判斷xm資訊位置
            bool TrueOrFalse2 = false;                                    //判斷pm資訊位置
            bool TrueOrFalse3 = false;                                    //判斷檢查屬性位置
            // The stage markers split the detail parse. Only the first stage fills the detail
            // fields, and the second stage is only skipped over. A later first-stage marker
            // switches the first stage back on.
            bool IsFirstStage = false;
            // Until either stage marker is seen, neither stage branch runs. Label, quantity, price
            // and summary lines before that point are passed over one row at a time.
            bool IsSecondStage = false;

            // xt moves as in Knowledge: each reader returns the row where it stopped, and the loop
            // increment moves one row past it.
            for (int xt = 0; xt < w.Length; xt++)
            {
                if (w[xt] != " ")
                {
                    string h = w[xt].Replace(" ", "");
                    if (h.IndexOf("MotorSpec:") == 0)
                    {
                        TrueOrFalse3 = false;
                        TrueOrFalse1 = true;
                    }
                    else if (h.IndexOf("PGSpec:") == 0)
                    {
                        TrueOrFalse1 = false;
                        TrueOrFalse2 = true;
                    }
                    else if (h.IndexOf("InspectionStandardInfomation:") >= 0)
                    {
                        // Here the inspection header may appear anywhere in the line, while
                        // Knowledge needs it at the start.
                        TrueOrFalse2 = false;
                        TrueOrFalse3 = true;
                    }

                    // Stage markers are checked before dispatch on the same row, so a row that
                    // holds a stage marker is handled under the new stage.
                    if (h.IndexOf(StringTable.FirstStageMarker()) >= 0)
                    {
                        IsFirstStage = true;
                    }
                    else if (h.IndexOf(StringTable.SecondStageMarker()) >= 0)
                    {
                        IsFirstStage = false;
                        IsSecondStage = true;
                    }

                    // The origin label is not gated by stage, so a second-stage origin block also
                    // overwrites detailOriginX and detailOriginY.
                    if (h.IndexOf("額定轉速：HighSpeed(Rpm):") >= 0)
                    {
                        h = w[xt + 1].Replace(" ", "");
                        if (h == "REMARK/Specification")
                        {
                            h = w[xt + 2].Replace(" ", "");
                            if (h == "ENERGYEFFICIENCYLEVELFORTHREE-PH")
                            {
                                xt = ReadDetailOriginVoid(xt, w);
                            }
                        }
                    }
                    else if (h.IndexOf(StringTable.RangeMarker()) == 0)
                    {
                        // The range marker must start the line. Like the origin, margin and
                        // padding markers, it is read in either stage.
                        xt = ReadDetailRangeVoid(xt, w);
                    }
                    else if (h.IndexOf(StringTable.MarginMarker()) >= 0)
                    {
                        xt = ReadDetailMarginVoid(xt, w);
                        TrueOrFalse2 = false;
                    }
                    else if (h.IndexOf(StringTable.PaddingMarker()) >= 0)
                    {
                        xt = ReadDetailPaddingVoid(xt, w);
                    }
                    else if (IsFirstStage)
                    {
                        if (TrueOrFalse1)
                        {
                            if (h.IndexOf(StringTable.LabelMarker()) == 0)
                            {
                                // Only one reader runs for the label line, so the row after it is
                                // dispatched as usual on the next pass.
                                xt = ReadDetailLabelVoid(xt, w);
                            }
                            else if (h.IndexOf(StringTable.QuantityMarker()) >= 0)
                            {
                                // Here the quantity and price markers only need to appear
                                // somewhere in the line, not at its start as in Knowledge.
                                xt = ReadDetailQuantityVoid(xt, w);
                                xt++;
                                xt = ReadDetailQuantityAlternateVoid(xt, w);
                            }
                            else if (h.IndexOf(StringTable.PriceMarker()) >= 0)
                            {
                                xt = ReadDetailPriceVoid(xt, w);
                                xt++;
                                xt = ReadDetailPriceAlternateVoid(xt, w);
                            }
                        }
                        else if (TrueOrFalse2)
                        {
                            if (h.IndexOf(StringTable.QuantityMarker()) >= 0)
                            {
                                xt = ReadDetailColumnQuantityVoid(xt, w);
                                xt++;
                                xt = ReadDetailColumnQuantityAlternateVoid(xt, w);
                            }
                            else if (h.IndexOf(StringTable.PriceMarker()) >= 0)
                            {
                                xt = ReadDetailColumnPriceVoid(xt, w);
                                xt++;
                                xt = ReadDetailColumnPriceAlternateVoid(xt, w);
                            }
                        }
                        else if (TrueOrFalse3)
                        {
                            xt = ReadDetailSummaryVoid(xt, w);
                            // The summary is read once for each first stage. The loop does not
                            // stop here because second-stage blocks still need to be skipped.
                            TrueOrFalse3 = false;
                        }
                    }
                    else if (IsSecondStage)
                    {
                        if (TrueOrFalse1)
                        {
                            if (h.IndexOf(StringTable.LabelMarker()) == 0)
                            {
                                // Each call here stands in for the reader that the first stage
                                // would use, so the cursor moves past the same rows. For example,
                                // a quantity line "7 8" followed by "5 6" is stepped over with two
                                // calls, and xt ends on the second line.
                                xt = ReadTemRetVoid(xt, w);
                            }
                            else if (h.IndexOf(StringTable.QuantityMarker()) >= 0)
                            {
                                xt = ReadTemRetVoid(xt, w);
                                xt++;
                                xt = ReadTemRetVoid(xt, w);
                            }
                            else if (h.IndexOf(StringTable.PriceMarker()) >= 0)
                            {
                                xt = ReadTemRetVoid(xt, w);
                                xt++;
                                xt = ReadTemRetVoid(xt, w);
                            }
                        }
                        else if (TrueOrFalse2)
                        {
                            if (h.IndexOf(StringTable.QuantityMarker()) >= 0)
                            {
                                xt = ReadTemRetVoid(xt, w);
                                xt++;
                                xt = ReadTemRetVoid(xt, w);
                            }
                            else if (h.IndexOf(StringTable.PriceMarker()) >= 0)
                            {
                                xt = ReadTemRetVoid(xt, w);
                                xt++;
                                xt = ReadTemRetVoid(xt, w);
                            }
                        }
                        else if (TrueOrFalse3)
                        {
                            // The second-stage summary is stepped over like any other two-number
                            // block.
                            xt = ReadTemRetVoid(xt, w);
                            // The second stage's inspection block ends the detail parse.
                            IsJump = true;
                        }
                    }
                }
                if (IsJump)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the first four numbers from index onward, across as many lines as needed, into the
        /// section origin fields, and returns the row where reading stopped. For example, a label
        /// line ending in "100 200", two check lines, then "300 400" sets X to 100, Y to 200, X2 to
        /// 300 and Y2 to 400, and returns the index of the "300 400" row.
        /// </summary>
        private int ReadOriginVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷MatchRegex

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    // The guard stops counting at four. On a line such as "1 2 3 4 5" the fifth
                    // number is ignored, and the loop still ends on that line.
                    if (iCount < 4)
                    {
                        switch (iCount)
                        {
                            case 0:
                                // double.Parse follows the current culture's number format, while
                                // MatchRegex yields values with a '.' decimal point.
                                sectionOriginX = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                sectionOriginY = double.Parse(match.Value.Trim());
                                break;
                            case 2:
                                sectionOriginX2 = double.Parse(match.Value.Trim());
                                break;
                            case 3:
                                sectionOriginY2 = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                }
                // iRow is set for every line visited, even one with no numbers. The caller
                // therefore resumes right after the line that held the last value read, or at the
                // final line if fewer than four values were found.
                iRow = xYtd;                                           //iRow判斷行數是否中斷
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Counts numbers from the offset marker line onward, stops at the fourth, and keeps the
        /// second and fourth in the offset fields. If fewer than four numbers follow, the second
        /// may still be stored, and the returned row is the last row of the array.
        /// </summary>
        private int ReadOffsetVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷MatchRegex

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 4)
                    {
                        switch (iCount)
                        {
                            // Match 0 is skipped, so the first number after the marker is not
                            // stored. Offset comes from the 2nd number and the second offset from
                            // the 4th. For example, "5 10 15 20" gives 10 and 20.
                            case 1:
                                sectionOffset = double.Parse(match.Value.Trim());
                                break;
                            case 3:
                                sectionOffset2 = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                            case 0:
                                break;
                        }
                        iCount++;
                    }
                }
                // As in ReadOriginVoid, iRow follows every visited row here, not only rows that
                // held a match.
                iRow = xYtd;                                           //iRow判斷行數是否中斷
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads the first four numbers from index onward into two width and height pairs. For
        /// example, "5 6" on the marker line and "7 8" on the next line set 5, 6, 7 and 8 and
        /// return the next line's index.
        /// </summary>
        private int ReadMarginVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = index;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 4)
                    {
                        switch (iCount)
                        {
                            case 0:
                                sectionMarginWidth = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                sectionMarginHeight = double.Parse(match.Value.Trim());
                                break;
                            case 2:
                                sectionMarginWidth2 = double.Parse(match.Value.Trim());
                                break;
                            case 3:
                                sectionMarginHeight2 = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    // iRow is updated only when the line has a match. If the loop reaches the end
                    // of the array without finishing, the returned row is the last line with a
                    // number, or the marker row if there was none, and the caller's loop then
                    // continues from that row.
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Stores the first two numbers from index onward as the left and right padding.
        /// </summary>
        private int ReadPaddingVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 4)
                    {
                        switch (iCount)
                        {
                            case 0:
                                sectionPaddingLeft = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                sectionPaddingRight = double.Parse(match.Value.Trim());
                                break;
                            // Only the first two numbers are kept. Reading still goes on until a
                            // 4th match, so the returned row is past all four values.
                            case 3:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads the Motor block label values, starting on the label line itself. It returns the
        /// row that holds the fourth number. For example, "10 0" followed by "12 0" sets 10 and 12
        /// and ends on the second line, so the alternate reader starts on the row after that.
        /// </summary>
        private int ReadRowLabelVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 4)
                    {
                        switch (iCount)
                        {
                            case 0:
                                rowLabelValue = double.Parse(match.Value.Trim());
                                break;
                            // Values come from the 1st and 3rd numbers, but reading stops only at
                            // the 4th match.
                            case 2:
                                rowLabelExtra = double.Parse(match.Value.Trim());
                                break;
                            case 3:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads the alternate label numbers, starting one row past where ReadRowLabelVoid stopped.
        /// </summary>
        private int ReadRowLabelAlternateVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 4)
                    {
                        switch (iCount)
                        {
                            // The 2nd number is taken as the alternate, so in "1 2 3 4" that gives
                            // 2. In the JSON, that same value fills both the min and max entries.
                            case 1:
                                rowLabelAlternate = double.Parse(match.Value.Trim());
                                break;
                            case 3:
                                rowLabelAlternateExtra = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                            case 0:
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads the price line the same way ReadRowLabelVoid reads the label line. The first
        /// number goes to rowPriceValue, the third to rowPriceExtra, and the fourth ends the read.
        /// For example, "3.5 1 4.5 1" sets 3.5 and 4.5.
        /// </summary>
        private int ReadRowPriceVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 4)
                    {
                        switch (iCount)
                        {
                            case 0:
                                rowPriceValue = double.Parse(match.Value.Trim());
                                break;
                            case 2:
                                rowPriceExtra = double.Parse(match.Value.Trim());
                                break;
                            case 3:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Mirrors ReadRowLabelAlternateVoid for prices. From "0.1 0.2 0.3 0.4" it stores 0.2 as
        /// rowPriceAlternate and 0.4 as rowPriceAlternateExtra.
        /// </summary>
        private int ReadRowPriceAlternateVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 4)
                    {
                        switch (iCount)
                        {
                            case 1:
                                rowPriceAlternate = double.Parse(match.Value.Trim());
                                break;
                            case 3:
                                rowPriceAlternateExtra = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                            case 0:
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads the PG block quantity, starting on the quantity line. With "7 8" on that line it
        /// stores 7 and returns that row. With "7" and then "8" on the next row, it returns the
        /// next row.
        /// </summary>
        private int ReadColumnQuantityVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    // A column value reader reads exactly two numbers, keeps the first, and stops.
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                columnQuantityValue = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Starts one row after the quantity reader stopped. For example, "5 6" stores 6.
        /// </summary>
        private int ReadColumnQuantityAlternateVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            // Only the 2nd number is kept, so the first one is ignored.
                            case 1:
                                columnQuantityAlternate = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Price counterpart of ReadColumnQuantityVoid: the first of two numbers becomes
        /// columnPriceValue.
        /// </summary>
        private int ReadColumnPriceVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                columnPriceValue = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Price counterpart of ReadColumnQuantityAlternateVoid: the second of two numbers becomes
        /// columnPriceAlternate, which ExportJSON writes under both the price min key and the price
        /// max key.
        /// </summary>
        private int ReadColumnPriceAlternateVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 1:
                                columnPriceAlternate = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads the first two numbers from index onward as amount and tax. For example, if the
        /// first numbers in the inspection block are "120 6", summaryAmount is 120 and summaryTax
        /// is 6. Knowledge stops right after this call.
        /// </summary>
        private int ReadSummaryVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                summaryAmount = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                summaryTax = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads the Details origin, starting on the speed label line. Like ReadOriginVoid, iRow
        /// follows every visited row.
        /// </summary>
        private int ReadDetailOriginVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    // Only X and Y are read here, unlike the section origin, which reads four
                    // numbers.
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                detailOriginX = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                detailOriginY = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                }
                iRow = xYtd;                                           //iRow判斷行數是否中斷
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads two numbers, starting on the range marker line. For example, "40 10" sets
        /// detailTop to 40 and detailBottom to 10, so the values are kept in printed order.
        /// </summary>
        private int ReadDetailRangeVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                // The first two numbers after the range marker become Top and
                                // Bottom.
                                detailTop = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                detailBottom = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads two margin numbers, where ReadMarginVoid reads four. If a Details margin block
        /// holds more numbers on later rows, those rows are dispatched as ordinary rows by the
        /// caller's loop. iRow starts at index, as in ReadMarginVoid.
        /// </summary>
        private int ReadDetailMarginVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = index;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                detailMarginWidth = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                detailMarginHeight = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads two numbers as left and right padding and stops there, while ReadPaddingVoid reads
        /// on to a fourth number.
        /// </summary>
        private int ReadDetailPaddingVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                detailPaddingLeft = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                detailPaddingRight = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Keeps the first of two numbers as detailLabelValue. KnowledgeDetail calls no alternate
        /// reader after it.
        /// </summary>
        private int ReadDetailLabelVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                detailLabelValue = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Keeps the first of two numbers. ExportJSON writes it under both the quantity min key and
        /// the quantity max key of Totals.
        /// </summary>
        private int ReadDetailQuantityVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                detailQuantityValue = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Keeps the second of two numbers, read from the row after the one where the quantity
        /// reader stopped.
        /// </summary>
        private int ReadDetailQuantityAlternateVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 1:
                                detailQuantityAlternate = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Keeps the first of two numbers on the price line as detailPriceValue.
        /// </summary>
        private int ReadDetailPriceVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                detailPriceValue = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Keeps the second of two numbers as detailPriceAlternate, which fills both the price min
        /// and price max entries in the Details notes.
        /// </summary>
        private int ReadDetailPriceAlternateVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 1:
                                detailPriceAlternate = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads the PG block quantity for the Details page and keeps the first of two numbers.
        /// </summary>
        private int ReadDetailColumnQuantityVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                detailColumnQuantityValue = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// The second of two numbers becomes detailColumnQuantityAlternate, which fills both the
        /// min and max entries in the Details column subtotals.
        /// </summary>
        private int ReadDetailColumnQuantityAlternateVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 1:
                                detailColumnQuantityAlternate = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// The first of two numbers on the PG price line becomes detailColumnPriceValue.
        /// </summary>
        private int ReadDetailColumnPriceVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                detailColumnPriceValue = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// The second of two numbers becomes detailColumnPriceAlternate, which fills both the price
        /// min and price max entries in the Details column comments.
        /// </summary>
        private int ReadDetailColumnPriceAlternateVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 1:
                                detailColumnPriceAlternate = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Reads the first two numbers from index onward. For example, "80 4" gives an amount of 80
        /// and a tax of 4.
        /// </summary>
        private int ReadDetailSummaryVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iRow = 0;
            int iCount = 0;                                            //判斷Match

            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 0:
                                // These values fill only the Details summary.
                                detailSummaryAmount = double.Parse(match.Value.Trim());
                                break;
                            case 1:
                                detailSummaryTax = double.Parse(match.Value.Trim());
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Walks past one value pair without storing anything, so second-stage blocks advance the
        /// cursor by the same rows that the first-stage readers would use and leave all fields
        /// untouched. It stops on the second number match and returns the row where that match was
        /// found.
        /// </summary>
        private int ReadTemRetVoid(int index, string[] sArray)
        {
            bool IsJump = false;                                       //判斷跳循環
            int iCount = 0;
            int iRow = 0;                                       //判斷Match
            // With "1 2" on one line it returns that line. With "1" and then "2" on the next line,
            // it returns the second line.
            for (int xYtd = index; xYtd < sArray.Length; xYtd++)
            {
                foreach (Match match in MatchRegex(sArray[xYtd]))
                {
                    if (iCount < 2)
                    {
                        switch (iCount)
                        {
                            case 1:
                                IsJump = true;
                                break;
                        }
                        iCount++;
                    }
                    iRow = xYtd;                                       //iRow判斷行數是否中斷
                }
                if (IsJump)
                {
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// A digit directly before a sign blocks the sign, so "3-4" yields 3 and 4 rather than 3
        /// and -4. Regex.Matches returns the matches in left-to-right order, and the readers depend
        /// on that order.
        /// </summary>
        private MatchCollection MatchRegex(string s)
        {
            // Every number-like run in a line counts as a match, and signs, decimal point and
            // exponent are optional, so "12.5", "-3" and "1E5" each give one match. The readers
            // assign values by match order, so if a label line itself contains a digit, that digit
            // is taken as the first value.
            return Regex.Matches(s, "(?<![0-9])[+-]?[0-9]+[.]?[0-9]*([Ee][+-]?[0-9]+)?");
        }
        #endregion
    }
}
