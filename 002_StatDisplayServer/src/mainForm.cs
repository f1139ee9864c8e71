/*
 * Main window of a listener that receives data through a GListener and forwards it through a
 * GPoster to a web service. Main runs it; the constructor loads the shared settings, reads
 * config.xml in limited mode and wires the listener's events. After the window is shown,
 * mainForm_FirstLoad picks a reachable service address, imports remote settings and offers to load
 * an event, and ImportCallback then unlocks the event tools. Start needs a loaded event and
 * creates a fresh GPoster; each listener post event hands the listener's data string to the
 * poster, and its completion posts again if newer data has arrived. Handlers raised off the UI
 * thread use Invoke before they touch controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QuavaVik;
using StatDisplay;
using System.Xml;
using System.Media;
using System.Timers;
using System.IO;

namespace StatDisplayServer
{
    /// <summary>
    /// One instance runs for the whole process and owns the listener, the poster, the settings and
    /// the refresh timer.
    /// </summary>
    public class mainForm : Form
    {
        /// <summary>
        /// These delegate types let handlers and log methods pass themselves to Invoke, so a call
        /// from a background thread runs again on the UI thread.
        /// </summary>
        public delegate void SetMonitorMsg(string msg);
        public delegate void RefreshSettingsDel();
        public delegate void ToFront();
        public delegate void ListenerError(TransmitterEventArgs e);
        public delegate void ListenerPost(GListenerPostArgs e);
        public delegate void PostComplete(TransmitterEventArgs e);
        public delegate void ListenerStop(TransmitterEventArgs e);

        private Button advancedBtn;
        private TextBox monitorTxt;
        private Button startBtn;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The helper holds the loaded event's id, credentials, title, type and read-only flag, and
        /// the settings object that set is pointed at in the constructor.
        /// </summary>
        public DrariNexHelpers helper = new DrariNexHelpers();
        /// <summary>
        /// The constructor fills slot 0 with the light beside the "Scoring Software" label and slot
        /// 1 with the light beside the cloud label. Every light method indexes this array, so only
        /// 0 and 1 are valid.
        /// </summary>
        public PictureBox[] picLight = new PictureBox[2];
        private GListener gListener;
        private GPoster gPoster;
        /// <summary>
        /// Stays null until setEventConfigTimer first runs, and the start and stop helpers check
        /// for that.
        /// </summary>
        private System.Timers.Timer EventConfigTimer;
        private string titleBar = "DrariNex Listener ";
        /// <summary>
        /// The constructor replaces this with the helper's settings object, so changes made through
        /// set and through the helper reach the same instance.
        /// </summary>
        DrariNexSettings set = new DrariNexSettings();
        private Properties.Settings windowSettings = new Properties.Settings();
        private string appName;
        private string appId;
        private string _gid;
        private string graphicFile;
        private string guser;
        private string gpass;
        private string message;
        /// <summary>
        /// Decides whether the combined start button starts or stops. startXmit sets it and
        /// StopClient clears it.
        /// </summary>
        private bool isTransmitting;
        private Button btnWeb;
        /// <summary>
        /// Set by every listener or poster error and cleared at each start. While it is set,
        /// StopClient leaves the lights alone so the red state stays visible.
        /// </summary>
        private bool _errored;
        private String tempfile;
        /// <summary>
        /// Set only by ImportCallback. ToggleButtonsOn re-enables the reload and wrap-up controls
        /// only once it is true.
        /// </summary>
        private bool eventLoaded;
        /// <summary>
        /// In milliseconds: 240000 / 1000 = 240 seconds, so an event refresh runs four minutes
        /// after the timer is armed.
        /// </summary>
        public const int EVENT_REFRESH_TIME = 240000;
        AdvancedOptions advancedOptions;
        webSettings webSettings;
        finishSettings finishsettings;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip menuIcon;
        private ToolStripMenuItem menuitemRestore;
        private ToolStripMenuItem menuitemStart;
        private ToolStripMenuItem menuitemStop;
        private ToolStripMenuItem menuitemExit;
        private Label label1;
        private TextBox txtCurrentEvent;
        private ToolTip ttLoad;
        private ToolTip ttSend;
        private ToolTip ttStatus;
        private ToolTip ttConfigure;
        private ToolTip ttWrap;
        private PictureBox listenerLogo;
        private PictureBox geniusLight;
        private PictureBox sbLight;
        private Button btnFinish;
        private Button btnReload;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem controlToolStripMenuItem;
        private ToolStripMenuItem startTransmitToolStripMenuItem;
        private ToolStripMenuItem stopTransmitToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem loadNewEventToolStripMenuItem;
        private ToolStripMenuItem reloadCurrentEventToolStripMenuItem;
        private ToolStripMenuItem advancedSettingsToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem transmitErrorLogToSupportToolStripMenuItem;
        private Label label10;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem wrapUpEventToolStripMenuItem;
        private ToolStripMenuItem goToStatToolStripMenuItem;
        private ToolStripMenuItem showStatsFeedInBrowserToolStripMenuItem;
        private ToolStripMenuItem downloadUpdateToolStripMenuItem;
        private Panel panelLoad;
        private Label label34;
        private Label lblPanelLoad;
        private Label label4;
        private Label label5;
        private Label label7;
        private Button btnManual;
        /// <summary>
        /// Set by the stop command and cleared at each start. While it is set, listener errors are
        /// logged but raise no dialog and do not reset the UI.
        /// </summary>
        private Boolean stopPressed;
        /// <summary>
        /// Form-side guard that stays true from the start of a post, including its optional delay,
        /// until the poster reports completion. This keeps a second post from overlapping the
        /// first.
        /// </summary>
        private Boolean Posting;
        /// <summary>
        /// The listener's timestamp format, parsed to a number when a post begins.
        /// t_PostCompleteEvent compares it with the listener's latest timestamp to find data that
        /// arrived during the post.
        /// </summary>
        private long timestamp;
        private DateTime lastwrite = DateTime.Now;
        private PictureBox picBLogo;
        private PictureBox confLogo;
        private Button btnFtpDestinations;
        private Button btnTeams;
        private Button btnView;
        private ToolStripMenuItem teamsToolStripMenuItem;
        private ToolStripMenuItem ftpToolStripMenuItem;
        private LinkLabel linkFtp;

        /// <summary>
        /// Filled from the gid element of config.xml in limited mode.
        /// </summary>
        public string GID
        {
            set { _gid = value; }
            get { return _gid; }
        }

        public string Message
        {
            set { message = value; }
            get { return message; }
        }

        /// <summary>
        /// The order of these steps matters. The shared settings must be bound before anything
        /// reads them, and the controls must exist before RefreshSettings writes to
        /// txtCurrentEvent.
        /// </summary>
        public mainForm()
        {
            set = helper.set;
            set.ftpDestinations = 0;

            InitializeComponent();

            
            // Replaces the tray icon that the designer set with one from the shared resource
            // assembly.
            notifyIcon1.Icon = QuavaVik.Properties.Resources.bcs;

            /* Organize lights at key locations */
            picLight[0] = geniusLight;
            picLight[1] = sbLight;

            // Closing by any route saves settings through mainForm_FormClosing.
            this.FormClosing += new FormClosingEventHandler(mainForm_FormClosing);
            notifyIcon1.DoubleClick += new EventHandler(notifyIcon1_DoubleClick);
            stopTransmitToolStripMenuItem.Enabled = false;
            reloadCurrentEventToolStripMenuItem.Enabled = false;

            // In limited mode, ReadConfigXML overwrites this title with the configured application
            // name.
            this.Text = titleBar + windowSettings.displayVersion;

                        
            set.Load();

            // An empty log path falls back to statblog.txt in the helper's temp folder, so later
            // appends always have a target.
            if (String.IsNullOrEmpty(set.logfile)) { set.logfile = helper.GetTempPath() + "statblog.txt"; }

            // Limited mode takes branding, event credentials and an application id from config.xml
            // instead of the general defaults.
            if (windowSettings.limited == 1)
            {
                ReadConfigXML();
            }

            // Saving here persists the default log path and any credentials that were just read
            // from config.xml.
            set.Save();
            RefreshSettings();
            
            // Raised when an event is imported, typically from the event selection window.
            // ImportCallback then enables the event tools.
            helper.Imported += ImportCallback;

            // The listener is built with the address and port loaded above. startXmit applies the
            // current values again before each start, so later settings changes still take effect.
            gListener = new GListener(set.listeningAddress, set.listeningPort);
            gListener.ListenerStopEvent += t_ListenerStopEvent;
            gListener.ListenerErrorEvent += t_ListenerErrorEvent;
            gListener.ListenerLightEvent += t_TransmitterLightEvent;
            gListener.ListenerMessageEvent += t_TransmitterMessageEvent;
            gListener.ListenerPostEvent += g_GListenerPostEvent;
        }

        /// <summary>
        /// Reads config.xml from the executable's folder. The root must contain a configuration
        /// element, and appName, appId, graphic, gid, user and pass are all required. A missing tag
        /// makes Item(0) return null, which throws, so any missing or unreadable part shows the
        /// error box and ends the process. wrapEvent is optional.
        /// </summary>
        private void ReadConfigXML()
        {
            try
            {
                String configXml = Path.GetDirectoryName(Application.ExecutablePath) + "\\config.xml";
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the parser from fetching any external resource that the
                // file refers to.
                doc.XmlResolver = null;
                doc.Load(configXml);
                if (doc.GetElementsByTagName("configuration").Count < 1)
                {
                    throw new Exception();
                }

                appName = doc.GetElementsByTagName("appName").Item(0).InnerText;
                appId = doc.GetElementsByTagName("appId").Item(0).InnerText;
                graphicFile = doc.GetElementsByTagName("graphic").Item(0).InnerText;
                GID = doc.GetElementsByTagName("gid").Item(0).InnerText;
                guser = doc.GetElementsByTagName("user").Item(0).InnerText;
                gpass = doc.GetElementsByTagName("pass").Item(0).InnerText;
                // If wrapEvent is absent it counts as "0", so the wrap-up button and menu item are
                // hidden unless the element holds exactly "1".
                String wrap = doc.GetElementsByTagName("wrapEvent").Count > 0 ? doc.GetElementsByTagName("wrapEvent").Item(0).InnerText : "0";

                if (wrap != null && wrap != "1")
                {
                    btnFinish.Visible = false;
                    wrapUpEventToolStripMenuItem.Visible = false;
                }

                // A logo that cannot be loaded is ignored. The branded layout is still shown, only
                // without that image.
                try
                {
                    confLogo.Image = Image.FromFile(graphicFile);
                }
                catch (Exception) { }
                confLogo.Visible = true;
                picBLogo.Visible = true;
                listenerLogo.Visible = false;
                this.Text = appName + " " + windowSettings.displayVersion;

                // The settings are reloaded before the configured login is written, so the save
                // keeps the other stored values. btnWeb_Click later uses these values to list
                // events.
                set.Load();
                set.confuser = guser;
                set.confpass = gpass;
                set.Save();
            }
            catch (Exception)
            {
                MessageBox.Show("The configuration file for the application is corrupted or missing. Please try downloading the setup file again and reinstalling the application.");
                this.Close();
                Application.Exit();
                // This runs in the constructor, before there is a message loop for Exit to end.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Also handles the tray menu's restore item. Setting TopMost briefly raises the window
        /// above other applications, and clearing it again stops the window from staying on top.
        /// </summary>
        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {

            this.Show();
            this.WindowState = FormWindowState.Normal;
            TopMost = true;
            Focus();
            BroadcastrToFront();
            TopMost = false;

        }

        /// <summary>
        /// Set on the first pass through mainForm_FormClosing, so settings are saved and Exit is
        /// requested only once.
        /// </summary>
        private bool closing;
        /// <summary>
        /// Also called directly by the Exit menu with null arguments, which this handler does not
        /// use.
        /// Mono raises FormClosing again from Application.Exit, so it runs once per exit.
        /// </summary>
        private void mainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (closing) { return; }
            closing = true;
            SaveSettings();
            Application.Exit();
        }

        /// <summary>
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(mainForm));
            this.monitorTxt = new System.Windows.Forms.TextBox();
            this.startBtn = new System.Windows.Forms.Button();
            this.advancedBtn = new System.Windows.Forms.Button();
            this.btnWeb = new System.Windows.Forms.Button();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.menuIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuitemRestore = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemStart = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemStop = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.txtCurrentEvent = new System.Windows.Forms.TextBox();
            this.ttLoad = new System.Windows.Forms.ToolTip(this.components);
            this.ttStatus = new System.Windows.Forms.ToolTip(this.components);
            this.ttConfigure = new System.Windows.Forms.ToolTip(this.components);
            this.ttWrap = new System.Windows.Forms.ToolTip(this.components);
            this.ttSend = new System.Windows.Forms.ToolTip(this.components);
            this.listenerLogo = new System.Windows.Forms.PictureBox();
            this.geniusLight = new System.Windows.Forms.PictureBox();
            this.sbLight = new System.Windows.Forms.PictureBox();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnReload = new System.Windows.Forms.Button();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.controlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startTransmitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopTransmitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadNewEventToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reloadCurrentEventToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.advancedSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.wrapUpEventToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showStatsFeedInBrowserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.teamsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ftpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadUpdateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.transmitErrorLogToSupportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.goToStatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label10 = new System.Windows.Forms.Label();
            this.panelLoad = new System.Windows.Forms.Panel();
            this.lblPanelLoad = new System.Windows.Forms.Label();
            this.label34 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.btnManual = new System.Windows.Forms.Button();
            this.picBLogo = new System.Windows.Forms.PictureBox();
            this.confLogo = new System.Windows.Forms.PictureBox();
            this.btnFtpDestinations = new System.Windows.Forms.Button();
            this.btnTeams = new System.Windows.Forms.Button();
            this.btnView = new System.Windows.Forms.Button();
            this.linkFtp = new System.Windows.Forms.LinkLabel();
            this.menuIcon.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listenerLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.geniusLight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbLight)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.panelLoad.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.confLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // monitorTxt
            // 
            this.monitorTxt.BackColor = System.Drawing.Color.White;
            this.monitorTxt.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.monitorTxt.Location = new System.Drawing.Point(24, 376);
            this.monitorTxt.Multiline = true;
            this.monitorTxt.Name = "monitorTxt";
            this.monitorTxt.ReadOnly = true;
            this.monitorTxt.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.monitorTxt.Size = new System.Drawing.Size(471, 148);
            this.monitorTxt.TabIndex = 11;
            this.monitorTxt.Text = "Not connected to Scoring Software";
            // 
            // startBtn
            // 
            this.startBtn.BackColor = System.Drawing.Color.Lime;
            this.startBtn.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.startBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.startBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.startBtn.Font = new System.Drawing.Font("Arial", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.startBtn.ForeColor = System.Drawing.Color.Black;
            this.startBtn.Location = new System.Drawing.Point(24, 258);
            this.startBtn.Margin = new System.Windows.Forms.Padding(0);
            this.startBtn.Name = "startBtn";
            this.startBtn.Size = new System.Drawing.Size(243, 39);
            this.startBtn.TabIndex = 13;
            this.startBtn.Text = "Start Listening";
            this.startBtn.UseVisualStyleBackColor = false;
            this.startBtn.Click += new System.EventHandler(this.startStop_Click);
            // 
            // advancedBtn
            // 
            this.advancedBtn.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.advancedBtn.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.advancedBtn.FlatAppearance.BorderSize = 0;
            this.advancedBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.advancedBtn.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.advancedBtn.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.advancedBtn.Location = new System.Drawing.Point(332, 163);
            this.advancedBtn.Name = "advancedBtn";
            this.advancedBtn.Size = new System.Drawing.Size(163, 31);
            this.advancedBtn.TabIndex = 10;
            this.advancedBtn.Tag = "transTab";
            this.advancedBtn.Text = "Advanced Settings";
            this.advancedBtn.UseVisualStyleBackColor = false;
            this.advancedBtn.Click += new System.EventHandler(this.advancedBtn_Click);
            // 
            // btnWeb
            // 
            this.btnWeb.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnWeb.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.btnWeb.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.btnWeb.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Blue;
            this.btnWeb.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnWeb.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnWeb.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnWeb.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnWeb.Location = new System.Drawing.Point(22, 163);
            this.btnWeb.Margin = new System.Windows.Forms.Padding(0);
            this.btnWeb.Name = "btnWeb";
            this.btnWeb.Size = new System.Drawing.Size(164, 31);
            this.btnWeb.TabIndex = 23;
            this.btnWeb.Text = "Load new event";
            this.btnWeb.UseVisualStyleBackColor = false;
            this.btnWeb.Click += new System.EventHandler(this.btnWeb_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.menuIcon;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "DrariNex Broadcastr";
            this.notifyIcon1.Visible = true;
            // 
            // menuIcon
            // 
            this.menuIcon.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemRestore,
            this.menuitemStart,
            this.menuitemStop,
            this.menuitemExit});
            this.menuIcon.Name = "menuIcon";
            this.menuIcon.Size = new System.Drawing.Size(174, 92);
            // 
            // menuitemRestore
            // 
            this.menuitemRestore.Enabled = false;
            this.menuitemRestore.Name = "menuitemRestore";
            this.menuitemRestore.Size = new System.Drawing.Size(173, 22);
            this.menuitemRestore.Text = "Bring App To Front";
            this.menuitemRestore.Click += new System.EventHandler(this.notifyIcon1_DoubleClick);
            // 
            // menuitemStart
            // 
            this.menuitemStart.Name = "menuitemStart";
            this.menuitemStart.Size = new System.Drawing.Size(173, 22);
            this.menuitemStart.Text = "Start Transmitting";
            this.menuitemStart.Click += new System.EventHandler(this.startBtn_Click);
            // 
            // menuitemStop
            // 
            this.menuitemStop.Enabled = false;
            this.menuitemStop.Name = "menuitemStop";
            this.menuitemStop.Size = new System.Drawing.Size(173, 22);
            this.menuitemStop.Text = "Stop Transmitting";
            this.menuitemStop.Click += new System.EventHandler(this.stopBtn_Click);
            // 
            // menuitemExit
            // 
            this.menuitemExit.Name = "menuitemExit";
            this.menuitemExit.Size = new System.Drawing.Size(173, 22);
            this.menuitemExit.Text = "Exit App";
            this.menuitemExit.Click += new System.EventHandler(this.menuitemExit_Click);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(20, 86);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(475, 25);
            this.label1.TabIndex = 27;
            this.label1.Text = "Currently Loaded Event:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtCurrentEvent
            // 
            this.txtCurrentEvent.BackColor = System.Drawing.Color.White;
            this.txtCurrentEvent.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.txtCurrentEvent.Font = new System.Drawing.Font("Arial", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtCurrentEvent.Location = new System.Drawing.Point(22, 110);
            this.txtCurrentEvent.Multiline = true;
            this.txtCurrentEvent.Name = "txtCurrentEvent";
            this.txtCurrentEvent.ReadOnly = true;
            this.txtCurrentEvent.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.txtCurrentEvent.Size = new System.Drawing.Size(473, 38);
            this.txtCurrentEvent.TabIndex = 28;
            this.txtCurrentEvent.Text = "No event currently loaded... \r\nLoad an event to begin";
            this.txtCurrentEvent.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // ttLoad
            // 
            this.ttLoad.AutomaticDelay = 200;
            this.ttLoad.AutoPopDelay = 10000;
            this.ttLoad.InitialDelay = 200;
            this.ttLoad.IsBalloon = true;
            this.ttLoad.ReshowDelay = 40;
            this.ttLoad.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.ttLoad.ToolTipTitle = "Load an event";
            // 
            // ttStatus
            // 
            this.ttStatus.AutomaticDelay = 200;
            this.ttStatus.AutoPopDelay = 10000;
            this.ttStatus.InitialDelay = 200;
            this.ttStatus.IsBalloon = true;
            this.ttStatus.ReshowDelay = 40;
            this.ttStatus.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.ttStatus.ToolTipTitle = "Network Status and Transmission Log";
            // 
            // ttConfigure
            // 
            this.ttConfigure.AutomaticDelay = 200;
            this.ttConfigure.AutoPopDelay = 10000;
            this.ttConfigure.InitialDelay = 200;
            this.ttConfigure.IsBalloon = true;
            this.ttConfigure.ReshowDelay = 40;
            this.ttConfigure.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.ttConfigure.ToolTipTitle = "Configure StatCrew Legacy";
            // 
            // ttWrap
            // 
            this.ttWrap.AutomaticDelay = 200;
            this.ttWrap.AutoPopDelay = 10000;
            this.ttWrap.InitialDelay = 200;
            this.ttWrap.IsBalloon = true;
            this.ttWrap.ReshowDelay = 40;
            this.ttWrap.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.ttWrap.ToolTipTitle = "Wrap up Event";
            // 
            // ttSend
            // 
            this.ttSend.AutomaticDelay = 200;
            this.ttSend.AutoPopDelay = 10000;
            this.ttSend.InitialDelay = 200;
            this.ttSend.IsBalloon = true;
            this.ttSend.ReshowDelay = 40;
            this.ttSend.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.ttSend.ToolTipTitle = "Send Stats Destinations";
            // 
            // listenerLogo
            // 
            this.listenerLogo.Image = global::StatDisplayServer.Properties.Resources.sbgconnector;
            this.listenerLogo.InitialImage = global::StatDisplayServer.Properties.Resources.sbgconnector;
            this.listenerLogo.Location = new System.Drawing.Point(12, 24);
            this.listenerLogo.Name = "listenerLogo";
            this.listenerLogo.Size = new System.Drawing.Size(473, 48);
            this.listenerLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.listenerLogo.TabIndex = 53;
            this.listenerLogo.TabStop = false;
            // 
            // geniusLight
            // 
            this.geniusLight.Image = ((System.Drawing.Image)(resources.GetObject("geniusLight.Image")));
            this.geniusLight.Location = new System.Drawing.Point(475, 277);
            this.geniusLight.Name = "geniusLight";
            this.geniusLight.Size = new System.Drawing.Size(20, 21);
            this.geniusLight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.geniusLight.TabIndex = 62;
            this.geniusLight.TabStop = false;
            // 
            // sbLight
            // 
            this.sbLight.Image = ((System.Drawing.Image)(resources.GetObject("sbLight.Image")));
            this.sbLight.Location = new System.Drawing.Point(475, 308);
            this.sbLight.Name = "sbLight";
            this.sbLight.Size = new System.Drawing.Size(20, 21);
            this.sbLight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.sbLight.TabIndex = 63;
            this.sbLight.TabStop = false;
            // 
            // btnFinish
            // 
            this.btnFinish.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnFinish.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.btnFinish.Enabled = false;
            this.btnFinish.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnFinish.Font = new System.Drawing.Font("Arial Narrow", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnFinish.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnFinish.Location = new System.Drawing.Point(22, 200);
            this.btnFinish.Margin = new System.Windows.Forms.Padding(0);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(125, 31);
            this.btnFinish.TabIndex = 72;
            this.btnFinish.Text = "Wrap Up Event";
            this.btnFinish.UseVisualStyleBackColor = false;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // btnReload
            // 
            this.btnReload.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnReload.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.btnReload.Enabled = false;
            this.btnReload.FlatAppearance.BorderSize = 0;
            this.btnReload.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnReload.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnReload.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnReload.Location = new System.Drawing.Point(191, 163);
            this.btnReload.Name = "btnReload";
            this.btnReload.Size = new System.Drawing.Size(136, 31);
            this.btnReload.TabIndex = 73;
            this.btnReload.Text = "Refresh Event";
            this.btnReload.UseVisualStyleBackColor = false;
            this.btnReload.Click += new System.EventHandler(this.btnReload_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.controlToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(517, 24);
            this.menuStrip1.TabIndex = 75;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // controlToolStripMenuItem
            // 
            this.controlToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startTransmitToolStripMenuItem,
            this.stopTransmitToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.controlToolStripMenuItem.Name = "controlToolStripMenuItem";
            this.controlToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.controlToolStripMenuItem.Text = "File";
            // 
            // startTransmitToolStripMenuItem
            // 
            this.startTransmitToolStripMenuItem.Name = "startTransmitToolStripMenuItem";
            this.startTransmitToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.startTransmitToolStripMenuItem.Text = "Start Listening";
            this.startTransmitToolStripMenuItem.Click += new System.EventHandler(this.startBtn_Click);
            // 
            // stopTransmitToolStripMenuItem
            // 
            this.stopTransmitToolStripMenuItem.Name = "stopTransmitToolStripMenuItem";
            this.stopTransmitToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.stopTransmitToolStripMenuItem.Text = "Stop Listening";
            this.stopTransmitToolStripMenuItem.Click += new System.EventHandler(this.stopBtn_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.exitToolStripMenuItem.Text = "Exit Listener";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadNewEventToolStripMenuItem,
            this.reloadCurrentEventToolStripMenuItem,
            this.advancedSettingsToolStripMenuItem});
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.settingsToolStripMenuItem.Text = "Settings";
            // 
            // loadNewEventToolStripMenuItem
            // 
            this.loadNewEventToolStripMenuItem.Name = "loadNewEventToolStripMenuItem";
            this.loadNewEventToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.loadNewEventToolStripMenuItem.Text = "Load new event";
            this.loadNewEventToolStripMenuItem.Click += new System.EventHandler(this.btnWeb_Click);
            // 
            // reloadCurrentEventToolStripMenuItem
            // 
            this.reloadCurrentEventToolStripMenuItem.Name = "reloadCurrentEventToolStripMenuItem";
            this.reloadCurrentEventToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.reloadCurrentEventToolStripMenuItem.Text = "Refresh current event";
            this.reloadCurrentEventToolStripMenuItem.Click += new System.EventHandler(this.btnReload_Click);
            // 
            // advancedSettingsToolStripMenuItem
            // 
            this.advancedSettingsToolStripMenuItem.Name = "advancedSettingsToolStripMenuItem";
            this.advancedSettingsToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.advancedSettingsToolStripMenuItem.Tag = "transTab";
            this.advancedSettingsToolStripMenuItem.Text = "Advanced Settings...";
            this.advancedSettingsToolStripMenuItem.Click += new System.EventHandler(this.advancedBtn_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.wrapUpEventToolStripMenuItem,
            this.showStatsFeedInBrowserToolStripMenuItem,
            this.teamsToolStripMenuItem,
            this.ftpToolStripMenuItem});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.optionsToolStripMenuItem.Text = "Options";
            // 
            // wrapUpEventToolStripMenuItem
            // 
            this.wrapUpEventToolStripMenuItem.Enabled = false;
            this.wrapUpEventToolStripMenuItem.Name = "wrapUpEventToolStripMenuItem";
            this.wrapUpEventToolStripMenuItem.Size = new System.Drawing.Size(257, 22);
            this.wrapUpEventToolStripMenuItem.Text = "Wrap up Event";
            this.wrapUpEventToolStripMenuItem.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // showStatsFeedInBrowserToolStripMenuItem
            // 
            this.showStatsFeedInBrowserToolStripMenuItem.Enabled = false;
            this.showStatsFeedInBrowserToolStripMenuItem.Name = "showStatsFeedInBrowserToolStripMenuItem";
            this.showStatsFeedInBrowserToolStripMenuItem.Size = new System.Drawing.Size(257, 22);
            this.showStatsFeedInBrowserToolStripMenuItem.Text = "Show stats feed in browser";
            this.showStatsFeedInBrowserToolStripMenuItem.Click += new System.EventHandler(this.showStatsFeedInBrowserToolStripMenuItem_Click);
            // 
            // teamsToolStripMenuItem
            // 
            this.teamsToolStripMenuItem.Enabled = false;
            this.teamsToolStripMenuItem.Name = "teamsToolStripMenuItem";
            this.teamsToolStripMenuItem.Size = new System.Drawing.Size(257, 22);
            this.teamsToolStripMenuItem.Text = "Event\'s Home/Away Team Settings";
            this.teamsToolStripMenuItem.Click += new System.EventHandler(this.btnTeams_Click);
            // 
            // ftpToolStripMenuItem
            // 
            this.ftpToolStripMenuItem.Enabled = false;
            this.ftpToolStripMenuItem.Name = "ftpToolStripMenuItem";
            this.ftpToolStripMenuItem.Size = new System.Drawing.Size(257, 22);
            this.ftpToolStripMenuItem.Text = "Event\'s FTP Destinations";
            this.ftpToolStripMenuItem.Click += new System.EventHandler(this.btnFtpDestinations_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.downloadUpdateToolStripMenuItem,
            this.transmitErrorLogToSupportToolStripMenuItem,
            this.goToStatToolStripMenuItem});
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.aboutToolStripMenuItem.Text = "Support";
            // 
            // downloadUpdateToolStripMenuItem
            // 
            this.downloadUpdateToolStripMenuItem.Name = "downloadUpdateToolStripMenuItem";
            this.downloadUpdateToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
            this.downloadUpdateToolStripMenuItem.Text = "Download Update";
            this.downloadUpdateToolStripMenuItem.Click += new System.EventHandler(this.downloadUpdateToolStripMenuItem_Click);
            // 
            // transmitErrorLogToSupportToolStripMenuItem
            // 
            this.transmitErrorLogToSupportToolStripMenuItem.Name = "transmitErrorLogToSupportToolStripMenuItem";
            this.transmitErrorLogToSupportToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
            this.transmitErrorLogToSupportToolStripMenuItem.Text = "Transmit Log to DrariNex";
            this.transmitErrorLogToSupportToolStripMenuItem.Click += new System.EventHandler(this.transmitErrorLogToSupportToolStripMenuItem_Click);
            // 
            // goToStatToolStripMenuItem
            // 
            this.goToStatToolStripMenuItem.Name = "goToStatToolStripMenuItem";
            this.goToStatToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
            this.goToStatToolStripMenuItem.Text = "Go to DrariNex Admin Site";
            this.goToStatToolStripMenuItem.Click += new System.EventHandler(this.goToStatToolStripMenuItem_Click);
            // 
            // label10
            // 
            this.label10.BackColor = System.Drawing.Color.Transparent;
            this.label10.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label10.Location = new System.Drawing.Point(21, 356);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(281, 17);
            this.label10.TabIndex = 77;
            this.label10.Text = "Activity Log:";
            // 
            // panelLoad
            // 
            this.panelLoad.BackColor = System.Drawing.Color.MidnightBlue;
            this.panelLoad.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelLoad.Controls.Add(this.lblPanelLoad);
            this.panelLoad.Controls.Add(this.label34);
            this.panelLoad.Location = new System.Drawing.Point(475, 12);
            this.panelLoad.Name = "panelLoad";
            this.panelLoad.Size = new System.Drawing.Size(258, 115);
            this.panelLoad.TabIndex = 93;
            this.panelLoad.Visible = false;
            // 
            // lblPanelLoad
            // 
            this.lblPanelLoad.AutoSize = true;
            this.lblPanelLoad.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPanelLoad.ForeColor = System.Drawing.Color.White;
            this.lblPanelLoad.Location = new System.Drawing.Point(29, 16);
            this.lblPanelLoad.MaximumSize = new System.Drawing.Size(195, 150);
            this.lblPanelLoad.MinimumSize = new System.Drawing.Size(195, 15);
            this.lblPanelLoad.Name = "lblPanelLoad";
            this.lblPanelLoad.Size = new System.Drawing.Size(195, 15);
            this.lblPanelLoad.TabIndex = 0;
            this.lblPanelLoad.Text = "Loading data from DrariNex";
            this.lblPanelLoad.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label34
            // 
            this.label34.AutoSize = true;
            this.label34.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label34.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.label34.Location = new System.Drawing.Point(88, 71);
            this.label34.Name = "label34";
            this.label34.Size = new System.Drawing.Size(80, 15);
            this.label34.TabIndex = 1;
            this.label34.Text = "Please wait...";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Arial", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(296, 258);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(199, 16);
            this.label4.TabIndex = 95;
            this.label4.Text = "Connection Status Updates";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(296, 282);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 15);
            this.label5.TabIndex = 96;
            this.label5.Text = "Scoring Software";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(296, 310);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(120, 15);
            this.label7.TabIndex = 97;
            this.label7.Text = "DrariNex Cloud";
            // 
            // btnManual
            // 
            this.btnManual.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnManual.Enabled = false;
            this.btnManual.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnManual.Font = new System.Drawing.Font("Arial", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnManual.ForeColor = System.Drawing.Color.White;
            this.btnManual.Location = new System.Drawing.Point(64, 302);
            this.btnManual.Name = "btnManual";
            this.btnManual.Size = new System.Drawing.Size(172, 31);
            this.btnManual.TabIndex = 98;
            this.btnManual.Text = "Push Update Manually";
            this.btnManual.UseVisualStyleBackColor = false;
            this.btnManual.Click += new System.EventHandler(this.ManualPush);
            // 
            // picBLogo
            // 
            this.picBLogo.Image = global::StatDisplayServer.Properties.Resources.sbgconnector;
            this.picBLogo.InitialImage = global::StatDisplayServer.Properties.Resources.sbgconnector;
            this.picBLogo.Location = new System.Drawing.Point(12, 25);
            this.picBLogo.Name = "picBLogo";
            this.picBLogo.Size = new System.Drawing.Size(224, 48);
            this.picBLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picBLogo.TabIndex = 99;
            this.picBLogo.TabStop = false;
            this.picBLogo.Visible = false;
            // 
            // confLogo
            // 
            this.confLogo.InitialImage = null;
            this.confLogo.Location = new System.Drawing.Point(266, 23);
            this.confLogo.Name = "confLogo";
            this.confLogo.Size = new System.Drawing.Size(243, 48);
            this.confLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.confLogo.TabIndex = 100;
            this.confLogo.TabStop = false;
            this.confLogo.Visible = false;
            // 
            // btnFtpDestinations
            // 
            this.btnFtpDestinations.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnFtpDestinations.Enabled = false;
            this.btnFtpDestinations.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnFtpDestinations.Font = new System.Drawing.Font("Arial Narrow", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnFtpDestinations.ForeColor = System.Drawing.Color.White;
            this.btnFtpDestinations.Location = new System.Drawing.Point(261, 200);
            this.btnFtpDestinations.Name = "btnFtpDestinations";
            this.btnFtpDestinations.Size = new System.Drawing.Size(126, 31);
            this.btnFtpDestinations.TabIndex = 101;
            this.btnFtpDestinations.Text = "FTP Destinations";
            this.btnFtpDestinations.UseVisualStyleBackColor = false;
            this.btnFtpDestinations.Click += new System.EventHandler(this.btnFtpDestinations_Click);
            // 
            // btnTeams
            // 
            this.btnTeams.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnTeams.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.btnTeams.Enabled = false;
            this.btnTeams.FlatAppearance.BorderSize = 0;
            this.btnTeams.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnTeams.Font = new System.Drawing.Font("Arial Narrow", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnTeams.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnTeams.Location = new System.Drawing.Point(151, 200);
            this.btnTeams.Name = "btnTeams";
            this.btnTeams.Size = new System.Drawing.Size(104, 31);
            this.btnTeams.TabIndex = 103;
            this.btnTeams.Text = "Edit Teams";
            this.btnTeams.UseVisualStyleBackColor = false;
            this.btnTeams.Click += new System.EventHandler(this.btnTeams_Click);
            // 
            // btnView
            // 
            this.btnView.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnView.Enabled = false;
            this.btnView.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnView.Font = new System.Drawing.Font("Arial Narrow", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnView.ForeColor = System.Drawing.Color.White;
            this.btnView.Location = new System.Drawing.Point(392, 200);
            this.btnView.Name = "btnView";
            this.btnView.Size = new System.Drawing.Size(103, 31);
            this.btnView.TabIndex = 104;
            this.btnView.Text = "View Stats";
            this.btnView.UseVisualStyleBackColor = false;
            this.btnView.Click += new System.EventHandler(this.btnView_Click);
            // 
            // linkFtp
            // 
            this.linkFtp.AutoSize = true;
            this.linkFtp.Location = new System.Drawing.Point(313, 337);
            this.linkFtp.Name = "linkFtp";
            this.linkFtp.Size = new System.Drawing.Size(164, 15);
            this.linkFtp.TabIndex = 105;
            this.linkFtp.TabStop = true;
            this.linkFtp.Text = "View Active FTP Destinations";
            this.linkFtp.Visible = false;
            this.linkFtp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkFtp_LinkClicked);
            // 
            // mainForm
            // 
            this.AcceptButton = this.startBtn;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.startBtn;
            this.ClientSize = new System.Drawing.Size(517, 537);
            this.Controls.Add(this.linkFtp);
            this.Controls.Add(this.panelLoad);
            this.Controls.Add(this.confLogo);
            this.Controls.Add(this.picBLogo);
            this.Controls.Add(this.btnManual);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.geniusLight);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.sbLight);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.txtCurrentEvent);
            this.Controls.Add(this.btnReload);
            this.Controls.Add(this.startBtn);
            this.Controls.Add(this.btnWeb);
            this.Controls.Add(this.listenerLogo);
            this.Controls.Add(this.monitorTxt);
            this.Controls.Add(this.advancedBtn);
            this.Controls.Add(this.btnView);
            this.Controls.Add(this.btnFtpDestinations);
            this.Controls.Add(this.btnFinish);
            this.Controls.Add(this.btnTeams);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "mainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DrariNex Listener";
            this.Load += new System.EventHandler(this.mainForm_Load);
            this.Shown += new System.EventHandler(this.mainForm_FirstLoad);
            this.menuIcon.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listenerLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.geniusLight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbLight)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panelLoad.ResumeLayout(false);
            this.panelLoad.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.confLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new mainForm());
        }

        /// <summary>
        /// All persistence goes through the shared settings object, so this saves changes made from
        /// any window.
        /// </summary>
        private void SaveSettings()
        {
            set.Save();
        }

        /// <summary>
        /// Passes when an event id exists and the event has either both a user and a password, or a
        /// key. For example, an id with an empty user and key "k" passes. An id with user, password
        /// and key all empty fails and shows the message.
        /// </summary>
        private bool CheckRequiredFields()
        {
            bool reqError = false;
            //If the event id is missing, it's probably not loaded
            if (String.IsNullOrEmpty(helper.EventId))
            {
                reqError = true;
            }
            else
            {
                //If no username/password, get out
                if (String.IsNullOrEmpty(helper.EventPass) || String.IsNullOrEmpty(helper.EventUser))
                {
                    //If no key, get out
                    if (String.IsNullOrEmpty(helper.EventKey))
                    {
                        reqError = true;
                    }
                }
            }

            if (reqError)
            {
                MessageBox.Show("Listener requires that an event be loaded from the DrariNex Cloud first.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The start button is a toggle, and isTransmitting decides which action runs.
        /// </summary>
        private void startStop_Click(object sender, EventArgs e)
        {
            if (isTransmitting)
            {
                stopBtn_Click(sender, e);
            }
            else
            {

                startBtn_Click(sender, e);
            }
        }

        /// <summary>
        /// The tray and File menu start items call this directly. Settings are saved before the
        /// event check, whether or not the start goes ahead.
        /// </summary>
        private void startBtn_Click(System.Object sender, System.EventArgs e)
        {

            SaveSettings();

            if (!CheckRequiredFields())
            {
                return;
            }

            startXmit();

        }

        //****************************************************************************************************
        //* MONITOR MESSAGE FUNCTION
        //****************************************************************************************************

        public void monitorMsg(String msg)
        {
            // Newest entries are placed at the top of the box. Off the UI thread, Invoke blocks
            // the caller until the UI thread has run this method again with the same text. The
            // line also goes to the log file, and Refresh repaints at once so the entry appears
            // even during long UI-thread work.
            if (monitorTxt.InvokeRequired)
            {
                SetMonitorMsg d = (SetMonitorMsg)monitorMsg;
                this.Invoke(d, new Object[] { msg });
            }
            else
            {
                String line = DateTime.Now.ToLongTimeString() + "  -  " + msg;
                monitorTxt.Text = line + "\r\n" + monitorTxt.Text;
                WriteLogLine(line);
                this.Refresh();
            }
        }

        //****************************************************************************************************
        //* MONITOR ERROR MESSAGE FUNCTION
        //****************************************************************************************************

        public void ErrorMsg(String msg)
        {
            // Same path as monitorMsg, except that the ERROR prefix comes before the time so
            // errors are easy to pick out in the box and in the file.
            if (monitorTxt.InvokeRequired)
            {
                SetMonitorMsg d = (SetMonitorMsg)ErrorMsg;
                this.Invoke(d, new Object[] { msg });
            }
            else
            {
                String line = "ERROR: " + DateTime.Now.ToLongTimeString() + "  -  " + msg;
                monitorTxt.Text = line + "\r\n" + monitorTxt.Text;
                WriteLogLine(line);
                this.Refresh();
            }
        }

        /// <summary>
        /// While logging is on, the activity log's lines are also appended to the log file.
        /// </summary>
        private void WriteLogLine(String line)
        {
            // Any failure to append is swallowed, so a locked or missing log path never interrupts
            // the caller.
            if (!set.logging) { return; }
            try
            {
                File.AppendAllText(set.logfile, line + "\r\n");
            }
            catch (Exception) { }
        }

        //****************************************************************************************************
        //* BROADCASTR WINDOW TO FRONT
        //****************************************************************************************************
        public void BroadcastrToFront()
        {
            // Marshals to the UI thread when needed, because BringToFront must run there.
            if (this.InvokeRequired)
            {
                ToFront d = (ToFront)BroadcastrToFront;
                this.Invoke(d);
            }
            else
            {
                this.BringToFront();
            }
        }

        //****************************************************************************************************
        //* CHANGE LIGHT COLORS
        //****************************************************************************************************

        public void GoGreenLight(int i)
        {
            // Each light method swaps the image in the given slot. It repaints only when running
            // on the UI thread; otherwise the normal paint cycle shows the change later.
            picLight[i].Image = QuavaVik.Properties.Resources.light_green;
            if (!this.InvokeRequired) { this.Refresh(); }
        }

        public void GoRedLight(int i)
        {
            picLight[i].Image = QuavaVik.Properties.Resources.light_red;
            if (!this.InvokeRequired) { this.Refresh(); }
        }

        public void GoYellowLight(int i)
        {
            picLight[i].Image = QuavaVik.Properties.Resources.light_yellow;
            if (!this.InvokeRequired) { this.Refresh(); }
        }

        public void GoNoLight(int i)
        {
            picLight[i].Image = QuavaVik.Properties.Resources.light_off;
            if (!this.InvokeRequired) { this.Refresh(); }
        }

        public void GoSendLight(int i)
        {
            picLight[i].Image = QuavaVik.Properties.Resources.light_sending;
            if (!this.InvokeRequired) { this.Refresh(); }
        }

        public void GoConnectLight(int i)
        {
            picLight[i].Image = QuavaVik.Properties.Resources.light_connect;
            if (!this.InvokeRequired) { this.Refresh(); }
        }

        /// <summary>
        /// Turns off both slots, 0 and 1.
        /// </summary>
        private void ClearLights()
        {
            GoNoLight(0);
            GoNoLight(1);
        }

        //****************************************************************************************************
        //* TOGGLE START, STOP, WEBSITE AND CLEAR BUTTONS
        //****************************************************************************************************

        public void ToggleButtonsOn()
        {

            startTransmitToolStripMenuItem.Enabled = true;
            menuitemStart.Enabled = true;
            menuitemStop.Enabled = false;
            stopTransmitToolStripMenuItem.Enabled = false;

            advancedBtn.Enabled = true;
            btnWeb.Enabled = true;
            settingsToolStripMenuItem.Enabled = true;
            if (eventLoaded)
            {
                btnReload.Enabled = true;
                btnFinish.Enabled = true;
                wrapUpEventToolStripMenuItem.Enabled = true;
            }

        }

        /// <summary>
        /// While listening, the controls that change settings or the event are disabled, so the
        /// running poster's event and credentials cannot change underneath it.
        /// </summary>
        public void ToggleButtonsOff()
        {

            startTransmitToolStripMenuItem.Enabled = false;
            menuitemStart.Enabled = false;
            menuitemStop.Enabled = true;
            stopTransmitToolStripMenuItem.Enabled = true;

            advancedBtn.Enabled = false;
            btnWeb.Enabled = false;
            settingsToolStripMenuItem.Enabled = false;
            btnReload.Enabled = false;
            btnFinish.Enabled = false;
            wrapUpEventToolStripMenuItem.Enabled = false;

        }

        /// <summary>
        /// The three button states are: start (green, enabled), stop (red, enabled) and stopping
        /// (goldenrod, disabled). The stopping state lasts until the listener's stop event arrives.
        /// </summary>
        private void ToStartButton()
        {
            startBtn.Text = "Start Listening";
            startBtn.BackColor = Color.LimeGreen;
            startBtn.Enabled = true;
        }

        private void ToStopButton()
        {
            startBtn.Text = "Stop Listening";
            startBtn.BackColor = Color.Red;
            startBtn.Enabled = true;
        }

        private void ToStoppingButton()
        {
            this.startBtn.Text = "Stopping...Wait...";
            this.startBtn.Enabled = false;
            this.startBtn.BackColor = Color.Goldenrod;
        }

        /// <summary>
        /// stopPressed is set before the stop begins, so any error raised during shutdown is only
        /// logged and opens no dialog.
        /// </summary>
        private void stopBtn_Click(System.Object sender, System.EventArgs e)
        {
            stopPressed = true;
            stopListening(false);
        }

        private void clearBtn_Click(System.Object sender, System.EventArgs e)
        {
            this.monitorTxt.Text = "";
        }

        /// <summary>
        /// The refresh timer is paused and the main form disabled while the options window is open.
        /// ActivateMain re-enables the form and starts the timer again.
        /// </summary>
        private void advancedBtn_Click(System.Object sender, System.EventArgs e)
        {
            stopEventConfigTimer();
            advancedOptions = new AdvancedOptions(helper, this);
            advancedOptions.RefreshSettings();
            advancedOptions.Show();
            
            if(sender is ToolStripMenuItem)
            {
                String target = ((ToolStripMenuItem)sender).Tag.ToString();
            }else if(sender is Button)
            {
                String target = ((Button)sender).Tag.ToString();
            }
            this.Enabled = false;
        }

        /// <summary>
        /// Undoes what opening a child window does: it re-enables the form and restarts the event
        /// refresh timer.
        /// </summary>
        public void ActivateMain()
        {
            this.Enabled = true;
            startEventConfigTimer();
        }

        /// <summary>
        /// Can be called from any thread. Invoke runs refreshSettings on the UI thread, which owns
        /// txtCurrentEvent.
        /// </summary>
        public void RefreshSettings()
        {
            if (txtCurrentEvent.InvokeRequired)
            {
                RefreshSettingsDel d = refreshSettings;
                this.Invoke(d, new Object[] {});
            }
            else
            {
                refreshSettings();
            }
        }
        
        /// <summary>
        /// Reloads the settings and shows the event title, with the date on a second line in
        /// parentheses when there is one. For example, title "Final" with date D shows
        /// "Final\r\n(D)". With no title, a placeholder is shown.
        /// </summary>
        private void refreshSettings()
        {
            
            set.Load();
            if (!string.IsNullOrEmpty(helper.EventTitle) && helper.EventTitle != txtCurrentEvent.Text)
            {
                txtCurrentEvent.Text = helper.EventTitle;
                if (!string.IsNullOrEmpty(helper.EventDate)) { txtCurrentEvent.Text += "\r\n(" + helper.EventDate + ")"; }
            }
            else if (string.IsNullOrEmpty(helper.EventTitle)) { txtCurrentEvent.Text = "No event loaded or custom settings entered"; }
        }

        /// <summary>
        /// Runs after each event import. It enables every event tool and shows the
        /// active-destinations link if any destination flag is true. It also passes the event type
        /// to the listener through SetSport.
        /// </summary>
        public void ImportCallback()
        {
            RefreshSettings();
            btnFinish.Enabled = true;
            btnFinish.Visible = true;
            btnReload.Enabled = true;
            btnTeams.Visible = true;
            btnTeams.Enabled = true;
            btnView.Visible = true;
            btnView.Enabled = true;
            btnFtpDestinations.Visible = true;
            btnFtpDestinations.Enabled = true;
            reloadCurrentEventToolStripMenuItem.Enabled = true;
            wrapUpEventToolStripMenuItem.Enabled = true;
            showStatsFeedInBrowserToolStripMenuItem.Enabled = true;
            ftpToolStripMenuItem.Enabled = true;
            teamsToolStripMenuItem.Enabled = true;
            eventLoaded = true;
            // The link is only ever switched on here. A later import with no active destinations
            // does not hide it again.
            for(int i = 0; i < set.ftpGenius.Length; ++i)
            {
                if (set.ftpGenius[i])
                {
                    linkFtp.Visible = true;
                    linkFtp.Enabled = true;
                }
            }
            gListener.SetSport(helper.EventType);
        }

        /// <summary>
        /// Normal mode opens the general event picker. Limited mode uses the conference login
        /// stored from config.xml and the getConferenceEvents command, and opens the window only if
        /// events were found. When no events are found, nothing opens and the form stays enabled.
        /// </summary>
        private void btnWeb_Click(System.Object sender, System.EventArgs e)
        {
            stopEventConfigTimer();
            if (windowSettings.limited == 0)
            {
                webSettings = new webSettings(this, helper);
                webSettings.GeniusMode = true;
                webSettings.Show();
                this.Enabled = false;
            }
            else
            {
                webSettings = new webSettings(this, helper, set.confuser, set.confpass, "getConferenceEvents", true);
                if (!webSettings.noEvents)
                {
                    webSettings.Show();
                    this.Enabled = false;
                }
            }

        }

        /// <summary>
        /// Close raises FormClosing, which saves the settings and exits.
        /// </summary>
        private void menuitemExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void mainForm_Load(object sender, EventArgs e)
        {
            
        }

        private void DisableControls(Control con)
        {
            foreach (Control c in con.Controls)
            {
                DisableControls(c);
            }
            con.Enabled = false;
        }

        /// <summary>
        /// Enables the control and then each ancestor in turn, stopping at the top-level control
        /// whose Parent is null.
        /// </summary>
        private void EnableControls(Control con)
        {
            if (con != null)
            {
                con.Enabled = true;
                EnableControls(con.Parent);
            }
        }

        /// <summary>
        /// When disable is true, the form is switched off first and then the panel and its ancestor
        /// chain are switched on again. The panel is moved to a fixed spot and painted at once, so
        /// it is visible during blocking work on the UI thread.
        /// </summary>
        private void showLoadPanel(String text, Boolean disable)
        {
            if (disable)
            {
                this.Enabled = false;
                EnableControls(panelLoad);
            }
            panelLoad.Location = new System.Drawing.Point(140, 200);
            panelLoad.Visible = true;
            lblPanelLoad.Text = text;
            this.Refresh();
        }

        /// <summary>
        /// Passing false leaves the form's enabled state unchanged, which is what StopClient needs.
        /// </summary>
        private void hideLoadPanel(Boolean enable)
        {
            if (enable) { this.Enabled = true; }
            panelLoad.Visible = false;
            this.Refresh();
        }

        /// <summary>
        /// Subscribed to EnabledChanged in mainForm_FirstLoad, so it runs whenever a child window
        /// disables or re-enables the form. Only the change back to enabled reloads the settings
        /// and re-arms the timer, which picks up edits made in the child.
        /// </summary>
        private void mainForm_Activated(object sender, EventArgs e)
        {
            if (this.Enabled)
            {
                set.Load();
                setEventConfigTimer();
            }
        }

        /// <summary>
        /// Disables timer ticker for the event config reload. 
        /// </summary>
        public void stopEventConfigTimer()
        {
            // Does nothing when auto-refresh is off or no timer has been created yet.
            if (set.autoRefresh && this.EventConfigTimer != null)
            {
                this.EventConfigTimer.Stop();
            }
        }

        /// <summary>
        /// (Re-)Starts the Eventconfig's timer ticker. 
        /// </summary>
        public void startEventConfigTimer()
        {
            // Does nothing when auto-refresh is off or no timer has been created yet.
            if (set.autoRefresh && this.EventConfigTimer != null)
            {
                this.EventConfigTimer.Start();
            }
        }

        /// <summary>
        /// Sets/Restarts the Eventconfig's timer ticker and subscribes/unsubscribes to the timer-ticker appropriately. 
        /// </summary>
        private void setEventConfigTimer()
        {
            // Armed only when auto-refresh is on and an event id is not null. Any previous timer
            // is stopped and closed first, so only one refresh schedule exists at a time.
            if (set.autoRefresh && helper.EventId != null)
            {
                if (this.EventConfigTimer != null)
                {
                    this.EventConfigTimer.Stop();
                    this.EventConfigTimer.Close();
                }
                EventConfigTimer = new System.Timers.Timer();
                EventConfigTimer.Interval = EVENT_REFRESH_TIME;
                // As a one-shot timer, each reload must finish before EventConfigTimerElapsed
                // starts the next countdown, so reloads never overlap.
                EventConfigTimer.AutoReset = false;
                EventConfigTimer.Elapsed += EventConfigTimerElapsed;
                EventConfigTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Callback for the config's timer. Calls the regular update functions for the event configuration displays if activated. 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void EventConfigTimerElapsed(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Raised on a thread-pool thread, because no synchronizing object is set. Starting the
            // timer again after the reload makes the next four-minute wait count from the end of
            // this reload.
            if (set.autoRefresh)
            {
                webSettings.ReloadEventInfo(false);
                EventConfigTimer.Start();
            }
        }

        /// <summary>
        /// Handles Shown, so it runs once after the window first appears.
        /// </summary>
        private void mainForm_FirstLoad(object sender, EventArgs e)
        {
            helper.DetectOtherInstances();
            showLoadPanel("Establishing connection with DrariNex", true);
            helper.checkConnection();
            // The current service address is tried first. If it does not answer, the primary
            // address is tried, then the fallback, and the first one that answers becomes
            // webServiceAddress. If all three fail, a warning is shown and the address is left as
            // it was.
            if (!DrariNexHelpers.checkService(set.webServiceAddress + "?command=ping"))
            {
                if (!DrariNexHelpers.checkService(set.webserverPrimaryAddress + "?command=ping"))
                {
                    if (DrariNexHelpers.checkService(set.webserverfallbackAddress + "?command=ping"))
                    {
                        set.webServiceAddress = set.webserverfallbackAddress;
                    }
                    else
                    {
                        MessageBox.Show("I am unable to contact the primary or secondary servers at DrariNex.", "DrariNex Connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    set.webServiceAddress = set.webserverPrimaryAddress;
                }
            }

            // Normal mode imports the settings returned by the helper. Limited mode imports
            // settings for the configured application id and hides the browser and admin-site menu
            // items.
            if (windowSettings.limited == 0)
            {
                helper.CheckAnnouncement("listener");
                set.ImportSettings(helper.UpdateSettings());
                if (set.checkUpdates) { helper.CheckUpdates("checkMyAppVersion", windowSettings.appVersion, "ListenerUpdate.exe", "listener"); }
            }
            else
            {
                helper.CheckAnnouncement("ncaalistener");
                set.ImportSettings(appId);
                if (set.checkUpdates) { helper.CheckUpdates("checkMyAppVersion", windowSettings.appVersion, "ALTAVANListenerUpdate.exe", appId); }
                showStatsFeedInBrowserToolStripMenuItem.Visible = false;
                goToStatToolStripMenuItem.Visible = false;
            }
            hideLoadPanel(true);
            // On a first run in normal mode, the load prompt is skipped and the firstrun flag is
            // cleared and saved. Every later start, and every start in limited mode, asks whether
            // to load an event.
            if (set.firstrun && windowSettings.limited == 0)
            {
                set.firstrun = false;
                set.Save();
            }
            else if (MessageBox.Show("Would you like to load a new event?", "Let's Get Started", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                btnWeb_Click(null, null);
            }

            if (set.logging)
            {
                CheckLogFile();
            }
            
            // Subscribed last, so the enable and disable steps of the loading panel above do not
            // trigger the reload handler.
            EnabledChanged += mainForm_Activated;

        }

        /// <summary>
        /// A log over 1,000,000 bytes is emptied. FileInfo.Length throws FileNotFoundException when
        /// the file does not exist; the file is then created, and if that also fails, logging is
        /// switched off and saved. Any other error is ignored.
        /// </summary>
        private void CheckLogFile()
        {
            try
            {
                FileInfo logfile = new FileInfo(set.logfile);
                if (logfile.Length > 1000000)
                {
                    File.WriteAllText(set.logfile, "");
                }
            }
            catch (FileNotFoundException)
            {
                try
                {
                    File.Create(set.logfile).Close();
                }catch(Exception)
                {
                    set.logging = false;
                    set.Save();
                }
            }catch(Exception) { }
        }

        /// <summary>
        /// Events that have a key open the archive page in the browser, with login parameters
        /// appended. Other events open the wrap-up window, with the main form disabled until it
        /// returns.
        /// </summary>
        private void btnFinish_Click(System.Object sender, System.EventArgs e)
        {
            stopEventConfigTimer();
            if (!String.IsNullOrEmpty(helper.EventKey))
            {
                String loginString = GetLoginHashString();
                DrariNexHelpers.OpenAddress("https://www.sportsfeed.example/admin/event-tools/archive-event.php?eventid=" + helper.EventId + loginString);
            }
            else
            {
                finishsettings = new finishSettings(this, helper);
                finishsettings.RefreshSettings();
                finishsettings.Show();
                this.Enabled = false;
                finishsettings.LoadCheck ();
            }

        }

        /// <summary>
        /// The refresh timer is re-armed only when the reload reports success. Otherwise it stays
        /// stopped.
        /// </summary>
        private void btnReload_Click(System.Object sender, System.EventArgs e)
        {
            stopEventConfigTimer();
            if(webSettings.ReloadEventInfo(true))
            {
                setEventConfigTimer();
            }
        }

        /// <summary>
        /// Calls the closing handler directly, which saves the settings and requests the
        /// application exit without going through Close.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mainForm_FormClosing(null, null);
        }

        private void showStatsFeedInBrowserToolStripMenuItem_Click(object sender, EventArgs e)
        {
            getStatsFeed();
        }

        /// <summary>
        /// Builds the stats feed address from the current event id.
        /// </summary>
        private void getStatsFeed()
        {
            DrariNexHelpers.OpenAddress("https://stats.sportsfeed.example/statmonitr/?id=" + helper.EventId + "&media=1");
        }

        /// <summary>
        /// Sends the stored user, password and key in a getPasswordHash request, posted as XML to
        /// the current service address. A failed post returns empty, and so does a reply whose text
        /// is "0". A reply that is not XML throws with the raw response, and one with a different
        /// root element throws as well. Otherwise the root's text is returned as the hash.
        /// </summary>
        public String GetLoginHash()     //This gets the hash from the server instead of using a static key
        {
            //This xml prepares the data for a web request to receive the correct hash
            XmlDocument xdQuery = new XmlDocument();
            XmlElement xeRoot = xdQuery.CreateElement("BCSResponse");

            XmlElement method = xdQuery.CreateElement("Method");
            method.InnerText = "getPasswordHash";

            XmlElement user = xdQuery.CreateElement("User");
            user.InnerText = set.bcsuser;

            XmlElement password = xdQuery.CreateElement("Password");
            password.InnerText = set.bcspass;

            XmlElement key = xdQuery.CreateElement("Key");
            key.InnerText = set.bcskey;

            xeRoot.AppendChild(method);
            xeRoot.AppendChild(user);
            xeRoot.AppendChild(password);
            xeRoot.AppendChild(key);

            xdQuery.AppendChild(xeRoot);

            //This makes web request to receive current hash
            HttpPost http = new HttpPost(set.webServiceAddress, xdQuery.OuterXml);
            http.Post();

            if (http.PostSuccessful == HttpPost.SuccessfulPost.Success) //If it was successful, it should be in xml format for processing
            {
                XmlDocument xdResponse = new XmlDocument();
                xdResponse.XmlResolver = null;
                try
                {
                    xdResponse.LoadXml(http.PostResponse);
                }
                catch (XmlException)
                {
                    throw new Exception("Server Response: " + http.PostResponse);
                }

                if (xdResponse.DocumentElement.Name == "BCSResponse")
                {
                    if (xdResponse.DocumentElement.InnerText == "0") { return ""; }


                    return xdResponse.DocumentElement.InnerText;
                }
                else
                {
                    throw new Exception();
                }
            }
            return "";
        }

        private void goToStatToolStripMenuItem_Click(object sender, EventArgs e)
        {         
            String url = "";
            String lgnstr = "";
            
            try
            {
                // Because && binds tighter than ||, this reads as (user and password) or key.
                if (!String.IsNullOrEmpty(set.bcsuser) && !String.IsNullOrEmpty(set.bcspass) || !String.IsNullOrEmpty(set.bcskey))
                {
                    lgnstr = GetLoginHash();
                }
                // The user form is preferred. The key form is used when there is a hash and a key
                // but no user. Any other result, or any exception from GetLoginHash, falls back to
                // the plain admin address.
                if(!String.IsNullOrEmpty(lgnstr) && !String.IsNullOrEmpty(set.bcsuser))
                {
                    url = "https://www.sportsfeed.example/admin/login.php?txtUserId=" + set.bcsuser +"&txtPassHash=" + lgnstr;
                }
                else if (!String.IsNullOrEmpty(lgnstr) && !String.IsNullOrEmpty(set.bcskey))
                {
                    url = "https://www.sportsfeed.example/admin/login.php?&txtKeyHash=" + lgnstr;
                }
                else { throw new Exception(); }

            }catch{
                url = "https://www.sportsfeed.example/admin/";
            }
            DrariNexHelpers.OpenAddress(url);
        }

        private void transmitErrorLogToSupportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Does nothing until a poster exists with event content. When it runs, it sends the
            // text of the on-screen activity log, not the log file.
            if(gPoster != null && gPoster.EventContent != null) { helper.PostLogFile(getLogText(),gPoster.EventContent); }
        }

        private void broadcastrUserGuideToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DrariNexHelpers.OpenAddress("https://support.sportsfeed.example");
        }

        private void downloadUpdateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The same package and app id as the check at start, for this mode.
            bool limited = windowSettings.limited != 0;
            // When CheckUpdates returns false, the user is told they already have the current
            // version.
            if (!helper.CheckUpdates("checkMyAppVersion", windowSettings.appVersion, limited ? "ALTAVANListenerUpdate.exe" : "ListenerUpdate.exe", limited ? appId : "listener"))
            {
                MessageBox.Show("You are currently running the most current version.", "No update to download");
            }
        }

        /// <summary>
        /// Returns the on-screen log, newest line first.
        /// </summary>
        public String getLogText()
        {
            return monitorTxt.Text;
        }

        //START TRANSMIT
        private void startXmit()
        {
            // Read-only events are refused before any poster is created or the listener started.
            if (helper.EventReadOnly)
            {
                SystemSounds.Hand.Play();
                MessageBox.Show("This event has been marked as 'Read only' by DrariNex and no new data can be sent. Please contact support if you believe this is in error.", "Read Only Event", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // An empty path passed to the poster means no local copy is saved.
            String localSaveXml = (set.saveXml) ? set.saveLocation : "";

            String randomName = Path.GetRandomFileName();
            // A new random name each start keeps one run's temp data apart from the next. Failing
            // to delete an old file is only written to the console.
            tempfile = helper.GetTempPath() + randomName;

            try{
                if(File.Exists(tempfile)) { File.Delete(tempfile); }
            }
            catch(Exception e)
            {
                Console.Write("Could not delete temp file: " + e.Message);
            }
            // A new poster is created on each start with the current event credentials. Its error
            // event uses the same handler as listener errors.
            gPoster = new GPoster(set.webServiceAddress,
                                                    helper.EventUser,
                                                    helper.EventPass,
                                                    helper.EventId,
                                                    localSaveXml,
                                                    tempfile);
            gPoster.TransmitterMessageEvent += t_TransmitterMessageEvent;
            gPoster.TransmitterLightEvent += t_TransmitterLightEvent;
            gPoster.TransmitterCompleteEvent += t_PostCompleteEvent;
            gPoster.TransmitterErrorEvent += t_ListenerErrorEvent;
            GoConnectLight(1);
            // Host and port are applied again here, because they may have changed in the settings
            // since the listener was built.
            gListener.SetPort(set.listeningPort);
            gListener.SetHost(set.listeningAddress);
            monitorMsg("Starting listening...");
            gListener.StartListening();
            isTransmitting = true;
            stopPressed = false;
            _errored = false;
            ToStopButton();
            ToggleButtonsOff();
            btnManual.Enabled = true;
        }

        //STOP TRANSMIT
        private void stopListening(bool noLog)
        {
            // If the listener is running, a stop is requested and the button shows the stopping
            // state. StopClient then runs when the listener raises its stop event. If the listener
            // is already stopped, the UI is reset at once.
            if (!gListener.Stopped()) //if the background worker is running
            {
                gListener.StopListening();
                ToStoppingButton();
                btnManual.Enabled = false;
            }
            else
            {
                StopClient();
            }
        }

        /// <summary>
        /// Returns the window to the idle state. The lights are cleared only when no error has
        /// occurred since the last start.
        /// </summary>
        private void StopClient()
        {
            isTransmitting = false;
            ToggleButtonsOn();
            hideLoadPanel(false);
            ToStartButton();
            btnManual.Enabled = false;
            this.Refresh();
            if (!_errored) { ClearLights(); }
        }

        /// <summary>
        /// The listener's confirmation that it has stopped. It turns off light slot 1 and resets
        /// the UI.
        /// </summary>
        private void t_ListenerStopEvent(TransmitterEventArgs e)
        {
            if (this.InvokeRequired)
            { 
                ListenerStop d = t_ListenerStopEvent;
                this.Invoke(d, new Object[] { e });
            }
            else
            {
                monitorMsg(e.message);
                GoNoLight(1);
                StopClient();
            }
        }

        /// <summary>
        /// Not marshalled itself: monitorMsg marshals the message, and e.index picks the light slot
        /// (0 or 1) whose image changes.
        /// </summary>
        private void t_TransmitterLightEvent(TransmitterEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.message)) { monitorMsg(e.message); }
            switch (e.light)
            {
                case TransmitterEventArgs.Light.green:
                    {
                        GoGreenLight(e.index);
                        break;
                    }
                case TransmitterEventArgs.Light.yellow:
                    {
                        GoYellowLight(e.index);
                        break;
                    }
                case TransmitterEventArgs.Light.red:
                    {
                        GoRedLight(e.index);
                        break;
                    }
                case TransmitterEventArgs.Light.send:
                    {
                        GoSendLight(e.index);
                        break;
                    }
                case TransmitterEventArgs.Light.none:
                    {
                        GoNoLight(e.index);
                        break;
                    }
            }
        }

        private void t_TransmitterAllLightsEvent(TransmitterEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.message)) { monitorMsg(e.message); }
            switch (e.light)
            {
                case TransmitterEventArgs.Light.green:
                    {
                        GoGreenLight(0);
                        GoGreenLight(1);
                        break;
                    }
                case TransmitterEventArgs.Light.yellow:
                    {
                        GoYellowLight(0);
                        GoYellowLight(1);
                        break;
                    }
                case TransmitterEventArgs.Light.red:
                    {
                        GoRedLight(0);
                        GoRedLight(1);
                        break;
                    }
                case TransmitterEventArgs.Light.send:
                    {
                        GoSendLight(0);
                        GoSendLight(1);
                        break;
                    }
                case TransmitterEventArgs.Light.none:
                    {
                        GoNoLight(0);
                        GoNoLight(1);
                        break;
                    }
            }
        }

        /// <summary>
        /// Every error is logged and sets _errored. Only an error marked as stopping, when the user
        /// has not pressed stop, resets the UI and shows the error's dialog text.
        /// </summary>
        private void t_ListenerErrorEvent(TransmitterEventArgs e)
        {
            if (this.InvokeRequired)
            { 
                ListenerError d = t_ListenerErrorEvent;
                this.Invoke(d, new Object[] { e });
            }
            else
            {
                ErrorMsg(e.message);
                _errored = true;
                if (!stopPressed && e.errorstop)       //if user doesn't hit stop button
                {
                    this.BringToFront();
                    StopClient();
                    SystemSounds.Hand.Play();
                    MessageBox.Show(e.errorMessage);
                }
            }
        }

        private void t_TransmitterMessageEvent(TransmitterEventArgs e)
        {
            monitorMsg(e.message);
        }

        private void t_TroubleshooterMessageEvent(TransmitterEventArgs e)
        {
            monitorMsg(e.message);
        }

        /// <summary>
        /// Invoke re-enters this method on the UI thread, so the Posting flag and the poster are
        /// only used there. If a post is already running, the new event is dropped, and the
        /// timestamp check on completion picks up its data. With e.delay set, the post waits 2000
        /// ms before it reads the listener's data.
        /// </summary>
        private async void g_GListenerPostEvent(GListenerPostArgs e)
        {

            if (this.InvokeRequired)
            {
                ListenerPost d = g_GListenerPostEvent;
                this.Invoke(d, new Object[] { e });
            }
            else
            {
                
                btnManual.Enabled = false;
                if (!Posting)
                {
                    Posting = true;
                    if (e.delay) {
                        await System.Threading.Tasks.Task.Delay(2000);
                    
                    }
                    gPoster.UpdateData(gListener.GetDataString());
                    // Recorded after the data is taken and before the post is sent, so data that
                    // arrives while the post runs gets a later listener timestamp.
                    timestamp = Int64.Parse(GListener.GetTimestamp(DateTime.Now));
                    await gPoster.PostData();
                }
            }

        }

        private void t_PostCompleteEvent(TransmitterEventArgs e)
        {

            if (this.InvokeRequired)
            {
                PostComplete d = t_PostCompleteEvent;
                this.Invoke(d, new Object[] { e });
            }
            else
            {
                // Both guards are cleared here, the form's Posting and the listener's Posting, so
                // ManualPush and the next listener event can post again.
                Posting = false;
                gListener.Posting = false;
                btnManual.Enabled = true;
                gListener.GetDataString();
                // Example: a post that began at timestamp 100 finishes after the listener recorded
                // data at 105. Since 100 < 105, the newer data is pushed at once.
                if(timestamp < gListener.timestamp)
                {
                    ManualPush(null, null);
                }
            }

        }

        /// <summary>
        /// Runs only when the listener is not already posting. It sets the listener's flag and
        /// posts straight away on the UI thread with no delay. Focus moves to the start button,
        /// away from the push button that this disables.
        /// </summary>
        private void ManualPush(object sender, EventArgs e)
        {
            if (!gListener.Posting)
            { 
                this.startBtn.Focus();
                GoSendLight(1);
                gListener.Posting = true; 
                g_GListenerPostEvent(new GListenerPostArgs(false));
            }

        }

        private void btnFtpDestinations_Click(object sender, EventArgs e)
        {
            String loginString = GetLoginHashString();
            DrariNexHelpers.OpenAddress("https://www.sportsfeed.example/admin/event-tools/ftp-destinations.php?eventid=" + helper.EventId + loginString);
        }

        /// <summary>
        /// Turns the login hash into query parameters. A user gives the user and hash form;
        /// otherwise a key gives the key form. Any error, or an empty hash, gives an empty string,
        /// and the page then opens without a login.
        /// </summary>
        private String GetLoginHashString()
        {
            String hash;
            try
            {
                hash = GetLoginHash();
            }
            catch (Exception)
            {
                hash = "";
            }
            String loginString = "";
            if (!String.IsNullOrEmpty(hash) && !String.IsNullOrEmpty(helper.EventUser))
            {
                loginString = "&txtUserId=" + helper.EventUser + "&txtPassHash=" + hash;
            }
            else if (!String.IsNullOrEmpty(hash) && !String.IsNullOrEmpty(helper.EventKey))
            {
                loginString = "&txtKeyHash=" + hash;
            }
            return loginString;
        }

        private void btnTeams_Click(object sender, EventArgs e)
        {
            String loginString = GetLoginHashString();
            DrariNexHelpers.OpenAddress("https://www.sportsfeed.example/admin/event-tools/teams.php?eventid=" + helper.EventId + loginString);
        }

        private void btnView_Click(object sender, EventArgs e)
        {
            getStatsFeed();
        }

        /// <summary>
        /// Lists each active destination by index, title, user, address, path and file. For
        /// example, index 2 with title T appears as "#2  - T" followed by the details in
        /// parentheses.
        /// </summary>
        private void linkFtp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            String ftpActive = "The following FTP destinations have been added and are active in the cloud:\r\n\r\n";
            for(int i = 0; i < set.ftpGenius.Length; ++i) {
                if (set.ftpGenius[i])
                {
                    ftpActive += "#" + i + "  - " + set.ftpTitle[i] + "\r\n(" + set.username[i] + "@" + set.ftpAddress[i] + "/" + set.ftpPath[i] + "/" + set.ftpFile[i] + ")\r\n\r\n";
                } }

            ftpActive += "\r\n\r\nTo manage these settings, click the 'FTP Destinations' in the main window.";

            QuavaVik.DialogForm dialog = new QuavaVik.DialogForm(ftpActive, "Active FTP Destinations");
            dialog.changeDialogDims(500, 400);
            dialog.ShowDialog();
            
            
        }
    }
}
