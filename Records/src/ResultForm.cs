/*
 * Shows a list of '$'-delimited record strings in an eight-column read-only grid, colors cells by
 * the counts they carry, and collects the rows that hold a flagged value so the caller can read
 * them back. The caller sets the rows and the page key before the form loads. On Load,
 * ConfigureGrid, LoadSettings, ApplyTexts and FillRows run in that order, so the column indices
 * and the language table exist before anything reads them. FillRows sends each field through
 * SetCell, FormatPair, FormatValue and CheckCount, which report a flagged value back through the
 * shared isFlagged field. Confirm passes the flagged rows out through the extra rows and the
 * submitted flag, and cancel sets the cancelled flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using App.Strings;

namespace Records {
    public class ResultForm : Form {
        /// <summary>
        /// Merged language data loaded by LoadSettings and indexed first by pageKey, then by a text
        /// key, in ApplyTexts.
        /// </summary>
        private JObject languageTable;
        /// <summary>
        /// Set by FormatValue and FormatPair for the field being written, then read and reset to
        /// false by FillRows after each field, so it only carries state from one field to the next
        /// step.
        /// </summary>
        private bool isFlagged;
        private string pageKey;
        /// <summary>
        /// Input records, one per grid row, set through SetRows before Load. If they are never set,
        /// the foreach in FillRows throws.
        /// </summary>
        private List<string> rows;
        private List<string> extraRows;
        /// <summary>
        /// Grid column indices 0 to 7, assigned in ConfigureGrid. FillRows depends on them, so
        /// ConfigureGrid has to run first.
        /// </summary>
        private int column0;
        private int column1;
        private int column2;
        private int column3;
        private int column4;
        private int column5;
        private int column6;
        private int column7;
        /// <summary>
        /// Outcome flags for the caller. Both stay false if the window is closed other than through
        /// the two buttons.
        /// </summary>
        private bool isSubmitted;
        private bool isCancelled;
        private System.ComponentModel.IContainer components;
        private DataGridView resultGrid;
        private Button cancelButton;
        private Label warningLabel;
        private Label loadingLabel;
        private Button confirmButton;
        private Panel leftPanel;
        private Panel rightPanel;
        /// <summary>
        /// Entries built as the row key followed by the flagged type names, one entry for each row
        /// that has at least one flagged field.
        /// </summary>
        private List<string> flaggedRows = new List<string>();
        private string warningMessage = StringTable.LookupString23();

        public ResultForm() {
            this.InitializeComponent();
            Theme.HookFormLoad(this);
        }

        /// <summary>
        /// The order matters: ApplyTexts reads languageTable and the resolved pageKey from
        /// LoadSettings, and FillRows writes into the columns set up by ConfigureGrid.
        /// </summary>
        private void ResultForm_Load(object sender, EventArgs e) {
            Icon = Shell.AppIcon.GetIcon();
            this.ConfigureGrid();
            this.LoadSettings();
            this.ApplyTexts();
            this.FillRows();
        }

        /// <summary>
        /// Each row is split on '$' and the last segment is always skipped. For example, "A$B$k#v$"
        /// gives four parts and the loop visits only "A", "B" and "k#v". Parts 0 and 1 form the row
        /// key, and every later part is "kind#value".
        /// </summary>
        public void FillRows() {
            int rowIndex = 0;
            foreach (string row in this.rows) {
                string keyText = StringTable.LookupString23();
                string flaggedTypes = StringTable.LookupString23();
                string flaggedRow = StringTable.LookupString23();
                this.resultGrid.Rows.Add();
                string[] parts = row.Split(new char[]{'$'});
                for (int i = 0; i < parts.Length - 1; i++) {
                    if (i == 0 || i == 1) {
                        if (i == 0) {
                            // The two key parts go in with mode LookupString70 instead of
                            // LookupString78, so SetCell only applies count formatting if that
                            // mode string happens to contain LookupString78.
                            this.SetCell(rowIndex, this.column0, parts[i], StringTable.LookupString23(), StringTable.LookupString70(), StringTable.LookupString23());
                            keyText = parts[i] + StringTable.LookupString71();
                        } else {
                            this.SetCell(rowIndex, this.column1, parts[i], StringTable.LookupString23(), StringTable.LookupString70(), StringTable.LookupString23());
                            keyText = keyText + parts[i] + StringTable.LookupString71();
                        }
                    } else {
                        // fields[1] is read only when fields[0] matches a known kind. A matching
                        // part with no '#' would throw IndexOutOfRangeException. A part whose kind
                        // matches none of them writes nothing.
                        string[] fields = parts[i].Split(new char[]{'#'});
                        string typeName = StringTable.LookupString23();
                        string kind = fields[0];
                        // The kinds compared here, LookupString72 to LookupString77, are the same
                        // strings ConfigureGrid uses as names for columns 2 to 7, so each kind
                        // lands in the column of that name.
                        if (kind == StringTable.LookupString72()) {
                            this.SetCell(rowIndex, this.column2, fields[1], StringTable.LookupString23(), StringTable.LookupString78(), StringTable.LookupString72());
                            typeName = StringTable.LookupString72();
                        } else if (kind == StringTable.LookupString73()) {
                            this.SetCell(rowIndex, this.column3, fields[1], StringTable.LookupString23(), StringTable.LookupString78(), StringTable.LookupString79());
                            typeName = StringTable.LookupString79();
                        } else if (kind == StringTable.LookupString74()) {
                            this.SetCell(rowIndex, this.column4, fields[1], StringTable.LookupString23(), StringTable.LookupString78(), StringTable.LookupString80());
                            typeName = StringTable.LookupString80();
                        } else if (kind == StringTable.LookupString75()) {
                            // For these two kinds, the '$' part marked with LookupString925 is
                            // also passed in as the second value. SetCell only uses it when the
                            // type name contains LookupString84.
                            string entry = this.FindMarkedEntry(parts);
                            this.SetCell(rowIndex, this.column5, fields[1], entry, StringTable.LookupString78(), StringTable.LookupString81());
                            typeName = StringTable.LookupString81();
                        } else if (kind == StringTable.LookupString76()) {
                            string entry = this.FindMarkedEntry(parts);
                            this.SetCell(rowIndex, this.column6, fields[1], entry, StringTable.LookupString78(), StringTable.LookupString82());
                            typeName = StringTable.LookupString82();
                        } else if (kind == StringTable.LookupString77()) {
                            this.SetCell(rowIndex, this.column7, fields[1], StringTable.LookupString23(), StringTable.LookupString78(), StringTable.LookupString77());
                            typeName = StringTable.LookupString77();
                        }
                        // isFlagged was set by the formatting calls for this field alone.
                        // Resetting it here keeps it from marking the next field as well.
                        if (this.isFlagged) {
                            flaggedTypes = flaggedTypes + typeName + StringTable.LookupString71();
                            this.isFlagged = false;
                        }
                    }
                }
                // These grid settings are applied again after every row. Turning off
                // AllowUserToAddRows removes the grid's blank new-row line once real rows exist.
                this.resultGrid.ClearSelection();
                this.resultGrid.AllowUserToAddRows = false;
                this.resultGrid.AllowUserToDeleteRows = true;
                rowIndex++;
                // A row is recorded only if at least one of its fields was flagged. The entry is
                // the key parts followed by the flagged type names, each one followed by
                // LookupString71.
                if (flaggedTypes != StringTable.LookupString23()) {
                    flaggedRow = keyText + flaggedTypes;
                    this.flaggedRows.Add(flaggedRow);
                }
            }
        }

        /// <summary>
        /// Returns the one part that contains LookupString925, or LookupString83 when there is
        /// none. SingleOrDefault throws InvalidOperationException if more than one part contains
        /// it.
        /// </summary>
        private string FindMarkedEntry(string[] parts) {
            string result = StringTable.LookupString83();
            string entry = parts.SingleOrDefault(part => part.Contains(StringTable.LookupString925()));
            if (entry != null) {
                result = entry.ToString();
            }
            return result;
        }

        /// <summary>
        /// Writes the cell text. With mode LookupString78 it formats counts, as a pair when the
        /// type name contains LookupString84 and as a single value otherwise. Any other mode writes
        /// the value unchanged.
        /// </summary>
        private void SetCell(int rowIndex, int columnIndex, string value, string secondValue, string mode, string typeName) {
            string text = StringTable.LookupString23();
            if (mode.IndexOf(StringTable.LookupString78()) >= 0) {
                if (typeName.IndexOf(StringTable.LookupString84()) >= 0) {
                    text = this.FormatPair(value, secondValue, rowIndex, columnIndex);
                } else {
                    text = this.FormatValueOrEmpty(value, rowIndex, columnIndex);
                }
            } else {
                text = value;
            }
            this.resultGrid[columnIndex, rowIndex].Value = text.ToString();
        }

        /// <summary>
        /// Reads the count after the first ':', ',' or '$'. "x:5" gives "5" plus LookupString87 and
        /// no flag. "x:45" is over 30 and gives LookupString86. "x:1" turns red and sets the flag.
        /// "x:0" gives LookupString88, red and flagged. A value holding LookupString85, or with no
        /// count, turns Chocolate and becomes LookupString85 unless it equals LookupString83. Those
        /// branches leave isFlagged unchanged.
        /// </summary>
        private string FormatValue(string value, int rowIndex, int columnIndex) {
            string result = StringTable.LookupString23();
            bool isInvalid = false;
            bool isLow = false;
            string[] fields = value.Split(new char[]{':', ',', '$'});
            if (value.IndexOf(StringTable.LookupString85()) < 0 && fields.Length > 1 && fields[1].Length > 0) {
                System.ValueTuple<string, bool, bool> check = this.CheckCount(fields[1], rowIndex, columnIndex);
                result = check.Item1;
                isInvalid = check.Item2;
                isLow = check.Item3;
                if (!check.Item2) {
                    // This parse only runs when CheckCount did not mark the count invalid, which
                    // means the text already parsed in CheckCount.
                    if (int.Parse(fields[1]) > 30) {
                        result = StringTable.LookupString86();
                    } else {
                        result = fields[1] + StringTable.LookupString87();
                    }
                    this.isFlagged = isLow;
                } else {
                    this.isFlagged = isInvalid;
                }
            } else if (value != StringTable.LookupString83()) {
                this.resultGrid.Rows[rowIndex].Cells[columnIndex].Style.ForeColor = Color.Chocolate;
                result = StringTable.LookupString85();
            } else {
                result = value;
            }
            return result;
        }

        private string FormatValueOrEmpty(string value, int rowIndex, int columnIndex) {
            return this.FormatValue(value, rowIndex, columnIndex) ?? StringTable.LookupString23();
        }

        /// <summary>
        /// Both halves are formatted into the same cell, so their color writes overlap, and the
        /// branches below can overwrite the color again. The first half's flag is saved before the
        /// second call overwrites isFlagged, so the result is flagged if either half was.
        /// </summary>
        private string FormatPair(string firstValue, string secondValue, int rowIndex, int columnIndex) {
            string result = StringTable.LookupString23();
            string firstText = this.FormatValue(firstValue, rowIndex, columnIndex);
            bool firstFlagged = this.isFlagged;
            string secondText = this.FormatValue(secondValue, rowIndex, columnIndex);
            // Both marked, or the first marked and the second missing, collapses to the marker in
            // Chocolate. One invalid and the other marked collapses to LookupString88 in red.
            // Anything else joins the two texts with LookupString89.
            if (firstText == StringTable.LookupString85() && secondText == StringTable.LookupString85() || firstText == StringTable.LookupString85() && secondText == StringTable.LookupString83()) {
                this.resultGrid.Rows[rowIndex].Cells[columnIndex].Style.ForeColor = Color.Chocolate;
                result = StringTable.LookupString85();
            } else if (firstText == StringTable.LookupString88() && secondText == StringTable.LookupString85() || firstText == StringTable.LookupString85() && secondText == StringTable.LookupString88()) {
                this.resultGrid.Rows[rowIndex].Cells[columnIndex].Style.ForeColor = Color.Red;
                result = StringTable.LookupString88();
            } else {
                result = firstText + StringTable.LookupString89() + secondText;
            }
            if (firstFlagged) {
                this.isFlagged = true;
            }
            return result;
        }

        /// <summary>
        /// Parses the count, and int.Parse throws FormatException on text that is not an integer.
        /// Below 1 it returns LookupString88 and sets invalid. Exactly 1 sets low and leaves the
        /// text for FormatValue to fill in. Both cases color the cell red.
        /// </summary>
        private System.ValueTuple<string, bool, bool> CheckCount(string value, int rowIndex, int columnIndex) {
            string result = StringTable.LookupString23();
            bool isInvalid = false;
            bool isLow = false;
            int count = int.Parse(value);
            if (count < 1) {
                result = StringTable.LookupString88();
                this.resultGrid.Rows[rowIndex].Cells[columnIndex].Style.ForeColor = Color.Red;
                isInvalid = true;
            } else if (count == 1) {
                this.resultGrid.Rows[rowIndex].Cells[columnIndex].Style.ForeColor = Color.Red;
                isLow = true;
            }
            return new System.ValueTuple<string, bool, bool>(result, isInvalid, isLow);
        }

        public void SetPageKey(string value) {
            this.pageKey = value;
        }

        public string GetPageKey() {
            return this.pageKey;
        }

        public void SetRows(List<string> value) {
            this.rows = value;
        }

        public List<string> GetRows() {
            return this.rows;
        }

        public List<string> GetExtraRows() {
            return this.extraRows;
        }

        public void SetExtraRows(List<string> value) {
            this.extraRows = value;
        }

        /// <summary>
        /// Replaces the designer texts and the default warning with entries for pageKey. A key
        /// missing from languageTable makes the indexer chain fail here.
        /// </summary>
        private void ApplyTexts() {
            this.cancelButton.Text = this.languageTable[this.pageKey][StringTable.LookupString99()].ToString();
            this.confirmButton.Text = this.languageTable[this.pageKey][StringTable.LookupString100()].ToString();
            this.warningMessage = this.languageTable[this.pageKey][StringTable.LookupString101()].ToString();
        }

        /// <summary>
        /// Must run before ApplyTexts. A page key the LanguageManager does not report falls back to
        /// LookupString17.
        /// </summary>
        public void LoadSettings() {
            this.languageTable = LanguageManager.GetMergedLanguages();
            if (!LanguageManager.HasLanguage(this.pageKey)) {
                this.pageKey = StringTable.LookupString17();
            }
        }

        private void ShowMessage(string message, string detail) {
            Shell.NoticeForm dialog = new Shell.NoticeForm { Message = message, Title = detail };
            dialog.ShowDialog(this);
        }

        public bool GetIsSubmitted() {
            return this.isSubmitted;
        }

        public void SetIsSubmitted(bool value) {
            this.isSubmitted = value;
        }

        /// <summary>
        /// Confirming only closes the form when something was flagged. The flagged list itself, not
        /// a copy, is handed out as the extra rows. Otherwise the warning is shown and the form
        /// stays open.
        /// </summary>
        private void confirmButton_Click(object sender, EventArgs e) {
            if (this.flaggedRows.Count() != 0) {
                this.SetExtraRows(this.flaggedRows);
                this.SetIsSubmitted(true);
                Close();
                return;
            }
            this.ShowMessage(this.warningMessage, StringTable.LookupString23());
        }

        public bool GetIsCancelled() {
            return this.isCancelled;
        }

        public void SetIsCancelled(bool value) {
            this.isCancelled = value;
        }

        /// <summary>
        /// Cancelling sets only the cancelled flag, and isSubmitted keeps its current value.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e) {
            this.SetIsCancelled(true);
            Close();
        }

        /// <summary>
        /// Sets up eight columns, named key, key, and the six field kinds. The last column fills
        /// the remaining width.
        /// </summary>
        public void ConfigureGrid() {
            this.resultGrid.RowHeadersVisible = false;
            this.resultGrid.Font = new Font(StringTable.LookupString21(), 10f);
            this.resultGrid.DefaultCellStyle.Font = new Font(StringTable.LookupString21(), 10f);
            int columnCount = 8;
            this.resultGrid.ColumnCount = columnCount;
            this.resultGrid.ColumnHeadersVisible = true;
            this.column0 = 0;
            this.column1 = 1;
            this.column2 = 2;
            this.column3 = 3;
            this.column4 = 4;
            this.column5 = 5;
            this.column6 = 6;
            this.column7 = 7;
            this.resultGrid.Columns[this.column0].Name = StringTable.LookupString103();
            this.resultGrid.Columns[this.column1].Name = StringTable.LookupString104();
            this.resultGrid.Columns[this.column2].Name = StringTable.LookupString72();
            this.resultGrid.Columns[this.column3].Name = StringTable.LookupString73();
            this.resultGrid.Columns[this.column4].Name = StringTable.LookupString74();
            this.resultGrid.Columns[this.column5].Name = StringTable.LookupString75();
            this.resultGrid.Columns[this.column6].Name = StringTable.LookupString76();
            this.resultGrid.Columns[this.column7].Name = StringTable.LookupString77();
            this.resultGrid.Columns[this.column0].Width = 120;
            this.resultGrid.Columns[this.column1].Width = 120;
            this.resultGrid.Columns[this.column2].Width = 180;
            this.resultGrid.Columns[this.column3].Width = 180;
            this.resultGrid.Columns[this.column4].Width = 180;
            this.resultGrid.Columns[this.column5].Width = 180;
            this.resultGrid.Columns[this.column6].Width = 180;
            this.resultGrid.Columns[this.column7].Width = 180;
            this.resultGrid.Columns[this.column7].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.resultGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.DimGray;
            this.resultGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.Snow;
            this.resultGrid.EnableHeadersVisualStyles = false;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout. The two buttons are docked to the bottom, the grid stretches
        /// with the form through its anchors, and the warning and loading labels start hidden.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResultForm));
            this.resultGrid = new DataGridView();
            this.cancelButton = new Button();
            this.warningLabel = new Label();
            this.loadingLabel = new Label();
            this.confirmButton = new Button();
            this.leftPanel = new Panel();
            this.rightPanel = new Panel();
            ((System.ComponentModel.ISupportInitialize)this.resultGrid).BeginInit();
            this.SuspendLayout();
            this.resultGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.resultGrid.BackgroundColor = SystemColors.ActiveBorder;
            this.resultGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.resultGrid.Cursor = Cursors.Default;
            this.resultGrid.EnableHeadersVisualStyles = false;
            this.resultGrid.Location = new Point(0, 0);
            this.resultGrid.Name = StringTable.LookupString39();
            this.resultGrid.ReadOnly = true;
            this.resultGrid.RowTemplate.Height = 24;
            this.resultGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.resultGrid.Size = new Size(1401, 437);
            this.resultGrid.TabIndex = 1;
            this.cancelButton.Dock = DockStyle.Bottom;
            this.cancelButton.Font = new Font(StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, (byte)136);
            this.cancelButton.ImageAlign = ContentAlignment.MiddleLeft;
            this.cancelButton.Location = new Point(0, 435);
            this.cancelButton.Name = StringTable.LookupString105();
            this.cancelButton.Size = new Size(1401, 52);
            this.cancelButton.TabIndex = 33;
            this.cancelButton.Text = StringTable.LookupString102();
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            this.warningLabel.AutoSize = true;
            this.warningLabel.BackColor = SystemColors.ActiveBorder;
            this.warningLabel.Font = new Font(StringTable.LookupString21(), 18f, FontStyle.Bold);
            this.warningLabel.ForeColor = Color.Red;
            this.warningLabel.ImeMode = ImeMode.NoControl;
            this.warningLabel.Location = new Point(31, 239);
            this.warningLabel.Name = StringTable.LookupString106();
            this.warningLabel.Size = new Size(259, 31);
            this.warningLabel.TabIndex = 35;
            this.warningLabel.Text = StringTable.LookupString107();
            this.warningLabel.Visible = false;
            this.loadingLabel.BackColor = SystemColors.ActiveBorder;
            this.loadingLabel.Image = Shell.AppIcon.GetLoadingImage();
            this.loadingLabel.ImeMode = ImeMode.NoControl;
            this.loadingLabel.Location = new Point(4, 239);
            this.loadingLabel.Name = StringTable.LookupString108();
            this.loadingLabel.Size = new Size(30, 31);
            this.loadingLabel.TabIndex = 34;
            this.loadingLabel.UseWaitCursor = true;
            this.loadingLabel.Visible = false;
            this.confirmButton.AutoSize = true;
            this.confirmButton.Dock = DockStyle.Bottom;
            this.confirmButton.Font = new Font(StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, (byte)136);
            this.confirmButton.Location = new Point(0, 487);
            this.confirmButton.Name = StringTable.LookupString109();
            this.confirmButton.Size = new Size(1401, 49);
            this.confirmButton.TabIndex = 33;
            this.confirmButton.Text = StringTable.LookupString110();
            this.confirmButton.UseVisualStyleBackColor = true;
            this.confirmButton.Click += new EventHandler(this.confirmButton_Click);
            this.leftPanel.AutoSize = true;
            this.leftPanel.Dock = DockStyle.Left;
            this.leftPanel.Location = new Point(0, 0);
            this.leftPanel.Name = StringTable.LookupString111();
            this.leftPanel.Size = new Size(0, 536);
            this.leftPanel.TabIndex = 37;
            this.rightPanel.AutoSize = true;
            this.rightPanel.Dock = DockStyle.Right;
            this.rightPanel.Location = new Point(1401, 0);
            this.rightPanel.Name = StringTable.LookupString112();
            this.rightPanel.Size = new Size(0, 536);
            this.rightPanel.TabIndex = 38;
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.DimGray;
            ClientSize = new Size(1401, 536);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.confirmButton);
            this.Controls.Add(this.resultGrid);
            this.Controls.Add(this.leftPanel);
            this.Controls.Add(this.warningLabel);
            this.Controls.Add(this.rightPanel);
            this.Controls.Add(this.loadingLabel);
            Icon = Shell.AppIcon.GetIcon();
            this.Name = StringTable.LookupString113();
            StartPosition = FormStartPosition.CenterScreen;
            this.Text = StringTable.LookupString114();
            Load += new EventHandler(this.ResultForm_Load);
            ((System.ComponentModel.ISupportInitialize)this.resultGrid).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
