using App.Strings;

namespace Records
{
    partial class InstallerForm
    {
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallerForm));
            this.grp_RepairZip = new System.Windows.Forms.GroupBox();
            this.txtCMPPath = new System.Windows.Forms.TextBox();
            this.txtSelectedZIPPath = new System.Windows.Forms.TextBox();
            this.btn_FileRefCmp = new ThemedButton();
            this.btn_FileRef = new ThemedButton();
            this.grp_PassZip = new System.Windows.Forms.GroupBox();
            this.txtSelectedPassZIPPath = new System.Windows.Forms.TextBox();
            this.btn_FileRefPass = new ThemedButton();
            this.btn_AllSelectorUnselect = new ThemedButton();
            this.btn_Create = new ThemedButton();
            this.grp_RepairZip.SuspendLayout();
            this.grp_PassZip.SuspendLayout();
            this.SuspendLayout();
            // 
            // grp_RepairZip
            // 
            this.grp_RepairZip.Controls.Add(this.txtCMPPath);
            this.grp_RepairZip.Controls.Add(this.txtSelectedZIPPath);
            this.grp_RepairZip.Controls.Add(this.btn_FileRefCmp);
            this.grp_RepairZip.Controls.Add(this.btn_FileRef);
            this.grp_RepairZip.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold);
            this.grp_RepairZip.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.grp_RepairZip.Location = new System.Drawing.Point(3, 2);
            this.grp_RepairZip.Name = StringTable.LookupString144();
            this.grp_RepairZip.Size = new System.Drawing.Size(433, 163);
            this.grp_RepairZip.TabIndex = 0;
            this.grp_RepairZip.TabStop = false;
            this.grp_RepairZip.Text = StringTable.LookupString145();
            // 
            // txtCMPPath
            // 
            this.txtCMPPath.Location = new System.Drawing.Point(15, 108);
            this.txtCMPPath.Name = StringTable.LookupString146();
            this.txtCMPPath.Size = new System.Drawing.Size(348, 29);
            this.txtCMPPath.TabIndex = 2;
            // 
            // txtSelectedZIPPath
            // 
            this.txtSelectedZIPPath.Location = new System.Drawing.Point(15, 45);
            this.txtSelectedZIPPath.Name = StringTable.LookupString147();
            this.txtSelectedZIPPath.Size = new System.Drawing.Size(348, 29);
            this.txtSelectedZIPPath.TabIndex = 2;
            // 
            // btn_FileRefCmp
            // 
            this.btn_FileRefCmp.BackColor = System.Drawing.Color.Gainsboro;
            this.btn_FileRefCmp.BackgroundColor = System.Drawing.Color.Gainsboro;
            this.btn_FileRefCmp.BorderColor = System.Drawing.Color.PaleVioletRed;
            this.btn_FileRefCmp.BorderRadius = 15;
            this.btn_FileRefCmp.BorderSize = 0;
            this.btn_FileRefCmp.FlatAppearance.BorderSize = 0;
            this.btn_FileRefCmp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_FileRefCmp.ForeColor = System.Drawing.Color.Black;
            this.btn_FileRefCmp.Image = ((System.Drawing.Image)(resources.GetObject(StringTable.LookupString148())));
            this.btn_FileRefCmp.Location = new System.Drawing.Point(369, 106);
            this.btn_FileRefCmp.Name = StringTable.LookupString149();
            this.btn_FileRefCmp.Size = new System.Drawing.Size(40, 30);
            this.btn_FileRefCmp.TabIndex = 0;
            this.btn_FileRefCmp.TextColor = System.Drawing.Color.Black;
            this.btn_FileRefCmp.UseVisualStyleBackColor = false;
            this.btn_FileRefCmp.Click += new System.EventHandler(this.GetChecked_ChangedCmp);
            this.btn_FileRefCmp.Paint += new System.Windows.Forms.PaintEventHandler(this.btn_FileRefCmp_Paint);
            // 
            // btn_FileRef
            // 
            this.btn_FileRef.BackColor = System.Drawing.Color.Gainsboro;
            this.btn_FileRef.BackgroundColor = System.Drawing.Color.Gainsboro;
            this.btn_FileRef.BorderColor = System.Drawing.Color.PaleVioletRed;
            this.btn_FileRef.BorderRadius = 15;
            this.btn_FileRef.BorderSize = 0;
            this.btn_FileRef.FlatAppearance.BorderSize = 0;
            this.btn_FileRef.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_FileRef.ForeColor = System.Drawing.Color.Black;
            this.btn_FileRef.Image = ((System.Drawing.Image)(resources.GetObject(StringTable.LookupString150())));
            this.btn_FileRef.Location = new System.Drawing.Point(369, 43);
            this.btn_FileRef.Name = StringTable.LookupString151();
            this.btn_FileRef.Size = new System.Drawing.Size(40, 30);
            this.btn_FileRef.TabIndex = 0;
            this.btn_FileRef.TextColor = System.Drawing.Color.Black;
            this.btn_FileRef.UseVisualStyleBackColor = false;
            this.btn_FileRef.Click += new System.EventHandler(this.GetChecked_Changed);
            this.btn_FileRef.Paint += new System.Windows.Forms.PaintEventHandler(this.btn_FileRef_Paint);
            // 
            // grp_PassZip
            // 
            this.grp_PassZip.Controls.Add(this.txtSelectedPassZIPPath);
            this.grp_PassZip.Controls.Add(this.btn_FileRefPass);
            this.grp_PassZip.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold);
            this.grp_PassZip.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.grp_PassZip.Location = new System.Drawing.Point(3, 171);
            this.grp_PassZip.Name = StringTable.LookupString152();
            this.grp_PassZip.Size = new System.Drawing.Size(433, 102);
            this.grp_PassZip.TabIndex = 0;
            this.grp_PassZip.TabStop = false;
            this.grp_PassZip.Text = StringTable.LookupString128();
            // 
            // txtSelectedPassZIPPath
            // 
            this.txtSelectedPassZIPPath.Location = new System.Drawing.Point(15, 40);
            this.txtSelectedPassZIPPath.Name = StringTable.LookupString153();
            this.txtSelectedPassZIPPath.Size = new System.Drawing.Size(348, 29);
            this.txtSelectedPassZIPPath.TabIndex = 5;
            // 
            // btn_FileRefPass
            // 
            this.btn_FileRefPass.BackColor = System.Drawing.Color.Gainsboro;
            this.btn_FileRefPass.BackgroundColor = System.Drawing.Color.Gainsboro;
            this.btn_FileRefPass.BorderColor = System.Drawing.Color.PaleVioletRed;
            this.btn_FileRefPass.BorderRadius = 15;
            this.btn_FileRefPass.BorderSize = 0;
            this.btn_FileRefPass.FlatAppearance.BorderSize = 0;
            this.btn_FileRefPass.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_FileRefPass.ForeColor = System.Drawing.Color.Black;
            this.btn_FileRefPass.Image = ((System.Drawing.Image)(resources.GetObject(StringTable.LookupString154())));
            this.btn_FileRefPass.Location = new System.Drawing.Point(369, 38);
            this.btn_FileRefPass.Name = StringTable.LookupString155();
            this.btn_FileRefPass.Size = new System.Drawing.Size(40, 30);
            this.btn_FileRefPass.TabIndex = 3;
            this.btn_FileRefPass.TextColor = System.Drawing.Color.Black;
            this.btn_FileRefPass.UseVisualStyleBackColor = false;
            this.btn_FileRefPass.Click += new System.EventHandler(this.GetChecked_ChangedPass);
            this.btn_FileRefPass.Paint += new System.Windows.Forms.PaintEventHandler(this.btn_FileRefPass_Paint);
            // 
            // btn_AllSelectorUnselect
            // 
            this.btn_AllSelectorUnselect.BackColor = System.Drawing.Color.Gainsboro;
            this.btn_AllSelectorUnselect.BackgroundColor = System.Drawing.Color.Gainsboro;
            this.btn_AllSelectorUnselect.BorderColor = System.Drawing.Color.PaleVioletRed;
            this.btn_AllSelectorUnselect.BorderRadius = 15;
            this.btn_AllSelectorUnselect.BorderSize = 0;
            this.btn_AllSelectorUnselect.FlatAppearance.BorderSize = 0;
            this.btn_AllSelectorUnselect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_AllSelectorUnselect.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.btn_AllSelectorUnselect.ForeColor = System.Drawing.Color.Black;
            this.btn_AllSelectorUnselect.Location = new System.Drawing.Point(265, 288);
            this.btn_AllSelectorUnselect.Name = StringTable.LookupString156();
            this.btn_AllSelectorUnselect.Size = new System.Drawing.Size(175, 50);
            this.btn_AllSelectorUnselect.TabIndex = 0;
            this.btn_AllSelectorUnselect.Text = StringTable.LookupString119();
            this.btn_AllSelectorUnselect.TextColor = System.Drawing.Color.Black;
            this.btn_AllSelectorUnselect.UseVisualStyleBackColor = false;
            this.btn_AllSelectorUnselect.Click += new System.EventHandler(this.btn_AllSelectorUnselect_Click);
            this.btn_AllSelectorUnselect.Paint += new System.Windows.Forms.PaintEventHandler(this.btn_AllSelectorUnselect_Paint);
            // 
            // btn_Create
            // 
            this.btn_Create.BackColor = System.Drawing.Color.Gainsboro;
            this.btn_Create.BackgroundColor = System.Drawing.Color.Gainsboro;
            this.btn_Create.BorderColor = System.Drawing.Color.PaleVioletRed;
            this.btn_Create.BorderRadius = 15;
            this.btn_Create.BorderSize = 0;
            this.btn_Create.Enabled = false;
            this.btn_Create.FlatAppearance.BorderSize = 0;
            this.btn_Create.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Create.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.btn_Create.ForeColor = System.Drawing.Color.Black;
            this.btn_Create.Image = ((System.Drawing.Image)(resources.GetObject(StringTable.LookupString157())));
            this.btn_Create.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btn_Create.Location = new System.Drawing.Point(12, 288);
            this.btn_Create.Name = StringTable.LookupString158();
            this.btn_Create.Size = new System.Drawing.Size(175, 50);
            this.btn_Create.TabIndex = 0;
            this.btn_Create.Text = StringTable.LookupString126();
            this.btn_Create.TextColor = System.Drawing.Color.Black;
            this.btn_Create.UseVisualStyleBackColor = false;
            this.btn_Create.Click += new System.EventHandler(this.CreateBackup_Click);
            this.btn_Create.Paint += new System.Windows.Forms.PaintEventHandler(this.btn_Create_Paint);
            // 
            // InstallerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DimGray;
            this.ClientSize = new System.Drawing.Size(449, 360);
            this.Controls.Add(this.grp_PassZip);
            this.Controls.Add(this.grp_RepairZip);
            this.Controls.Add(this.btn_AllSelectorUnselect);
            this.Controls.Add(this.btn_Create);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject(StringTable.LookupString58())));
            this.Name = StringTable.LookupString159();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = StringTable.LookupString160();
            this.Load += new System.EventHandler(this.FormRecover_Load);
            this.grp_RepairZip.ResumeLayout(false);
            this.grp_RepairZip.PerformLayout();
            this.grp_PassZip.ResumeLayout(false);
            this.grp_PassZip.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox grp_RepairZip;
        private ThemedButton btn_FileRef;
        private System.Windows.Forms.GroupBox grp_PassZip;
        private System.Windows.Forms.TextBox txtCMPPath;
        private System.Windows.Forms.TextBox txtSelectedZIPPath;
        private ThemedButton btn_FileRefCmp;
        private System.Windows.Forms.TextBox txtSelectedPassZIPPath;
        private ThemedButton btn_FileRefPass;
        private ThemedButton btn_Create;
        private ThemedButton btn_AllSelectorUnselect;
    }
}
