/*
 * A dialog for editing a four-part address, a port and a connection value, saved as JSON under the
 * application's startup folder. On Load it reads the saved file into the text boxes, picks the
 * language profile and applies translated label and error strings, then lays out the connection
 * row. While the user types, KeyPress, KeyDown and TextChanged handlers on all six boxes keep each
 * box to digits worth at most 255 and move focus in textBoxes order. Confirming validates the
 * boxes, overwrites the JSON file, shows a notice and closes the dialog, leaving SaveSucceeded for
 * the caller to read.
 */
using App.Strings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Records;
using SecurityLibrary;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Shell
{
    //IP位址設定
    public class IpAddressDialog : Form
    {
        private Label lb_title;
        private TextBox tb_oct1;
        private TextBox tb_oct2;
        private TextBox tb_oct3;
        private TextBox tb_oct4;
        private Label colonLabel;
        private TextBox tb_port;
        private Label dotLabel1;
        private Label dotLabel2;
        private Label dotLabel3;
        private Label dotLabel4;
        private Label lb_conn;
        private Records.ThemedButton sandUpButton;
        /// <summary>
        /// Merged language table loaded by LoadSettings. SetObjLanguage indexes it by ProfileName,
        /// so LoadSettings has to run first.
        /// </summary>
        private JObject jsonObject;
        /// <summary>
        /// Fixed order: oct1 to oct4, then port, then conn. MoveToNext and MoveToPrevious step
        /// through this array, and ValidateInputs checks each entry.
        /// </summary>
        private TextBox[] textBoxes;
        /// <summary>
        /// f3, f2 and OperateMode are filled from the saved file by ReadJsonToFile.
        /// </summary>
        private bool f3 = false;
        private bool f2 = false;
        /// <summary>
        /// Set by uploadBtn_Click just before it closes the dialog: true after the file was
        /// written, false if the write threw.
        /// </summary>
        public bool SaveSucceeded;
        /// <summary>
        /// Language profile key, set by the caller before the form loads. LoadSettings replaces it
        /// with a default when the table lacks it.
        /// </summary>
        public string ProfileName;
        private string sandUpErrMsg = StringTable.LookupString23();
        private bool isExistIp = false;
        private bool isExistPortNumber = false;
        private bool OperateMode;
        private UserProfile userProfile = new UserProfile();
        /// <summary>
        /// ipFilePath and filePath hold names relative to Application.StartupPath, and each read or
        /// write combines them with that folder.
        /// </summary>
        private string ipFilePath = StringTable.abc();
        private string filePath = StringTable.fA();
        /// <summary>
        /// The error and notice texts all start with one shared default. During Load they are
        /// replaced by SetObjLanguage or SetObjLanguage_Exist.
        /// </summary>
        private string errInvalidIp = StringTable.LookupString23();
        private string errTitle = StringTable.LookupString23();
        private string errInvalidPortNumber = StringTable.LookupString23();
        private IContainer components = null;
        private TextBox tb_conn;
        private TableLayoutPanel tableLayoutPanelTitle;

        private string updatePopupMsg;

        public IpAddressDialog()
        {
            // Init must follow InitializeComponent, because it builds textBoxes from the controls
            // created there.
            InitializeComponent();
            Theme.HookFormLoad(this);
            Theme.MarkButtonNoIcon(sandUpButton);
            Init();
        }

        //初始化文字框
        private void Init()
        {
            textBoxes = new TextBox[] { tb_oct1, tb_oct2, tb_oct3, tb_oct4, tb_port, tb_conn };
            // The port and connection boxes get the same handlers as the octets, so they are also
            // held to three digits and values of 0 to 255.
            foreach (TextBox tb in textBoxes)
            {
                // MaxLength only limits typed input. Text set in code, as in SetAddressTextBoxes,
                // can be longer and is then checked by IpAndPort_TextChanged.
                tb.MaxLength = 3;
                tb.KeyPress += new KeyPressEventHandler(IpAndPort_KeyPress);
                tb.KeyDown += new KeyEventHandler(IpAndPort_KeyDown);
                tb.TextChanged += new EventHandler(IpAndPort_TextChanged);
                tb.Enter += new EventHandler(IpAndPort_SelectAll);
                tb.GotFocus += new EventHandler(tb_GotFocus);
            }
        }

        private void IpAndPort_SelectAll(object sender, EventArgs e)
        {
           (sender as TextBox).SelectAll();
        }

        private void tb_GotFocus(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;

            // Enter already selects all. This second SelectAll is posted with BeginInvoke so that
            // it runs after the current focus message has been processed.
            tb.BeginInvoke(new Action(() =>
            {
                tb.SelectAll();
            }));
        }

        private void IpAndPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox tb = sender as TextBox;

            // The filters run in order, and each rejection sets Handled so the character never
            // reaches the box. Whitespace goes first, then '.', which jumps to the next box
            // instead, then anything that is neither a digit nor a control character. Control
            // characters such as Backspace pass.
            if (char.IsWhiteSpace(e.KeyChar))
            {
                e.Handled = true;
                return;
            }
            if (e.KeyChar == '.')
            {
                e.Handled = true;
                MoveToNext(tb);
                return;
            }

            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
                return;
            }

            // A digit typed over a selection is accepted here without the range check. An
            // out-of-range result is then corrected by IpAndPort_TextChanged.
            if (tb.SelectionLength > 0 && char.IsDigit(e.KeyChar))
            {
                return;
            }

            // With three characters and no selection the box is full, so further printable
            // characters are dropped.
            if (!char.IsControl(e.KeyChar) && tb.Text.Length >= 3 && tb.SelectionLength == 0)
            {
                e.Handled = true;
                return;
            }

            // Builds the text as it would read after the key and rejects it if the value is above
            // 255. For example, with "25" and the caret at the end, '5' gives 255 and is kept,
            // while '6' gives 256 and is dropped.
            if (!char.IsControl(e.KeyChar) && char.IsDigit(e.KeyChar))
            {
                string resultText;
                if (tb.SelectionLength > 0)
                {
                    resultText = tb.Text.Remove(tb.SelectionStart, tb.SelectionLength);
                    resultText = resultText.Insert(tb.SelectionStart, e.KeyChar.ToString());
                }
                else
                {
                    resultText = tb.Text.Insert(tb.SelectionStart, e.KeyChar.ToString());
                }

                if (int.TryParse(resultText, out int value) && value > 255)
                {
                    e.Handled = true;
                }
            }
        }

        private void port_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (char.IsWhiteSpace(e.KeyChar))
            {
                e.Handled = true;
                return;
            }
            if (e.KeyChar == '.')
            {
                e.Handled = true;
                MoveToNext(tb);
                return;
            }

            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
                return;
            }

            if (!char.IsControl(e.KeyChar) && tb.Text.Length >= 3)
            {
                e.Handled = true;
                return;
            }

            if (!char.IsControl(e.KeyChar))
            {
                if (int.TryParse(tb.Text.Insert(tb.SelectionStart, e.KeyChar.ToString()), out int value) && value > 255)
                {
                    e.Handled = true;
                }
            }
        }

        private void IpAndPort_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            // Tab 鍵移動到下一個 TextBox，Shift+Tab 移動到前一個
            if (e.KeyCode == Keys.Tab)
            {
                // Shift+Tab steps back and plain Tab steps forward. SuppressKeyPress stops the key
                // from also reaching KeyPress.
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (e.Shift)
                {
                    MoveToPrevious(tb);
                }
                else
                {
                    MoveToNext(tb);
                }
                return;
            }

            // Back 鍵跳到前一個 TextBox
            if (e.KeyCode == Keys.Back && tb.Text.Length == 0 && tb.SelectionStart == 0)
            {
                // Backspace in an empty box with the caret at the start moves to the previous box,
                // where MoveToPrevious puts the caret at the end.
                MoveToPrevious(tb);
                e.Handled = true;
            }

            // 右方向鍵移動到下一個 TextBox
            if (e.KeyCode == Keys.Right && tb.SelectionStart == tb.Text.Length)
            {
                // Arrow keys leave a box only at its edge: Right when the caret is after the last
                // character, Left when it is before the first.
                MoveToNext(tb);
                e.Handled = true;
            }

            // 左方向鍵移動到前一個 TextBox
            if (e.KeyCode == Keys.Left && tb.SelectionStart == 0)
            {
                MoveToPrevious(tb);
                e.Handled = true;
            }

            // Ctrl+V 只貼上 0~255 的數字
            if (e.Control && e.KeyCode == Keys.V)
            {
                // The clipboard text is trimmed and used only if it parses to a value from 0 to
                // 255, which then replaces the whole box. " 42 " gives "42", while "300" or "1.2"
                // leave the box as it was.
                e.Handled = true;

                string text = Clipboard.GetText().Trim();
                if (int.TryParse(text, out int value) && value >= 0 && value <= 255)
                {
                    tb.Text = value.ToString();
                    tb.SelectionStart = tb.Text.Length;
                }
            }

        }

        private void IpAndPort_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Setting tb.Text inside this handler raises TextChanged again. Each correction below
            // is therefore re-checked until the text is empty or a number within range.
            if (string.IsNullOrEmpty(tb.Text))
            {
                return;
            }

            //記憶原本文字位置
            if (tb.Text.Contains(StringTable.LookupString12()))
            {
                // Replaces every occurrence of one table string with another, then puts the caret
                // one position left of where it was, never below 0.
                int orig = tb.SelectionStart;
                tb.Text = tb.Text.Replace(StringTable.LookupString12(), StringTable.LookupString23());
                tb.SelectionStart = Math.Max(0, orig - 1);
                return;
            }

            // Non-numeric text loses its last character. "1a" becomes "1", and "a" becomes empty,
            // where the re-raised event stops at the empty check.
            if (!int.TryParse(tb.Text, out int value))
            {
                tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                tb.SelectionStart = tb.Text.Length;
                return;
            }

            // Values above 255 are replaced with a fixed table string rather than trimmed.
            if (value > 255)
            {
                tb.Text = StringTable.abD();
                tb.SelectionStart = tb.Text.Length;
            }
        }

        private void MoveToNext(TextBox tb)
        {
            int index = Array.IndexOf(textBoxes, tb);
            // 如果當前 TextBox 不是最後一個，則將焦點轉到下一個 TextBox 並全選文字
            if (index >= 0 && index < textBoxes.Length - 1)
            {
                // Does nothing for the last box (tb_conn) or for a box not in textBoxes (index
                // -1). Otherwise the target's whole text is selected, so the next digit replaces
                // it.
                textBoxes[index + 1].Focus();
                textBoxes[index + 1].SelectionStart = 0;
                textBoxes[index + 1].SelectionLength = textBoxes[index + 1].Text.Length;
            }
        }

        private void MoveToPrevious(TextBox tb)
        {
            int index = Array.IndexOf(textBoxes, tb);
            // 焦點移到前一格，光標在最後
            if (index > 0)
            {
                // The first box has no previous one. The caret goes to the end of the previous box
                // so Backspace keeps deleting there.
                textBoxes[index - 1].Focus();
                textBoxes[index - 1].SelectionStart = textBoxes[index - 1].Text.Length;
            }
        }

        public string BuildAddress()
        {
            // Joins the four octets with the StringTable.dd() separator, then adds the
            // StringTable.LH() separator and the port. For a saved address to load back, this text
            // must split into exactly two parts on '~', and its first part into four on '.', as
            // SetAddressTextBoxes expects.
            string keyFirst33Chars = tb_oct1.Text + StringTable.dd()
                + tb_oct2.Text + StringTable.dd()
                + tb_oct3.Text + StringTable.dd()
                + tb_oct4.Text;

            string keyLast3Chars = tb_port.Text;

            return keyFirst33Chars + StringTable.LH() + keyLast3Chars;
        }

        //確認設定值
        public bool ValidateInputs()
        {
            //1.ip和port欄位是否為空
            foreach (TextBox currentTb in textBoxes)
            {
                // Every box must be non-empty, including the connection box. The first empty one
                // gets focus and an error notice.
                if (string.IsNullOrEmpty(currentTb.Text))
                {
                    ErrorMessage(errInvalidPortNumber, StringTable.LookupString23());
                    currentTb.Focus();
                    return false;
                }
            }

            //2.port不可小於IP最後一段
            if (int.TryParse(tb_oct4.Text, out int start) && int.TryParse(tb_port.Text, out int port) && port < start)
            {
                // The port must not be below the last octet: octet 100 with port 50 fails, and
                // port 100 passes. If either value fails to parse, this check is skipped.
                ErrorMessage(errInvalidIp, StringTable.LookupString23());
                tb_port.Focus();
                return false;
            }

            return true;
        }

        //錯誤訊息
        private void ErrorMessage(string title, string message)
        {
            NoticeForm n = new NoticeForm { Title = title, Message = message };
            // ShowDialog blocks until the notice is closed, with this form as its owner.
            n.ShowDialog(this);
        }

        //設定IP Port
        public void SetAddressParts(string v1, string v2, string v3, string v4, string port)
        {
            tb_oct1.Text = v1;
            tb_oct2.Text = v2;
            tb_oct3.Text = v3;
            tb_oct4.Text = v4;
            tb_port.Text = port;
        }

        //按下確認
        private void uploadBtn_Click(object sender, EventArgs e)
        {
            // A failed validation returns before Close, so the dialog stays open for correction.
            if (!ValidateInputs())
            {
                return;
            }
            try
            {
                string ipAndPort = BuildAddress();
                string connAdr = tb_conn.Text + StringTable.LookupString71() + ipAndPort;
                // Writes the connection text and the address, with the three flags fixed at false,
                // false, true. The notice then shows the address.
                JsonToFileForAccessControlIp(tb_conn.Text, ipAndPort, false, false, true);
                ErrorMessage(sandUpErrMsg, ipAndPort);
                SaveSucceeded = true;
            }
            catch (Exception ex)
            {
                ErrorMessage(errTitle, ex.Message);
                SaveSucceeded = false;
            }
            // Runs after both success and failure, so the dialog closes either way. Callers tell
            // the two apart by SaveSucceeded.
            Close();

        }

        //JSON操作
        private void JsonToFileForAccessControlIp(string conn, string Address, bool isAddRed, bool isAddReadWrite, bool isAddBlue)
        {
            // The local filePath combines the field of the same name with the startup folder. The
            // flags are written as their bool.ToString() text, and the whole file is overwritten
            // with indented UTF-8 JSON. ReadJsonToFile reads the same five keys.
            string filePath = Path.Combine(Application.StartupPath, this.filePath);
            string jsonData = new JObject
            {
                [StringTable.abd()] = isAddRed.ToString(),
                [StringTable.abE()] = isAddReadWrite.ToString(),
                [StringTable.abe()] = isAddBlue.ToString(),
                [StringTable.abF()] = conn,
                [StringTable.abf()] = Address
            }.ToString(Formatting.Indented);

            File.WriteAllText(filePath, jsonData, Encoding.UTF8);
        }

        //寫入IP
        private void txtToFileforIp(string ip)
        {
            File.WriteAllText(Path.Combine(Application.StartupPath, ipFilePath), ip);
        }

        //窗體實作
        private void AdrEditWindow_Load(object sender, EventArgs e)
        {
            // Order matters here. The file is read first, then LoadSettings sets the jsonObject
            // and ProfileName that SetObjLanguage needs. The table is laid out last, so its
            // auto-sized column fits the translated label.
            ReadJsonToFile();
            LoadSettings();
            SetObjLanguage();
            SetTableLayoutPanelLanguage();
        }

        //等比例顯示
        private void SetTableLayoutPanelLanguage()
        {
            // Replaces the designer's percentage columns with an auto-sized label column and a
            // fixed 60-pixel column for tb_conn, in one auto-sized row.
            tableLayoutPanelTitle.ColumnStyles.Clear();
            tableLayoutPanelTitle.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanelTitle.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));

            tableLayoutPanelTitle.RowStyles.Clear();   // 先清除
            tableLayoutPanelTitle.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            tableLayoutPanelTitle.Controls.Add(lb_conn, 0, 0);
            tableLayoutPanelTitle.Controls.Add(tb_conn, 1, 0);


        }

        //讀取多語系設定
        public void LoadSettings()
        {

            jsonObject = LanguageManager.GetMergedLanguages();

            // An unknown or unset profile name falls back to a default profile key.
            if (!LanguageManager.HasLanguage(ProfileName))
            {
                ProfileName = StringTable.LookupString17();
            }
        }

        private void SetObjLanguage()
        {
            try
            {

                // Table strings are used when both flags are set. Otherwise five strings are read
                // from the profile's section.
                if (isExistIp && isExistPortNumber)
                {
                    SetObjLanguage_Exist();
                }
                else
                {
                    // A missing profile entry or key throws. The empty catch keeps any strings
                    // assigned before the failure, and the rest keep their initial defaults.
                    lb_conn.Text = jsonObject[ProfileName][StringTable.wr()].ToString() + StringTable.abG();
                    errInvalidIp = jsonObject[ProfileName][StringTable.ww()].ToString();
                    errInvalidPortNumber = jsonObject[ProfileName][StringTable.wx()].ToString();
                    sandUpErrMsg = jsonObject[ProfileName][StringTable.LookupString268()].ToString();
                    errTitle = jsonObject[ProfileName][StringTable.wZ()].ToString();
                }


            }
            catch (Exception)
            {
            }
        }

        private void SetObjLanguage_Exist()
        {
            lb_conn.Text = StringTable.abg();
            errInvalidIp = StringTable.wX();
            errInvalidPortNumber = StringTable.wY();
            sandUpErrMsg = StringTable.wy();
            errTitle = StringTable.wz();

        }

        //按enter就觸發按下確認
        private void adrEditWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Wired only to tb_conn in InitializeComponent. Enter clicks the confirm button, and
            // SuppressKeyPress keeps the multiline box from receiving the newline.
            if (e.KeyCode == Keys.Return)
            {
                sandUpButton.PerformClick();
                e.SuppressKeyPress = true;
            }
        }

        //初始化
        private void ReadJsonToFile()
        {
            try
            {
                // With no file, nothing changes and the boxes keep their designer text. Missing
                // keys fall back to false, the designer's connection text, or the shared default
                // string.
                string filePath = Path.Combine(Application.StartupPath, this.filePath);
                if (File.Exists(filePath))
                {
                    JObject json = JObject.Parse(File.ReadAllText(filePath, Encoding.UTF8));
                    f3 = json[StringTable.abd()]?.ToObject<bool>() ?? false;
                    f2 = json[StringTable.abE()]?.ToObject<bool>() ?? false;
                    OperateMode = json[StringTable.abe()]?.ToObject<bool>() ?? false;
                    tb_conn.Text = (json[StringTable.abF()])?.ToString() ?? StringTable.mm();
                    string address = (json[StringTable.abf()])?.ToString() ?? StringTable.LookupString23();
                    SetAddressTextBoxes(address);
                }
            }
            catch (Exception)
            {
                // Any failure, such as malformed JSON or a flag that won't convert to bool, resets
                // all five address boxes and the connection box. Fields assigned before the
                // failure keep their values.
                tb_oct1.Text = StringTable.LookupString23();
                tb_oct2.Text = StringTable.LookupString23();
                tb_oct3.Text = StringTable.LookupString23();
                tb_oct4.Text = StringTable.LookupString23();
                tb_port.Text = StringTable.LookupString23();
                tb_conn.Text = StringTable.mm();
            }
        }

        private void SetAddressTextBoxes(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return;
            }

            // 分割 IP 和 Port
            string[] parts = address.Split(new char[] { '~' });
            if (parts.Length != 2)
            {
                return;
            }

            // 分割 IP 地址的各個部分
            string[] ipParts = parts[0].Split(new char[] { '.' });
            if (ipParts.Length != 4)
            {
                return;
            }

            // 設置 IP 地址的各個部分到相應的 TextBox
            tb_oct1.Text = ipParts[0];
            tb_oct2.Text = ipParts[1];
            tb_oct3.Text = ipParts[2];
            tb_oct4.Text = ipParts[3];

            // 設置 Port 到相應的 TextBox
            tb_port.Text = parts[1];
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout. All six input boxes are multiline, sandUpButton's Click goes to
        /// uploadBtn_Click, and the form's Load goes to AdrEditWindow_Load. The column styles set
        /// here are replaced at load by SetTableLayoutPanelLanguage.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IpAddressDialog));
            this.lb_title = new System.Windows.Forms.Label();
            this.tb_oct1 = new System.Windows.Forms.TextBox();
            this.tb_oct2 = new System.Windows.Forms.TextBox();
            this.tb_oct3 = new System.Windows.Forms.TextBox();
            this.tb_oct4 = new System.Windows.Forms.TextBox();
            this.colonLabel = new System.Windows.Forms.Label();
            this.tb_port = new System.Windows.Forms.TextBox();
            this.dotLabel1 = new System.Windows.Forms.Label();
            this.dotLabel2 = new System.Windows.Forms.Label();
            this.dotLabel3 = new System.Windows.Forms.Label();
            this.dotLabel4 = new System.Windows.Forms.Label();
            this.lb_conn = new System.Windows.Forms.Label();
            this.tb_conn = new System.Windows.Forms.TextBox();
            this.sandUpButton = new Records.ThemedButton();
            this.tableLayoutPanelTitle = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // lb_title
            // 
            this.lb_title.AutoEllipsis = true;
            this.lb_title.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.lb_title.ForeColor = System.Drawing.SystemColors.Window;
            this.lb_title.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lb_title.Location = new System.Drawing.Point(1, 9);
            this.lb_title.Name = StringTable.qU();
            this.lb_title.Size = new System.Drawing.Size(112, 22);
            this.lb_title.TabIndex = 50;
            this.lb_title.Text = StringTable.abH();
            // 
            // tb_oct1
            // 
            this.tb_oct1.Font = new System.Drawing.Font(StringTable.LookupString21(), 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.tb_oct1.Location = new System.Drawing.Point(10, 37);
            this.tb_oct1.Multiline = true;
            this.tb_oct1.Name = StringTable.abh();
            this.tb_oct1.Size = new System.Drawing.Size(49, 30);
            this.tb_oct1.TabIndex = 51;
            // 
            // tb_oct2
            // 
            this.tb_oct2.Font = new System.Drawing.Font(StringTable.LookupString21(), 14.25F);
            this.tb_oct2.Location = new System.Drawing.Point(73, 37);
            this.tb_oct2.Multiline = true;
            this.tb_oct2.Name = StringTable.abI();
            this.tb_oct2.Size = new System.Drawing.Size(49, 30);
            this.tb_oct2.TabIndex = 52;
            // 
            // tb_oct3
            // 
            this.tb_oct3.Font = new System.Drawing.Font(StringTable.LookupString21(), 14.25F);
            this.tb_oct3.Location = new System.Drawing.Point(136, 37);
            this.tb_oct3.Multiline = true;
            this.tb_oct3.Name = StringTable.abi();
            this.tb_oct3.Size = new System.Drawing.Size(49, 30);
            this.tb_oct3.TabIndex = 53;
            // 
            // tb_oct4
            // 
            this.tb_oct4.Font = new System.Drawing.Font(StringTable.LookupString21(), 14.25F);
            this.tb_oct4.Location = new System.Drawing.Point(199, 37);
            this.tb_oct4.Multiline = true;
            this.tb_oct4.Name = StringTable.abJ();
            this.tb_oct4.Size = new System.Drawing.Size(49, 30);
            this.tb_oct4.TabIndex = 54;
            // 
            // colonLabel
            // 
            this.colonLabel.AutoSize = true;
            this.colonLabel.Font = new System.Drawing.Font(StringTable.LookupString21(), 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.colonLabel.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.colonLabel.Location = new System.Drawing.Point(248, 20);
            this.colonLabel.Name = StringTable.LookupString40();
            this.colonLabel.Size = new System.Drawing.Size(63, 61);
            this.colonLabel.TabIndex = 52;
            this.colonLabel.Text = StringTable.LH();
            // 
            // tb_port
            // 
            this.tb_port.Font = new System.Drawing.Font(StringTable.LookupString21(), 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.tb_port.Location = new System.Drawing.Point(325, 37);
            this.tb_port.Multiline = true;
            this.tb_port.Name = StringTable.abj();
            this.tb_port.Size = new System.Drawing.Size(49, 30);
            this.tb_port.TabIndex = 55;
            // 
            // dotLabel1
            // 
            this.dotLabel1.AutoSize = true;
            this.dotLabel1.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.dotLabel1.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.dotLabel1.Location = new System.Drawing.Point(59, 49);
            this.dotLabel1.Name = StringTable.LookupString236();
            this.dotLabel1.Size = new System.Drawing.Size(14, 21);
            this.dotLabel1.TabIndex = 53;
            this.dotLabel1.Text = StringTable.dd();
            // 
            // dotLabel2
            // 
            this.dotLabel2.AutoSize = true;
            this.dotLabel2.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.dotLabel2.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.dotLabel2.Location = new System.Drawing.Point(122, 49);
            this.dotLabel2.Name = StringTable.RP();
            this.dotLabel2.Size = new System.Drawing.Size(14, 21);
            this.dotLabel2.TabIndex = 53;
            this.dotLabel2.Text = StringTable.dd();
            // 
            // dotLabel3
            // 
            this.dotLabel3.AutoSize = true;
            this.dotLabel3.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.dotLabel3.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.dotLabel3.Location = new System.Drawing.Point(185, 47);
            this.dotLabel3.Name = StringTable.LookupString225();
            this.dotLabel3.Size = new System.Drawing.Size(14, 21);
            this.dotLabel3.TabIndex = 54;
            this.dotLabel3.Text = StringTable.dd();
            // 
            // dotLabel4
            // 
            this.dotLabel4.AutoSize = true;
            this.dotLabel4.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.dotLabel4.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.dotLabel4.Location = new System.Drawing.Point(311, 47);
            this.dotLabel4.Name = StringTable.LookupString223();
            this.dotLabel4.Size = new System.Drawing.Size(14, 21);
            this.dotLabel4.TabIndex = 55;
            this.dotLabel4.Text = StringTable.dd();
            // 
            // lb_conn
            // 
            this.lb_conn.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lb_conn.AutoEllipsis = true;
            this.lb_conn.AutoSize = true;
            this.lb_conn.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.lb_conn.ForeColor = System.Drawing.SystemColors.Window;
            this.lb_conn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lb_conn.Location = new System.Drawing.Point(0, 8);
            this.lb_conn.Margin = new System.Windows.Forms.Padding(0, 6, 6, 6);
            this.lb_conn.Name = StringTable.wr();
            this.lb_conn.Size = new System.Drawing.Size(93, 20);
            this.lb_conn.TabIndex = 50;
            this.lb_conn.Text = StringTable.abK();
            this.lb_conn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tb_conn
            // 
            this.tb_conn.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tb_conn.Font = new System.Drawing.Font(StringTable.LookupString21(), 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.tb_conn.Location = new System.Drawing.Point(109, 4);
            this.tb_conn.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.tb_conn.Multiline = true;
            this.tb_conn.Name = StringTable.abk();
            this.tb_conn.Size = new System.Drawing.Size(55, 28);
            this.tb_conn.TabIndex = 57;
            this.tb_conn.Text = StringTable.mm();
            this.tb_conn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tb_conn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.adrEditWindow_KeyDown);
            // 
            // sandUpButton
            // 
            this.sandUpButton.BackColor = System.Drawing.Color.Gainsboro;
            this.sandUpButton.BackgroundColor = System.Drawing.Color.Gainsboro;
            this.sandUpButton.BorderColor = System.Drawing.Color.PaleVioletRed;
            this.sandUpButton.BorderRadius = 15;
            this.sandUpButton.BorderSize = 0;
            this.sandUpButton.FlatAppearance.BorderSize = 0;
            this.sandUpButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.sandUpButton.Font = new System.Drawing.Font(StringTable.LookupString21(), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.sandUpButton.ForeColor = System.Drawing.Color.Black;
            this.sandUpButton.Image = ((System.Drawing.Image)(resources.GetObject(StringTable.abL())));
            this.sandUpButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.sandUpButton.Location = new System.Drawing.Point(297, 114);
            this.sandUpButton.Name = StringTable.LookupString55();
            this.sandUpButton.Size = new System.Drawing.Size(85, 46);
            this.sandUpButton.TabIndex = 56;
            this.sandUpButton.TextColor = System.Drawing.Color.Black;
            this.sandUpButton.UseVisualStyleBackColor = false;
            this.sandUpButton.Click += new System.EventHandler(this.uploadBtn_Click);
            // 
            // tableLayoutPanelTitle
            // 
            this.tableLayoutPanelTitle.ColumnCount = 2;
            this.tableLayoutPanelTitle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 29.5393F));
            this.tableLayoutPanelTitle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 70.4607F));
            this.tableLayoutPanelTitle.Controls.Add(this.tb_conn, 1, 0);
            this.tableLayoutPanelTitle.Controls.Add(this.lb_conn, 0, 0);
            this.tableLayoutPanelTitle.Font = new System.Drawing.Font(StringTable.LookupString177(), 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.tableLayoutPanelTitle.Location = new System.Drawing.Point(5, 71);
            this.tableLayoutPanelTitle.Margin = new System.Windows.Forms.Padding(5);
            this.tableLayoutPanelTitle.Name = StringTable.abl();
            this.tableLayoutPanelTitle.RowCount = 1;
            this.tableLayoutPanelTitle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelTitle.Size = new System.Drawing.Size(369, 37);
            this.tableLayoutPanelTitle.TabIndex = 58;
            // 
            // IpAddressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DimGray;
            this.ClientSize = new System.Drawing.Size(384, 161);
            this.Controls.Add(this.tableLayoutPanelTitle);
            this.Controls.Add(this.sandUpButton);
            this.Controls.Add(this.tb_port);
            this.Controls.Add(this.tb_oct4);
            this.Controls.Add(this.tb_oct3);
            this.Controls.Add(this.tb_oct2);
            this.Controls.Add(this.tb_oct1);
            this.Controls.Add(this.lb_title);
            this.Controls.Add(this.dotLabel2);
            this.Controls.Add(this.dotLabel1);
            this.Controls.Add(this.dotLabel4);
            this.Controls.Add(this.dotLabel3);
            this.Controls.Add(this.colonLabel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject(StringTable.LookupString58())));
            this.MaximumSize = new System.Drawing.Size(400, 220);
            this.MinimumSize = new System.Drawing.Size(400, 200);
            this.Name = StringTable.abM();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = StringTable.abm();
            this.Load += new System.EventHandler(this.AdrEditWindow_Load);
            this.tableLayoutPanelTitle.ResumeLayout(false);
            this.tableLayoutPanelTitle.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
