using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Records
{
	// Fields and controls the MainForm4 pieces read and write but never declared.
	public partial class MainForm4
	{
		private System.Windows.Forms.TextBox outputFolderBox;
		private System.Windows.Forms.TextBox fY;
		private System.Windows.Forms.MenuStrip fN;
		private System.Windows.Forms.Timer GA;
		private System.Windows.Forms.ToolTip CZ;

		private string sftpUser;
		private string sftpPassword;
		private string sftpUserName;
		private string remoteDirectory;
		private string remoteRootPath;
		private List<string> remoteFiles = new List<string>();
		private List<string> remoteDirectories = new List<string>();
		private List<string> remoteFileQueue = new List<string>();
		private string localTargetPath;
		private Dictionary<string, (string, string, string)> connectionProfiles = new Dictionary<string, (string, string, string)>();

		private List<Socket> acceptedClients = new List<Socket>();
		private List<Socket> authenticatedSockets = new List<Socket>();
		private List<Socket> connectedSockets = new List<Socket>();
		private Socket fileSocket;
		private List<string> clientRecords = new List<string>();
		private List<string> clientFiles = new List<string>();
		private IEnumerable<string> clientTicks = new List<string>();
		private List<string> itemKeys = new List<string>();
		private List<string> itemDetails = new List<string>();
		private List<string> itemEntries = new List<string>();
		private List<string> TransferHistory = new List<string>();
		private List<string> ArchivePaths = new List<string>();
		private List<string> itemDefinitions = new List<string>();
		private List<string> pendingResults = new List<string>();
		private List<string> receivedResults = new List<string>();
		private object logLock = new object();
		private static Random random = new Random();

		private int statusColumnIndex;
		private int statusRowIndex;
		private int selectedRowIndex;
		private int currentRowIndex;

		private string disconnectedLogText;
		private string acceptedLogText;
		private string syncedLogText;
		private string resultSuffix;
		private string ExtraFlagSuffix;
		private string copyStatusText;
		private object errorCaption;
		private object otherErrorCaption;
		private string errorMessageText;
		private string invalidTargetMessage;
		private string emptyListMessage;
		private string missingFolderMessage;
		private string noSelectionMessage;
		private string unsupportedTypeMessage;

		private string primaryLicenseId;
		private string secondaryLicenseId;
		private string licenseKeyField;
		private string CurrentUserName;
		private string OperatorCode;
		private string usageFilePath;

		private string selectedFilePath;
		private string datedFolder;
		private bool exceptionRaised;
		private bool fileTransferDone;
		private bool kickedOff;
		private string transferMode;
		private bool trackCheckedRows;
		private bool transferAllowed;
		private bool isFirstRecord;
		private string workingFolder;
		private string currentDeviceType;
		private bool isSelectionReady;
		private bool isSelectionAborted;
		private string updateTarget;
		private string updateVersion;
		private bool isUpdatePrepared;
		private bool isManifestWritten;
		private string indexFilePath;

		private bool Cx;
		private bool cb;
		private string cB;
		private bool cE;
		private string FQ;
		private string FR;
		private bool Fr;
		private bool FW;
		private bool FX;
		private bool Fx;
		private IDisposable Ft;
		private string dk;
		private string dL;
		private string dB;
		private string Dr;
		private List<string> dv = new List<string>();
		private string DZ;
		private List<string> EG = new List<string>();
		private List<string> Ef = new List<string>();
	}
}
