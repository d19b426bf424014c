/*
 * Shows two tables one above the other and paints red each row of either table that has no
 * matching row in the other. The caller binds the upper table through BindReferenceGrid. LoadFile
 * reads the lower table from a CSV file or from the first sheet of an .xlsx workbook, and picks
 * the reader by extension or by file-name prefix. Each reader puts an int column first and fills
 * it with 1-based row positions. On Load the grids are styled and the two-way comparison is
 * queued, so both tables should be bound before the form is shown.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App.Strings;
using NPOI.XSSF.UserModel;
using Shell;
using SecurityLibrary;

namespace Records {
    public class DataCompareForm : Form {
        /// <summary>
        /// Title of the lower group box, applied on Load. LoadFile replaces it with the loaded
        /// file's name, so LoadFile has to run before the form loads for the title to show that
        /// name.
        /// </summary>
        private string fileName = StringTable.LookupString12();

        private DataStore dataStore = new DataStore();

        private string filePath;

        private bool loaded;

        private IContainer components;

        private DataGridView referenceGrid;

        private DataGridView fileGrid;

        private Button compareButton;

        private GroupBox referenceGroupBox;

        private GroupBox fileGroupBox;

        public DataCompareForm() {
            this.InitializeComponent();
            Theme.HookFormLoad(this);
        }

        public void SetFilePath(string path) {
            filePath = path;
        }

        public string GetFilePath() {
            return filePath;
        }

        /// <summary>
        /// Reads the file through ReadTable and binds the result to the lower grid. Whatever
        /// ReadTable returns is bound, including a table that holds only its numbering column.
        /// </summary>
        public void LoadFile(string path) {
            DataTable table = this.ReadTable(path);
            fileName = Path.GetFileName(path);
            fileGrid.DataSource = (object)table;
        }

        /// <summary>
        /// The CSV extension check comes first. After it, the file-name prefixes are tried in the
        /// order shown, and IndexOf(...) == 0 means the name starts with that prefix. When nothing
        /// matches, the table built here is returned with only its int column, so the grid shows no
        /// data rows.
        /// </summary>
        private DataTable ReadTable(string path) {
            string extension = Path.GetExtension(path);
            string name = Path.GetFileNameWithoutExtension(path);
            DataTable table = new DataTable();
            table.Columns.Add(StringTable.hu(), typeof(int));
            if (extension == StringTable.sR()) {
                table = this.ReadCsv(path);
            } else if (name.IndexOf(StringTable.hV()) == 0) {
                table = this.ReadSheet(path);
            } else if (name.IndexOf(StringTable.GF()) == 0) {
                table = this.ReadSheetWithEmptyCells(path);
            } else if (name.IndexOf(StringTable.GD()) == 0) {
                table = this.ReadSheetWithoutLastCell(path);
            }
            return table;
        }

        /// <summary>
        /// The first line is the header. Every line is split on bare commas, and quotes get no
        /// special handling. A header field equal to either of the two skipped string-table values
        /// gets no column. Data field i goes to column i + 1, because column 0 is the int numbering
        /// column.
        /// </summary>
        private DataTable ReadCsv(string path) {
            DataTable table = new DataTable();
            table.Columns.Add(StringTable.hu(), typeof(int));
            using (StreamReader reader = new StreamReader(path)) {
                string[] array = reader.ReadLine().Split(',');
                foreach (string text in array) {
                    if (text != StringTable.LookupString23() && text != StringTable.LookupString12()) {
                        table.Columns.Add(text);
                    }
                }

                while (!reader.EndOfStream) {
                    string[] array2 = reader.ReadLine().Split(',');
                    // A line with no comma yields a single field and is dropped, so blank lines
                    // add no row.
                    if (array2.Length > 1) {
                        DataRow dataRow = table.NewRow();
                        for (int i = 0; i < array2.Length; i++) {
                            if (array2[i] != StringTable.LookupString23() && array2[i] != StringTable.LookupString12()) {
                                dataRow[i + 1] = (object)array2[i];
                            }
                        }

                        table.Rows.Add(dataRow);
                    }
                }
            }

            // Numbering runs after all rows are in, so positions have no gaps. For example, three
            // kept lines get 1, 2 and 3.
            for (int j = 0; j < table.Rows.Count; j++) {
                table.Rows[j][StringTable.hu()] = (object)(j + 1);
            }

            return table;
        }

        /// <summary>
        /// Reads the first sheet. Row 0 only supplies the column names as strings and adds no
        /// DataRow. In each later row, cell j goes to column j + 1. Rows for which GetRow returns
        /// null are skipped and take no number. A null cell leaves the column's default value. Any
        /// exception, such as a missing or locked file, is shown in a NoticeForm, and the table is
        /// returned as built up to that point.
        /// </summary>
        private DataTable ReadSheet(string path) {
            DataTable table = new DataTable();
            table.Columns.Add(StringTable.hu(), typeof(int));
            try {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                    XSSFWorkbook xSSFWorkbook = new XSSFWorkbook(stream);
                    XSSFSheet xSSFSheet = (XSSFSheet)xSSFWorkbook.GetSheetAt(0);
                    for (int i = 0; i <= xSSFSheet.LastRowNum; i++) {
                        XSSFRow xSSFRow = (XSSFRow)xSSFSheet.GetRow(i);
                        if (xSSFRow == null) {
                            continue;
                        }
                        DataRow dataRow = table.NewRow();
                        for (int j = 0; j < xSSFRow.Cells.Count; j++) {
                            if (i == 0) {
                                table.Columns.Add(xSSFRow.GetCell(j).ToString(), typeof(string));
                            } else {
                                if (xSSFRow.GetCell(j) != null) {
                                    dataRow[j + 1] = xSSFRow.GetCell(j).ToString();
                                }
                            }
                        }

                        if (i != 0) {
                            table.Rows.Add(dataRow);
                        }
                    }
                }

                for (int k = 0; k < table.Rows.Count; k++) {
                    table.Rows[k][StringTable.hu()] = (object)(k + 1);
                }
            } catch (Exception ex) {
                ShowMessage(ex.Message, StringTable.LookupString23());
            }

            return table;
        }

        /// <summary>
        /// Opens a modal NoticeForm owned by this form, so the calling reader waits until the
        /// dialog is closed.
        /// </summary>
        private void ShowMessage(string message, string title) {
            NoticeForm dialog = new NoticeForm { Message = message, Title = title };
            dialog.ShowDialog(this);
        }

        /// <summary>
        /// Works like ReadSheet with two differences in data rows. The last cell is never copied,
        /// because j + 1 &lt; Cells.Count fails for it. Null cells get the LookupString23 value
        /// instead of the default. For example, a row with four cells fills columns 1 to 3 and
        /// leaves column 4 at its default.
        /// </summary>
        private DataTable ReadSheetWithoutLastCell(string path) {
            DataTable table = new DataTable();
            table.Columns.Add(StringTable.hu(), typeof(int));
            try {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                    XSSFWorkbook xSSFWorkbook = new XSSFWorkbook(stream);
                    XSSFSheet xSSFSheet = (XSSFSheet)xSSFWorkbook.GetSheetAt(0);
                    for (int i = 0; i <= xSSFSheet.LastRowNum; i++) {
                        XSSFRow xSSFRow = (XSSFRow)xSSFSheet.GetRow(i);
                        if (xSSFRow == null) {
                            continue;
                        }
                        DataRow dataRow = table.NewRow();
                        for (int j = 0; j < xSSFRow.Cells.Count; j++) {
                            if (i == 0) {
                                table.Columns.Add(xSSFRow.GetCell(j).ToString(), typeof(string));
                                continue;
                            }

                            if (xSSFRow.GetCell(j) != null) {
                                if (j + 1 < xSSFRow.Cells.Count) {
                                    dataRow[j + 1] = xSSFRow.GetCell(j).ToString();
                                }
                            } else {
                                dataRow[j + 1] = StringTable.LookupString23();
                            }
                        }

                        if (i != 0) {
                            table.Rows.Add(dataRow);
                        }
                    }
                }

                for (int k = 0; k < table.Rows.Count; k++) {
                    table.Rows[k][StringTable.hu()] = (object)(k + 1);
                }
            } catch (Exception ex) {
                ShowMessage(ex.Message, StringTable.LookupString23());
            }

            return table;
        }

        /// <summary>
        /// Works like ReadSheet, except that null cells in data rows get the LookupString23 value
        /// instead of the column default.
        /// </summary>
        private DataTable ReadSheetWithEmptyCells(string path) {
            DataTable table = new DataTable();
            table.Columns.Add(StringTable.hu(), typeof(int));
            try {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                    XSSFWorkbook xSSFWorkbook = new XSSFWorkbook(stream);
                    XSSFSheet xSSFSheet = (XSSFSheet)xSSFWorkbook.GetSheetAt(0);
                    for (int i = 0; i <= xSSFSheet.LastRowNum; i++) {
                        XSSFRow xSSFRow = (XSSFRow)xSSFSheet.GetRow(i);
                        if (xSSFRow == null) {
                            continue;
                        }
                        DataRow dataRow = table.NewRow();
                        for (int j = 0; j < xSSFRow.Cells.Count; j++) {
                            if (i == 0) {
                                table.Columns.Add(xSSFRow.GetCell(j).ToString(), typeof(string));
                                continue;
                            }

                            if (xSSFRow.GetCell(j) != null) {
                                dataRow[j + 1] = xSSFRow.GetCell(j).ToString();
                            } else {
                                dataRow[j + 1] = StringTable.LookupString23();
                            }
                        }

                        if (i != 0) {
                            table.Rows.Add(dataRow);
                        }
                    }
                }

                for (int k = 0; k < table.Rows.Count; k++) {
                    table.Rows[k][StringTable.hu()] = (object)(k + 1);
                }
            } catch (Exception ex) {
                ShowMessage(ex.Message, StringTable.LookupString23());
            }

            return table;
        }

        /// <summary>
        /// Binds the upper grid. Call this before the form loads, since Load styles the columns and
        /// compares against whatever is bound at that time.
        /// </summary>
        public void BindReferenceGrid(DataTable table) {
            referenceGrid.DataSource = (object)table;
        }

        /// <summary>
        /// Styles both grids the same way. Every column from index 1 on becomes 160 pixels wide,
        /// while column 0 keeps its width. The handler ends by starting the comparison, because the
        /// compare button is created hidden.
        /// </summary>
        private void DataCompareForm_Load(object sender, EventArgs e) {
            Icon = AppIcon.H();
            fileGroupBox.Text = fileName;
            referenceGrid.Font = new Font(StringTable.LookupString21(), 12f);
            referenceGrid.DefaultCellStyle.Font = new Font(StringTable.LookupString21(), 12f);
            for (int i = 1; i < referenceGrid.ColumnCount; i++) {
                referenceGrid.Columns[i].Width = 160;
            }

            referenceGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.DimGray;
            referenceGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.Snow;
            referenceGrid.DefaultCellStyle.ForeColor = Color.Black;
            referenceGrid.EnableHeadersVisualStyles = false;
            fileGrid.Font = new Font(StringTable.LookupString21(), 12f);
            fileGrid.DefaultCellStyle.Font = new Font(StringTable.LookupString21(), 12f);
            for (int j = 1; j < fileGrid.ColumnCount; j++) {
                fileGrid.Columns[j].Width = 160;
            }

            fileGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.DimGray;
            fileGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.Snow;
            fileGrid.DefaultCellStyle.ForeColor = Color.Black;
            fileGrid.EnableHeadersVisualStyles = false;
            compareButton_Click(null, null);
        }

        private void compareButton_Click(object sender, EventArgs e) {
            // Each direction is queued on the UI thread and only paints its own grid. The two
            // run one after the other in the order queued.
            BeginInvoke((MethodInvoker)MarkUnmatchedReferenceRows);
            BeginInvoke((MethodInvoker)MarkUnmatchedFileRows);
        }

        /// <summary>
        /// Paints an upper row red when no lower row matches it. Two rows match when more than 3 of
        /// columns 1 to 4 compare equal, which means all four must agree; column 0 is never
        /// compared. Column 3 is compared only on its text before the first ':', so '08:15' and
        /// '08:40' agree there. Values are compared with object.Equals, so an int and a string with
        /// the same digits differ. A row with fewer than five cells reaches at most three equal
        /// columns and is always painted.
        /// </summary>
        private void MarkUnmatchedReferenceRows() {
            bool flag = false;
            for (int i = 0; i < referenceGrid.Rows.Count; i++) {
                DataGridViewRow dataGridViewRow = referenceGrid.Rows[i];
                flag = false;
                for (int j = 0; j < fileGrid.Rows.Count; j++) {
                    DataGridViewRow dataGridViewRow2 = fileGrid.Rows[j];
                    int num = 0;
                    for (int k = 1; k <= 4 && k < dataGridViewRow.Cells.Count && k < dataGridViewRow2.Cells.Count; k++) {
                        // Both sides start from the same string-table value, so a column 3 pair
                        // where both cells are null counts as equal.
                        object obj = StringTable.LookupString23();
                        object value = StringTable.LookupString23();
                        if (k == 3) {
                            object value2 = dataGridViewRow.Cells[k].Value;
                            if (value2 != null) {
                                obj = value2.ToString().Split(':')[0];
                            }

                            object value3 = dataGridViewRow2.Cells[k].Value;
                            if (value3 != null) {
                                value = value3.ToString().Split(':')[0];
                            }
                        } else {
                            obj = dataGridViewRow.Cells[k].Value;
                            value = dataGridViewRow2.Cells[k].Value;
                        }

                        if (object.Equals(obj, value)) {
                            num++;
                        }
                    }

                    // Once flag is set it stays true for this row, and the remaining lower rows
                    // are still scanned.
                    if (num > 3) {
                        flag = true;
                    }
                }

                // Paints every cell in the row. Nothing here resets earlier paint, so a row
                // painted in a previous run stays red.
                if (!flag) {
                    for (int l = 0; l < referenceGrid.Columns.Count; l++) {
                        dataGridViewRow.Cells[l].Style.BackColor = Color.IndianRed;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors MarkUnmatchedReferenceRows with the grids swapped: a lower row is painted red
        /// when no upper row matches it. The same four-column rule and column 3 prefix rule apply.
        /// </summary>
        private void MarkUnmatchedFileRows() {
            bool flag = false;
            for (int i = 0; i < fileGrid.Rows.Count; i++) {
                DataGridViewRow dataGridViewRow = fileGrid.Rows[i];
                flag = false;
                for (int j = 0; j < referenceGrid.Rows.Count; j++) {
                    DataGridViewRow dataGridViewRow2 = referenceGrid.Rows[j];
                    int num = 0;
                    for (int k = 1; k <= 4 && k < dataGridViewRow.Cells.Count && k < dataGridViewRow2.Cells.Count; k++) {
                        object obj = StringTable.LookupString23();
                        object value = StringTable.LookupString23();
                        if (k == 3) {
                            object value2 = dataGridViewRow.Cells[k].Value;
                            if (value2 != null) {
                                obj = value2.ToString().Split(':')[0];
                            }

                            object value3 = dataGridViewRow2.Cells[k].Value;
                            if (value3 != null) {
                                value = value3.ToString().Split(':')[0];
                            }
                        } else {
                            obj = dataGridViewRow.Cells[k].Value;
                            value = dataGridViewRow2.Cells[k].Value;
                        }

                        if (object.Equals(obj, value)) {
                            num++;
                        }
                    }

                    if (num > 3) {
                        flag = true;
                    }
                }

                if (!flag) {
                    for (int l = 0; l < fileGrid.Columns.Count; l++) {
                        dataGridViewRow.Cells[l].Style.BackColor = Color.IndianRed;
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the designer component container when disposing, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds two group boxes, each holding one grid, and stacks them vertically. Their anchors
        /// make them stretch with the form's width. The compare button sits in the lower box but
        /// starts hidden, so the Load handler is the only place shown that starts the comparison.
        /// Both grids hide their row headers.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(DataCompareForm));
            referenceGrid = new DataGridView();
            fileGrid = new DataGridView();
            compareButton = new Button();
            referenceGroupBox = new GroupBox();
            fileGroupBox = new GroupBox();
            ((ISupportInitialize)referenceGrid).BeginInit();
            ((ISupportInitialize)fileGrid).BeginInit();
            referenceGroupBox.SuspendLayout();
            fileGroupBox.SuspendLayout();
            SuspendLayout();
            referenceGrid.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            referenceGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            referenceGrid.Location = new Point(12, 22);
            referenceGrid.Name = StringTable.LookupString39();
            referenceGrid.RowHeadersVisible = false;
            referenceGrid.RowTemplate.Height = 24;
            referenceGrid.Size = new Size(1238, 312);
            referenceGrid.TabIndex = 0;
            fileGrid.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fileGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            fileGrid.Location = new Point(11, 24);
            fileGrid.Name = StringTable.sv();
            fileGrid.RowHeadersVisible = false;
            fileGrid.RowTemplate.Height = 24;
            fileGrid.Size = new Size(1238, 312);
            fileGrid.TabIndex = 1;
            compareButton.Font = new Font(StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            compareButton.Location = new Point(380, 102);
            compareButton.Name = StringTable.sW();
            compareButton.Size = new Size(126, 46);
            compareButton.TabIndex = 2;
            compareButton.Text = StringTable.sw();
            compareButton.UseVisualStyleBackColor = true;
            compareButton.Visible = false;
            compareButton.Click += compareButton_Click;
            referenceGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            referenceGroupBox.BackColor = Color.DimGray;
            referenceGroupBox.Controls.Add(referenceGrid);
            referenceGroupBox.Font = new Font(StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            referenceGroupBox.ForeColor = SystemColors.ButtonFace;
            referenceGroupBox.Location = new Point(6, 1);
            referenceGroupBox.Name = StringTable.LookupString179();
            referenceGroupBox.Size = new Size(1263, 357);
            referenceGroupBox.TabIndex = 4;
            referenceGroupBox.TabStop = false;
            referenceGroupBox.Text = StringTable.sX();
            fileGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fileGroupBox.BackColor = Color.DimGray;
            fileGroupBox.Controls.Add(fileGrid);
            fileGroupBox.Controls.Add(compareButton);
            fileGroupBox.Font = new Font(StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            fileGroupBox.ForeColor = SystemColors.ButtonFace;
            fileGroupBox.Location = new Point(5, 362);
            fileGroupBox.Name = StringTable.qj();
            fileGroupBox.Size = new Size(1263, 373);
            fileGroupBox.TabIndex = 5;
            fileGroupBox.TabStop = false;
            fileGroupBox.Text = StringTable.sx();
            AutoScaleDimensions = new SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.DimGray;
            ClientSize = new Size(1273, 741);
            Controls.Add(referenceGroupBox);
            Controls.Add(fileGroupBox);
            ForeColor = SystemColors.ControlText;
            Icon = AppIcon.H();
            Name = StringTable.sY();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.sy();
            Load += DataCompareForm_Load;
            ((ISupportInitialize)referenceGrid).EndInit();
            ((ISupportInitialize)fileGrid).EndInit();
            referenceGroupBox.ResumeLayout(false);
            fileGroupBox.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
