/*
 * Holds the main window's state and drives its network device discovery. Most fields are captions,
 * flags and header-key lists read from StringTable, and the methods shown are helpers for locking
 * the UI, capped logging, device-type lookup and scanning. OnScanClicked runs on the UI thread: it
 * clears the grid, reads the receive timeout into receiveTimeoutMs, then starts ScanNetworkLoop on
 * a new thread. That loop calls DiscoverDevices up to twice, first binding each adapter address
 * and then IPAddress.Any, and sends each parsed reply back to the UI through InvokeOnUi. WriteLog
 * and LogError share logLock, so their appends never overlap.
 */
using App.Strings;
using MailFunction;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using SecurityLibrary;
using OpcUaAndMqttConvertInformation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using UsageTimerLibrary;

namespace Records
{
	public partial class MainForm4 : System.Windows.Forms.Form
	{
		private UsageTimerLibrary.UsageTimerEnabled usageTimer;

		/// <summary>
		/// Set by WriteLog to the time of its latest entry, formatted with the LookupString355
		/// pattern; LogError formats its own timestamp and leaves this alone.
		/// </summary>
		private string LastRunTimestamp;

		/// <summary>
		/// OnScanClicked sets this to true right after it starts the scan thread.
		/// </summary>
		private bool scanStarted;

		private bool flag01;

		private System.Windows.Forms.ToolTip hintToolTip;

		private string currentCultureName;

		private string DialogTarget;

		private bool flag02;

		private string text01;

		private bool flag03;

		private bool autoRefreshEnabled;

		private bool flag04;

		private bool useSingleSheetLayout;

		private bool dialogPending;

		private int nameColumnIndex;

		private int secondColumnIndex;

		private int thirdColumnIndex;

		private int addressColumn;

		private int fifthColumnIndex;

		private int sixthColumnIndex;

		private int seventhColumnIndex;

		private int eighthColumnIndex;

		private int columnCount;

		private Newtonsoft.Json.Linq.JObject configJson;

		private string serverUrl;

		private string caption01;

		private string caption02;

		private string caption03;

		private string caption04;

		private string ProcessErrorText;

		private string PendingStatusText;

		private string caption06;

		private string caption07;

		private string caption08;

		private string caption09;

		private string caption10;

		private string caption11;

		private string ReadFailedMessage;

		private string caption13;

		private string WriteFailedMessage;

		private string caption15;

		private string caption16;

		private string caption17;

		private string caption18;

		private string caption19;

		private string caption20;

		private string caption21;

		private string caption22;

		private string caption23;

		private string caption24;

		private string caption25;

		private string caption26;

		private string caption27;

		private string caption28;

		private string caption29;

		private string caption30;

		private string caption31;

		private string caption32;

		private string caption33;

		private string caption34;

		private string SheetErrorMessage;

		private string sourceFormatError;

		private string itemSuffix;

		private string duplicateNodeText;

		private string DuplicateDataMessage;

		private string certSettingKey;

		private string emptyInputText;

		private string LogPrefix;

		private string missingFileError;

		private string text03;

		private string text04;

		private string text05;

		private string ActivationCode;

		private string configKey;

		private string text06;

		private string text07;

		private string text08;

		private string text09;

		private string text10;

		private string text11;

		private string text12;

		private string unexpectedLineText;

		private string keyLoadError;

		private string text13;

		private string SuccessMessage;

		private string FailureMessage;

		private string text14;

		private string text15;

		private string PendingFilePath;

		private string SecondaryFilePath;

		private string text16;

		private string text17;

		private string AccessDeniedMessage;

		private string text18;

		private string ReportPrefix;

		private string ValidationErrorMessage;

		private string text19;

		private string text20;

		private string text21;

		private string text22;

		private string text23;

		private string text24;

		private string text25;

		private string permissionTarget;

		private string readErrorMessage;

		private System.Windows.Forms.CheckBox hiddenColumnCheck;

		private bool needsSync;

		private bool IsActive;

		private int CompletedCount;

		private bool IsDataLoaded;

		private bool isListening;

		private bool hasPendingItem;

		private string OutputDirectory;

		private bool isRunning;

		private int number01;

		private bool flag05;

		private int number02;

		private int number03;

		private bool flag06;

		private bool flag07;

		/// <summary>
		/// OnScanClicked resets this to false as the first step of every scan.
		/// </summary>
		private bool isBusy;

		private int number04;

		private int number05;

		private string StartFlagSuffix;

		private string finishPath;

		private string DoneFlagSuffix;

		private string connectedLogText;

		private string FirstSectionKey;

		private string text26;

		private string text27;

		private string DeviceSheetName;

		private string DeviceSheetLabel;

		private bool ThrottleActive;

		private string text28;

		private bool IsSimpleMode;

		private int retryCount;

		private int columnCounter;

		private bool shouldExportOnFinish;

		private bool HasExtendedColumns;

		private string primaryDeviceName;

		private string dialogFilePath;

		private string firstOutputPath;

		private string secondOutputPath;

		private string SlaveName;

		private string currentItemName;

		private string currentItemKind;

		private string currentItemPath;

		private Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator keyGenerator;

		private Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair keyPair;

		private System.DateTime validFrom;

		private System.DateTime validTo;

		private bool includeScaling;

		private bool IsExporting;

		private bool IsAnalogMode;

		private bool IsImporting;

		private int ReplayDelay;

		private bool flag08;

		private string text29;

		private bool WebRequestEnabled;

		private bool MailNotifyEnabled;

		private bool FirstSlotEnabled;

		private bool SecondSlotEnabled;

		private bool ScheduleEnabled;

		private bool MondayEnabled;

		private bool SaturdayEnabled;

		private bool SundayEnabled;

		private bool ThursdayEnabled;

		private bool TuesdayEnabled;

		private bool IsScaled;

		private bool FridayEnabled;

		private bool IsInverted;

		private bool isConnected2;

		private string AddressKey;

		private string ValueKey;

		private string ExportFolder;

		private string MailSubjectPrefix;

		private string MailSender;

		private string FirstPushTime;

		private string SecondPushTime;

		private bool flag09;

		private bool flag10;

		private System.Threading.EventWaitHandle scheduleSignal;

		private System.Threading.Thread scheduleThread;

		/// <summary>
		/// The Local\ prefix puts this kernel object name in the current session's namespace rather
		/// than the global one.
		/// </summary>
		private const string scheduleEventName = "Local\\EZUAQ_InfluxDB_ScheduleEnabled";

		private const string backupUiKey = "backup_ui";

		private System.Windows.Forms.Timer RefreshTimer;

		private bool flag11;

		private int retryCount2;

		private bool flag12;

		private bool flag13;

		/// <summary>
		/// OnScanClicked clears this as its last step, when the scan thread is already running.
		/// </summary>
		private bool ShowEmptyAlert;

		private bool flag14;

		private bool flag15;

		private System.Collections.Generic.List<FileRecord> pendingItems;

		private int number06;

		private bool flag16;

		private bool SlotAlreadyHandled;

		private bool FirstSlotSent;

		private bool SecondSlotSent;

		private int RecordCounter;

		private int hiddenColumnIndex;

		private int selectedColumn;

		private int savedColumn;

		private int maxColumnIndex;

		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button scanButton;

		private System.Windows.Forms.DataGridView ResultsGrid;

		private System.Windows.Forms.ComboBox protocolCombo;

		private System.Windows.Forms.Label statusLabel;

		private System.Windows.Forms.ToolStripSplitButton splitButton;

		private System.Windows.Forms.DataGridView filteredGrid;

		private System.Windows.Forms.ComboBox sheetSelector;

		private System.Windows.Forms.Button actionButton;

		private System.Windows.Forms.Label WaitingLabel;

		private System.Windows.Forms.Label StatusLabel;

		private System.Windows.Forms.ContextMenuStrip gridContextMenu;

		private System.Windows.Forms.ToolStripMenuItem fileMenuItem;

		private System.Windows.Forms.ToolStripMenuItem helpMenuItem;

		private System.Windows.Forms.ToolStripLabel hostLabel;

		private System.Windows.Forms.ToolStripButton exportButton;

		private System.Windows.Forms.ToolStripSeparator separator1;

		private System.Windows.Forms.ToolStripComboBox languageBox;

		private System.Windows.Forms.ToolStripSeparator separator2;

		private System.Windows.Forms.ToolStripLabel sheetLabel;

		private System.Windows.Forms.ToolStripSeparator separator3;

		private System.Windows.Forms.ToolStripComboBox sheetBox;

		private System.Windows.Forms.ToolStripSeparator separator4;

		private System.Windows.Forms.ToolStrip toolStrip;

		private System.Windows.Forms.TabControl mainTabs;

		private System.Windows.Forms.ToolStripLabel countLabel;

		private System.Windows.Forms.Label EmptyNoticeLabel;

		private System.Windows.Forms.TabPage tabPageOne;

		private System.Windows.Forms.TabPage tabPageTwo;

		private System.Windows.Forms.TextBox fileNameBox;

		private System.Windows.Forms.TabPage tabPageThree;

		private System.Windows.Forms.CheckBox optionTwoCheck;

		private System.Windows.Forms.CheckBox optionOneCheck;

		private System.Windows.Forms.TextBox inputTextBox;

		private System.Windows.Forms.Button runButton;

		private System.Windows.Forms.Label subtitleLabel;

		private System.Windows.Forms.Splitter splitter;

		private System.Windows.Forms.Timer pollTimer;

		private System.Windows.Forms.TabPage tabPageFour;

		private System.Windows.Forms.ToolStripMenuItem ClientLabel;

		private System.Windows.Forms.Panel panel03;

		private System.Windows.Forms.Panel buttonPanel;

		private System.Windows.Forms.Panel mainPanel;

		private System.Windows.Forms.GroupBox groupBox16;

		private ThemedButton valueBox38;

		private System.Windows.Forms.GroupBox settingsGroup;

		private ThemedButton okButton;

		private System.Windows.Forms.GroupBox groupBox17;

		private ThemedButton valueBox39;

		private ThemedButton valueBox01;

		private ThemedButton valueBox02;

		private ThemedButton valueBox03;

		private ThemedButton valueBox04;

		private System.Windows.Forms.GroupBox groupBox01;

		private ThemedButton connectionConfig;

		private ThemedButton valueBox06;

		private System.Windows.Forms.GroupBox groupBox02;

		private ThemedButton valueBox07;

		private ThemedButton valueBox08;

		private ThemedButton valueBox09;

		private System.Windows.Forms.Label label01;

		private System.Windows.Forms.Label label02;

		private System.Windows.Forms.GroupBox groupBox03;

		private ThemedButton valueBox10;

		private ThemedButton StatusReporter;

		private ThemedButton valueBox12;

		private System.Windows.Forms.GroupBox groupBox04;

		private System.Windows.Forms.GroupBox groupBox05;

		private ThemedButton valueBox13;

		private ThemedButton valueBox14;

		private System.Windows.Forms.GroupBox groupBox06;

		private ThemedButton valueBox15;

		private ThemedButton valueBox16;

		private ThemedButton valueBox17;

		private System.Windows.Forms.TabPage tabPage01;

		private System.Windows.Forms.GroupBox optionsGroup;

		private ThemedButton valueBox18;

		private ThemedButton valueBox19;

		private System.Windows.Forms.GroupBox groupBox08;

		private ThemedButton valueBox20;

		private ThemedButton valueBox21;

		private System.Windows.Forms.GroupBox groupBox09;

		private ThemedButton valueBox22;

		private ThemedButton valueBox23;

		private System.Windows.Forms.Panel panel01;

		private System.Windows.Forms.Timer refreshTimer;

		private System.Windows.Forms.GroupBox groupBox10;

		private System.Windows.Forms.Panel panel02;

		private System.Windows.Forms.CheckBox checkBox01;

		private System.Windows.Forms.TextBox textBox01;

		private System.Windows.Forms.Label label03;

		private ThemedButton valueBox24;

		private ThemedButton valueBox25;

		private System.Windows.Forms.ListBox listBox01;

		private ThemedButton valueBox26;

		private ThemedButton valueBox27;

		private System.Windows.Forms.TabPage tabPage02;

		private System.Windows.Forms.GroupBox groupBox11;

		private ThemedButton valueBox28;

		private System.Windows.Forms.TextBox intervalTextBox;

		private System.Windows.Forms.Label label04;

		private System.Windows.Forms.Label label05;

		private System.Windows.Forms.GroupBox groupBox12;

		private ThemedButton valueBox29;

		private ThemedButton valueBox30;

		private System.Windows.Forms.GroupBox groupBox13;

		private ThemedButton valueBox31;

		private ThemedButton valueBox32;

		private ThemedButton valueBox33;

		private ThemedButton valueBox34;

		private ThemedButton valueBox35;

		private ThemedButton valueBox36;

		private bool isLoaded;

		private bool isVisibleMode;

		private System.Drawing.Font titleFont;

		private System.Drawing.Font boldFont;

		private System.Drawing.Font smallFont;

		private System.Windows.Forms.GroupBox groupBox14;

		private System.Windows.Forms.GroupBox groupBox15;

		private ThemedButton valueBox37;

		private System.Windows.Forms.ContextMenuStrip contextMenu;

		private System.Windows.Forms.ToolTip toolTip;

		private System.Drawing.Image headerImage;

		private System.Collections.Generic.Dictionary<System.Windows.Forms.Button, System.Drawing.Image> buttonImages;

		private System.Windows.Forms.TabPage[] tabPages;

		private System.Windows.Forms.Control[] controlList;

		private bool isDirty;

		private System.Windows.Forms.Control activeControl;

		[DllImport("user32.dll", EntryPoint = "EnumWindows")]
		private static extern bool EnumWindows(WindowEnumProc callback, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
		private static extern bool IsWindowVisible(IntPtr hWnd);

		[DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
		private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

		[DllImport("user32.dll", EntryPoint = "GetWindow")]
		private static extern IntPtr GetWindow(IntPtr hWnd, uint command);

		[DllImport("user32.dll", EntryPoint = "GetWindowTextLength")]
		private static extern int GetWindowTextLength(IntPtr hWnd);

		private delegate bool WindowEnumProc(IntPtr hWnd, IntPtr lParam);

		private FileJournal Recorder = new FileJournal();

		/// <summary>
		/// Initialised from LookupString499, the same lookup WriteLog uses as its log file path.
		/// </summary>
		private string OperatorName = StringTable.LookupString499();

		private string text30 = StringTable.LookupString253();

		private string text31 = StringTable.LookupString254();

		private MailFunction.Mail Mailer = new MailFunction.Mail();

		private string historyIndexPath = StringTable.LookupString500();

		private string text33 = StringTable.LookupString115();

		private OpcUaAndMqttConvertInformation.OpcUaAndMqttFunction converter = new OpcUaAndMqttConvertInformation.OpcUaAndMqttFunction();

		/// <summary>
		/// Milliseconds each discovery socket waits for a reply. ReadPollInterval overwrites it
		/// before every scan with a positive number or 800, so DiscoverDevices never sees 0 from
		/// that path.
		/// </summary>
		private int receiveTimeoutMs = 800;

		private bool autoScan = true;

		private StringLoader channelState = new StringLoader();

		private string currentFilePath = StringTable.LookupString12();

		private System.Collections.Generic.List<string> pendingRecords = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> fileQueue = new System.Collections.Generic.List<string>();

		private string CurrentSessionId = StringTable.LookupString23();

		private System.Collections.Generic.List<string> receivedMessages = new System.Collections.Generic.List<string>();

		private string currentMessage = StringTable.LookupString12();

		private string DeviceId = StringTable.LookupString501();

		private bool isConnected = true;

		private string failureMessage = StringTable.LookupString502();

		private string noTitleMessageKey = StringTable.LookupString353();

		private string text34 = StringTable.LookupString503();

		private string text35 = StringTable.LookupString504();

		private string text36 = StringTable.LookupString505();

		private string text37 = StringTable.LookupString506();

		private string text38 = StringTable.LookupString507();

		private string PendingTag = StringTable.LookupString508();

		private string text39 = StringTable.LookupString509();

		private string text40 = StringTable.LookupString510();

		private string text41 = StringTable.LookupString511();

		private string PendingCode = StringTable.LookupString512();

		private string defaultSheetName = StringTable.LookupString23();

		private UpdateChecker deviceStore = new UpdateChecker();

		private System.Collections.Generic.List<string> checkedNames = new System.Collections.Generic.List<string>();

		private string text42 = StringTable.LookupString23();

		private string text43 = StringTable.LookupString23();

		private string CurrentItemName = StringTable.LookupString12();

		private string text44 = StringTable.LookupString12();

		private string text45 = StringTable.LookupString12();

		private string text46 = StringTable.LookupString12();

		private string LastStatus = StringTable.LookupString12();

		private int ItemLimit = 1849;

		private int broadcastPort = 22;

		private System.Collections.Generic.List<System.Net.Sockets.Socket> clientSockets = new System.Collections.Generic.List<System.Net.Sockets.Socket>();

		private string matchKeyTwo = StringTable.LookupString12();

		private System.Collections.Generic.List<string> textList01 = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> textList02 = new System.Collections.Generic.List<string>();

		private string lastError = StringTable.LookupString12();

		private System.Collections.Generic.List<string> hostList = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> PendingItemKeys = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> keyList = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> hostTypes = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> hostPaths = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> textList03 = new System.Collections.Generic.List<string>();

		private string certificatePem = StringTable.LookupString23();

		private System.Collections.Generic.List<string> textList04 = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> textList05 = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<System.Net.Sockets.Socket> clientSockets2 = new System.Collections.Generic.List<System.Net.Sockets.Socket>();

		private string ConversionResult = StringTable.LookupString12();

		private string text47 = StringTable.LookupString12();

		private System.Collections.Generic.List<string> textList06 = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> textList07 = new System.Collections.Generic.List<string>();

		private string SchemaName = StringTable.LookupString23();

		/// <summary>
		/// Six header keys. ExtraParameterRows repeats its first four, and PrimaryCommandRows is
		/// these six followed by 446–448.
		/// </summary>
		private System.Collections.Generic.List<string> ReadRegisterRows = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString449(),
			StringTable.LookupString440(),
			StringTable.LookupString443(),
			StringTable.LookupString444(),
			StringTable.LookupString450(),
			StringTable.LookupString451()
		};

		/// <summary>
		/// Keys 440 through 445 in order; PendingRows is this list followed by 446–448.
		/// </summary>
		private System.Collections.Generic.List<string> WriteRegisterRows = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString440(),
			StringTable.LookupString441(),
			StringTable.LookupString442(),
			StringTable.LookupString443(),
			StringTable.LookupString444(),
			StringTable.LookupString445()
		};

		/// <summary>
		/// Thirty keys: 440, 452, then 513 through 540 in sequence. headerNames holds the first
		/// nine of them.
		/// </summary>
		private System.Collections.Generic.List<string> ParameterRows = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString440(),
			StringTable.LookupString452(),
			StringTable.LookupString513(),
			StringTable.LookupString514(),
			StringTable.LookupString515(),
			StringTable.LookupString516(),
			StringTable.LookupString517(),
			StringTable.LookupString518(),
			StringTable.LookupString519(),
			StringTable.LookupString520(),
			StringTable.LookupString521(),
			StringTable.LookupString522(),
			StringTable.LookupString523(),
			StringTable.LookupString524(),
			StringTable.LookupString525(),
			StringTable.LookupString526(),
			StringTable.LookupString527(),
			StringTable.LookupString528(),
			StringTable.LookupString529(),
			StringTable.LookupString530(),
			StringTable.LookupString531(),
			StringTable.LookupString532(),
			StringTable.LookupString533(),
			StringTable.LookupString534(),
			StringTable.LookupString535(),
			StringTable.LookupString536(),
			StringTable.LookupString537(),
			StringTable.LookupString538(),
			StringTable.LookupString539(),
			StringTable.LookupString540()
		};

		/// <summary>
		/// The first four entries of ReadRegisterRows; SecondaryCommandRows is this list plus
		/// 446–448.
		/// </summary>
		private System.Collections.Generic.List<string> ExtraParameterRows = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString449(),
			StringTable.LookupString440(),
			StringTable.LookupString443(),
			StringTable.LookupString444()
		};

		/// <summary>
		/// Same as the first nine entries of ParameterRows, ending at 519.
		/// </summary>
		private System.Collections.Generic.List<string> headerNames = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString440(),
			StringTable.LookupString452(),
			StringTable.LookupString513(),
			StringTable.LookupString514(),
			StringTable.LookupString515(),
			StringTable.LookupString516(),
			StringTable.LookupString517(),
			StringTable.LookupString518(),
			StringTable.LookupString519()
		};

		/// <summary>
		/// Shares its first key (449) with the read lists and its last (445) with
		/// WriteRegisterRows; keys 541–544 appear in no other list here.
		/// </summary>
		private System.Collections.Generic.List<string> PrimaryHeaderRows = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString449(),
			StringTable.LookupString541(),
			StringTable.LookupString542(),
			StringTable.LookupString543(),
			StringTable.LookupString544(),
			StringTable.LookupString445()
		};

		private System.Collections.Generic.List<string> PrimaryCommandRows = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString449(),
			StringTable.LookupString440(),
			StringTable.LookupString443(),
			StringTable.LookupString444(),
			StringTable.LookupString450(),
			StringTable.LookupString451(),
			StringTable.LookupString446(),
			StringTable.LookupString447(),
			StringTable.LookupString448()
		};

		/// <summary>
		/// Equals PrimaryCommandRows without 450 and 451.
		/// </summary>
		private System.Collections.Generic.List<string> SecondaryCommandRows = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString449(),
			StringTable.LookupString440(),
			StringTable.LookupString443(),
			StringTable.LookupString444(),
			StringTable.LookupString446(),
			StringTable.LookupString447(),
			StringTable.LookupString448()
		};

		private System.Collections.Generic.List<string> PendingRows = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString440(),
			StringTable.LookupString441(),
			StringTable.LookupString442(),
			StringTable.LookupString443(),
			StringTable.LookupString444(),
			StringTable.LookupString445(),
			StringTable.LookupString446(),
			StringTable.LookupString447(),
			StringTable.LookupString448()
		};

		/// <summary>
		/// Twenty-two keys. SecondaryTagRows keeps this order but drops 520–524 and 551–552.
		/// </summary>
		private System.Collections.Generic.List<string> TagDetailRows = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString440(),
			StringTable.LookupString452(),
			StringTable.LookupString513(),
			StringTable.LookupString514(),
			StringTable.LookupString515(),
			StringTable.LookupString516(),
			StringTable.LookupString517(),
			StringTable.LookupString518(),
			StringTable.LookupString545(),
			StringTable.LookupString546(),
			StringTable.LookupString547(),
			StringTable.LookupString548(),
			StringTable.LookupString520(),
			StringTable.LookupString521(),
			StringTable.LookupString522(),
			StringTable.LookupString523(),
			StringTable.LookupString524(),
			StringTable.LookupString474(),
			StringTable.LookupString549(),
			StringTable.LookupString550(),
			StringTable.LookupString551(),
			StringTable.LookupString552()
		};

		/// <summary>
		/// Fifteen keys: TagDetailRows without 520–524, 551 and 552.
		/// </summary>
		private System.Collections.Generic.List<string> SecondaryTagRows = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString440(),
			StringTable.LookupString452(),
			StringTable.LookupString513(),
			StringTable.LookupString514(),
			StringTable.LookupString515(),
			StringTable.LookupString516(),
			StringTable.LookupString517(),
			StringTable.LookupString518(),
			StringTable.LookupString545(),
			StringTable.LookupString546(),
			StringTable.LookupString547(),
			StringTable.LookupString548(),
			StringTable.LookupString474(),
			StringTable.LookupString549(),
			StringTable.LookupString550()
		};

		private string BasePath = StringTable.LookupString12();

		private System.Collections.ArrayList arrayList01 = new System.Collections.ArrayList();

		private System.Collections.ArrayList arrayList02 = new System.Collections.ArrayList();

		private string text48 = StringTable.LookupString23();

		private System.Collections.Generic.List<string> BitwiseColumns = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> BitwiseRows = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> BitwiseDetails = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> NameIdRows = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> AllRows = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> FunctionItemHeaders = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> FunctionItemNames = new System.Collections.Generic.List<string>();

		private string lastExportPath = StringTable.LookupString23();

		private string CurrentMessage = StringTable.LookupString23();

		private string configFilePath = StringTable.LookupString23();

		private string mappingFilePath = StringTable.LookupString23();

		private System.Collections.Generic.List<string> ProcessNames = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> RequiredProcessNames = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> tagNames = new System.Collections.Generic.List<string>();

		private FileComparer modelParser = new FileComparer();

		private SheetImporter Validator = new SheetImporter();

		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<TagItem>> ScanRowsByKey = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<TagItem>>();

		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>> ItemsByKey = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>>();

		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<TagItem>> ScanRowsByKeyAlt = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<TagItem>>();

		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>> ItemsByKeyAlt = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DelimitedRow>>();

		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Note>> CheckRowsByKey = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Note>>();

		private System.Collections.Generic.List<Account> ProcessItems = new System.Collections.Generic.List<Account>();

		private System.Collections.Generic.List<Account> ProcessItemsAlt = new System.Collections.Generic.List<Account>();

		private System.Collections.Generic.List<Account> ProcessItemsThird = new System.Collections.Generic.List<Account>();

		private System.Collections.Generic.List<Account> ProcessItemsFourth = new System.Collections.Generic.List<Account>();

		private RowValidator rowValidator = new RowValidator();

		private OpcUaMqttExporter linkageBuilder = new OpcUaMqttExporter();

		private System.Collections.Generic.List<string> bitwiseLines = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> InputNames = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> OutputNames = new System.Collections.Generic.List<string>();

		private System.Collections.Generic.List<string> ExtraNames = new System.Collections.Generic.List<string>();

		/// <summary>
		/// Seventeen keys, 553 through 569 in sequence.
		/// </summary>
		private System.Collections.Generic.List<string> referenceItems = new System.Collections.Generic.List<string>
		{
			StringTable.LookupString553(),
			StringTable.LookupString554(),
			StringTable.LookupString555(),
			StringTable.LookupString556(),
			StringTable.LookupString557(),
			StringTable.LookupString558(),
			StringTable.LookupString559(),
			StringTable.LookupString560(),
			StringTable.LookupString561(),
			StringTable.LookupString562(),
			StringTable.LookupString563(),
			StringTable.LookupString564(),
			StringTable.LookupString565(),
			StringTable.LookupString566(),
			StringTable.LookupString567(),
			StringTable.LookupString568(),
			StringTable.LookupString569()
		};

		private System.Collections.Generic.List<string> textList08 = new System.Collections.Generic.List<string>();

		/// <summary>
		/// Uses the same lookup (560) as the eighth entry of referenceItems.
		/// </summary>
		private string sectionEndMarker = StringTable.LookupString560();

		private string PrimaryDataFile = StringTable.LookupString116();

		private string SecondaryDataFile = StringTable.LookupString117();

		private string subjectName = StringTable.LookupString570();

		private UserProfile Evaluator = new UserProfile();

		private string hostMode = StringTable.LookupString23();

		private string LastMessage = StringTable.LookupString23();

		private System.Collections.Generic.List<string> Notifications = new System.Collections.Generic.List<string>();

		private string text49 = StringTable.LookupString571();

		private string text50 = StringTable.LookupString23();

		private string text51 = StringTable.LookupString23();

		private WorkbookConverter serialPortInfo = new WorkbookConverter();

		private WorkbookConverter2.ExcelExporter progressBar = new WorkbookConverter2.ExcelExporter();

		private string text52 = StringTable.LookupString23();

		private ConfigExporter reportBuilder = new ConfigExporter();

		private string text53 = StringTable.LookupString572();

		private bool flag17 = true;

		private System.Collections.Generic.List<int> hiddenColumns = new System.Collections.Generic.List<int>();

		private float scaleFactor = 1f;

		private string statusText = StringTable.LookupString573();

		public MainForm4()
		{
			// Creates the designer controls. DisableControls, OnScanClicked and the grid helpers
			// dereference these fields, so none of them may run before this call.
			InitializeComponent();
			// This property is static, so it turns off WinForms' cross-thread
			// InvalidOperationException for every control in the process, not just this form. The
			// scan thread still routes its grid updates through InvokeOnUi.
			Control.CheckForIllegalCrossThreadCalls = false;
		}

		/// <summary>
		/// 關閉按鈕
		/// </summary>
		public void DisableControls()
		{
			// Disabling a container also blocks input to all its children, so these two flags lock
			// the toolbar and every tab. OnScanClicked calls this before it starts the scan
			// thread.
			toolStrip.Enabled = false;
			mainTabs.Enabled = false;
		}
		/// <summary>
		/// 開啟按鈕
		/// </summary>
		public void EnableControls()
		{
			// Counterpart of DisableControls. Both containers must be turned back on, because a
			// container that stays disabled keeps all its children unusable.
			toolStrip.Enabled = true;
			mainTabs.Enabled = true;
		}

		#region ---System　Method---

		/// <summary>
		/// 檔案若存在,判斷檔案容量是否超出10GB
		/// </summary>
		/// <param name="filePath"></param>
		private void TrimLogFile(string filePath)
		{
			// Before every append, this caps the file's size. An existing file over the limit is
			// rewritten. A missing file is created with File.Create, and its handle is closed at
			// once so the next append can open the file.
			if (System.IO.File.Exists(filePath))
			{
				FileInfo fileInfo = new FileInfo(filePath);
				// Integer division by 2^30 counts whole GiB and drops the rest. A 10.9 GiB file
				// gives 10, which is not above 10 and is kept. An 11 GiB file gives 11 and is
				// rewritten.
				var fileSize = fileInfo.Length / 1073741824;
				if (fileSize > 10)
				{
					// A StreamWriter built from a path alone overwrites rather than appends. All
					// earlier entries are dropped, and the file then holds only the LookupString23
					// text.
					using (var fs = new System.IO.StreamWriter(filePath))
					{
						fs.Write(StringTable.LookupString23());
					}
				}
			}
			else
			{
				// 檔案不存在，立即建立
				System.IO.File.Create(filePath).Close();
			}
		}
		/// <summary>
		/// 寫入日誌
		/// </summary>
		/// <param name="ALM"></param>
		/// <param name="server"></param>
		/// <param name="deviceCat"></param>
		/// <param name="slaveid"></param>
		private void WriteLog(string ALM, string server, string deviceCat, string slaveid)
		{
			try
			{
				// The same timestamp is stored in LastRunTimestamp and written into the entry.
				LastRunTimestamp = System.DateTime.Now.ToString(StringTable.LookupString355());
				// The path comes from LookupString499, the same lookup that initialises
				// OperatorName. TrimLogFile runs before each append, so the size check happens on
				// every call.
				string logFilePath = StringTable.LookupString499();
				TrimLogFile(logFilePath);

				// The entry is built as timestamp, ALM, server, deviceCat and slaveid, joined by
				// the LookupString12 separator and ended by LookupString38. OnScanClicked passes
				// the profile path as ALM and LookupString23 for the other three.
				string alm = LastRunTimestamp + StringTable.LookupString12() + ALM + StringTable.LookupString12() + server + StringTable.LookupString12() + deviceCat + StringTable.LookupString12() + slaveid + StringTable.LookupString38();

				// 多執行緒保護檔案寫入
				lock (logLock)
				{
					// AppendAllText opens, writes and closes on each call, so no handle stays open
					// between entries. logLock is shared with LogError.
					System.IO.File.AppendAllText(logFilePath, alm, Encoding.UTF8);
				}
			}
			catch (Exception ex)
			{
				// A failure is shown to the user and also recorded through LogError, which writes
				// to the path from LookupString378 rather than this one.
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
		}
		/// <summary>
		/// 寫入例外死機紀錄
		/// </summary>
		/// <param name="exceptionMessage"></param>
		private void LogError(string exceptionMessage)
		{
			try
			{
				// LogError takes its own timestamp rather than setting LastRunTimestamp, so an
				// error entry does not change the time WriteLog last recorded.
				string currentTime = System.DateTime.Now.ToString(StringTable.LookupString355());
				string filePath = StringTable.LookupString378();
				TrimLogFile(filePath);

				string alm = currentTime + StringTable.LookupString379() + exceptionMessage;

				// 多執行緒保護檔案寫入
				lock (logLock)
				{
					// TrimLogFile and this append both sit inside the try, so a failure in either
					// one is swallowed by the empty catch below. WriteLog relies on this when it
					// calls LogError from its own catch.
					System.IO.File.AppendAllText(filePath, alm, Encoding.UTF8);
				}
			}
			catch (Exception)
			{
				// 寫入 log 也失敗時不再拋出例外避免死循環
			}
		}
		/// <summary>
		/// 取得設備類型
		/// </summary>
		/// <param name="Compare_String"></param>
		/// <returns></returns>
		private string GetDeviceType(string Compare_String)
		{
			// This starts as the LookupString12 value and is returned unchanged when no guard
			// matches.
			string DeviceAP = StringTable.LookupString12();
			// Only the text before the first '$' is tested. For "X$Y" only "X" is searched, and a
			// string with no '$' is tested whole. A null argument throws at Split.
			switch (Compare_String.Split(new char[] { '$' })[0])
			{
				// Guards are checked from top to bottom, and the first whose lookup text occurs
				// anywhere in the segment wins. If a segment contains two of these texts, the
				// earlier case decides, so reordering the cases changes results.
				// string.IndexOf(string) compares using the current culture.
				case string splitedScreen when (splitedScreen.IndexOf(StringTable.LookupString574()) >= 0):
					DeviceAP = StringTable.LookupString575();
					break;
				case string splitedField when (splitedField.IndexOf(StringTable.LookupString576()) >= 0):
					DeviceAP = StringTable.LookupString577();
					break;
				case string splitedField  when (splitedField.IndexOf(StringTable.LookupString578()) >= 0):
					DeviceAP = StringTable.LookupString579();
					break;
				case string splitedField when (splitedField.IndexOf(StringTable.LookupString580()) >= 0):
					DeviceAP = StringTable.LookupString581();
					break;
				case string splitedField when (splitedField.IndexOf(StringTable.LookupString582()) >= 0):
					DeviceAP = StringTable.LookupString583();
					break;
				case string splitedField  when (splitedField.IndexOf(StringTable.LookupString584()) >= 0):
					DeviceAP = StringTable.LookupString585();
					break;
				case string splitedField  when (splitedField.IndexOf(StringTable.LookupString586()) >= 0):
					DeviceAP = StringTable.LookupString587();
					break;
				case string splitedField  when (splitedField.IndexOf(StringTable.LookupString588()) >= 0):
					DeviceAP = StringTable.LookupString589();
					break;
				case string splitedField  when (splitedField.IndexOf(StringTable.LookupString590()) >= 0):
					DeviceAP = StringTable.LookupString591();
					break;
				case string splitedField when (splitedField.IndexOf(StringTable.LookupString592()) >= 0):
					DeviceAP = StringTable.LookupString593();
					break;
				case string splitedField when (splitedField.IndexOf(StringTable.LookupString594()) >= 0):
					DeviceAP = StringTable.LookupString595();
					break;
				case string splitedField when (splitedField.IndexOf(StringTable.LookupString596()) >= 0):
					DeviceAP = StringTable.LookupString597();
					break;
				case string splitedField when (splitedField.IndexOf(StringTable.LookupString598()) >= 0):
					DeviceAP = StringTable.LookupString599();
					break;
				case string splitedField when (splitedField.IndexOf(StringTable.LookupString600()) >= 0):
					DeviceAP = StringTable.LookupString601();
					break;
				case string splitedField when (splitedField.IndexOf(StringTable.LookupString602()) >= 0):
					DeviceAP = StringTable.LookupString603();
					break;
				case string splitedField when (splitedField.IndexOf(StringTable.LookupString604()) >= 0):
					DeviceAP = StringTable.LookupString605();
					break;
				default:
					break;
			}
			return DeviceAP;
		}
		/// <summary>
		/// 執行緒 開啟
		/// </summary>
		private void OnScanClicked(object sender, EventArgs e)
		{
			// These steps run on the UI thread, and everything before Start prepares state the
			// worker reads. Moving a step below the thread start would let the scan run against a
			// stale grid or timeout.
			isBusy = false;
			string filePath = StringTable.LookupString606();
			// The profile path from LookupString606 is used three times: for ApplyProfileByCode,
			// for RunOnUiThread, and as the ALM field of the WriteLog entry at the end.
			ApplyProfileByCode(filePath);
			AppendLog(StartFlagSuffix);
			DisableControls();
			// Old sheet items and grid rows are cleared before the worker starts, because
			// ScanNetworkLoop resets the grid first and then adds rows as replies arrive.
			ClearSheetItems();
			ResultsGrid.Rows.Clear();
			EmptyNoticeLabel.Visible = false;
			AppendLog(DeviceSheetName);
			RunOnUiThread(filePath);
			WaitingLabel.Visible = true;
			StatusLabel.Visible = true;
			RestoreHiddenColumns();
			// This must run before the thread starts, because DiscoverDevices copies
			// receiveTimeoutMs into each socket's ReceiveTimeout.
			ReadPollInterval();
			// IsBackground is left false, so this is a foreground thread that keeps the process
			// alive until the scan returns.
			Thread THRMeasurementValue = new Thread(ScanNetworkLoop);
			THRMeasurementValue.Start();
			scanStarted = true;
			// The log entry is written only after the thread has started, so a slow log write does
			// not delay the scan.
			WriteLog(filePath, StringTable.LookupString23(), StringTable.LookupString23(), StringTable.LookupString23());
			ShowEmptyAlert = false;
		}	
		#endregion
		/// <summary>
		/// Trims the text and parses it as a whole number. " 1500 " gives 1500 ms. "0", "-5", "abc"
		/// or an empty box all fall back to 800.
		/// </summary>
		public void ReadPollInterval()
		{
			
			int delayValue;
			if (int.TryParse(intervalTextBox.Text.Trim(), out delayValue) && delayValue > 0)
			{
				receiveTimeoutMs = delayValue;
				return;
			}
			// 如果輸入無效，則退回預設值 800
			receiveTimeoutMs = 800;
		}	
		/// <summary>
		/// Returns exactly what Regex.IsMatch gives for the LookupString607 pattern; the if/else
		/// only assigns that same value again. A null str makes Regex.IsMatch throw
		/// ArgumentNullException.
		/// </summary>
		public bool IsValidAddress(string str)
		{
			bool OK = false;
			if (OK = Regex.IsMatch(str, StringTable.LookupString607()))
			{
				OK = true;
			}
			else
			{
				OK = false;
			}
			return OK;
		}

		#region  ---Main Handling DeviceList Method---
		// 提供 UI 執行緒專用的呼叫輔助方法
		private void InvokeOnUi(System.Action action)
		{
			// Once the form is disposed or disposing, the action is dropped. This avoids calling
			// Invoke on a destroyed handle when the scan thread finishes after the window has
			// closed.
			if (IsDisposed || Disposing)
				return;

			if (InvokeRequired)
			{
				// Invoke is synchronous. The scan thread waits until the UI thread has run the
				// action, so grid updates are applied in the order the replies arrive.
				Invoke(action);
			}
			else
			{
				action();
			}
		}
		/// <summary>
		/// Runs on the thread started by OnScanClicked. It resets the grid, scans, retries once if
		/// needed, and always hands the final result back to the UI thread.
		/// </summary>
		public void ScanNetworkLoop()
		{
			// GridResetter carries the form and the success flag into the UI callbacks. IsReset
			// starts as true, so the first pass binds each adapter's own address.
			GridResetter state = new GridResetter();
			state.Owner = this;
			state.IsReset = true;

			try
			{
				// UI 開始設定
				InvokeOnUi(state.ResetGrid);

				// 先綁定各網卡IP掃描,失敗時改綁定任意IP再掃描一次
				state.IsReset = DiscoverDevices(state.IsReset);
				// IsReset ends as true if either pass produced items. A second pass that also
				// finds nothing leaves it false.
				if (!state.IsReset)
					state.IsReset = DiscoverDevices(state.IsReset);
			}
			catch (Exception ex)
			{
				// Exceptions that escape DiscoverDevices are logged rather than rethrown, because
				// an unhandled exception on this thread would end the process. Examples are a
				// File.Delete error or a bad discovery address.
				LogError(ex.Message);
			}
			finally
			{
				// ApplyState is always reached. If the first pass throws, IsReset keeps its
				// initial true; if the retry throws, it stays false.
				InvokeOnUi(state.ApplyState);
			}
		}

		/// <summary>
		/// 傳入UDP廣播IP去掃描網內設備並刷新
		/// </summary>
		/// <param name="useBroadcastIP"></param>
		/// <returns></returns>
		private bool DiscoverDevices(bool useBroadcastIP)
		{
			// The previous pass's error file is deleted first, so after a retry the file holds
			// only the errors from the IPAddress.Any pass. File.Delete does not throw when the
			// file is absent.
			string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString608());
			File.Delete(FilePath + StringTable.LookupString609());

			// This two-byte request goes to port 1082 on the configured address. Replies are read
			// on local UDP port 10820, which each socket binds below.
			byte[] TaipDatas = { 0x0a, 0x60 };
			int TaipTcpPort = 1082;
			int TaipUdpPort = 10820;
			// Becomes true once any reply, on any adapter or address, yields at least one item. It
			// is the method's return value.
			bool BackupResult = false;

			// DiscoveryAddress comes from the application settings. IPAddress.Parse throws
			// FormatException for a malformed value, which reaches ScanNetworkLoop's catch before
			// any socket is opened.
			IPEndPoint sendEndpoint = new IPEndPoint(IPAddress.Parse(EZ_UAQ_Utility_Framework4_7.Properties.Settings.Default.DiscoveryAddress), TaipTcpPort);

			var adapters = NetworkInterface.GetAllNetworkInterfaces();
			foreach (NetworkInterface adapter in adapters)
			{
				NetworkInterfaceType networkiftype = adapter.NetworkInterfaceType;
				string description = adapter.Description;
				string name = adapter.Name;
				// Ethernet and Wi-Fi adapters always pass. Any other adapter passes only if its
				// type equals VirtualAdapterType, or if its description or name contains
				// LookupString610, ignoring case; otherwise continue skips it.
				switch (networkiftype)
				{// 乙太網路、WIFI、虛擬網卡
					case NetworkInterfaceType.Ethernet:
					case NetworkInterfaceType.Wireless80211:
						break;
					default:
						if (networkiftype != VirtualAdapterType && description.IndexOf(StringTable.LookupString610(), StringComparison.OrdinalIgnoreCase) < 0 && name.IndexOf(StringTable.LookupString610(), StringComparison.OrdinalIgnoreCase) < 0)
							continue;
						break;
				}
				if (adapter.Supports(NetworkInterfaceComponent.IPv4))//只支援IPv4,不支援IPv6
				{
					try
					{
						foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
						{
							// Only IPv4 unicast addresses get a socket. An adapter with two IPv4
							// addresses is scanned twice, each time with its own socket.
							if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
							{
								Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);//創建一個socket
								sendSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);//啟用廣播功能
								// This timeout ends the receive loop below, so a larger interval
								// makes each address wait longer after its last reply.
								sendSocket.ReceiveTimeout = receiveTimeoutMs;

								EndPoint bindPoints = new IPEndPoint(0, 0);
								// Both modes bind local port 10820. Each socket is closed before
								// the next address is handled, so the port is free again for the
								// next bind. If Bind throws, the outer catch skips the rest of
								// this adapter's addresses.
								bindPoints = useBroadcastIP ? new IPEndPoint(unicastIPAddressInformation.Address, TaipUdpPort) : new IPEndPoint(IPAddress.Any, TaipUdpPort);
								EndPoint epSender = bindPoints;
								sendSocket.Bind(bindPoints);//綁定socket

								// The start tick is taken once per address and passed to
								// ParseDiscoveryReply with every reply received on it.
								int dwStartTime = Environment.TickCount;
								Thread.Sleep(2);//掃描設備前的延遲處理

								byte[] receiveBytes = new byte[1024]; //接收缓冲区
								sendSocket.SendTo(TaipDatas, sendEndpoint); // 发送广播信息  
								Thread.Sleep(2);
								// ReceiveTimeout stays at receiveTimeoutMs and is never 0 on the
								// ReadPollInterval path, so the while condition stays true. The
								// loop normally ends through the break in the catch, when no reply
								// arrives in time. With 800 ms, each address is held until 800 ms
								// pass with no new reply.
								do
								{//捕获所有的设备
									try
									{
										// A new refresher per reply carries only this reply's
										// items into the UI callback.
										ItemsRefresher refresher = new ItemsRefresher();
										refresher.Owner = this;
										// epSender starts as the local bind point and is
										// overwritten with the replying device's address and port,
										// which ParseDiscoveryReply then receives.
										sendSocket.ReceiveFrom(receiveBytes, ref epSender);// 接收设备返回的数据信息

										// The whole 1024-byte buffer is decoded, and NULs are
										// trimmed from both ends. This works because the buffer is
										// zeroed after each reply; otherwise a short reply would
										// keep the tail of a longer earlier one.
										string recStr = Encoding.UTF8.GetString(receiveBytes).Trim('\0').ToString();

										refresher.Items = ParseDiscoveryReply(recStr, epSender, dwStartTime);

										// A reply that parses to no items leaves BackupResult
										// unchanged and causes no UI call.
										if (System.Linq.Enumerable.Count<string>(refresher.Items) > 0)
										{
											BackupResult = true;
											InvokeOnUi(refresher.RefreshItems);
										}
										// 清空缓衝資料
										Array.Clear(receiveBytes, 0, receiveBytes.Length);
									}
									catch (Exception ex)
									// 此Catch跳出接收迴圈,交由外層IP Loop繼續
									{
										// Every failed receive adds a line to the error file,
										// including the ordinary timeout that ends the loop. The
										// line uses the LookupString611 format with the time,
										// adapter name, local address, exception type and message.
										File.AppendAllText(FilePath + StringTable.LookupString609(), string.Format(StringTable.LookupString611(), DateTime.Now, name, unicastIPAddressInformation.Address, ex.GetType().Name, ex.Message));
										break;
									}
								} while (sendSocket.ReceiveTimeout != 0);
								// Closing releases port 10820 so the next address can bind it.
								sendSocket.Close();
							}
						}
					}
					catch (Exception ex)
					{
						// Failures outside the receive loop, such as GetIPProperties, socket
						// creation or Bind, are logged with the adapter name only. Scanning then
						// moves on to the next adapter.
						File.AppendAllText(FilePath + StringTable.LookupString609(), string.Format(StringTable.LookupString612(), DateTime.Now, name, ex.GetType().Name, ex.Message));
					}
				}
			}
			// A false result sends ScanNetworkLoop into its IPAddress.Any retry.
			return BackupResult; // 廣播掃描完成
		}

		/// <summary>
		/// Cast from a raw enum value so the adapter filter in DiscoverDevices can match this
		/// interface type. Adapters of this type are scanned along with Ethernet and Wi-Fi ones.
		/// </summary>
		private const NetworkInterfaceType VirtualAdapterType = (NetworkInterfaceType)53;

		#endregion
	}
}
