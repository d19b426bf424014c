/*
 * Reads an .xlsx workbook with NPOI and turns three fixed sheets, listed in sheetNames, into
 * TagItem lists and DelimitedRow lists keyed by sheet name. Each sheet is split at a marker row:
 * rows above it become TagItem entries read through a header map, and rows below it become
 * DelimitedRow entries read through a second map built from the marker row. The RowValidator field
 * checks each sheet's detail rows, and for the EK and Ek sheets the account rows near the top are
 * also checked by ValidateByType. A sheet enters the result dictionaries only when its checks
 * pass, and a one-entry status list records the outcome per sheet. LoadWorkbook and
 * LoadWorkbookWithSummary share this flow but use different reader and check variants, and the
 * second one also reads the Lr notes sheet when all three sheets loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XSSF;
using System.Text.RegularExpressions;
using App.Strings;


namespace Records 
{
    /// <summary>
    /// The only state is the validator instance and the fixed sheetNames array, so every loader
    /// call opens, reads and closes its own workbook and shares nothing between calls.
    /// </summary>
    public class SheetImporter
    {
        /// <summary>
        /// Wraps the outcome for one sheet in a new single-entry list, so each status list a loader
        /// returns holds at most one Record.
        /// </summary>
        private List<Record> BuildStatus(string sheetName, bool keysOk, bool codesOk, bool flagsOk, bool accountsOk) {
            List<Record> statusList = new List<Record>();
            Record status = new Record();
            status.A(sheetName);
            // Each flag goes through bool.ToString, so the Record receives the text "True" or
            // "False" rather than a bool.
            status.a(keysOk.ToString());
            status.B(codesOk.ToString());
            status.b(flagsOk.ToString());
            status.C(accountsOk.ToString());
            statusList.Add(status);
            return statusList;
        }
        /// <summary>
        /// The returned tuple is, in order: items by sheet, detail rows by sheet, status for the Ei
        /// sheet, status for EK, status for Ek, then the accounts read from EK and from Ek. This
        /// path uses the strict readers together with validator.RunChecks.
        /// </summary>
        public (Dictionary<string, List<TagItem>>, Dictionary<string, List<DelimitedRow>>, List<Record>, List<Record>, List<Record>, List<Account>, List<Account>) LoadWorkbook(string path, string type) {
            List<Account> firstAccounts = new List<Account>();
            List<Account> secondAccounts = new List<Account>();
            Dictionary<string, List<TagItem>> items = new Dictionary<string, List<TagItem>>();
            Dictionary<string, List<DelimitedRow>> rows = new Dictionary<string, List<DelimitedRow>>();
            // This flag is reassigned by the EK and Ek branches, each time from that branch's own
            // accounts, before it is used there; the Ei branch does not read it and passes true
            // instead.
            bool accountsOk = false;
            List<Record> mainStatus = new List<Record>();
            List<Record> firstStatus = new List<Record>();
            List<Record> secondStatus = new List<Record>();
            // FileShare.ReadWrite allows other handles with read or write access, so the open does
            // not fail just because another process already has the workbook open for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                // XSSFWorkbook parses the whole OOXML package from the stream, so only .xlsx
                // content is accepted here and a malformed file throws out of this method.
                IWorkbook workbook = new XSSFWorkbook(stream);
                // The sheets are visited in array order (Ei, EK, Ek). A sheet the workbook lacks
                // is skipped, which leaves its status list empty and adds no dictionary keys for
                // it.
                foreach (var sheetName in sheetNames) {
                    ISheet sheet = workbook.GetSheet(sheetName);
                    if (sheet != null) {
                        // ReadSheetStrict stops reading a sheet at the first row with a blank key
                        // instead of skipping it, and it fills the Column11 and Column17 to
                        // Column32 detail fields.
                        var (sheetItems, sheetRows) = this.ReadSheetStrict(sheet, sheetName);
                        if (sheetName == StringTable.EK()) {
                            // RunChecks works only on the detail rows. Its three flags, together
                            // with the account check, decide whether the sheet is stored.
                            var (keysOk, codesOk, flagsOk) = validator.RunChecks(sheetRows);
                            // Accounts are read and validated even when the row checks fail, so
                            // the status always carries a real account result for this sheet.
                            firstAccounts = this.ReadAccounts(sheet, sheetName);
                            accountsOk = this.ValidateByType(firstAccounts, type);
                            // Only when all four checks pass do both dictionaries get this sheet.
                            // Otherwise the sheet's key is absent from both, while firstAccounts
                            // still holds what was read.
                            if (keysOk && codesOk && flagsOk) {
                                if (accountsOk) {
                                    items[sheetName] = sheetItems;
                                    rows[sheetName] = sheetRows;
                                }
                            }
                            // The status is built after the dictionaries are updated and does not
                            // depend on whether the sheet was stored.
                            firstStatus= this.BuildStatus(sheetName, keysOk,codesOk,flagsOk,accountsOk);
                        } else if (sheetName == StringTable.Ek()) {
                            var (keysOk, codesOk, flagsOk) = validator.RunChecks(sheetRows);
                            // Same flow as the EK branch, but the accounts and status go to the
                            // second slots of the returned tuple.
                            secondAccounts = this.ReadAccounts(sheet, sheetName);
                            accountsOk = this.ValidateByType(secondAccounts, type);
                            if (keysOk && codesOk && flagsOk) {
                                if (accountsOk) {
                                    items[sheetName] = sheetItems;
                                    rows[sheetName] = sheetRows;
                                }
                            }
                            secondStatus = this.BuildStatus(sheetName,keysOk,codesOk,flagsOk,accountsOk);
                        } else {
                            // This branch handles the Ei sheet, since the array has no other
                            // names. It has no account check, so only the three row flags decide
                            // storage.
                            var (keysOk, codesOk, flagsOk) = validator.RunChecks(sheetRows);
                            if (keysOk && codesOk && flagsOk) {
                                items[sheetName] = sheetItems;
                                rows[sheetName] = sheetRows;
                            }
                            // True is passed as the account flag because this sheet is not
                            // account-checked, so its status shows only the row checks as possible
                            // failures.
                            mainStatus = this.BuildStatus(sheetName, keysOk, codesOk, flagsOk,true);
                        }
                    }
                }
                // Close runs inside the using block, before the stream is disposed. If anything
                // above throws, Close is skipped, but disposing the stream still releases the
                // file.
                workbook.Close();
            }
            return (items, rows, mainStatus, firstStatus, secondStatus, firstAccounts,secondAccounts);
        }
        /// <summary>
        /// Same tuple as LoadWorkbook, with the Lr notes dictionary inserted third. This path reads
        /// with the non-strict readers, runs validator.RunStrictChecks, and reads accounts only
        /// after the row checks pass.
        /// </summary>
        public (Dictionary<string, List<TagItem>>, Dictionary<string, List<DelimitedRow>>, Dictionary<string, List<Note>>, List<Record>, List<Record>, List<Record>, List<Account>, List<Account>) LoadWorkbookWithSummary(string path, string type) {
            List<Account> firstAccounts = new List<Account>();
            List<Account> secondAccounts = new List<Account>();
            // These three flags record which sheets reached the dictionaries. All three must be
            // true before the notes sheet is read.
            bool mainLoaded = false;
            bool firstLoaded = false;
            bool secondLoaded = false;
            bool accountsOk = false;
            Dictionary<string, List<TagItem>> items = new Dictionary<string, List<TagItem>>();
            Dictionary<string, List<DelimitedRow>> rows = new Dictionary<string, List<DelimitedRow>>();
            Dictionary<string, List<Note>> notesBySheet = new Dictionary<string, List<Note>>();
            List<Record> mainStatus = new List<Record>();
            List<Record> firstStatus = new List<Record>();
            List<Record> secondStatus = new List<Record>();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                IWorkbook workbook = new XSSFWorkbook(stream);
                foreach (var sheetName in sheetNames) {
                    ISheet sheet = workbook.GetSheet(sheetName);
                    if (sheet != null) {
                        // The non-strict reader skips rows with a blank key instead of stopping,
                        // and fills Column33 to Column41 in place of Column11 and Column17 to
                        // Column32.
                        var (sheetItems, sheetRows) = this.ReadSheet(sheet, sheetName);
                        // The checks run once, before the branch on sheet name, so every present
                        // sheet is checked the same way.
                        var (keysOk, codesOk, flagsOk) = validator.RunStrictChecks(sheetRows);
                        if (sheetName == StringTable.EK()) {
                            if (codesOk && keysOk && flagsOk) {
                                // When the row checks fail, no accounts are read and firstAccounts
                                // stays the empty list it started as.
                                firstAccounts = this.ReadAccounts(sheet, sheetName);
                                accountsOk = ValidateByType(firstAccounts, type);
                                if (accountsOk) {
                                    firstLoaded = true;
                                    items[sheetName] = sheetItems;
                                    rows[sheetName] = sheetRows;
                                }
                            }
                            // If the row checks failed, accountsOk was not reassigned here.
                            // Because EK comes before Ek and the Ei branch does not touch the
                            // flag, it still holds its initial false at this point.
                            firstStatus = this.BuildStatus(sheetName, keysOk, codesOk, flagsOk, accountsOk);
                        } else if (sheetName == StringTable.Ek()) {
                            if (codesOk && keysOk && flagsOk) {
                                // Reached only when Ek's row checks pass. If they fail,
                                // secondAccounts stays empty.
                                secondAccounts = this.ReadAccounts(sheet, sheetName);
                                accountsOk=ValidateByType(secondAccounts,type);
                                if (accountsOk) {
                                    secondLoaded = true;
                                    items[sheetName] = sheetItems;
                                    rows[sheetName] = sheetRows;
                                }
                            }
                            // When Ek's row checks fail, accountsOk keeps whatever the EK branch
                            // last set, so that value is what this status carries.
                            secondStatus = this.BuildStatus(sheetName, keysOk, codesOk, flagsOk,accountsOk);
                        } else {
                            // The Ei sheet has no account check, so the three row flags alone set
                            // mainLoaded.
                            if (codesOk && keysOk && flagsOk) {
                                mainLoaded = true;
                                items[sheetName] = sheetItems;
                                rows[sheetName] = sheetRows;
                            }
                            mainStatus = this.BuildStatus(sheetName, keysOk, codesOk, flagsOk,true);
                        }
                    }
                }
                // These nested checks mean the notes are read only when all three sheets passed
                // every check. If any one fails, notesBySheet is returned empty.
                if (mainLoaded) {
                    if (secondLoaded) {
                        if (firstLoaded)
                        {
                            // GetSheet gives null when the workbook has no sheet named Lr, and
                            // then no notes are added.
                            ISheet notesSheet = workbook.GetSheet(StringTable.Lr());
                            if (notesSheet != null)
                            {
                                // The notes are stored under the Lr sheet name, so callers look
                                // them up with the same StringTable.Lr() value.
                                List<Note> notes = this.ReadNotes(notesSheet, StringTable.Lr());
                                notesBySheet[StringTable.Lr()] = notes;
                            }
                        }
                      }
                }
                // The notes are read before this call because ReadNotes works on the open
                // workbook's sheet objects.
                workbook.Close();
            }
            return (items, rows, notesBySheet, mainStatus, firstStatus, secondStatus, firstAccounts, secondAccounts);
        }
        /// <summary>
        /// Opens the workbook only to read the account rows of one named sheet, without any
        /// validation. It returns an empty list when the sheet is missing or has no header row.
        /// </summary>
        public List<Account> LoadItems(string path, string sheetName)
        {
            List<Account> accounts = new List<Account>();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var workbook = new XSSFWorkbook(stream);
                var sheet = workbook.GetSheet(sheetName);

                if (sheet != null)
                {
                    accounts = this.ReadAccounts(sheet, sheetName);
                }
                workbook.Close();
            }
            return accounts;
        }
        /// <summary>
        /// Picks a reader by sheet name: Ei uses the flat layout with a header fixed in row 0, and
        /// every other name, EK included, uses the table layout that searches for its header row.
        /// The EK and fallback branches make the same call.
        /// </summary>
        private (List<TagItem>, List<DelimitedRow>) ReadSheet(ISheet sheet, string sheetName) {
            List<TagItem> items = new List<TagItem>();
            List<DelimitedRow> rows = new List<DelimitedRow>();
            if (sheetName == StringTable.Ei())
            {
                (List<TagItem>, List<DelimitedRow>) flatResult = this.ReadFlatSheet(sheet, sheetName);
                items = flatResult.Item1;
                rows = flatResult.Item2;
            }
            else if (sheetName == StringTable.EK())
            {
                (List<TagItem>, List<DelimitedRow>) tableResult = this.ReadTableSheet(sheet, sheetName);
                
                items = tableResult.Item1;
                rows = tableResult.Item2;
            }
            else
            {
                (List<TagItem>, List<DelimitedRow>) otherResult = this.ReadTableSheet(sheet, sheetName);
                items = otherResult.Item1;
                rows = otherResult.Item2;
            }
            return (items, rows);
        }
        /// <summary>
        /// Strict counterpart of ReadSheet with the same dispatch. The strict readers end a sheet
        /// at the first blank key.
        /// </summary>
        private (List<TagItem>, List<DelimitedRow>) ReadSheetStrict(ISheet sheet, string sheetName) {
            List<TagItem> items = new List<TagItem>();
            List<DelimitedRow> rows = new List<DelimitedRow>();
            if (sheetName == StringTable.Ei())
            {
                (List<TagItem>, List<DelimitedRow>) flatResult = this.ReadFlatSheetStrict(sheet, sheetName);
                items = flatResult.Item1;
                rows = flatResult.Item2;
            }
            else if (sheetName == StringTable.EK())
            {
                (List<TagItem>, List<DelimitedRow>) tableResult = this.ReadTableSheetStrict(sheet, sheetName);

                items = tableResult.Item1;
                rows = tableResult.Item2;
            }
            else
            {
                (List<TagItem>, List<DelimitedRow>) otherResult = this.ReadTableSheetStrict(sheet, sheetName);
                items = otherResult.Item1;
                rows = otherResult.Item2;
            }
            return (items, rows);
        }
        /// <summary>
        /// Reads note rows under a header fixed in row 0. Reading stops at the first row whose EQ
        /// column is blank, so notes must be contiguous below the header.
        /// </summary>
        private List<Note> ReadNotes(ISheet sheet, string sheetName) {
            List<Note> notes = new List<Note>();
            IRow headerRow = sheet.GetRow(0);
            // A sheet with no row 0 has no header to map, so no notes are returned.
            if (headerRow == null)
            {
                return notes;
            }
            Dictionary<string, int> headerMap = new Dictionary<string, int>();
            // LastCellNum is one past the last cell index (or negative for an empty row), so the
            // loop covers every stored cell. If a header text repeats, the later column wins
            // because the dictionary entry is overwritten.
            for (int col = 0; col < headerRow.LastCellNum; col++)
            {
                ICell cell = headerRow.GetCell(col);
                if (cell != null)
                {
                    string text = this.GetCellText(cell)?.Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        headerMap[text] = col;
                    }
                }
            }
            // LastRowNum is the zero-based index of the last row, so the bound is inclusive. Row 0
            // is skipped because it is the header.
            for (int rowIndex = 1; rowIndex <= sheet.LastRowNum; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                // A missing row inside the range is skipped, not treated as the end; only a blank
                // EQ value stops reading.
                if (row == null)
                {
                    continue;
                }
                if (string.IsNullOrWhiteSpace(this.GetValue(row, headerMap, StringTable.EQ())))
                {
                    break;
                }
                Note note = new Note();
                // Each note gets the sheet name it came from, so the list can be traced back to
                // its sheet after it is stored in the dictionary.
                note.A(sheetName);
                note.B(this.GetValue(row, headerMap, StringTable.LS()));
                note.b(this.GetValue(row, headerMap, StringTable.Em()));
                note.C(this.GetValue(row, headerMap, StringTable.EN()));
                note.a(this.GetValue(row, headerMap, StringTable.EQ()));
                notes.Add(note);
            }
            return notes;
        }
        /// <summary>
        /// Reads a sheet whose header is fixed in row 0. Rows go to TagItem entries until a marker
        /// row whose EM column repeats the EM header text. That row builds detailMap, and every
        /// later row becomes a DelimitedRow.
        /// </summary>
        private (List<TagItem>, List<DelimitedRow>) ReadFlatSheet(ISheet sheet, string sheetName) {
            bool detailHeaderFound = false;
            // Holds the current row's EM value during the item phase. It also becomes the new
            // section value when the marker row is found.
            string key = StringTable.LookupString23();
            List<TagItem> items = new List<TagItem>();
            List<DelimitedRow> rows = new List<DelimitedRow>();
            // Both section and key start at the LookupString23 value. While section still equals
            // it, rows are treated as items and checked for the marker.
            string section = StringTable.LookupString23();
            Dictionary<string, int> headerMap = new Dictionary<string, int>();
            // Filled only from the marker row, starting at the detected detail header column.
            // Until then every detail lookup misses and GetValue returns the LookupString23 value.
            Dictionary<string, int> detailMap = new Dictionary<string, int>(); 
            // Unlike the table readers, this reader does not search for its header: row 0 must
            // hold it, or both lists come back empty.
            IRow headerRow = sheet.GetRow(0);
            if (headerRow == null)
            {
                return (items, rows);
            }
            for (int col = 0; col < headerRow.LastCellNum; col++)
            {
                ICell cell = headerRow.GetCell(col);
                if (cell != null)
                {
                    string text = this.GetCellText(cell)?.Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        headerMap[text] = col;
                    }
                }
            }
            for (int rowIndex = 1; rowIndex <= sheet.LastRowNum; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                // Cells lists only the cells that exist in the row, so Cells[0] is the leftmost
                // stored cell, which need not be column A. Rows whose first stored cell prints as
                // the LookupString23 value are skipped.
                if (row == null || row.Cells.Count == 0 || row.Cells[0].ToString() == StringTable.LookupString23())
                {
                    continue;
                }
                if (section == StringTable.LookupString23())
                {
                    // The EM column doubles as the row key: its value decides both whether the row
                    // is skipped and whether it is the marker row.
                    key = this.GetValue(row, headerMap, StringTable.EM());
                    // Rows with a blank key are skipped here, and reading goes on; the strict
                    // variant breaks out of the loop at this point instead.
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        continue;
                    }
                    // The marker row repeats the EM header text in the EM column, and it opens the
                    // detail section.
                    if (key == StringTable.EM())
                    {
                        // Scans every cell of the marker row to find where the detail header block
                        // begins.
                        for (int col = 0; col < row.LastCellNum; col++)
                        {
                            ICell cell = row.GetCell(col);
                            if (cell == null)
                            {
                                continue;
                            }
                            string text = this.GetCellText(cell)?.Trim();
                            // The block starts at the first non-null cell whose next two
                            // neighbours read ES and ew. For example, with texts X, ES and ew in
                            // columns 2, 3 and 4, the flag turns on at column 2.
                            if (!detailHeaderFound)
                            {
                                ICell nextCell = row.GetCell(col + 1);
                                string nextText = this.GetCellText(nextCell)?.Trim();
                                ICell afterCell = row.GetCell(col + 2);
                                string afterText = this.GetCellText(afterCell)?.Trim();
                                if (nextText == StringTable.ES() && afterText == StringTable.ew())
                                {
                                    detailHeaderFound = true;
                                }
                            }
                            // Once the flag is on, this cell and every later non-empty cell are
                            // mapped. In the example above, X maps to 2, ES to 3 and ew to 4,
                            // while columns 0 and 1 are left out.
                            if (detailHeaderFound && !string.IsNullOrEmpty(text))
                            {
                                detailMap[text] = col;
                            }
                        }
                        // Nothing sets section back, so every row after the marker, including
                        // later rows that repeat the marker, is read as a detail row.
                        section = key;
                        continue;
                    }
                }
                // This test is true only while no marker row has been seen yet, so it separates
                // item rows from detail rows.
                if (section == StringTable.LookupString23())
                {
                    TagItem item = new TagItem();
                    item.A(sheetName);
                    item.a(StringTable.Gm());
                    // NPOI row indexes start at 0, so adding 1 gives the row number a spreadsheet
                    // shows: index 4 is stored as row 5.
                    item.A(rowIndex + 1);
                    // Every item field comes from headerMap. A header that is absent from row 0
                    // yields the LookupString23 value for that field instead of failing.
                    item.B(this.GetValue(row, headerMap, StringTable.EM()));
                    item.b(this.GetValue(row, headerMap, StringTable.Em()));
                    item.C(this.GetValue(row, headerMap, StringTable.EN()));
                    item.c(this.GetValue(row, headerMap, StringTable.En()));
                    item.D(this.GetValue(row, headerMap, StringTable.EO()));
                    item.d(this.GetValue(row, headerMap, StringTable.Eo()));
                    item.E(this.GetValue(row, headerMap, StringTable.EP()));
                    item.e(this.GetValue(row, headerMap, StringTable.Ep()));
                    item.F(this.GetValue(row, headerMap, StringTable.EQ()));
                    items.Add(item);
                }
                else
                {
                  
                    // Detail fields are looked up through detailMap from the marker row, not
                    // through the top header. This non-strict variant fills Column03 to Column10,
                    // Column12 to Column16 and Column33 to Column41.
                    DelimitedRow detail = new DelimitedRow();
                    detail.Column01 = sheetName;
                    // Same 1-based row number as the item rows, so both lists point back to
                    // spreadsheet rows the same way.
                    detail.Column02 = rowIndex + 1;
                    detail.Column03 = this.GetValue(row, detailMap, StringTable.EM());
                    detail.Column04 = this.GetValue(row, detailMap, StringTable.ES());
                    detail.Column05 = this.GetValue(row, detailMap, StringTable.ew());
                    detail.Column06 = this.GetValue(row, detailMap, StringTable.eX());
                    detail.Column07 = this.GetValue(row, detailMap, StringTable.ex());
                    detail.Column08 = this.GetValue(row, detailMap, StringTable.eY());
                    detail.Column09 = this.GetValue(row, detailMap, StringTable.ey());
                    detail.Column10 = this.GetValue(row, detailMap, StringTable.eZ());
                    detail.Column33 = this.GetValue(row, detailMap, StringTable.FO());
                    detail.Column12 = this.GetValue(row, detailMap, StringTable.FA());
                    detail.Column13 = this.GetValue(row, detailMap, StringTable.Fa());
                    detail.Column14 = this.GetValue(row, detailMap, StringTable.FB());
                    detail.Column15 = this.GetValue(row, detailMap, StringTable.Fb());
                    detail.Column16 = this.GetValue(row, detailMap, StringTable.FC());
                    detail.Column34 = this.GetValue(row, detailMap, StringTable.Fm());
                    detail.Column35 = this.GetValue(row, detailMap, StringTable.FN());
                    detail.Column36 = this.GetValue(row, detailMap, StringTable.Fn());
                    detail.Column37 = this.GetValue(row, detailMap, StringTable.eD());
                    detail.Column38 = this.GetValue(row, detailMap, StringTable.Fo());
                    detail.Column39 = this.GetValue(row, detailMap, StringTable.FP());
                    detail.Column40 = this.GetValue(row, detailMap, StringTable.Fp());

                    detail.Column41 = this.GetValue(row, detailMap, StringTable.FQ());
                    rows.Add(detail);
                }
            }
            return (items, rows);
        }
        /// <summary>
        /// Reads a sheet whose header row is found by searching near the top of the sheet. Every
        /// row after the header is keyed by its Eq column. A key equal to the EM or ES header text
        /// marks a detail header row; other rows become TagItem entries before the first marker and
        /// DelimitedRow entries after it.
        /// </summary>
        private (List<TagItem>, List<DelimitedRow>) ReadTableSheet(ISheet sheet, string sheetName)
        {
            bool detailHeaderFound = false;
            string key = StringTable.LookupString23();
            List<TagItem> items = new List<TagItem>();
            List<DelimitedRow> rows = new List<DelimitedRow>();

            // Stays -1 when no header row is found, so the data loop then starts at row 0 with an
            // empty headerMap.
            int headerRowIndex = -1;
            string section = StringTable.LookupString23();
            Dictionary<string, int> headerMap = new Dictionary<string, int>();
            Dictionary<string, int> detailMap = new Dictionary<string, int>();
            // Searches rows 0 through 30 at most (31 rows), or fewer when the sheet is shorter.
            for (int candidateIndex = 0; candidateIndex <= Math.Min(30, sheet.LastRowNum); candidateIndex++)
            {
                IRow candidate = sheet.GetRow(candidateIndex);

                if (candidate != null)
                {
                    // The three flags are set independently. Any non-null cell reading Eq, any
                    // non-null cell whose right neighbour reads EM, and any non-null cell whose
                    // second neighbour reads En each count, and the three need not come from one
                    // run of cells.
                    bool hasKey = false;
                    bool hasName = false;
                    bool hasType = false;
                    for (int col = 0; col < candidate.LastCellNum; col++)
                    {
                        ICell cell = candidate.GetCell(col);

                        if (cell != null)
                        {
                            // The null-conditional returns null for a cell whose text is null, and
                            // null never equals the Eq text, so blank cells do not count.
                            if (this.GetCellText(cell)?.Trim() == StringTable.Eq())
                            {
                                hasKey = true;
                            }

                            ICell nextCell = candidate.GetCell(col + 1);
                            if (this.GetCellText(nextCell)?.Trim() == StringTable.EM())
                            {
                                hasName = true;
                            }

                            ICell afterCell = candidate.GetCell(col + 2);
                     
                            if (this.GetCellText(afterCell)?.Trim() == StringTable.En())
                            {
                                hasType = true;
                            }
                        }
                    }
                    // The non-short-circuit & evaluates all three plain bools and gives the same
                    // result as &&. The first row to match becomes the header.
                    if (hasKey & hasName & hasType) {
                        
                        headerRowIndex = candidateIndex;
                        // The matched row's non-empty texts become the header map, and a repeated
                        // header text keeps its rightmost column.
                        for (int col = 0; col < candidate.LastCellNum; col++)
                        {
                            ICell cell = candidate.GetCell(col);
                            if (cell != null)
                            {
                                string text = this.GetCellText(cell)?.Trim();
                                if (!string.IsNullOrEmpty(text))
                                {
                                    headerMap[text] = col;
                                }
                            }
                        }
                        
                        break;
                    }
                   
                }

            }

            // Data rows begin right after the header row, so any rows above a header found lower
            // down are ignored.
            for (int rowIndex = headerRowIndex+1; rowIndex <= sheet.LastRowNum; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
              
                if (row == null)
                {
                    continue;
                }
           
                    // Unlike the flat reader, the key is read on every row, not only before the
                    // first marker, so any later row can also act as a marker.
                    key = this.GetValue(row, headerMap, StringTable.Eq());
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        // Blank-key rows are skipped here and reading continues; the strict table
                        // reader stops the sheet at this point instead.
                        continue;
                    }
                    // Both the EM and ES header texts act as marker keys. Once detailHeaderFound
                    // is true, a later marker row maps all of its non-empty cells and can
                    // overwrite column positions already in detailMap.
                    if (key == StringTable.EM() || key == StringTable.ES())
                    {
                        for (int col = 0; col < row.LastCellNum; col++)
                        {
                            ICell cell = row.GetCell(col);
                            if (cell == null)
                            {
                                continue;
                            }
                            string text = this.GetCellText(cell)?.Trim();
                            if (!detailHeaderFound)
                            {
                                ICell nextCell = row.GetCell(col + 1);
                                string nextText = this.GetCellText(nextCell)?.Trim();
                                ICell afterCell = row.GetCell(col + 2);
                                string afterText = this.GetCellText(afterCell)?.Trim();
                                if (nextText == StringTable.ES() && afterText == StringTable.ew())
                                {
                                    detailHeaderFound = true;
                                }
                            }
                            if (detailHeaderFound && !string.IsNullOrEmpty(text))
                            {
                                detailMap[text] = col;
                            }
                        }
                        // The section takes the marker key, and every later non-marker row is read
                        // as a detail row.
                        section = key;
                        continue;
                    }
                
              
                if (section == StringTable.LookupString23())
                {
                    TagItem item = new TagItem();
                    item.A(sheetName);
                    item.A(rowIndex + 1);
                    // The row key from the Eq column goes into f here, which the flat reader does
                    // not set.
                    item.f(this.GetValue(row, headerMap, StringTable.Eq()));
                    item.B(this.GetValue(row, headerMap, StringTable.EM()));

                    item.c(this.GetValue(row, headerMap, StringTable.En()));
                    item.D(this.GetValue(row, headerMap, StringTable.EO()));
                    item.E(this.GetValue(row, headerMap, StringTable.EP()));
                    item.e(this.GetValue(row, headerMap, StringTable.Ep()));
                    item.F(this.GetValue(row, headerMap, StringTable.EQ()));
                    // Only the EK sheet carries the ER and Er columns, so other sheets leave G and
                    // g unset.
                    if (sheetName == StringTable.EK())
                    {
                        item.G(this.GetValue(row, headerMap, StringTable.ER()));
                        item.g(this.GetValue(row, headerMap, StringTable.Er()));
                    }
                    items.Add(item);
                }
                else
                {
                 
                    // Non-strict detail layout, the same field set the flat reader fills, looked
                    // up through detailMap.
                    DelimitedRow detail = new DelimitedRow();
                    detail.Column01 = sheetName;
                    detail.Column02 = rowIndex + 1;
                    detail.Column03 = this.GetValue(row, detailMap, StringTable.EM());
                    detail.Column04 = this.GetValue(row, detailMap, StringTable.ES());
                    detail.Column05 = this.GetValue(row, detailMap, StringTable.ew());
                    detail.Column06 = this.GetValue(row, detailMap, StringTable.eX());
                    detail.Column07 = this.GetValue(row, detailMap, StringTable.ex());
                    detail.Column08 = this.GetValue(row, detailMap, StringTable.eY());
                    detail.Column09 = this.GetValue(row, detailMap, StringTable.ey());
                    detail.Column10 = this.GetValue(row, detailMap, StringTable.eZ());
                    detail.Column33 = this.GetValue(row, detailMap, StringTable.FO());
                    detail.Column12 = this.GetValue(row, detailMap, StringTable.FA());
                    detail.Column13 = this.GetValue(row, detailMap, StringTable.Fa());
                    detail.Column14 = this.GetValue(row, detailMap, StringTable.FB());
                    detail.Column15 = this.GetValue(row, detailMap, StringTable.Fb());
                    detail.Column16 = this.GetValue(row, detailMap, StringTable.FC());
                    detail.Column34 = this.GetValue(row, detailMap, StringTable.Fm());
                    detail.Column35 = this.GetValue(row, detailMap, StringTable.FN());
                    detail.Column36 = this.GetValue(row, detailMap, StringTable.Fn());
                    detail.Column37 = this.GetValue(row, detailMap, StringTable.eD());
                    detail.Column38 = this.GetValue(row, detailMap, StringTable.Fo());
                    detail.Column39 = this.GetValue(row, detailMap, StringTable.FP());
                    detail.Column40 = this.GetValue(row, detailMap, StringTable.Fp());
                    detail.Column41 = this.GetValue(row, detailMap, StringTable.FQ());
                    rows.Add(detail);
                }
            }
            return (items, rows);
        }
        /// <summary>
        /// Same layout rules as ReadFlatSheet, but a blank key before the marker ends the sheet,
        /// and detail rows fill Column11 and Column17 to Column32 instead of Column33 to Column41.
        /// </summary>
        private (List<TagItem>, List<DelimitedRow>) ReadFlatSheetStrict(ISheet sheet, string sheetName)
        {
            bool detailHeaderFound = false;
            string key = StringTable.LookupString23();
            List<TagItem> items = new List<TagItem>();
            List<DelimitedRow> rows = new List<DelimitedRow>();
            string section = StringTable.LookupString23();
            Dictionary<string, int> headerMap = new Dictionary<string, int>();
            Dictionary<string, int> detailMap = new Dictionary<string, int>();
            IRow headerRow = sheet.GetRow(0);
            if (headerRow == null)
            {
                return (items, rows);
            }
            for (int col = 0; col < headerRow.LastCellNum; col++)
            {
                ICell cell = headerRow.GetCell(col);
                if (cell != null)
                {
                    string text = this.GetCellText(cell)?.Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        headerMap[text] = col;
                    }
                }
            }
            for (int rowIndex = 1; rowIndex <= sheet.LastRowNum; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row == null || row.Cells.Count == 0 || row.Cells[0].ToString() == StringTable.LookupString23())
                {
                    continue;
                }
                if (section == StringTable.LookupString23())
                {
                    key = this.GetValue(row, headerMap, StringTable.EM());
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        // Break instead of continue: the first blank EM value before the marker
                        // row ends the whole sheet, and nothing below it is read.
                        break;
                    }
                    if (key == StringTable.EM())
                    {
                        for (int col = 0; col < row.LastCellNum; col++)
                        {
                            ICell cell = row.GetCell(col);
                            if (cell == null)
                            {
                                continue;
                            }
                            string text = this.GetCellText(cell)?.Trim();
                            if (!detailHeaderFound)
                            {
                                ICell nextCell = row.GetCell(col + 1);
                                string nextText = this.GetCellText(nextCell)?.Trim();
                                ICell afterCell = row.GetCell(col + 2);
                                string afterText = this.GetCellText(afterCell)?.Trim();
                                if (nextText == StringTable.ES() && afterText == StringTable.ew())
                                {
                                    detailHeaderFound = true;
                                }
                            }
                            if (detailHeaderFound && !string.IsNullOrEmpty(text))
                            {
                                detailMap[text] = col;
                            }
                        }
                        // As in the non-strict reader, section is never reset after the marker
                        // row.
                        section = key;
                        continue;
                    }
                }
                if (section == StringTable.LookupString23())
                {
                    TagItem item = new TagItem();
                    item.A(sheetName);
                    // Each item gets the Gm value, which the table readers do not assign.
                    item.a(StringTable.Gm());
                    item.A(rowIndex + 1);
                    item.B(this.GetValue(row, headerMap, StringTable.EM()));
                    item.b(this.GetValue(row, headerMap, StringTable.Em()));
                    item.C(this.GetValue(row, headerMap, StringTable.EN()));
                    item.c(this.GetValue(row, headerMap, StringTable.En()));
                    item.D(this.GetValue(row, headerMap, StringTable.EO()));
                    item.d(this.GetValue(row, headerMap, StringTable.Eo()));
                    item.E(this.GetValue(row, headerMap, StringTable.EP()));
                    item.e(this.GetValue(row, headerMap, StringTable.Ep()));
                    item.F(this.GetValue(row, headerMap, StringTable.EQ()));
                    items.Add(item);
                }
                else
                {
                    // Strict detail layout: Column03 to Column32 in one sequence, each looked up
                    // through detailMap from the marker row.
                    DelimitedRow detail = new DelimitedRow();
                    detail.Column01 = sheetName;
                    detail.Column02 = rowIndex + 1;
                    detail.Column03 = this.GetValue(row, detailMap, StringTable.EM());
                    detail.Column04 = this.GetValue(row, detailMap, StringTable.ES());
                    detail.Column05 = this.GetValue(row, detailMap, StringTable.ew());
                    detail.Column06 = this.GetValue(row, detailMap, StringTable.eX());
                    detail.Column07 = this.GetValue(row, detailMap, StringTable.ex());
                    detail.Column08 = this.GetValue(row, detailMap, StringTable.eY());
                    detail.Column09 = this.GetValue(row, detailMap, StringTable.ey());
                    detail.Column10 = this.GetValue(row, detailMap, StringTable.eZ());
                    detail.Column11 = this.GetValue(row, detailMap, StringTable.ez());
                    detail.Column12 = this.GetValue(row, detailMap, StringTable.FA());
                    detail.Column13 = this.GetValue(row, detailMap, StringTable.Fa());
                    detail.Column14 = this.GetValue(row, detailMap, StringTable.FB());
                    detail.Column15 = this.GetValue(row, detailMap, StringTable.Fb());
                    detail.Column16 = this.GetValue(row, detailMap, StringTable.FC());
                    detail.Column17 = this.GetValue(row, detailMap, StringTable.Fc());
                    detail.Column18 = this.GetValue(row, detailMap, StringTable.FD());
                    detail.Column19 = this.GetValue(row, detailMap, StringTable.Fd());
                    detail.Column20 = this.GetValue(row, detailMap, StringTable.FE());
                    detail.Column21 = this.GetValue(row, detailMap, StringTable.Fe());
                    detail.Column22 = this.GetValue(row, detailMap, StringTable.FF());
                    detail.Column23 = this.GetValue(row, detailMap, StringTable.Ff());
                    detail.Column24 = this.GetValue(row, detailMap, StringTable.FG());
                    detail.Column25 = this.GetValue(row, detailMap, StringTable.Fg());
                    detail.Column26 = this.GetValue(row, detailMap, StringTable.FH());
                    detail.Column27 = this.GetValue(row, detailMap, StringTable.Fh());
                    detail.Column28 = this.GetValue(row, detailMap, StringTable.FI());
                    detail.Column29 = this.GetValue(row, detailMap, StringTable.Fi());
                    detail.Column30 = this.GetValue(row, detailMap, StringTable.FJ());
                    detail.Column31 = this.GetValue(row, detailMap, StringTable.Fj());
                    detail.Column32 = this.GetValue(row, detailMap, StringTable.FK());
                    rows.Add(detail);
                }
            }
            return (items, rows);
        }
        /// <summary>
        /// Same header search and marker rules as ReadTableSheet, but the first blank Eq key after
        /// the header ends the sheet, and detail rows use the strict Column03 to Column32 layout.
        /// </summary>
        private (List<TagItem>, List<DelimitedRow>) ReadTableSheetStrict(ISheet sheet, string sheetName)
        {
            bool detailHeaderFound = false;
            string key = StringTable.LookupString23();
            List<TagItem> items = new List<TagItem>();
            List<DelimitedRow> rows = new List<DelimitedRow>();

            int headerRowIndex = -1;
       
            string section = StringTable.LookupString23();
            Dictionary<string, int> headerMap = new Dictionary<string, int>();
            Dictionary<string, int> detailMap = new Dictionary<string, int>();
            // Same header search as ReadTableSheet: the first of rows 0 to 30 holding Eq, EM and
            // En in the required relative positions becomes the header.
            for (int candidateIndex = 0; candidateIndex <= Math.Min(30, sheet.LastRowNum); candidateIndex++)
            {
                IRow candidate = sheet.GetRow(candidateIndex);

                if (candidate != null)
                {
                    bool hasKey = false;
                    bool hasName = false;
                    bool hasType = false;
                    for (int col = 0; col < candidate.LastCellNum; col++)
                    {
                        ICell cell = candidate.GetCell(col);

                        if (cell != null)
                        {
                            if (this.GetCellText(cell)?.Trim() == StringTable.Eq())
                            {
                                hasKey = true;
                            }

                            ICell nextCell = candidate.GetCell(col + 1);
                            if (this.GetCellText(nextCell)?.Trim() == StringTable.EM())
                            {
                                hasName = true;
                            }

                            ICell afterCell = candidate.GetCell(col + 2);

                            if (this.GetCellText(afterCell)?.Trim() == StringTable.En())
                            {
                                hasType = true;
                            }
                        }
                    }
                    if (hasKey & hasName & hasType)
                    {

                        headerRowIndex = candidateIndex;
                        for (int col = 0; col < candidate.LastCellNum; col++)
                        {
                            ICell cell = candidate.GetCell(col);
                            if (cell != null)
                            {
                                string text = this.GetCellText(cell)?.Trim();
                                if (!string.IsNullOrEmpty(text))
                                {
                                    headerMap[text] = col;
                                }
                            }
                        }

                        break;
                    }

                }

            }
            // If no header was found, headerMap is empty, so every key lookup returns the
            // LookupString23 value, and the blank test below decides whether reading continues.
            for (int rowIndex = headerRowIndex + 1; rowIndex <= sheet.LastRowNum; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row == null)
                {
                    continue;
                }
      
                 key = this.GetValue(row, headerMap, StringTable.Eq());
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        // Break here means any rows below the first blank key, detail rows
                        // included, are never read.
                        break;
                    }
                    if (key == StringTable.EM() || key == StringTable.ES())
                    {
                        for (int col = 0; col < row.LastCellNum; col++)
                        {
                            ICell cell = row.GetCell(col);
                            if (cell == null)
                            {
                                continue;
                            }
                            string text = this.GetCellText(cell)?.Trim();
                            if (!detailHeaderFound)
                            {
                                ICell nextCell = row.GetCell(col + 1);
                                string nextText = this.GetCellText(nextCell)?.Trim();
                                ICell afterCell = row.GetCell(col + 2);
                                string afterText = this.GetCellText(afterCell)?.Trim();
                                if (nextText == StringTable.ES() && afterText == StringTable.ew())
                                {
                                    detailHeaderFound = true;
                                }
                            }
                            if (detailHeaderFound && !string.IsNullOrEmpty(text))
                            {
                                detailMap[text] = col;
                            }
                        }
                        section = key;
                        continue;
                    }
            
                if (section == StringTable.LookupString23())
                {
                    TagItem item = new TagItem();
                    item.A(sheetName);
                    item.A(rowIndex + 1);
                    // The Eq key goes into f, and for EK the ER and Er values follow, the same
                    // mapping the non-strict table reader uses.
                    item.f(this.GetValue(row, headerMap, StringTable.Eq()));
                    item.B(this.GetValue(row, headerMap, StringTable.EM()));
                    item.c(this.GetValue(row, headerMap, StringTable.En()));
                    item.D(this.GetValue(row, headerMap, StringTable.EO()));
                    item.E(this.GetValue(row, headerMap, StringTable.EP()));
                    item.e(this.GetValue(row, headerMap, StringTable.Ep()));
                    item.F(this.GetValue(row, headerMap, StringTable.EQ()));

                    if (sheetName == StringTable.EK())
                    {
                        item.G(this.GetValue(row, headerMap, StringTable.ER()));
                        item.g(this.GetValue(row, headerMap, StringTable.Er()));
                    }
                    items.Add(item);
                }
                else
                {

                    // Strict detail layout, identical to ReadFlatSheetStrict's, so strict callers
                    // get the same fields from both sheet types.
                    DelimitedRow detail = new DelimitedRow();
                    detail.Column01 = sheetName;
                    detail.Column02 = rowIndex + 1;
                    detail.Column03 = this.GetValue(row, detailMap, StringTable.EM());
                    detail.Column04 = this.GetValue(row, detailMap, StringTable.ES());
                    detail.Column05 = this.GetValue(row, detailMap, StringTable.ew());
                    detail.Column06 = this.GetValue(row, detailMap, StringTable.eX());
                    detail.Column07 = this.GetValue(row, detailMap, StringTable.ex());
                    detail.Column08 = this.GetValue(row, detailMap, StringTable.eY());
                    detail.Column09 = this.GetValue(row, detailMap, StringTable.ey());
                    detail.Column10 = this.GetValue(row, detailMap, StringTable.eZ());
                    detail.Column11 = this.GetValue(row, detailMap, StringTable.ez());
                    detail.Column12 = this.GetValue(row, detailMap, StringTable.FA());
                    detail.Column13 = this.GetValue(row, detailMap, StringTable.Fa());
                    detail.Column14 = this.GetValue(row, detailMap, StringTable.FB());
                    detail.Column15 = this.GetValue(row, detailMap, StringTable.Fb());
                    detail.Column16 = this.GetValue(row, detailMap, StringTable.FC());
                    detail.Column17 = this.GetValue(row, detailMap, StringTable.Fc());
                    detail.Column18 = this.GetValue(row, detailMap, StringTable.FD());
                    detail.Column19 = this.GetValue(row, detailMap, StringTable.Fd());
                    detail.Column20 = this.GetValue(row, detailMap, StringTable.FE());
                    detail.Column21 = this.GetValue(row, detailMap, StringTable.Fe());
                    detail.Column22 = this.GetValue(row, detailMap, StringTable.FF());
                    detail.Column23 = this.GetValue(row, detailMap, StringTable.Ff());
                    detail.Column24 = this.GetValue(row, detailMap, StringTable.FG());
                    detail.Column25 = this.GetValue(row, detailMap, StringTable.Fg());
                    detail.Column26 = this.GetValue(row, detailMap, StringTable.FH());
                    detail.Column27 = this.GetValue(row, detailMap, StringTable.Fh());
                    detail.Column28 = this.GetValue(row, detailMap, StringTable.FI());
                    detail.Column29 = this.GetValue(row, detailMap, StringTable.Fi());
                    detail.Column30 = this.GetValue(row, detailMap, StringTable.FJ());
                    detail.Column31 = this.GetValue(row, detailMap, StringTable.Fj());
                    detail.Column32 = this.GetValue(row, detailMap, StringTable.FK());
                    rows.Add(detail);
                }
            }
            return (items, rows);
        }
        /// <summary>
        /// Reads account rows under a header fixed in row 0, regardless of where the table readers
        /// found their header. It reads at most rows 1 to 10 and stops at the first missing row or
        /// blank Eq key.
        /// </summary>
        private List<Account> ReadAccounts(ISheet sheet, string sheetName) {
            List<Account> accounts = new List<Account>();
            IRow headerRow = sheet.GetRow(0);
            if (headerRow == null)
            {
                // Without a row 0 there is no header map, so no accounts are returned.
                return accounts;
            }
            Dictionary<string, int> headerMap = new Dictionary<string, int>();
            for (int col = 0; col < headerRow.LastCellNum; col++)
            {
                ICell cell = headerRow.GetCell(col);
                if (cell != null)
                {
                    string text = this.GetCellText(cell)?.Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        headerMap[text] = col;
                    }
                }
            }
            // The bound Math.Min(10, LastRowNum) caps reading at ten data rows. A sheet whose last
            // row index is 4 is read from row 1 to row 4.
            for (int rowIndex = 1; rowIndex <= Math.Min(10, sheet.LastRowNum); rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row == null)
                {
                    // Unlike the sheet readers, a missing row ends the account block instead of
                    // being skipped.
                    break;
                }
                string key = this.GetValue(row, headerMap, StringTable.Eq());
                if (string.IsNullOrWhiteSpace(key))
                {
                    break;
                }
                // A row that repeats the Eq header text is skipped rather than read as an account,
                // and reading continues past it.
                if (key == StringTable.Eq())
                {
                    continue;
                }
                Account account = new Account();
                account.A(sheetName);
                // The account records its 1-based spreadsheet row, so row index 3 is stored as 4.
                account.A(rowIndex + 1);
                account.a(key);
                account.B(this.GetValue(row, headerMap, StringTable.Fk()));
                account.b(this.GetValue(row, headerMap, StringTable.FL()));
                account.C(this.GetValue(row, headerMap, StringTable.Fl()));
                account.c(this.GetValue(row, headerMap, StringTable.FM()));
                // The Eo column is read for accounts here, the same header text the flat reader
                // uses for item field d.
                account.D(this.GetValue(row, headerMap, StringTable.Eo()));
                accounts.Add(account);
            }
            return accounts;
        }
        /// <summary>
        /// Looks up a column by exact header text. It returns the LookupString23 value both when
        /// the header is absent and when the cell is missing or blank, so callers cannot tell those
        /// cases apart.
        /// </summary>
        private string GetValue(IRow row, Dictionary<string, int> columnMap, string columnName) {
            if (!columnMap.ContainsKey(columnName))
            {
                return StringTable.LookupString23();
            }
            int index = columnMap[columnName];
            ICell cell = row.GetCell(index);
            // The value is trimmed, and a null from GetCellText (missing or blank cell) falls back
            // to the LookupString23 value.
            return this.GetCellText(cell)?.Trim() ?? StringTable.LookupString23();
        }
        /// <summary>
        /// Turns one cell into text by cell type. It returns null for a null or blank cell, which
        /// GetValue and the header loops rely on to treat those cells as empty.
        /// </summary>
        private string GetCellText(ICell cell) {
            if (cell == null)
            {
                return null;
            }
            switch (cell.CellType)
            {
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Numeric:
                    // Date-formatted numbers are rendered with DateTime.ToString, so the text
                    // follows the current culture's date and time format.
                    if (NPOI.SS.UserModel.DateUtil.IsCellDateFormatted(cell))
                    {
                        DateTime date = cell.DateCellValue.Value;
                        return date.ToString();
                    }
                    else
                    {
                        double number = cell.NumericCellValue;
                        // Whole numbers drop the fraction through a long conversion, so 42.0
                        // becomes "42", while 3.5 fails the test and is printed as a double.
                        if (number == Math.Floor(number))
                        {
                            long whole = (long)number;
                            return whole.ToString();
                        }
                        return number.ToString();
                    }
                // Boolean cells yield "True" or "False" from bool.ToString.
                case CellType.Boolean:
                    bool flag = cell.BooleanCellValue;
                    return flag.ToString();
                // A formula's cached string result is tried first. If the result is not text, NPOI
                // throws, and the cached boolean, error or numeric value is used instead.
                case CellType.Formula:
                    string formulaText;
                    try
                    {
                        formulaText = cell.StringCellValue;
                    }
                    catch
                    {
                        switch (cell.CachedFormulaResultType)
                        {
                            case CellType.Boolean:
                                formulaText = cell.BooleanCellValue.ToString();
                                break;
                            case CellType.Error:
                                // An error result is turned into the spreadsheet's error text
                                // through FormulaError.ForInt, instead of throwing.
                                formulaText = FormulaError.ForInt(cell.ErrorCellValue).String;
                                break;
                            default:
                                // Any other cached result type, numeric included, is read as a
                                // double and printed with double.ToString, without the
                                // whole-number handling used for plain numeric cells.
                                formulaText = cell.NumericCellValue.ToString();
                                break;
                        }
                    }
                    return formulaText;
                // Blank cells give null rather than an empty string, so GetValue substitutes the
                // LookupString23 value for them.
                case CellType.Blank:
                    return null;
                // Other cell types, such as error cells outside a formula, fall back to NPOI's own
                // ToString text.
                default:
                    return cell.ToString();
            }
     
        }
        /// <summary>
        /// Validates accounts given as '$'-separated text lines. The lines are parsed into Account
        /// objects, unparseable ones are dropped, and the same type rules as the
        /// List&lt;Account&gt; overload are applied.
        /// </summary>
        public bool ValidateByType(List<string> lines, string type)
        {
            bool formatOk = false;
            bool uniqueOk = false;
            bool result = false;
            // Null or empty input returns false without parsing anything.
            if (lines == null || lines.Count == 0)
            {
                return result;
            }
            // ParseAccount returns null for short or failing lines, and those are filtered out. If
            // no line survives, the method returns false.
            var accounts = lines.Select(this.ParseAccount).Where(account => account != null).ToList();
            if (accounts.Count == 0)
            {
                return result;
            }
            // The type picks the name rule: lx or ly use the Tz pattern, Ma requires the single kw
            // name, and lz uses the tA pattern. Any other type leaves formatOk false, so the
            // method returns false.
            if (type == StringTable.lx() || type == StringTable.ly())
            {
                formatOk = this.CheckPattern(accounts, type);
                uniqueOk = this.HasUniqueNames(accounts);


            }
            else if (type == StringTable.Ma())
            {
                formatOk = this.CheckSingleDefault(accounts, type);
                uniqueOk = this.HasUniqueNames(accounts);
            }
            else if (type == StringTable.lz())
            {
                formatOk = this.CheckAlternatePattern(accounts, type);
                uniqueOk = this.HasUniqueNames(accounts);
            }
            // True only when the chosen name rule passes and no two non-blank names repeat.
            if (formatOk)
            {
                if (uniqueOk)
                {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Builds an Account from one '$'-separated line, using fields 1 to 5. It returns null for
        /// empty lines, lines with fewer than seven fields, or lines whose values throw while being
        /// set.
        /// </summary>
        private Account ParseAccount(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }
            // Trailing '$' characters are trimmed before splitting, so "a$b$c$d$e$f$g$" gives
            // seven fields rather than eight with an empty last one.
            string[] parts = line.TrimEnd(new char[] { '$' }).Split(new char[] { '$' });

            // At least seven fields are required even though only indexes 1 to 5 are used, so
            // "a$b$c$d$e$f" (six fields) is rejected.
            if (parts.Length < 7)
            {
                return null;
            }
            try
            {
                Account account = new Account();
                // Field 0 and any fields from index 6 onward are not copied into the Account.
                account.a(parts[1]);
                account.B(parts[2]);
                account.b(parts[3]);
                account.C(parts[4]);
                account.c(parts[5]);
                return account;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Applies the type-specific name rule and the duplicate-name rule to accounts read from a
        /// sheet. Null, empty or unknown-type input returns false.
        /// </summary>
        public bool ValidateByType(List<Account> accounts, string type)
        {
            bool formatOk = false;
            bool uniqueOk = false;
            bool result = false;
            if (accounts == null || accounts.Count == 0)
            {
                return result;
            }
            if (type == StringTable.lx() || type == StringTable.ly())
            {
                formatOk = this.CheckPattern(accounts, type);
                uniqueOk = this.HasUniqueNames(accounts);


            }
            else if (type == StringTable.Ma())
            {
                formatOk = this.CheckSingleDefault(accounts, type);
                uniqueOk = this.HasUniqueNames(accounts);
            }
            else if (type == StringTable.lz())
            {
                formatOk = this.CheckAlternatePattern(accounts, type);
                uniqueOk = this.HasUniqueNames(accounts);
            }
            if (formatOk)
            {
                if (uniqueOk)
                {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Reports whether the non-blank B values are distinct after trimming, compared
        /// case-insensitively with ordinal rules. Null or empty input counts as unique.
        /// </summary>
        public bool HasUniqueNames(List<Account> accounts) {
            bool unique = true;
            if (accounts == null || accounts.Count == 0)
            {
                return unique;
            }
            // Blank names are left out, so any number of accounts without a name never causes a
            // duplicate.
            var named = accounts.Where(account => !string.IsNullOrWhiteSpace(account.B()));
            // Names are trimmed and grouped with OrdinalIgnoreCase, so " Ab" and "aB" fall into
            // the same group.
            var groups = named.GroupBy(account => account.B().Trim(), StringComparer.OrdinalIgnoreCase);

            // Any group with more than one member turns the result false.
            foreach (var group in groups.Where(candidate => candidate.Count() > 1))
            {
                unique = false;
            }
            return unique;
        }
        /// <summary>
        /// Every non-blank, trimmed B value must match the Tz pattern, case-insensitively. Blank
        /// names are skipped, so a list whose names are all blank passes.
        /// </summary>
        private bool CheckPattern(List<Account> accounts, string type)
        {
            bool valid = true;
            // The regex is built on every call from StringTable.Tz() with IgnoreCase, so the
            // pattern text controls exactly which names pass.
            Regex pattern = new Regex(StringTable.Tz(), RegexOptions.IgnoreCase);
     
            foreach (Account account in accounts)
            {
                if (string.IsNullOrWhiteSpace(account.B()))
                {
                    continue;
                }

                string name = account.B().Trim();
                // IsMatch succeeds when the pattern matches anywhere in the name unless the
                // pattern itself is anchored.
                if (!pattern.IsMatch(name))
                {
                    valid = false;
                }
            }
            return valid;
        }
 
        /// <summary>
        /// Passes only when exactly one non-blank name exists and it equals kw, ignoring case. Any
        /// other non-blank name fails it.
        /// </summary>
        private bool CheckSingleDefault(List<Account> accounts, string type)
        {
            int count = 0;
            bool valid = true;
       
            foreach (Account account in accounts)
            {
                if (string.IsNullOrWhiteSpace(account.B()))
                {
                    continue;
                }
                // For example, the names kw and blank give count 1 and valid true, while kw and kx
                // set valid false at kx.
                if (account.B().Trim().Equals(StringTable.kw(), StringComparison.OrdinalIgnoreCase))
                {
                    count++;
                }
                else
                {
                    valid = false;
                }
                
            }
            // A second kw name makes count 2 and fails, and a list with no non-blank names leaves
            // count 0 and also fails.
            if (count > 1)
            {
                valid = false;
            }
            else if (count == 0)
            {
                valid = false;
            }
            return valid;
        }
        /// <summary>
        /// Same rule as CheckPattern but with the tA pattern: every non-blank, trimmed name must
        /// match case-insensitively.
        /// </summary>
        private bool CheckAlternatePattern(List<Account> accounts, string type)
        {
            Regex pattern = new Regex(StringTable.tA(), RegexOptions.IgnoreCase);
            bool valid = true;
      
            foreach (Account account in accounts)
            {
                if (string.IsNullOrWhiteSpace(account.B()))
                {
                    continue;
                }
                string name = account.B().Trim();
                if (!pattern.IsMatch(name))
                {
                    valid = false;
                }
            }
            return valid;
        }
    
        /// <summary>
        /// Builds a display label for a type. For ta or tB it appends tb to the type itself, Ma and
        /// lz have fixed labels, and any other type is wrapped between tD and td.
        /// </summary>
        public string BuildLabel(string type)
        {
     
            if (type == StringTable.ta() || type == StringTable.tB())
            {
                return type + StringTable.tb();
            }
            else if (type == StringTable.Ma())
            {
                return StringTable.tC();
            }else if (type == StringTable.lz())
            {
                return StringTable.tc();
            }
            // Fallback for any type not matched above; the type text appears unchanged between the
            // two fixed parts.
            return StringTable.tD() + type + StringTable.td();

        }
   

        /// <summary>
        /// Writes the tE heading, then the label for each of the four known types in a fixed order,
        /// to standard output.
        /// </summary>
        public void PrintLabels()
        {
            Console.WriteLine(StringTable.tE() );
            Console.WriteLine(this.BuildLabel(StringTable.ta()));
            Console.WriteLine(this.BuildLabel(StringTable.tB()));
            Console.WriteLine(this.BuildLabel(StringTable.Ma()));
            Console.WriteLine(this.BuildLabel(StringTable.lz()));
        }
        
        /// <summary>
        /// The row checker shared by both workbook loaders; RunChecks is used by LoadWorkbook and
        /// RunStrictChecks by LoadWorkbookWithSummary.
        /// </summary>
        private RowValidator validator = new RowValidator();
        /// <summary>
        /// The loaders visit these sheets in this order. LoadWorkbookWithSummary's status flags
        /// depend on EK being handled before Ek, and the Ei sheet is the one that reaches the
        /// loaders' else branches.
        /// </summary>
        private readonly string[] sheetNames = {
           StringTable.Ei(),
            StringTable.EK(),
              StringTable.Ek(),
        };
    }
}
