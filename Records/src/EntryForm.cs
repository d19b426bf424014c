/*
 * Collects up to three short text entries in a fixed-size dialog and previews two combined strings
 * built from one of them. At Load, Resizeall hides the rows whose flags are set and writes
 * captions for the rest. MinWidth then measures those captions and gives each visible row the same
 * key-column width. Every keystroke passes through OnTextBoxKeyPress. Every text change rebuilds
 * both preview labels from the box the row flags select. The OK button copies the boxes into the
 * value fields that the caller reads through the getter methods.
 */
using System;
using System.Windows.Forms;
using App.Strings;
using System.Drawing;

namespace Records
{
    /// <summary>
    /// Entry dialog with three optional input rows and a live preview of the combined serial text.
    /// The caller sets the row flags and the identifier before showing it, then reads the values
    /// back after it closes.
    /// </summary>
    public class EntryForm : Form
    {
        /// <summary>
        /// Starts null. If Load runs before it is set, string concatenation treats null as empty,
        /// so the captions show only the surrounding StringTable text.
        /// </summary>
        string identifier;
        /// <summary>
        /// The row flags are only read in the Load handler and in the preview, so set them before
        /// the form is shown.
        /// </summary>
        public bool FirstRowHidden = false;
        public bool SecondRowHidden = false;
        public bool ThirdRowHidden = false;
        /// <summary>
        /// These hold null until a setter runs. The OK button fills the first, second and third
        /// values.
        /// </summary>
        string lastValue;
        string secondValue;
        string thirdValue;
        string firstValue;
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private TextBox textBoxQty;
        private Button buttonOk;
        private Label labelSn;
        private Label labelSnC;
        private GroupBox groupBox1;
        private Label labelFwPath;
        private Label labelEnc;
        private TextBox textBoxEnc;
        private TextBox textBoxFwPath;
        private TableLayoutPanel tableLayoutPanelQty;
        private TableLayoutPanel tableLayoutPanelPath;
        private TableLayoutPanel tableLayoutPanelEnc;


        /// <summary>
        /// Read once per instance. The designer gives labelSnC and labelSn the same text as the
        /// first two fields, so before any typing the previews show just these leading parts.
        /// </summary>
        private string szETHcUSB = StringTable.uR();
        private string szETCc = StringTable.ur();
        private string szUSBc = StringTable.uS();
        private string szETHC = StringTable.us();
        public EntryForm()
        {
            InitializeComponent();
            Theme.HookFormLoad(this);
        }

        #region 共用變數
        /// <summary>
        /// The identifier is built into the row captions at Load, so set it before showing the
        /// form.
        /// </summary>
        public string Identifier()
        {
            return identifier;
        }
        public void Identifier(string s)
        {
            identifier = s;
        }
        #endregion

        #region 共用函式
        /// <summary>
        /// gp picks the SizeType of the first column. Whenever ApplyKeyColumnWidth runs later on
        /// the same panel, it replaces both column styles.
        /// </summary>
        private void ResetPanelStyles(TableLayoutPanel tlp, int gp)
        {
            // Remove and reset all column styles
            tlp.ColumnStyles.Clear();
            // SizeType is an enum where AutoSize is 0 and Percent is 2. Adding 2 therefore gives
            // Percent, and adding 0 leaves AutoSize.
            tlp.ColumnStyles.Add(new ColumnStyle((SizeType)(SizeType.AutoSize + gp)));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));

            // Remove and reset all row styles
            tlp.RowStyles.Clear();
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        }

        public string LastValue()
        {
            return lastValue;
        }

        public void LastValue(string s)
        {
            lastValue = s;
        }

        public string FirstValue()
        {
            return firstValue;
        }

        public void FirstValue(string s)
        {
            firstValue = s;
        }

        public string SecondValue()
        {
            return secondValue;
        }

        public void SecondValue(string s)
        {
            secondValue = s;
        }

        public string ThirdValue()
        {
            return thirdValue;
        }

        public void ThirdValue(string s)
        {
            thirdValue = s;
        }

        /// <summary>
        /// All three boxes share this handler. It ignores sender and rereads the box chosen by the
        /// flags, so typing in another box refreshes the preview with that box's unchanged text.
        /// ThirdRowHidden is not read here: with the first two rows hidden, textBoxFwPath is used
        /// whatever that flag holds.
        /// </summary>
        private void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            if (!FirstRowHidden)
            {
                // The preview follows the first visible row. It uses the quantity box, then the
                // box in the path row, then the box in the last row.
                labelSnC.Text = szETHcUSB + StringTable.LookupString38() + textBoxQty.Text + szUSBc;
                labelSn.Text = szETCc + StringTable.LookupString38() + textBoxQty.Text + szETHC;
            }
            else
            {
                if (!SecondRowHidden)
                {
                    labelSnC.Text = szETHcUSB + StringTable.LookupString38() + textBoxEnc.Text + szUSBc;
                    labelSn.Text = szETCc + StringTable.LookupString38() + textBoxEnc.Text + szETHC;
                }
                else
                {
                    labelSnC.Text = szETHcUSB + StringTable.LookupString38() + textBoxFwPath.Text + szUSBc;
                    labelSn.Text = szETCc + StringTable.LookupString38() + textBoxFwPath.Text + szETHC;
                }
            }
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            // Captions and visibility must be set before measuring, because the width is taken
            // from the final label text.
            Resizeall();
            MinWidth();
        }

        private void Resizeall()
        {
            // 依勾選項目調整視覺狀態
            if (FirstRowHidden)
            {
                tableLayoutPanelQty.Visible = false;
            }
            else
            {
                // The caption is StringTable.uT, the identifier, then LookupString290, and
                // MinWidth measures this final text.
                label1.Text = StringTable.uT() + identifier + StringTable.LookupString290();
                ResetPanelStyles(tableLayoutPanelQty, 2);
            }

            if (SecondRowHidden)
            {
                tableLayoutPanelPath.Visible = false;
            }
            else
            {
                labelFwPath.Text = StringTable.ut() + identifier + StringTable.LookupString290();
                ResetPanelStyles(tableLayoutPanelPath, 2);
            }

            if (ThirdRowHidden)
            {
                tableLayoutPanelEnc.Visible = false;
            }
            else
            {
                labelEnc.Text = StringTable.uU() + identifier + StringTable.LookupString290();
                // This row's first column gets AutoSize (0), while the other two rows get Percent
                // (2).
                ResetPanelStyles(tableLayoutPanelEnc, 0);
            }

        }

        private void MinWidth()
        {
            // Example: captions measuring 112, 114 and 124 pixels give 124 + 6 = 130. Each visible
            // row then gets a 130-pixel key column and a 60-pixel value column.
            int minWidth = GetMaxLabelWidth(label1, labelFwPath, labelEnc);
            ApplyKeyColumnWidth(tableLayoutPanelQty, minWidth);
            ApplyKeyColumnWidth(tableLayoutPanelPath, minWidth);
            ApplyKeyColumnWidth(tableLayoutPanelEnc, minWidth);
        }

        private void ApplyKeyColumnWidth(TableLayoutPanel tlp, int gp)
        {
            // Hidden panels keep their styles, so their labels take no part in the shared width.
            if (!tlp.Visible) return;

            // Resize key and value column for property's TableLayoutPanel to the minimum width required.
            tlp.ColumnStyles.Clear();
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, gp));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));
        }

        /// <summary>
        /// Measures with each label's own font. If every label is skipped, the result is only the
        /// 6-pixel padding.
        /// </summary>
        private int GetMaxLabelWidth(params Label[] labels)
        {
            //Find the max label size between those passed in
            int MinWidth = 0;

            foreach (Label label in labels)
            {
                // Labels that report not visible are skipped, so a hidden row cannot widen the key
                // column.
                if (label.Visible == false) continue;

                //Measure the label width
                Size tSize = System.Windows.Forms.TextRenderer.MeasureText(label.Text, label.Font);
                MinWidth = Math.Max(MinWidth, tSize.Width);
            }

            //Add padding to the label width
            return MinWidth + 6;
        }

        #endregion

        #region 表單

        /// <summary>
        /// Wired to FormClosing with an empty body, so closing by any route leaves the value fields
        /// as they were.
        /// </summary>
        private void EntryForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }
        #endregion

        #region 點按

        /// <summary>
        /// The form closes without setting a DialogResult, so the caller reads the values through
        /// the getters. Each value is taken from a specific text box.
        /// </summary>
        private void OnButtonOkClick(object sender, EventArgs e)
        {
            // textBoxEnc sits in the path row and textBoxFwPath in the last row. SecondValue
            // therefore holds the second row's text and ThirdValue the third's. Boxes in hidden
            // rows are still read.
            FirstValue(textBoxQty.Text);
            SecondValue(textBoxEnc.Text);
            ThirdValue(textBoxFwPath.Text);
            Close();
        }
        #endregion

        #region 輸入框
        private void OnTextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            // The boxes are Multiline, so Enter would insert a line break. Swallowing CR and LF
            // keeps each value on one line.
            if (e.KeyChar == '\r' || e.KeyChar == '\r' || e.KeyChar == '\n')
            {
                e.Handled = true;
            }

            // Control keys such as Backspace return early, so they still work when the length
            // limit is reached.
            if (Char.IsControl(e.KeyChar))
            {
                return;
            }
            else if (!Char.IsLetterOrDigit(e.KeyChar) &&
                e.KeyChar != '/')
            {
                e.Handled = true;
            }

            // 0xa is 10 characters. The limit is checked against the box that raised the
            // event.
            if (((TextBox)sender).Text.Length >= 0xa)
                e.Handled = true;
        }
        #endregion

        #region 預設
        /// <summary>
        /// This disposes the designer-created components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Builds the fixed layout. The three rows sit at y 0, 32 and 61 above the preview group
        /// box, and every box sends TextChanged and KeyPress to the shared handlers. Equal minimum
        /// and maximum sizes hold the window at 820 by 336.
        /// </summary>
        private void InitializeComponent()
        {

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EntryForm));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxQty = new System.Windows.Forms.TextBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.labelSnC = new System.Windows.Forms.Label();
            this.labelSn = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelFwPath = new System.Windows.Forms.Label();
            this.labelEnc = new System.Windows.Forms.Label();
            this.textBoxEnc = new System.Windows.Forms.TextBox();
            this.textBoxFwPath = new System.Windows.Forms.TextBox();
            this.tableLayoutPanelQty = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelPath = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelEnc = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanelQty.SuspendLayout();
            this.tableLayoutPanelPath.SuspendLayout();
            this.tableLayoutPanelEnc.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AllowDrop = true;
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoEllipsis = true;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(0, 6);
            this.label1.Margin = new System.Windows.Forms.Padding(0, 6, 6, 6);
            this.label1.Name = StringTable.uu();
            this.label1.Size = new System.Drawing.Size(112, 20);
            this.label1.TabIndex = 1;
            this.label1.Text = StringTable.uV();
            // 
            // textBoxQty
            // 
            this.textBoxQty.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.textBoxQty.Location = new System.Drawing.Point(155, 3);
            this.textBoxQty.Multiline = true;
            this.textBoxQty.Name = StringTable.uv();
            this.textBoxQty.Size = new System.Drawing.Size(198, 26);
            this.textBoxQty.TabIndex = 2;
            this.textBoxQty.TextChanged += new System.EventHandler(this.OnTextBoxTextChanged);
            this.textBoxQty.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnTextBoxKeyPress);
            // 
            // buttonOk
            // 
            this.buttonOk.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.buttonOk.Image = ((System.Drawing.Image)(resources.GetObject(StringTable.uW())));
            this.buttonOk.Location = new System.Drawing.Point(732, 251);
            this.buttonOk.Name = StringTable.uw();
            this.buttonOk.Size = new System.Drawing.Size(70, 44);
            this.buttonOk.TabIndex = 7;
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.OnButtonOkClick);
            // 
            // labelSnC
            // 
            this.labelSnC.AutoSize = true;
            this.labelSnC.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.labelSnC.Location = new System.Drawing.Point(10, 34);
            this.labelSnC.Name = StringTable.uX();
            this.labelSnC.Size = new System.Drawing.Size(70, 21);
            this.labelSnC.TabIndex = 8;
            this.labelSnC.Text = StringTable.uR();
            // 
            // labelSn
            // 
            this.labelSn.AutoSize = true;
            this.labelSn.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.labelSn.Location = new System.Drawing.Point(10, 83);
            this.labelSn.Name = StringTable.ux();
            this.labelSn.Size = new System.Drawing.Size(88, 21);
            this.labelSn.TabIndex = 8;
            this.labelSn.Text = StringTable.ur();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelSn);
            this.groupBox1.Controls.Add(this.labelSnC);
            this.groupBox1.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.groupBox1.Location = new System.Drawing.Point(4, 102);
            this.groupBox1.Name = StringTable.LookupString179();
            this.groupBox1.Size = new System.Drawing.Size(800, 145);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = StringTable.uY();
            // 
            // labelFwPath
            // 
            this.labelFwPath.AllowDrop = true;
            this.labelFwPath.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelFwPath.AutoEllipsis = true;
            this.labelFwPath.AutoSize = true;
            this.labelFwPath.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold);
            this.labelFwPath.Location = new System.Drawing.Point(0, 6);
            this.labelFwPath.Margin = new System.Windows.Forms.Padding(0, 6, 6, 6);
            this.labelFwPath.Name = StringTable.uy();
            this.labelFwPath.Size = new System.Drawing.Size(114, 17);
            this.labelFwPath.TabIndex = 1;
            this.labelFwPath.Text = StringTable.uZ();
            // 
            // labelEnc
            // 
            this.labelEnc.AllowDrop = true;
            this.labelEnc.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelEnc.AutoEllipsis = true;
            this.labelEnc.AutoSize = true;
            this.labelEnc.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold);
            this.labelEnc.Location = new System.Drawing.Point(0, 6);
            this.labelEnc.Margin = new System.Windows.Forms.Padding(0, 6, 6, 6);
            this.labelEnc.Name = StringTable.uz();
            this.labelEnc.Size = new System.Drawing.Size(124, 19);
            this.labelEnc.TabIndex = 1;
            this.labelEnc.Text = StringTable.VA();
            // 
            // textBoxEnc
            // 
            this.textBoxEnc.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.textBoxEnc.Location = new System.Drawing.Point(156, 3);
            this.textBoxEnc.Multiline = true;
            this.textBoxEnc.Name = StringTable.Va();
            this.textBoxEnc.Size = new System.Drawing.Size(198, 23);
            this.textBoxEnc.TabIndex = 2;
            this.textBoxEnc.TextChanged += new System.EventHandler(this.OnTextBoxTextChanged);
            this.textBoxEnc.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnTextBoxKeyPress);
            // 
            // textBoxFwPath
            // 
            this.textBoxFwPath.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.textBoxFwPath.Location = new System.Drawing.Point(155, 3);
            this.textBoxFwPath.Multiline = true;
            this.textBoxFwPath.Name = StringTable.VB();
            this.textBoxFwPath.Size = new System.Drawing.Size(198, 25);
            this.textBoxFwPath.TabIndex = 2;
            this.textBoxFwPath.TextChanged += new System.EventHandler(this.OnTextBoxTextChanged);
            this.textBoxFwPath.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnTextBoxKeyPress);
            // 
            // tableLayoutPanelQty
            // 
            this.tableLayoutPanelQty.ColumnCount = 2;
            this.tableLayoutPanelQty.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 18.98263F));
            this.tableLayoutPanelQty.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 81.01737F));
            this.tableLayoutPanelQty.Controls.Add(this.textBoxQty, 1, 0);
            this.tableLayoutPanelQty.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanelQty.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanelQty.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelQty.Name = StringTable.Vb();
            this.tableLayoutPanelQty.RowCount = 1;
            this.tableLayoutPanelQty.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelQty.Size = new System.Drawing.Size(804, 32);
            this.tableLayoutPanelQty.TabIndex = 0;
            // 
            // tableLayoutPanelPath
            // 
            this.tableLayoutPanelPath.ColumnCount = 2;
            this.tableLayoutPanelPath.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 19.1067F));
            this.tableLayoutPanelPath.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 80.8933F));
            this.tableLayoutPanelPath.Controls.Add(this.labelFwPath, 0, 0);
            this.tableLayoutPanelPath.Controls.Add(this.textBoxEnc, 1, 0);
            this.tableLayoutPanelPath.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanelPath.Location = new System.Drawing.Point(0, 32);
            this.tableLayoutPanelPath.Name = StringTable.VC();
            this.tableLayoutPanelPath.RowCount = 1;
            this.tableLayoutPanelPath.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelPath.Size = new System.Drawing.Size(804, 29);
            this.tableLayoutPanelPath.TabIndex = 12;
            // 
            // tableLayoutPanelEnc
            // 
            this.tableLayoutPanelEnc.ColumnCount = 2;
            this.tableLayoutPanelEnc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 18.98263F));
            this.tableLayoutPanelEnc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 81.01737F));
            this.tableLayoutPanelEnc.Controls.Add(this.textBoxFwPath, 1, 0);
            this.tableLayoutPanelEnc.Controls.Add(this.labelEnc, 0, 0);
            this.tableLayoutPanelEnc.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanelEnc.Location = new System.Drawing.Point(0, 61);
            this.tableLayoutPanelEnc.Name = StringTable.Vc();
            this.tableLayoutPanelEnc.RowCount = 1;
            this.tableLayoutPanelEnc.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelEnc.Size = new System.Drawing.Size(804, 31);
            this.tableLayoutPanelEnc.TabIndex = 13;
            // 
            // EntryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.ClientSize = new System.Drawing.Size(804, 297);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.tableLayoutPanelEnc);
            this.Controls.Add(this.tableLayoutPanelPath);
            this.Controls.Add(this.tableLayoutPanelQty);
            this.Controls.Add(this.buttonOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject(StringTable.LookupString58())));
            this.MaximumSize = new System.Drawing.Size(820, 336);
            this.MinimumSize = new System.Drawing.Size(820, 336);
            this.Name = StringTable.VD();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = StringTable.Vd();
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EntryForm_FormClosing);
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanelQty.ResumeLayout(false);
            this.tableLayoutPanelQty.PerformLayout();
            this.tableLayoutPanelPath.ResumeLayout(false);
            this.tableLayoutPanelPath.PerformLayout();
            this.tableLayoutPanelEnc.ResumeLayout(false);
            this.tableLayoutPanelEnc.PerformLayout();
            this.ResumeLayout(false);
        }


        #endregion
    }
}
