/*
 * Shows a list of '$'-separated record strings as rows of an eight-column read-only grid, and can
 * save the grid as a delimited text file picked through a save dialog. The caller passes the
 * records in with SetRecords and may set a language code before the form opens. On load the grid
 * columns are built first, then the language table is read, then the rows are filled, then the
 * localized texts are applied. The grid's context menu opens the export dialog, which writes a log
 * line, writes the file and shows the localized success or failure message.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using App.Strings;

namespace Records{
    public class MainForm3 : Form{
        /// <summary>
        /// Raw '$'-separated lines; must be set before the form loads, because filling the grid
        /// enumerates it without a null check.
        /// </summary>
        private List<string> records;
        /// <summary>
        /// Position of the next row to fill; restarts at 0 on every reload so it matches the row
        /// that AddRow has just added.
        /// </summary>
        private int     rowIndex;
        /// <summary>
        /// Grid column positions, set to 0 through 7 in ConfigureGrid; AddRow addresses cells only
        /// through these fields.
        /// </summary>
        private int     firstColumn;
        private int     secondColumn;
        private int     thirdColumn;
        private int     fifthColumn;
        private int     seventhColumn;
        private int     sixthColumn;
        private int     eighthColumn;
        private int     fourthColumn;
        /// <summary>
        /// Key into the language table; LoadSettings replaces it with a fallback code when the
        /// table lacks it.
        /// </summary>
        private string  languageCode;
        private bool    exitRequested;
        private JObject languages;
        /// <summary>
        /// Success message shown after an export; ApplyTexts replaces it on load.
        /// </summary>
        private string  firstText = StringTable.LookupString23();
        private bool    useDefaultTexts;
        /// <summary>
        /// Failure message shown after an export; ApplyTexts replaces it on load.
        /// </summary>
        private string  secondText = StringTable.LookupString23();
        private bool    exportSucceeded;
        private System.ComponentModel.IContainer components;
        private DataGridView grid;
        private Label notFoundLabel;
        private Label notFoundIconLabel;
        private Button reloadButton;
        private Button closeButton;

        public MainForm3()
        {
          this.InitializeComponent();
          Theme.HookFormLoad(this);
        }

        public void SetRecords(List<string> value)
        {
          this.records = value;
        }

        public List<string> GetRecords()
        {
          return this.records;
        }
        /// <summary>
        /// The order matters: AddRow needs the columns from ConfigureGrid, and ApplyTexts indexes
        /// the language table with the code that LoadSettings has checked.
        /// </summary>
        private void MainForm3_Load(object sender, EventArgs e)
        {
          this.ConfigureGrid();
          this.LoadSettings();
          this.ReloadButton_Click(null, null);
          this.ApplyTexts();
        }

        private void ApplyTexts()
        {
          if(this.useDefaultTexts)
          {
            this.firstText = StringTable.LookupString1952();
            this.secondText = StringTable.LookupString1953();
            return;
          }
          // A missing language entry or key makes the indexer return null, and the ToString call
          // then throws.
          this.firstText = this.languages[this.languageCode][StringTable.LookupString689()].ToString();
          this.secondText = this.languages[this.languageCode][StringTable.LookupString690()].ToString();
          this.closeButton.Text = this.languages[this.languageCode][StringTable.LookupString99()].ToString();
        }

        /// <summary>
        /// Rebuilds every row from the records. A record with exactly eight parts fills all
        /// columns. Any other count puts fixed texts in the fourth and eighth columns. Fewer than
        /// six parts throws an index exception.
        /// </summary>
        private void ReloadButton_Click(object sender, EventArgs e)
        {
          this.rowIndex = 0;
          this.grid.Rows.Clear();

          foreach(string record in this.records)
          {
            string[] parts = record.Split('$');
            if(parts.Length == 8)
            {
              // The fields are reordered so that "a$b$c$d$e$f$g$h" fills columns 0–7 as
              // a,b,c,g,d,e,f,h.
              this.AddRow(parts[0], parts[1], parts[2], parts[6], parts[3], parts[4], parts[5], this.rowIndex, parts[7]);
            }
            else{
              this.AddRow(parts[0], parts[1], parts[2], StringTable.LookupString645(), parts[3], parts[4], parts[5], this.rowIndex, StringTable.LookupString23() );
            }
            // The grid still allows added rows while the first row is filled, so Rows.Add inserts
            // above the new-row placeholder and the index rowIndex still points at the added row.
            this.grid.ClearSelection();
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = true;
            this.rowIndex++;
          }
        }

        /// <summary>
        /// Must run before ApplyTexts, which looks texts up under languageCode.
        /// </summary>
        public void LoadSettings()
        {
          this.languages = LanguageManager.GetMergedLanguages();
          if( ! LanguageManager.HasLanguage(this.languageCode))
          {
            this.languageCode = StringTable.LookupString17();
          }
        }
        
        /// <summary>
        /// Creates eight columns and sizes them. The last column fills the remaining width. Two
        /// widths come from the byte counts of strings in the system default encoding: a four-byte
        /// header gives the fifth column 4×12 = 48 pixels.
        /// </summary>
        public void ConfigureGrid()
        {
          this.grid.RowHeadersVisible = false;
          this.grid.Font = new System.Drawing.Font(StringTable.LookupString21(), 10f);
          this.grid.DefaultCellStyle.Font = new System.Drawing.Font(StringTable.LookupString21(), 10f);
          int columnCount = 8;
          this.grid.ColumnCount = columnCount;
          this.grid.ColumnHeadersVisible = true;
          
          this.firstColumn = 0;
          this.secondColumn = 1;
          this.thirdColumn = 2;
          this.fourthColumn = 3;
          this.fifthColumn = 4;
          this.sixthColumn = 5;
          this.seventhColumn = 6;
          this.eighthColumn = 7;
          
          this.grid.Columns[this.firstColumn].Name = StringTable.LookupString1954();
          this.grid.Columns[this.secondColumn].Name = StringTable.LookupString103();
          this.grid.Columns[this.thirdColumn].Name = StringTable.LookupString104();
          this.grid.Columns[this.fourthColumn].Name = StringTable.LookupString1955();
          this.grid.Columns[this.fifthColumn].Name = StringTable.LookupString642();
          this.grid.Columns[this.sixthColumn].Name = StringTable.LookupString643();
          this.grid.Columns[this.seventhColumn].Name = StringTable.LookupString442();
          this.grid.Columns[this.eighthColumn].Name = StringTable.LookupString641();
          
          this.grid.Columns[this.firstColumn].Width = 90;
          this.grid.Columns[this.secondColumn].Width = 150;
          this.grid.Columns[this.thirdColumn].Width = 120;
          
          string fifthHeader = StringTable.LookupString642();
          int fifthWidth = System.Text.Encoding.Default.GetBytes(fifthHeader).Length;
          fifthWidth *= 12;
          this.grid.Columns[this.fifthColumn].Width = fifthWidth;
          
          string sixthSample = StringTable.LookupString1956();
          int sixthWidth = System.Text.Encoding.Default.GetBytes(sixthSample).Length;
          sixthWidth *= 5;
          this.grid.Columns[this.sixthColumn].Width = sixthWidth;
          
          this.grid.Columns[this.fourthColumn].Width = 220;
          this.grid.Columns[this.seventhColumn].Width = 180;
          this.grid.Columns[this.eighthColumn].Width = 120;
          this.grid.Columns[this.eighthColumn].AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
          this.grid.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.DimGray;
          this.grid.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.Snow;
          this.grid.EnableHeadersVisualStyles = false;
          // The form has no control for its own export: the list's context menu starts it.
          this.grid.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
          this.grid.ContextMenuStrip.Items.Add(StringTable.LookupString1959(), null, (sender, e) => this.ShowExportDialog());
        }

        public void SetCurrentKey(string value)
        {
          this.languageCode = value;
        }
        public string GetCurrentKey()
        {
          return this.languageCode;
        }
        /// <summary>
        /// Appends one log line of timestamp, action, target, detail and note, joined by a
        /// separator. The file is created, or emptied first if it is too large.
        /// </summary>
        private void WriteLog(string action, string target, string detail, string note)
        {
          string timestamp = System.DateTime.Now.ToString(StringTable.LookupString355());
          string logPath = StringTable.LookupString499();
          this.PrepareLogFile(logPath);
          string line = timestamp + StringTable.LookupString12() + action + StringTable.LookupString12() + target + StringTable.LookupString12() + detail + StringTable.LookupString12() + note + StringTable.LookupString38();
          using(StreamWriter writer = new StreamWriter(logPath, true))
          {
            writer.Write(line);
          }
        }
        /// <summary>
        /// Creates the file when it is absent. An existing file is emptied by overwriting it when
        /// its size in whole gigabytes, rounded down by the integer division, passes 10.
        /// </summary>
        private void PrepareLogFile(string path)
        {
          if(File.Exists(path))
          {
            FileInfo info = new FileInfo(path);
            //10GB over size
            if(info.Length / 1073741824L > 10L)
            {
              using(StreamWriter writer = new StreamWriter(path))
              {
                writer.Write(StringTable.LookupString23());
              }
            }
          }
          else
          {
            File.Create(path).Close();
          }
        }

        public bool GetExitRequested()
        {
          return this.exitRequested;
        }
        public void SetExitRequested(bool value)
        {
          this.exitRequested = value;
        }
        /// <summary>
        /// Sets the exit flag before closing, so that code reading GetExitRequested can tell this
        /// close from other ways of closing the form.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
          this.SetExitRequested(true);
          this.Close();
        }

        /// <summary>
        /// Writes the grid to path and returns false on any exception instead of throwing. Column 0
        /// is never exported, in the header or in the rows. A cell holding a line break keeps only
        /// the text before it. Each cell is followed by a separator, and each row ends with a fixed
        /// terminator.
        /// </summary>
        public bool ExportGridToCsv(string directory, string fileName, string path)
        {
          try
          {
            string cellText = StringTable.LookupString23();
            int fileIndex = 0;
            // When path exists, any file in directory whose name equals fileName is deleted before
            // path is recreated.
            if(File.Exists(path))
            {
              DirectoryInfo folder = new DirectoryInfo(directory);
              FileInfo[] files = folder.GetFiles();
              
              foreach(FileInfo file in files)
              {
                string name = file.ToString();
                if(fileName == name)
                {
                  files[fileIndex].Delete();
                }
                fileIndex++;
              }
            }
            FileStream stream = new FileStream(path,FileMode.Create);
            StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.GetEncoding(StringTable.LookupString644()));
            string header = StringTable.LookupString23();
            for(int column = 1; column < this.grid.Columns.Count; column++)
            {
              header = header + this.grid.Columns[column].HeaderText.ToString() + StringTable.LookupString95();
            }
            writer.WriteLine(header);
            string body = StringTable.LookupString23();
            for(int row = 0; row < this.grid.Rows.Count; row++)
            {
              for(int column = 1; column < this.grid.Columns.Count; column++)
              {
                // Empty cells are written as the same text as the initial value, so that row
                // positions still line up with the header.
                if(null == this.grid.Rows[row].Cells[column].Value)
                {
                  cellText = StringTable.LookupString23();
                }
                else
                {
                  cellText = this.grid.Rows[row].Cells[column].Value.ToString();
                }
                string[] lines = cellText.Split('\r','\n');
                if(1 < lines.Length)
                {
                  body = body + lines[0] + StringTable.LookupString95();
                }
                else
                {
                  body = body + cellText + StringTable.LookupString95();
                }
              }
              body = body + StringTable.LookupString38();
            }
            // The rows go out as one string, and WriteLine adds one more line terminator after the
            // last row's terminator.
            writer.WriteLine(body);
            writer.Flush();
            writer.Close();
            stream.Close();
            
            return true;
          }
          catch(Exception) {
            return false;
          }
        }

        /// <summary>
        /// The default file name is a prefix plus the current time. The log line is written as soon
        /// as the user confirms, before the export runs, so it is recorded whatever the outcome.
        /// </summary>
        public void ShowExportDialog()
        {
          string prefix = StringTable.LookupString1957();
          System.DateTime now = DateTime.Now;
          now = now.ToLocalTime();
          string defaultName = prefix + now.ToString(StringTable.LookupString627());
          string fileName = defaultName + StringTable.LookupString1958();
          string action = StringTable.LookupString1959();
          using(SaveFileDialog dialog = new SaveFileDialog())
          {
            dialog.Filter = StringTable.LookupString1960();
            dialog.FileName = defaultName;
            dialog.DefaultExt = StringTable.LookupString1961();
            if(dialog.ShowDialog() == DialogResult.OK)
            {
              this.WriteLog(action, fileName, StringTable.LookupString23(), StringTable.LookupString23());
              string path = dialog.FileName.ToString();
              // The folder part is everything before the last separator in the chosen path; it is
              // only used to search for the file to delete.
              int separatorIndex = path.LastIndexOf(StringTable.LookupString633());
              string directory = path.Substring(0, separatorIndex);
              this.exportSucceeded = this.ExportGridToCsv(directory, fileName, path);
              new global::Shell.NoticeForm { Message = this.exportSucceeded ? this.firstText : this.secondText, Title = StringTable.LookupString23() }.ShowDialog(this);
            }
          }
        }

        private void MainForm3_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Expects a grid of at least eight columns, with row as the index of the row just added.
        /// The argument order differs from the column order only in that each value goes to the
        /// column of the same ordinal.
        /// </summary>
        public void AddRow(string first, string second, string third, string fourth, string fifth, string sixth, string seventh, int row, string eighth)
        {
          this.grid.Rows.Add();
          this.grid[this.firstColumn, row].Value = first.ToString();
          this.grid[this.secondColumn, row].Value = second.ToString();
          this.grid[this.thirdColumn, row].Value = third.ToString();
          this.grid[this.fourthColumn, row].Value = fourth.ToString();
          this.grid[this.seventhColumn, row].Value = seventh.ToString();
          this.grid[this.fifthColumn, row].Value = fifth.ToString();
          this.grid[this.sixthColumn, row].Value = sixth.ToString();
          this.grid[this.eighthColumn, row].Value = eighth.ToString();
        }
        protected override void Dispose(bool disposing)
        {
          if(disposing && (this.components != null))
          {
            this.components.Dispose();
          }
          base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the grid, two hidden not-found labels, the reload and close buttons, and connects
        /// the load, close and click handlers.
        /// </summary>
        private void InitializeComponent()
        {
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm3));
          this.grid = new System.Windows.Forms.DataGridView();
          this.notFoundLabel = new System.Windows.Forms.Label();
          this.notFoundIconLabel = new System.Windows.Forms.Label();
          this.reloadButton = new System.Windows.Forms.Button();
          this.closeButton = new System.Windows.Forms.Button();
          ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
          this.SuspendLayout();
          // 
          // grid
          // 
          this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
          | System.Windows.Forms.AnchorStyles.Left)
          | System.Windows.Forms.AnchorStyles.Right)));
          this.grid.BackgroundColor = System.Drawing.SystemColors.ActiveBorder;
          this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
          this.grid.Cursor = System.Windows.Forms.Cursors.Default;
          this.grid.EnableHeadersVisualStyles = false;
          this.grid.Location = new System.Drawing.Point(2, 3);
          this.grid.Name = StringTable.LookupString39();
          this.grid.ReadOnly = true;
          this.grid.RowTemplate.Height = 24;
          this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
          this.grid.Size = new System.Drawing.Size(1174, 480);
          this.grid.TabIndex = 0;
          // 
          // notFoundLabel
          // 
          this.notFoundLabel.AutoSize = true;
          this.notFoundLabel.BackColor = System.Drawing.SystemColors.ActiveBorder;
          this.notFoundLabel.Font = new System.Drawing.Font(StringTable.LookupString21(), 18f, System.Drawing.FontStyle.Bold);
          this.notFoundLabel.ForeColor = System.Drawing.Color.Red;
          this.notFoundLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
          this.notFoundLabel.Location = new System.Drawing.Point(32, 250);
          this.notFoundLabel.Name = StringTable.LookupString106();
          this.notFoundLabel.Size = new System.Drawing.Size(234, 31);
          this.notFoundLabel.TabIndex = 30;
          this.notFoundLabel.Text = StringTable.LookupString1962();
          this.notFoundLabel.Visible = false;
          // 
          // notFoundIconLabel
          // 
          this.notFoundIconLabel.BackColor = System.Drawing.SystemColors.ActiveBorder;
          this.notFoundIconLabel.Image = (System.Drawing.Image)(global::Shell.ImageResources.NotFoundImage());
          this.notFoundIconLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
          this.notFoundIconLabel.Location = new System.Drawing.Point(5, 250);
          this.notFoundIconLabel.Name = StringTable.LookupString108();
          this.notFoundIconLabel.Size = new System.Drawing.Size(30, 31);
          this.notFoundIconLabel.TabIndex = 29;
          this.notFoundIconLabel.UseWaitCursor = true;
          this.notFoundIconLabel.Visible = false;
          // 
          // reloadButton
          // 
          this.reloadButton.Location = new System.Drawing.Point(932, 296);
          this.reloadButton.Name = StringTable.LookupString1963();
          this.reloadButton.Size = new System.Drawing.Size(75, 23);
          this.reloadButton.TabIndex = 31;
          this.reloadButton.Text = StringTable.LookupString1963();
          this.reloadButton.UseVisualStyleBackColor = true;
          this.reloadButton.Click += new System.EventHandler(this.ReloadButton_Click);
          // 
          // closeButton
          // 
          this.closeButton.Dock = System.Windows.Forms.DockStyle.Bottom;
          this.closeButton.Font = new System.Drawing.Font(StringTable.LookupString21(), 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
          this.closeButton.Location = new System.Drawing.Point(0, 483);
          this.closeButton.Name = StringTable.LookupString1964();
          this.closeButton.Size = new System.Drawing.Size(1177, 48);
          this.closeButton.TabIndex = 32;
          this.closeButton.Text = StringTable.LookupString102();
          this.closeButton.UseVisualStyleBackColor = true;
          this.closeButton.Click += new System.EventHandler(this.CloseButton_Click);
          // 
          // MainForm3
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.BackColor = System.Drawing.Color.DimGray;
          this.ClientSize = new System.Drawing.Size(1177, 531);
          this.Controls.Add(this.closeButton);
          this.Controls.Add(this.notFoundLabel);
          this.Controls.Add(this.notFoundIconLabel);
          this.Controls.Add(this.grid);
          this.Controls.Add(this.reloadButton);
          this.Icon = global::Shell.AppIcon.GetIcon();
          this.Name = StringTable.LookupString1965();
          this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
          this.Text = StringTable.LookupString1966();
          this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm3_FormClosed);
          this.Load += new System.EventHandler(this.MainForm3_Load);
          ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
          this.ResumeLayout(false);
          this.PerformLayout();
        }
    }

}
