/*
 * Shows a fixed-size notice dialog with a bold title and message, or just one of them, centred
 * above a themed OK button. Title and Message must be set before the form is shown, because only
 * the Load handler reads them. NoticeForm_Load picks a two-label or one-label layout and sizes
 * each label to its word-wrapped text. AdjustLayout then re-checks the visible labels, restacks
 * them if they crowd the button, and grows the window within a screen-based cap. Both buttons
 * close the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Strings;
using Records;
using SecurityLibrary;

namespace Shell
{
    public class NoticeForm : Form
    {
        private string title;
        private string message;
        private System.ComponentModel.IContainer components;
        private Label titleLabel;
        private Button moreButton;
        private Label messageLabel;
        private Label singleLabel;
        private ThemedButton okButton;

        public NoticeForm()
        {
            InitializeComponent();
            Theme.HookFormLoad(this);
        }

        /// <summary>
        /// Only NoticeForm_Load reads this, so changing it after the form has loaded does not
        /// update the display.
        /// </summary>
        public string Title
        {
            get => title;
            set => title = value;
        }

        public string Message
        {
            get => message;
            set => message = value;
        }

        private void NoticeForm_Load(object sender, EventArgs e)
        {
            Icon = ImageResources.LoadIcon13();
            titleLabel.Visible = false;
            messageLabel.Visible = false;
            singleLabel.Visible = false;
            int margin = 20;
            // The two-label layout needs both strings to be non-empty. Otherwise the single label
            // shows Title if it has text, else Message, which may itself be null or empty and
            // leave the label blank.
            if (!string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(Message))
            {
                titleLabel.Text = Title;
                messageLabel.Text = Message;
                titleLabel.AutoSize = false;
                titleLabel.Width = ClientSize.Width - 2 * margin;
                titleLabel.TextAlign = ContentAlignment.MiddleCenter;
                // Passing a height of 0 with WordBreak makes TextRenderer wrap at the given width
                // and return the full wrapped height. At the designer width of 384 the labels are
                // 344 px wide.
                Size titleSize = TextRenderer.MeasureText(Title, titleLabel.Font, new Size(titleLabel.Width, 0), TextFormatFlags.WordBreak);
                titleLabel.Height = titleSize.Height;
                messageLabel.AutoSize = false;
                messageLabel.Width = ClientSize.Width - 2 * margin;
                messageLabel.TextAlign = ContentAlignment.MiddleCenter;
                Size messageSize = TextRenderer.MeasureText(Message, messageLabel.Font, new Size(messageLabel.Width, 0), TextFormatFlags.WordBreak);
                messageLabel.Height = messageSize.Height;
                titleLabel.Visible = true;
                messageLabel.Visible = true;
                titleLabel.Left = (ClientSize.Width - titleLabel.Width) / 2;
                // Centres the title and message block vertically, then lifts it 35 px to leave
                // room above the OK button.
                titleLabel.Top = (ClientSize.Height - titleLabel.Height - messageLabel.Height) / 2 - 35;
                messageLabel.Left = (ClientSize.Width - messageLabel.Width) / 2 + 10;
                messageLabel.Top = titleLabel.Bottom + 10;
            }
            else
            {
                string text = !string.IsNullOrEmpty(Title) ? Title : Message;
                singleLabel.Text = text;
                singleLabel.AutoSize = false;
                singleLabel.Width = ClientSize.Width - 2 * margin;
                singleLabel.TextAlign = ContentAlignment.MiddleCenter;
                Size textSize = TextRenderer.MeasureText(text, singleLabel.Font, new Size(singleLabel.Width, 0), TextFormatFlags.WordBreak);
                singleLabel.Height = textSize.Height;
                singleLabel.Visible = true;
                singleLabel.Left = (ClientSize.Width - singleLabel.Width) / 2;
                singleLabel.Top = (ClientSize.Height - singleLabel.Height) / 2 - 20;
            }
            AdjustLayout();
        }

        private void AdjustLayout()
        {
            List<Label> visibleLabels = new List<Label>();
            Label[] labels = new Label[] { titleLabel, messageLabel, singleLabel };
            foreach (Label label in labels)
            {
                if (label.Visible)
                {
                    label.UseMnemonic = false;
                    // Keeps whichever height is taller, so this step can only grow a label.
                    // Turning UseMnemonic off makes an '&' in the text show literally.
                    label.Height = Math.Max(label.Height, UserProfile.MeasureHeight(label, label.Width));
                    visibleLabels.Add(label);
                }
            }
            if (visibleLabels.Count == 0)
            {
                return;
            }
            // The layout is kept as is when the first label is at least 7 px from the top and the
            // last label ends at least 10 px above the OK button.
            if (visibleLabels[0].Top >= 7 && visibleLabels[visibleLabels.Count - 1].Bottom + 10 <= okButton.Top)
            {
                return;
            }
            // Restacks the labels from y=15 with 10 px gaps. When the loop ends, top sits 10 px
            // below the last label's bottom.
            int top = 15;
            foreach (Label label in visibleLabels)
            {
                label.Top = top;
                top = label.Bottom + 10;
            }
            // top - 10 is the last label's bottom, and 15 px more is the margin it needs above the
            // button. For example, a bottom of 140 with the button at 118 gives a shift of 140 +
            // 15 - 118 = 37, so the height grows from 161 to 198.
            int shift = top - 10 + 15 - okButton.Top;
            if (shift <= 0)
            {
                return;
            }
            okButton.Top += shift;
            moreButton.Top += shift;
            int height = ClientSize.Height + shift;
            // Caps the height at 8/10 of the screen's working area using integer math, so 1040
            // gives 832. Any content past the cap becomes reachable through AutoScroll.
            int maxHeight = Screen.FromControl(this).WorkingArea.Height * 8 / 10;
            if (height > maxHeight)
            {
                height = maxHeight;
                AutoScroll = true;
            }
            ClientSize = new Size(ClientSize.Width, height);
            CenterToScreen();
        }

        private void CenterLabel(Label label, int offset)
        {
            label.Width = ClientSize.Width;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Left = (ClientSize.Width - label.Width) / 2;
            label.Top = (ClientSize.Height - label.Height) / 2 + offset;
        }

        private void CloseButton_Click(object sender, EventArgs e) => Close();

        private void DrawButtonBorder(Button button, PaintEventArgs e, int leftWidth, Color leftColor, int topWidth, Color topColor, int rightWidth, Color rightColor, int bottomWidth, Color bottomColor) => ControlPaint.DrawBorder(e.Graphics, button.ClientRectangle, leftColor, leftWidth, ButtonBorderStyle.Outset, topColor, topWidth, ButtonBorderStyle.Outset, rightColor, rightWidth, ButtonBorderStyle.Outset, bottomColor, bottomWidth, ButtonBorderStyle.Outset);

        private void OkButton_Paint(object sender, PaintEventArgs e)
        {
            // Light top and left edges with dark bottom and right edges give the button a raised,
            // outset look.
            DrawButtonBorder(okButton, e, 4, Color.GhostWhite, 4, Color.GhostWhite, 4, Color.DarkGray, 4, Color.DarkGray);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. The labels start auto-sized with placeholder text, which NoticeForm_Load
        /// replaces. The more button starts hidden but is wired to close the form like OK. The
        /// 384x161 client size is the base that the Load handler's width and centring maths use.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NoticeForm));
            titleLabel = new Label();
            moreButton = new Button();
            messageLabel = new Label();
            singleLabel = new Label();
            okButton = new ThemedButton();
            SuspendLayout();
            titleLabel.AutoSize = true;
            titleLabel.Font = new Font("Segoe UI", 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            titleLabel.ForeColor = SystemColors.ActiveCaptionText;
            titleLabel.Location = new Point(85, 31);
            titleLabel.Name = "detailLabel";
            titleLabel.Size = new Size(24, 21);
            titleLabel.TabIndex = 0;
            titleLabel.Text = "·";
            moreButton.Location = new Point(158, 120);
            moreButton.Name = "moreInfoButton";
            moreButton.Size = new Size(68, 29);
            moreButton.TabIndex = 1;
            moreButton.Text = StringTable.LookupString174();
            moreButton.UseVisualStyleBackColor = true;
            moreButton.Visible = false;
            moreButton.Click += new EventHandler(CloseButton_Click);
            messageLabel.AutoSize = true;
            messageLabel.Font = new Font("Segoe UI", 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            messageLabel.ForeColor = SystemColors.ActiveCaptionText;
            messageLabel.Location = new Point(85, 68);
            messageLabel.Name = "firstMaximizeLabel";
            messageLabel.Size = new Size(24, 21);
            messageLabel.TabIndex = 2;
            messageLabel.Text = "·";
            singleLabel.AutoSize = true;
            singleLabel.Font = new Font("Segoe UI", 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            singleLabel.ForeColor = SystemColors.ActiveCaptionText;
            singleLabel.Location = new Point(85, 52);
            singleLabel.Name = "messageLabel";
            singleLabel.Size = new Size(24, 21);
            singleLabel.TabIndex = 3;
            singleLabel.Text = "·";
            okButton.BackColor = Color.Gainsboro;
            okButton.BackgroundColor = Color.Gainsboro;
            okButton.BorderColor = Color.PaleVioletRed;
            okButton.BorderRadius = 15;
            okButton.BorderSize = 0;
            okButton.FlatAppearance.BorderSize = 0;
            okButton.FlatStyle = FlatStyle.Flat;
            okButton.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 136);
            okButton.ForeColor = Color.Black;
            okButton.Location = new Point(142, 118);
            okButton.Name = "okButton";
            okButton.Size = new Size(100, 30);
            okButton.TabIndex = 4;
            okButton.Text = StringTable.LookupString174();
            okButton.TextColor = Color.Black;
            okButton.UseVisualStyleBackColor = false;
            okButton.Click += new EventHandler(CloseButton_Click);
            okButton.Paint += new PaintEventHandler(OkButton_Paint);
            AutoScaleDimensions = new SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            ClientSize = new Size(384, 161);
            Controls.Add(okButton);
            Controls.Add(singleLabel);
            Controls.Add(messageLabel);
            Controls.Add(moreButton);
            Controls.Add(titleLabel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = ImageResources.LoadIcon13();
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MessageForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "消息";
            Load += new EventHandler(NoticeForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
