/*
 * Edits one language's strings in a grid, saves them and then restarts the program. On Load,
 * BindLanguageGrid puts one section of LanguageManager's merged languages into three columns: a
 * hidden key, the existing text, and an empty column for the new text. The third column is filled
 * by typing, by PasteButton_Click from clipboard lines, or by ImportButton_Click from the first
 * column of an xlsx sheet. CopyButton_Click and ExportButton_Click write the second column out in
 * the same row order, so a round trip lines up row for row. SaveButton_Click collects each key
 * with its new text into a JObject, passes it to LanguageManager and calls RestartApplication.
 */
using Records;
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Data;

namespace Records
{
    public class MainForm2 : Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Grid row 0 holds the section's first entry and stays hidden, so copy, paste, export and
        /// import all start at grid row 1. Column 0 holds the key, column 1 the existing text and
        /// column 2 the new text.
        /// </summary>
        private DataGridView languageGrid;
        private Label languageLabel;
        private TextBox languageNameTextBox;
        /// <summary>
        /// These three plain buttons are never made visible. hiddenSaveButton is still wired to
        /// SaveButton_Click.
        /// </summary>
        private Button hiddenSaveButton;
        private Button hiddenButton1;
        private Button hiddenButton2;
        private ThemedButton copyButton;
        private ThemedButton pasteButton;
        private ThemedButton saveButton;
        private ThemedButton importButton;
        private ThemedButton exportButton;

        /// <summary>
        /// The theme hook runs after InitializeComponent, so the form it is given already holds its
        /// controls and its Load handler.
        /// </summary>
        public MainForm2()
        {
            this.InitializeComponent();
            Theme.HookFormLoad(this);
        }

        /// <summary>
        /// The grid is filled on Load rather than in the constructor, so it is bound after the
        /// form's controls have been created.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e) => this.BindLanguageGrid(LanguageManager.GetMergedLanguages());

        private void BindLanguageGrid(JObject data)
        {
            // A missing section leaves the grid with columns but no rows. Column 0 is still
            // hidden below, and row 0 is hidden only when a data row exists.
            JObject JObject = data[App.Strings.StringTable.LookupString17()] as JObject;
            // The three column names are taken from the string table. The code after this
            // addresses the columns only by index 0, 1 and 2.
            var DataTable = new System.Data.DataTable();
            DataTable.Columns.Add(App.Strings.StringTable.LookupString18());
            DataTable.Columns.Add(App.Strings.StringTable.LookupString19());
            DataTable.Columns.Add(App.Strings.StringTable.LookupString20());
            // This counter only marks the first entry. It never goes past 1.
            var num = 0;
            if (JObject != null)
            {
                foreach (var keyValuePair in JObject)
                {
                    // The first entry stores only its key, so its value is dropped. For example,
                    // {a:"x", b:"y", c:"z"} gives the rows (a, , ), (b, y, ) and (c, z, ).
                    if (num == 0)
                    {
                        DataTable.Rows.Add(new object[]
                        {
                            keyValuePair.Key
                        });
                        num++;
                    }
                    else
                    {
                        // Every later entry fills columns 0 and 1. Column 2 is left empty for the
                        // new text.
                        DataTable.Rows.Add(new object[]
                        {
                            keyValuePair.Key,
                            keyValuePair.Value
                        });
                    }
                }
            }
            this.languageGrid.DataSource = DataTable;
            this.languageGrid.RowHeadersVisible = false;
            this.languageGrid.Font = new Font(App.Strings.StringTable.LookupString21(), 12f);
            this.languageGrid.DefaultCellStyle.Font = new Font(App.Strings.StringTable.LookupString21(), 12f);
            this.languageGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.DimGray;
            this.languageGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.Snow;
            this.languageGrid.EnableHeadersVisualStyles = false;
            // The key column is hidden, but SaveButton_Click still reads keys from it.
            this.languageGrid.Columns[0].Visible = false;
            if (DataTable.Rows.Count > 0)
            {
                // The current row can't be hidden (Mono makes row 0 current when the table is bound).
                this.languageGrid.CurrentCell = this.languageGrid.Rows[1].Cells[1];
                this.languageGrid.Rows[0].Visible = false;
            }
            this.languageGrid.Columns[1].Width = 431;
            this.languageGrid.Columns[2].Width = 431;
            // Fill makes the new-text column take up any width beyond the 431 pixels set for each
            // column.
            this.languageGrid.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // With adding rows turned off, the grid has no trailing new row, so RowCount equals
            // the number of bound rows.
            this.languageGrid.AllowUserToAddRows = false;
            this.languageGrid.AllowUserToDeleteRows = true;
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // The trimmed name is used both as the section name and as the language name when
            // saving.
            var text = this.languageNameTextBox.Text.Trim();
            if (text.Length == 0)
            {
                this.ShowMessage(App.Strings.StringTable.LookupString22(), App.Strings.StringTable.LookupString23());
                return;
            }
            try
            {
                var FM = new JObject();
                // The loop includes the hidden row 0, so the first entry's key is saved too. Rows
                // whose key is empty are skipped.
                for (var num = 0; num < this.languageGrid.RowCount; num++)
                {
                    var text2 = this.languageGrid.Rows[num].Cells[0].Value?.ToString()?.Trim();
                    if (!string.IsNullOrEmpty(text2))
                    {
                        var text3 = this.languageGrid.Rows[num].Cells[2].Value?.ToString()?.Trim();
                        // Only the key returned by LookupString24 falls back to the language name
                        // when its new text is blank.
                        if (string.IsNullOrEmpty(text3) && text2 == App.Strings.StringTable.LookupString24())
                        {
                            text3 = text;
                        }
                        // A key with no new text is left out of the saved object entirely.
                        if (!string.IsNullOrEmpty(text3))
                        {
                            FM[text2] = text3;
                        }
                    }
                }
                // The section is saved before the language itself. An exception from either call
                // shows the error and returns before the restart.
                LanguageManager.SaveSection(text, FM);
                LanguageManager.SaveLanguage(text);
            }
            catch (Exception ex)
            {
                this.ShowMessage(App.Strings.StringTable.LookupString25(), ex.Message);
                return;
            }
            this.ShowMessage(App.Strings.StringTable.LookupString26(), App.Strings.StringTable.LookupString23());
            this.RestartApplication();
        }

        /// <summary>
        /// The dialog is modal, and the second argument becomes the dialog's title.
        /// </summary>
        private void ShowMessage(string message, string detail)
        {
            var dialog = new global::Shell.NoticeForm { Message = message, Title = detail };
            dialog.ShowDialog(this);
        }

        /// <summary>
        /// The new instance receives the argument from LookupString27. If any step throws, the
        /// exception is swallowed and this process keeps running with no message.
        /// </summary>
        private void RestartApplication()
        {
            try
            {
                Process.Start(Application.ExecutablePath, App.Strings.StringTable.LookupString27());
                Application.Exit();
                // Called in this modal dialog, Exit ends only the dialog's message loop under
                // Mono, and this process would stay without a window.
                Environment.Exit(0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each side gets its own width and colour, all drawn in the Outset style over the button's
        /// client area.
        /// </summary>
        private void DrawButtonBorder(Button button, PaintEventArgs e, int leftWidth, Color leftColor, int topWidth, Color topColor, int rightWidth, Color rightColor, int bottomWidth, Color bottomColor)
        {
            ControlPaint.DrawBorder(e.Graphics, button.ClientRectangle, leftColor, leftWidth, ButtonBorderStyle.Outset, topColor, topWidth, ButtonBorderStyle.Outset, rightColor, rightWidth, ButtonBorderStyle.Outset, bottomColor, bottomWidth, ButtonBorderStyle.Outset);
        }

        /// <summary>
        /// This handler also paints importButton and exportButton. Light left and top edges with
        /// dark right and bottom edges give a raised look.
        /// </summary>
        private void CopyButton_Paint(object sender, PaintEventArgs e)
        {
            this.DrawButtonBorder(this.copyButton, e, 4, Color.GhostWhite, 4, Color.GhostWhite, 4, Color.DarkGray, 4, Color.DarkGray);
        }

        private void PasteButton_Paint(object sender, PaintEventArgs e)
        {
            this.DrawButtonBorder(this.pasteButton, e, 4, Color.GhostWhite, 4, Color.GhostWhite, 4, Color.DarkGray, 4, Color.DarkGray);
        }

        private void SaveButton_Paint(object sender, PaintEventArgs e)
        {
            this.DrawButtonBorder(this.saveButton, e, 4, Color.GhostWhite, 4, Color.GhostWhite, 4, Color.DarkGray, 4, Color.DarkGray);
        }

        private void ExportButton_Click(object sender, EventArgs e)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = App.Strings.StringTable.LookupString28();
            saveFileDialog.FileName = App.Strings.StringTable.LookupString29();
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    IWorkbook workbook = new XSSFWorkbook();
                    var sheet = workbook.CreateSheet(App.Strings.StringTable.LookupString30());
                    // Grid row n is written to sheet row n-1 in column 0. For example, grid row 1
                    // becomes sheet row 0, which matches ImportButton_Click's mapping.
                    for (var num = 1; num < this.languageGrid.Rows.Count; num++)
                    {
                        if (!this.languageGrid.Rows[num].IsNewRow)
                        {
                            sheet.CreateRow(num - 1).CreateCell(0).SetCellValue(this.languageGrid.Rows[num].Cells[1].Value ?.ToString() ?? App.Strings.StringTable.LookupString23());
                        }
                    }
                    using (var fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write))
                    {
                        workbook.Write(fileStream, false);
                    }
                    // A successful export enables import and disables copy. CopyButton_Click does
                    // the reverse.
                    this.importButton.Enabled = true;
                    this.copyButton.Enabled = false;
                    this.ShowMessage(App.Strings.StringTable.LookupString31() + saveFileDialog.FileName, App.Strings.StringTable.LookupString23());
                }
                catch (Exception ex)
                {
                    this.ShowMessage(App.Strings.StringTable.LookupString32(), ex.Message);
                }
            }
        }

        private void ImportButton_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = App.Strings.StringTable.LookupString28();
            openFileDialog.Title = App.Strings.StringTable.LookupString33();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    using (var fileStream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                    {
                        var xssfworkbook = new XSSFWorkbook(fileStream);
                        var sheetAt = xssfworkbook.GetSheetAt(0);

                        // The hidden row 0 is excluded from the count. LastRowNum is a zero-based
                        // index, so it is raised by 1. For example, 51 grid rows give 50, and a
                        // sheet whose last row index is 49 also gives 50, so the import goes
                        // ahead.
                        var count = this.languageGrid.Rows.Count - 1;
                        var lastRowNum = sheetAt.LastRowNum + 1;
                        // On a mismatch, nothing in the grid is changed. The using block still
                        // closes the file on return.
                        if (lastRowNum != count)
                        {
                            this.ShowMessage(App.Strings.StringTable.LookupString34() + lastRowNum.ToString() + App.Strings.StringTable.LookupString35() + count.ToString(), App.Strings.StringTable.LookupString36());
                            return;
                        }

                        for (var num = 0; num < lastRowNum; num++)
                        {
                            // Sheet row n goes into grid row n+1, column 2. Missing rows or cells
                            // in the sheet become the LookupString23 text.
                            this.languageGrid.Rows[num + 1].Cells[2].Value = GetCellText(sheetAt.GetRow(num), 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.ShowMessage(App.Strings.StringTable.LookupString37() + ex.Message, App.Strings.StringTable.LookupString23());
                }
            }
        }

        /// <summary>
        /// The row is checked for null before the cell because GetRow can return null for a sheet
        /// row that holds no data.
        /// </summary>
        private static string GetCellText(IRow row, int column)
        {
            var iCell = row == null ? null : row.GetCell(column);
            if (iCell != null)
            {
                return iCell.ToString().Trim();
            }
            return App.Strings.StringTable.LookupString23();
        }

        private void PasteButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Clipboard.ContainsText())
                {
                    // Splitting on both CR and LF with empty entries removed drops every blank
                    // line. For example, "a\r\n\r\nb" becomes two values, so each later line moves
                    // up one row.
                    var array = Clipboard.GetText().Split(new char[]
                    {
                        '\r',
                        '\n'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    // Pasting starts below the hidden row 0. If there are more lines than rows,
                    // Rows[num] throws, the message is shown, and the rows already written keep
                    // their new text.
                    var num = 1;
                    foreach (var va in array)
                    {
                        this.languageGrid.Rows[num].Cells[2].Value = va;
                        num++;
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, App.Strings.StringTable.LookupString23());
            }
        }

        private void CopyButton_Click(object sender, EventArgs e)
        {
            var text = App.Strings.StringTable.LookupString23();
            for (var num = 1; num < this.languageGrid.RowCount; num++)
            {
                // The LookupString38 separator follows every value, including the last one. Only
                // column 1 is copied.
                text = text + this.languageGrid.Rows[num].Cells[1].Value.ToString() + App.Strings.StringTable.LookupString38();
            }
            Clipboard.SetText(text);
            // Copying enables paste and disables export, which is the reverse of
            // ExportButton_Click.
            this.pasteButton.Enabled = true;
            this.exportButton.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places every control and wires its events. Only copy and paste start hidden,
        /// and import and paste start disabled. The save and copy buttons share one position.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager ComponentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(MainForm2));
            this.languageGrid = new DataGridView();
            this.languageLabel = new Label();
            this.languageNameTextBox = new TextBox();
            this.hiddenSaveButton = new Button();
            this.hiddenButton1 = new Button();
            this.hiddenButton2 = new Button();
            this.importButton = new ThemedButton();
            this.exportButton = new ThemedButton();
            this.pasteButton = new ThemedButton();
            this.saveButton = new ThemedButton();
            this.copyButton = new ThemedButton();
            (this.languageGrid as System.ComponentModel.ISupportInitialize).BeginInit();
            SuspendLayout();
            this.languageGrid.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.languageGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.languageGrid.Location = new Point(1, 133);
            this.languageGrid.Name = App.Strings.StringTable.LookupString39();
            this.languageGrid.RowTemplate.Height = 24;
            this.languageGrid.Size = new Size(868, 360);
            this.languageGrid.TabIndex = 0;
            this.languageLabel.AutoSize = true;
            this.languageLabel.Font = new Font(App.Strings.StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.languageLabel.ForeColor = SystemColors.ButtonFace;
            this.languageLabel.Location = new Point(9, 52);
            this.languageLabel.Name = App.Strings.StringTable.LookupString40();
            this.languageLabel.Size = new Size(129, 21);
            this.languageLabel.TabIndex = 1;
            this.languageLabel.Text = App.Strings.StringTable.LookupString41();
            this.languageNameTextBox.Font = new Font(App.Strings.StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.languageNameTextBox.Location = new Point(144, 49);
            this.languageNameTextBox.Name = App.Strings.StringTable.LookupString42();
            this.languageNameTextBox.Size = new Size(184, 29);
            this.languageNameTextBox.TabIndex = 2;
            this.hiddenSaveButton.Font = new Font(App.Strings.StringTable.LookupString21(), 11.25f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.hiddenSaveButton.Location = new Point(707, 49);
            this.hiddenSaveButton.Name = App.Strings.StringTable.LookupString43();
            this.hiddenSaveButton.Size = new Size(92, 36);
            this.hiddenSaveButton.TabIndex = 3;
            this.hiddenSaveButton.Text = App.Strings.StringTable.LookupString44();
            this.hiddenSaveButton.UseVisualStyleBackColor = true;
            this.hiddenSaveButton.Visible = false;
            this.hiddenSaveButton.Click += this.SaveButton_Click;
            this.hiddenButton1.Font = new Font(App.Strings.StringTable.LookupString21(), 11.25f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.hiddenButton1.Location = new Point(686, 52);
            this.hiddenButton1.Name = App.Strings.StringTable.LookupString45();
            this.hiddenButton1.Size = new Size(123, 29);
            this.hiddenButton1.TabIndex = 3;
            this.hiddenButton1.Text = App.Strings.StringTable.LookupString46();
            this.hiddenButton1.UseVisualStyleBackColor = true;
            this.hiddenButton1.Visible = false;
            this.hiddenButton2.Font = new Font(App.Strings.StringTable.LookupString21(), 11.25f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.hiddenButton2.Location = new Point(694, 59);
            this.hiddenButton2.Name = App.Strings.StringTable.LookupString47();
            this.hiddenButton2.Size = new Size(115, 32);
            this.hiddenButton2.TabIndex = 3;
            this.hiddenButton2.Text = App.Strings.StringTable.LookupString48();
            this.hiddenButton2.UseVisualStyleBackColor = true;
            this.hiddenButton2.Visible = false;
            this.importButton.BackColor = SystemColors.ControlLight;
            this.importButton.BackgroundColor = SystemColors.ControlLight;
            this.importButton.BorderColor = Color.PaleVioletRed;
            this.importButton.BorderRadius = 15;
            this.importButton.BorderSize = 0;
            this.importButton.Enabled = false;
            this.importButton.FlatAppearance.BorderSize = 0;
            this.importButton.FlatStyle = FlatStyle.Flat;
            this.importButton.Font = new Font(App.Strings.StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.importButton.ForeColor = Color.Black;
            this.importButton.Location = new Point(506, 42);
            this.importButton.Name = App.Strings.StringTable.LookupString49();
            this.importButton.Size = new Size(155, 50);
            this.importButton.TabIndex = 7;
            this.importButton.Text = App.Strings.StringTable.LookupString50();
            this.importButton.TextColor = Color.Black;
            this.importButton.UseVisualStyleBackColor = false;
            this.importButton.Click += this.ImportButton_Click;
            this.importButton.Paint += this.CopyButton_Paint;
            this.exportButton.BackColor = SystemColors.ControlLight;
            this.exportButton.BackgroundColor = SystemColors.ControlLight;
            this.exportButton.BorderColor = SystemColors.Control;
            this.exportButton.BorderRadius = 15;
            this.exportButton.BorderSize = 0;
            this.exportButton.FlatAppearance.BorderSize = 0;
            this.exportButton.FlatStyle = FlatStyle.Flat;
            this.exportButton.Font = new Font(App.Strings.StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.exportButton.ForeColor = Color.Black;
            this.exportButton.Location = new Point(345, 41);
            this.exportButton.Name = App.Strings.StringTable.LookupString51();
            this.exportButton.Size = new Size(155, 50);
            this.exportButton.TabIndex = 6;
            this.exportButton.Text = App.Strings.StringTable.LookupString52();
            this.exportButton.TextColor = Color.Black;
            this.exportButton.UseVisualStyleBackColor = false;
            this.exportButton.Click += this.ExportButton_Click;
            this.exportButton.Paint += this.CopyButton_Paint;
            this.pasteButton.BackColor = SystemColors.ControlLight;
            this.pasteButton.BackgroundColor = SystemColors.ControlLight;
            this.pasteButton.BorderColor = Color.PaleVioletRed;
            this.pasteButton.BorderRadius = 15;
            this.pasteButton.BorderSize = 0;
            this.pasteButton.Enabled = false;
            this.pasteButton.FlatAppearance.BorderSize = 0;
            this.pasteButton.FlatStyle = FlatStyle.Flat;
            this.pasteButton.Font = new Font(App.Strings.StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.pasteButton.ForeColor = Color.Black;
            this.pasteButton.Location = new Point(667, 41);
            this.pasteButton.Name = App.Strings.StringTable.LookupString53();
            this.pasteButton.Size = new Size(155, 50);
            this.pasteButton.TabIndex = 5;
            this.pasteButton.Text = App.Strings.StringTable.LookupString54();
            this.pasteButton.TextColor = Color.Black;
            this.pasteButton.UseVisualStyleBackColor = false;
            this.pasteButton.Visible = false;
            this.pasteButton.Click += this.PasteButton_Click;
            this.pasteButton.Paint += this.PasteButton_Paint;
            this.saveButton.BackColor = SystemColors.ControlLight;
            this.saveButton.BackgroundColor = SystemColors.ControlLight;
            this.saveButton.BorderColor = SystemColors.Control;
            this.saveButton.BorderRadius = 15;
            this.saveButton.BorderSize = 0;
            this.saveButton.FlatAppearance.BorderSize = 0;
            this.saveButton.FlatStyle = FlatStyle.Flat;
            this.saveButton.Font = new Font(App.Strings.StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.saveButton.ForeColor = Color.Black;
            this.saveButton.Location = new Point(667, 42);
            this.saveButton.Name = App.Strings.StringTable.LookupString55();
            this.saveButton.Size = new Size(155, 50);
            this.saveButton.TabIndex = 4;
            this.saveButton.Text = App.Strings.StringTable.LookupString44();
            this.saveButton.TextColor = Color.Black;
            this.saveButton.UseVisualStyleBackColor = false;
            this.saveButton.Click += this.SaveButton_Click;
            this.saveButton.Paint += this.SaveButton_Paint;
            this.copyButton.BackColor = SystemColors.ControlLight;
            this.copyButton.BackgroundColor = SystemColors.ControlLight;
            this.copyButton.BorderColor = SystemColors.Control;
            this.copyButton.BorderRadius = 15;
            this.copyButton.BorderSize = 0;
            this.copyButton.FlatAppearance.BorderSize = 0;
            this.copyButton.FlatStyle = FlatStyle.Flat;
            this.copyButton.Font = new Font(App.Strings.StringTable.LookupString21(), 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.copyButton.ForeColor = Color.Black;
            this.copyButton.Location = new Point(667, 42);
            this.copyButton.Name = App.Strings.StringTable.LookupString56();
            this.copyButton.Size = new Size(155, 50);
            this.copyButton.TabIndex = 4;
            this.copyButton.Text = App.Strings.StringTable.LookupString57();
            this.copyButton.TextColor = Color.Black;
            this.copyButton.UseVisualStyleBackColor = false;
            this.copyButton.Visible = false;
            this.copyButton.Click += this.CopyButton_Click;
            this.copyButton.Paint += this.CopyButton_Paint;
            AutoScaleDimensions = new SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.DimGray;
            ClientSize = new Size(869, 496);
            Controls.Add(this.importButton);
            Controls.Add(this.exportButton);
            Controls.Add(this.saveButton);
            Controls.Add(this.copyButton);
            Controls.Add(this.hiddenButton2);
            Controls.Add(this.hiddenButton1);
            Controls.Add(this.hiddenSaveButton);
            Controls.Add(this.languageNameTextBox);
            Controls.Add(this.languageLabel);
            Controls.Add(this.languageGrid);
            Controls.Add(this.pasteButton);
            Icon = global::Shell.AppIcon.GetIcon();
            Name = App.Strings.StringTable.LookupString59();
            StartPosition = FormStartPosition.CenterScreen;
            Text = App.Strings.StringTable.LookupString60();
            Load += this.OnFormLoad;
            (this.languageGrid as System.ComponentModel.ISupportInitialize).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
