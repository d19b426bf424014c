/*
 * Shows a read-only grid with one row per entry string: two text columns (card and registration
 * number) and six status columns drawn as icons. The Load handler runs the steps in a fixed order.
 * ConfigureGrid builds the eight columns and stores their indices in fields. LoadSettings reads
 * language data. PopulateRows then parses each entry and calls SetCell, which turns a state/flag
 * pair into an icon loaded from disk. The column index fields are the state shared between grid
 * construction and row filling, so both depend on the same column order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using App.Strings;
using Shell;

namespace Records
{
    public class MainForm : Form
    {
        public string SourcePath { get; set; }
        /// <summary>
        /// Each string holds three '$'-separated parts: card number, registration number, then a
        /// JSON object. Set it before the form loads, because the Load handler reads it.
        /// </summary>
        public List<string> Entries { get; set; }
        JObject mergedLanguages;
        bool tableLoaded = false;

        /// <summary>
        /// These indices stay at zero until ConfigureGrid assigns them, so PopulateRows must not
        /// run before it.
        /// </summary>
        int cardNumberColumn;           //卡片号码
        int registrationNumberColumn;   //注册号码
        int powerOnColumn;              //1-开机
        int averageUsageColumn;         //2-平均使用量
        int averageRateColumn;          //3-平均使用率
        int peakUsageColumn;            //4-尖峰使用量
        int peakRateColumn;             //5-尖峰使用率
        int dataMonitorColumn;          //6-数据监视
        int lastColumn;                 //List最后一列

        private System.ComponentModel.IContainer components = null;
        private DataGridView dataGridView;

        /// <summary>
        /// 窗口初始化
        /// </summary>
        public MainForm()
        {
            // InitializeComponent has already created the grid and subscribed the Load handler
            // when the form is passed to the theme hook.
            InitializeComponent();

            Theme.HookFormLoad(this);
        }
        /// <summary>
        /// 窗口加载时触发
        /// </summary>
        private void WindowsFormsDataMonitorDialogUi_Load(object sender, EventArgs e)
        {
            Icon = AppIcon.GetIcon();      //設定窗口图标
            // Grid setup has to come first: it creates the columns and sets the index fields and
            // the 70-pixel template height that the rows added later inherit.
            ConfigureGrid();      //把DataGridView做相关的设置
            LoadSettings();
            // Inside this class this call binds to the private Update method declared below, not
            // to Control.Update.
            Update();
            PopulateRows();
        }

        /// <summary>
        /// 把資料添加到表格里
        /// </summary>
        public void PopulateRows()
        {
            // Each entry adds exactly one row, so rowIndex stays equal to the position of the row
            // just added.
            int rowIndex = 0;
            foreach (string entry in Entries)
            {
                // Any '$' inside the JSON would split it as well, so parts[2] holds only the text
                // up to the next '$'. Fewer than three parts makes the indexing below throw.
                string[] parts = entry.Split('$');
                dataGridView.Rows.Add();
                // These calls pass a different kind string from the status cells. SetCell stores
                // state as text when the kind contains neither icon marker.
                SetCell(rowIndex, cardNumberColumn, parts[0], StringTable.LookupString23(), StringTable.LookupString70());
                SetCell(rowIndex, registrationNumberColumn, parts[1], StringTable.LookupString23(), StringTable.LookupString70());
                // Each property names one status. Its value must be a JSON array whose first two
                // items convert to int, or the cast and conversions throw.
                foreach (var key in JObject.Parse(parts[2]))
                {
                    string name = key.Key;

                    JArray values = (JArray)key.Value;
                    int state = (int)values[0];
                    int flag = (int)values[1];
                    // A name that matches none of the six status strings writes nothing. State and
                    // flag go on as decimal text, which SetCell compares against its reference
                    // string.
                    if (name == StringTable.LookupString919())
                        SetCell(rowIndex, powerOnColumn, state.ToString(), flag.ToString(), StringTable.LookupString2478());
                    else if (name == StringTable.LookupString920())
                        SetCell(rowIndex, averageUsageColumn, state.ToString(), flag.ToString(), StringTable.LookupString2478());
                    else if (name == StringTable.LookupString921())
                        SetCell(rowIndex, averageRateColumn, state.ToString(), flag.ToString(), StringTable.LookupString2478());
                    else if (name == StringTable.LookupString922())
                        SetCell(rowIndex, peakUsageColumn, state.ToString(), flag.ToString(), StringTable.LookupString2478());
                    else if (name == StringTable.LookupString923())
                        SetCell(rowIndex, peakRateColumn, state.ToString(), flag.ToString(), StringTable.LookupString2478());
                    else if (name == StringTable.LookupString926())
                        SetCell(rowIndex, dataMonitorColumn, state.ToString(), flag.ToString(), StringTable.LookupString2478());
                    // After each property, every row in the grid so far gets the placeholder icon
                    // in columns 2 through lastColumn wherever no Image is set yet. The matched
                    // cell is written first, so the placeholder never replaces a real status,
                    // while a later property can still replace a placeholder. An entry whose JSON
                    // has no properties runs no pass, so its cells stay empty until a later
                    // entry's pass reaches them.
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        for (int item = 2; item <= lastColumn; item++)
                        {
                            if (row.Cells[item].Value == null || !(row.Cells[item].Value is Image))
                                SetCell(row.Index, item, StringTable.LookupString1176(), StringTable.LookupString1176(), StringTable.LookupString2479());
                        }
                    }
                }
                // Runs after every entry, so no row is left highlighted after the adds.
                dataGridView.ClearSelection();
                dataGridView.AllowUserToAddRows = false;
                dataGridView.AllowUserToDeleteRows = true;
                rowIndex += 1;
            }
        }
        /// <summary>
        /// 添加图标
        /// </summary>
        private void SetCell(int row, int column, string state, string flag, string kind)
        {
            // kind is matched as a substring, not by equality. With the status marker, the image
            // depends on state and flag: both equal to the reference string gives one icon, state
            // equal but flag different gives a second, and any other state gives a third, whatever
            // the flag. Each call reads the file from disk anew, so a missing file throws at the
            // cell being set.
            if (kind.IndexOf(StringTable.LookupString2478()) >= 0)
            {
                if (state == StringTable.LookupString1284())
                {
                    if (flag == StringTable.LookupString1284())
                        dataGridView[column, row].Value = Image.FromFile(StringTable.LookupString2480());
                    else
                        dataGridView[column, row].Value = Image.FromFile(StringTable.LookupString2481());
                }
                else
                    dataGridView[column, row].Value = Image.FromFile(StringTable.LookupString2482());
            }
            else if (kind.IndexOf(StringTable.LookupString2479()) >= 0)
            {
                // The placeholder kind ignores state and flag and always loads the same image.
                dataGridView[column, row].Value = Image.FromFile(StringTable.LookupString2483());
            }
            else
                dataGridView[column, row].Value = state.ToString();
        }

        private void Update()
        {
            if (tableLoaded == true)
            {
            }
        }

        /// <summary>
        /// Caches the merged language data. SourcePath is used here as a language key and is reset
        /// to a default when the language manager does not recognise it.
        /// </summary>
        public void LoadSettings()
        {
            mergedLanguages = LanguageManager.GetMergedLanguages();
            if (LanguageManager.HasLanguage(SourcePath) == false)
            {
                SourcePath = StringTable.LookupString17();
            }
        }

        public void ConfigureGrid()
        {
            dataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView.RowHeadersVisible = false;
            dataGridView.Font = new Font(StringTable.LookupString21(), 12);
            dataGridView.DefaultCellStyle.Font = new Font(StringTable.LookupString21(), 12);

            // ColumnCount creates two plain text columns. The six image columns added below follow
            // them at indices 2 to 7, which is why the index fields are numbered this way.
            int mN = 2; //初始栏位
            dataGridView.ColumnCount = mN;
            dataGridView.ColumnHeadersVisible = true;

            // Overrides the 24-pixel template height set in InitializeComponent. It only affects
            // rows added after this point, so it must come before PopulateRows.
            dataGridView.RowTemplate.Height = 70; //修改列表高度

            cardNumberColumn = 0;   //卡片号码
            registrationNumberColumn = 1;   //注册号码
            powerOnColumn = 2;      //1-开机
            averageUsageColumn = 3;      //2-平均使用量
            averageRateColumn = 4;      //3-平均使用率
            peakUsageColumn = 5;      //4-尖峰使用量
            peakRateColumn = 6;      //5-尖峰使用率
            dataMonitorColumn = 7;      //6-数据监视
            lastColumn = dataMonitorColumn;                //本菜单List共有【8】个列-项【0~7】
            dataGridView.Columns[cardNumberColumn].Name = StringTable.LookupString2484();     //全体节点清单的数据集名称
            dataGridView.Columns[registrationNumberColumn].Name = StringTable.LookupString2485();      //全体节点清单的数据集名称

            // The Columns.Add order below has to match the index fields: the first image column
            // lands at powerOnColumn (2) and the last at dataMonitorColumn (7).
            DataGridViewImageColumn dataGridViewImageColumn = new DataGridViewImageColumn();
            dataGridViewImageColumn.HeaderText = StringTable.LookupString72();
            dataGridViewImageColumn.Name = StringTable.LookupString72();
            dataGridView.Columns.Add(dataGridViewImageColumn);

            DataGridViewImageColumn Col2 = new DataGridViewImageColumn();
            Col2.HeaderText = StringTable.LookupString2486();
            Col2.Name = StringTable.LookupString79();
            dataGridView.Columns.Add(Col2);

            DataGridViewImageColumn Col3 = new DataGridViewImageColumn();
            Col3.HeaderText = StringTable.LookupString2487();
            Col3.Name = StringTable.LookupString80();
            dataGridView.Columns.Add(Col3);

            DataGridViewImageColumn Col5 = new DataGridViewImageColumn();
            Col5.HeaderText = StringTable.LookupString75();
            Col5.Name = StringTable.LookupString81();
            dataGridView.Columns.Add(Col5);

            DataGridViewImageColumn Col6 = new DataGridViewImageColumn();
            Col6.HeaderText = StringTable.LookupString76();
            Col6.Name = StringTable.LookupString82();
            dataGridView.Columns.Add(Col6);

            DataGridViewImageColumn Col7 = new DataGridViewImageColumn();
            Col7.HeaderText = StringTable.LookupString77();
            Col7.Name = StringTable.LookupString77();
            dataGridView.Columns.Add(Col7);

            dataGridView.Columns[cardNumberColumn].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView.Columns[registrationNumberColumn].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView.Columns[powerOnColumn].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView.Columns[averageUsageColumn].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView.Columns[averageRateColumn].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView.Columns[peakUsageColumn].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView.Columns[peakRateColumn].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView.Columns[dataMonitorColumn].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // The first seven columns add up to 1200 pixels (160 + 140 + 5 × 180). The last
            // column's Fill mode gives it whatever width is left, so its 180 is only a starting
            // value.
            dataGridView.Columns[cardNumberColumn].Width = 160;//全体节点清单的栏位宽度
            dataGridView.Columns[registrationNumberColumn].Width = 140;//全体节点清单的栏位宽度
            dataGridView.Columns[powerOnColumn].Width = 180;//全体节点清单的栏位宽度
            dataGridView.Columns[averageUsageColumn].Width = 180;//全体节点清单的栏位宽度
            dataGridView.Columns[averageRateColumn].Width = 180;//全体节点清单的栏位宽度
            dataGridView.Columns[peakUsageColumn].Width = 180;//全体节点清单的栏位宽度
            dataGridView.Columns[peakRateColumn].Width = 180;//全体节点清单的栏位宽度
            dataGridView.Columns[dataMonitorColumn].Width = 180;//全体节点清单的栏位宽度
            dataGridView.Columns[dataMonitorColumn].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            dataGridView.ColumnHeadersDefaultCellStyle.BackColor = Color.DimGray;
            dataGridView.ColumnHeadersDefaultCellStyle.ForeColor = Color.Snow;
            // The header colours set above only show when header visual styles are turned off.
            dataGridView.EnableHeadersVisualStyles = false;
        }

        /// <summary>
        /// Releases the designer container only on an explicit dispose, then lets Form release the
        /// grid and its own handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the grid docked to fill the form, read-only with whole-row selection, and
        /// subscribes the Load handler that drives the setup sequence.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.dataGridView = new DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.BackgroundColor = SystemColors.ActiveBorder;
            this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Cursor = Cursors.Default;
            this.dataGridView.Dock = DockStyle.Fill;
            this.dataGridView.EnableHeadersVisualStyles = false;
            this.dataGridView.Location = new Point(0, 0);
            this.dataGridView.Name = StringTable.LookupString39();
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowTemplate.Height = 24;
            this.dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.Size = new Size(1421, 439);
            this.dataGridView.TabIndex = 2;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.DimGray;
            this.ClientSize = new Size(1421, 439);
            this.Controls.Add(this.dataGridView);
            this.Icon = AppIcon.GetIcon();
            this.Name = StringTable.LookupString2488();
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = StringTable.LookupString2489();
            this.Load += new EventHandler(this.WindowsFormsDataMonitorDialogUi_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
