/*
 * Connects the plugin to the XProtect platform through the VideoOS.Platform plugin definition.
 * Init subscribes to server and Smart Client messages and reads daltedor.ini for logging,
 * LogicServer and SUT settings. It fills the shared global singleton with alarm definitions,
 * events, cameras and PTZ positions via readConfiguration, then creates the TCP server,
 * drag-and-drop and SUT helpers and the client plugins. The message handlers keep the active
 * window, layout, field and current camera in that singleton and forward changes to LsTcpServer
 * and SutController; event and alarm handlers keep three-entry histories. Close runs shutdown,
 * which needs _messageCommunication, so Init must have run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections.ObjectModel;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;


namespace DALTEDOR
{
    /// <summary>
    /// Registered with the platform as the plugin definition; the overridden properties hand the
    /// platform the lists that Init fills, so anything added after the platform has read them may
    /// not be picked up.
    /// </summary>
    public class DALTEDORDefinition : PluginDefinition
    {
		/// <summary>
		/// Component lists returned by the matching overrides below; Init adds entries to some of
		/// them only when running inside the Smart Client, otherwise they stay empty.
		/// </summary>
		private List<VideoOS.Platform.Background.BackgroundPlugin> _backgroundPlugins = new List<VideoOS.Platform.Background.BackgroundPlugin>();
		private List<VideoOS.Platform.Client.ViewItemPlugin> _ViewItemPlugin = new List<VideoOS.Platform.Client.ViewItemPlugin>();
		private Collection<VideoOS.Platform.Client.SettingsPanelPlugin> _settingsPanelPlugins = new Collection<VideoOS.Platform.Client.SettingsPanelPlugin>();
		private List<VideoOS.Platform.Client.ViewItemPlugin> _viewItemPlugins = new List<VideoOS.Platform.Client.ViewItemPlugin>();
		private List<VideoOS.Platform.Admin.ItemNode> _itemNodes = new List<VideoOS.Platform.Admin.ItemNode>();
		private List<VideoOS.Platform.Client.SidePanelPlugin> _sidePanelPlugins = new List<VideoOS.Platform.Client.SidePanelPlugin>();
        private List<string> _messageIdStrings = new List<string>();
        private List<VideoOS.Platform.Admin.SecurityAction> _securityActions = new List<VideoOS.Platform.Admin.SecurityAction>();
        private List<VideoOS.Platform.Client.WorkSpacePlugin> _workSpacePlugins = new List<VideoOS.Platform.Client.WorkSpacePlugin>();
	    private List<VideoOS.Platform.Admin.TabPlugin> _tabPlugins = new List<VideoOS.Platform.Admin.TabPlugin>();
        private List<VideoOS.Platform.Client.ViewItemToolbarPlugin> _viewItemToolbarPlugins = new List<VideoOS.Platform.Client.ViewItemToolbarPlugin>();
        private List<VideoOS.Platform.Client.WorkSpaceToolbarPlugin> _workSpaceToolbarPlugins = new List<VideoOS.Platform.Client.WorkSpaceToolbarPlugin>();
		/// <summary>
		/// The only component list filled at construction, so the view layout is offered in every
		/// environment regardless of Init.
		/// </summary>
		private List<VideoOS.Platform.Client.ViewLayout> _viewLayouts = new List<VideoOS.Platform.Client.ViewLayout>() { new DALTEDOR.Client.DALTEDORViewLayout() };
        private List<VideoOS.Platform.Admin.ToolsOptionsDialogPlugin> _toolsOptionsDialogPlugins = new List<VideoOS.Platform.Admin.ToolsOptionsDialogPlugin>();
        /// <summary>
        /// Keeps the last control built by GenerateUserControl; each call replaces it with a new
        /// HelpPage.
        /// </summary>
        private System.Windows.Forms.UserControl _treeNodeInfoUserControl = null;
        /// <summary>
        /// Read by SelectedViewChangedHandler, which only inspects it when non-null; it is public
        /// and starts as null.
        /// </summary>
        public VideoOS.Platform.Client.ViewAndLayoutItem _viewAndLayoutItem = null;
		static private Image _treeNodeImage = DALTEDOR.Properties.Resources.DummyItem;
		static private Image _topTreeNodeImage = DALTEDOR.Properties.Resources.Server;
		static internal Image TreeNodeImage { get { return _treeNodeImage; } }
        /// <summary>
        /// Id returns this value, and the platform uses it to match this definition; DALTEDORKind
        /// below keys the item node created in Init.
        /// </summary>
        internal static Guid DALTEDORPluginId = new Guid("eee68526-9b5e-4941-b878-946394d3eecf");
        internal static Guid DALTEDORKind = new Guid("642f5459-a8ba-4356-941e-199e78573777");
		internal static Guid DALTEDORSidePanel = new Guid("c138cfb0-564b-41b4-a2b2-ceaf5d676e17");
		internal static Guid DALTEDORViewItemPlugin = new Guid("cc87d1aa-4d67-4b91-8179-0d72d2f4b8d0");
		internal static Guid DALTEDORSettingsPanel = new Guid("e16a845f-a8cd-4d8e-85b2-bd39f8497e19");
		internal static Guid DALTEDORBackgroundPlugin = new Guid("ad2abd0d-d522-42aa-80b5-bc945b69bcc2");
        internal static Guid DALTEDORWorkSpacePluginId = new Guid("2387ca73-2dcb-4232-9772-09b88ef19ae4");
        internal static Guid DALTEDORWorkSpaceViewItemPluginId = new Guid("0cda931b-6e8d-4478-93e8-08865a87dcf2");
        internal static Guid DALTEDORTabPluginId = new Guid("9f7bef93-3d84-4047-90a1-1ca7a54c23cd");
        internal static Guid DALTEDORViewLayoutId = new Guid("d8e3a41a-bac4-4767-bef6-782a988ee02f");
        internal static Guid DALTEDORWorkSpaceToolbarPluginId = new Guid("b36d0b62-f9da-4f84-8142-b60eebdd6496");
        internal static Guid DALTEDORViewItemToolbarPluginId = new Guid("b935ec6d-e5a7-4a5c-a6d6-dc832c2de2a4");
        internal static Guid DALTEDORToolsOptionDialogPluginId = new Guid("2a227685-953b-4e14-9304-5b6ae6f29806");
        /// <summary>
        /// Static three-slot histories shared by all instances: index 0 holds the newest entry, and
        /// the handlers shift older entries toward index 2, dropping the oldest.
        /// </summary>
        static private string[] _AnalyticsEventObjectString = { "", "", "" };
        static private FQID[] _AnalyticsEventCameraFQID = new FQID[3];
        static private string[] _EventName = { "", "", "" };
        static private FQID[] _EventCameraFQID = new FQID[3];
        static private string[] _AlarmObjectString = { "", "", "" };
        static private FQID[] _AlarmCameraFQID = new FQID[3];
        /// <summary>
        /// Filled by the path-taking CheckChildren: m_mViewList maps a '^'-joined folder path to a
        /// view, m_mAllViewList keeps every view found.
        /// </summary>
        Dictionary<string, VideoOS.Platform.Item> m_mViewList = new Dictionary<string, VideoOS.Platform.Item>();
        Dictionary<string, bool> m_mPtzList = new Dictionary<string, bool>();
        List<VideoOS.Platform.Item> m_mAllViewList = new List<VideoOS.Platform.Item>();
        /// <summary>
        /// Static so every instance uses the communication object that Init created for the master
        /// site's server.
        /// </summary>
        static public VideoOS.Platform.Messaging.MessageCommunication _messageCommunication;

        /// <summary>
        /// Registration objects returned by RegisterCommunicationFilter in Init and passed back to
        /// UnRegisterCommunicationFilter in shutdown.
        /// </summary>
        private object _newEventFilter, _newAlarmFilter, _selectedViewItemFilter, _selectedViewFilter, _selectedCameraFilter, _configurationChangedFilter;
        //
        public LsTcpServer m_pLsTcpServer;
        /// <summary>
        /// Created once in Init on the first successful pass; m_pLsTcpServer and m_pSutController
        /// stay null when their feature is disabled, and every caller checks for that.
        /// </summary>
        public DragAndDrop m_pDragAndDrop;
        public SutController m_pSutController;
        IniFile m_pIniDaltedor;
        DALTEDOR.Global.LogFile m_pLogFile;
        private Boolean m_bShutdown = false;
        //
        public DALTEDORDefinition()
        {
        }
        ~DALTEDORDefinition()
        {
        }
        /// <summary>
        /// Tears down in a fixed order: TCP server, SUT controller, log banner, log file, global
        /// singleton, then message filters. Any exception ends the sequence at that step, skips the
        /// remaining steps and shows an exception dialog.
        /// </summary>
        public void shutdown()
        {
            try {
                #region CloseTCP
                // Each helper is shut down only if Init created it, because a disabled feature
                // leaves its field null.
                if (m_pLsTcpServer != null)
                {
                    m_pLsTcpServer.shutdown();
                }
                #endregion
                #region CloseSUT
                if (m_pSutController != null)
                {
                    m_pSutController.shutdown();
                }
                #endregion
                // The banner is written before the log file is shut down, since addToLog goes
                // through m_pLogFile.
                addToLog("###########");
                addToLog("# STOPPED #");
                addToLog("###########");
                // Waits half a second between writing the STOPPED banner and closing the log file.
                System.Threading.Thread.Sleep(500);
                #region CloseLog
                if (m_pLogFile != null)
                {
                    m_pLogFile.shutdown();
                }
                #endregion
                // The global singleton is shut down after the log file, so messages logged through
                // this class after this point are no longer recorded in it.
                if (DALTEDOR.Global.global.Instance != null)
                {
                    DALTEDOR.Global.global.Instance.shutdown();
                }
                #region UnRegisterMsg
                // Each registration object that RegisterCommunicationFilter returned in Init is
                // handed back here. SelectedCameraChangedIndication (_selectedCameraFilter) is never
                // registered in Init, so its call removes nothing.
                _messageCommunication.UnRegisterCommunicationFilter(_configurationChangedFilter); // Server.ConfigurationChangedIndication  // External
                // If Init never ran, _messageCommunication is null, this line throws, and the
                // catch shows the dialog instead.
                _messageCommunication.UnRegisterCommunicationFilter(_newEventFilter); // Server.NewEventIndication // External
                _messageCommunication.UnRegisterCommunicationFilter(_newAlarmFilter); // Server.NewAlarmIndication  // External
                _messageCommunication.UnRegisterCommunicationFilter(_selectedViewItemFilter); // SmartClient.SelectedViewItemChangedIndication // Internal
                _messageCommunication.UnRegisterCommunicationFilter(_selectedViewFilter); // SmartClient.SelectedViewChangedIndication // Internal
                _messageCommunication.UnRegisterCommunicationFilter(_selectedCameraFilter); // SmartClient.SelectedCameraChangedIndication // Internal
                #endregion
                System.Diagnostics.Trace.WriteLine("DALTEDORDefinition::shutdown() called.");
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("shutdown", ex);
            }
        }

        /// <summary>
        /// Registered in Init for SmartClient.SelectedViewChangedIndication; it writes sender,
        /// destination, message and message data to the trace output when each is non-null and
        /// always returns null.
        /// </summary>
        object SelectedViewChangedHandler(VideoOS.Platform.Messaging.Message message, FQID destination, FQID sender)
        {
            if (_viewAndLayoutItem != null)
            {
                if (_viewAndLayoutItem.HasChildren != HasChildren.No)
                {
                    int position = _viewAndLayoutItem.GetChildren().FindIndex(f => f.FQID.ObjectId == message.RelatedFQID.ObjectId);
                }
            }
            if (sender != null)
                System.Diagnostics.Trace.WriteLine("sender: " + sender.ToString());
            if (destination != null)
                System.Diagnostics.Trace.WriteLine("destination: " + destination.ToString());
            if (message != null)
            {
                System.Diagnostics.Trace.WriteLine("message: " + message.ToString());
                if (message.Data != null)
                    System.Diagnostics.Trace.WriteLine("data: " + message.Data.ToString());
            }
            return null;
        }

        /// <summary>
        /// Runs in two stages. The message filters are registered on every call, but the rest of
        /// the setup runs only until global.b_init_ok is set at the end. Settings come from
        /// daltedor.ini, and readConfiguration must run before the Dark lookup because that lookup
        /// reads m_mGlobalCameraList.
        /// </summary>
        public override void Init()
        {
            // Clears the flag the handlers check at entry, so they process messages again after a
            // background close.
            DALTEDOR.Global.global.b_background_close = false;
            #region RegisterMsg
            // The manager is started for the master site's server before Get fetches the
            // communication object that every filter below is registered on.
            MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
            _messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);
            // These registrations happen before the b_init_ok check, so a repeated Init registers
            // the handlers again and overwrites the stored registration objects.
            _newEventFilter = _messageCommunication.RegisterCommunicationFilter(new MessageReceiver(NewEventIndicationMessageHandler), new CommunicationIdFilter("Server.NewEventIndication")); // External
            _newAlarmFilter = _messageCommunication.RegisterCommunicationFilter(new MessageReceiver(NewAlarmMessageHandler), new CommunicationIdFilter("Server.NewAlarmIndication")); // External
            _selectedViewItemFilter = _messageCommunication.RegisterCommunicationFilter(new MessageReceiver(SelectedViewItemChangedHandler), new CommunicationIdFilter("SmartClient.SelectedViewItemChangedIndication")); // Internal
            _selectedViewFilter = _messageCommunication.RegisterCommunicationFilter(new MessageReceiver(SelectedViewChangedHandler), new CommunicationIdFilter("SmartClient.SelectedViewChangedIndication")); // Internal
            _configurationChangedFilter = _messageCommunication.RegisterCommunicationFilter(new MessageReceiver(ConfigurationChangedIndicationMessageHandler), new CommunicationIdFilter("Server.ConfigurationChangedIndication")); // External
            #endregion
            // The global camera-per-view map is emptied on every Init, including calls that return
            // early below.
            DALTEDOR.Global.global.Instance.m_View_Camera.Clear();
            // global.b_init_ok is static and set only at the end of a completed first run, so
            // later calls stop here after re-registering filters.
            if (DALTEDOR.Global.global.b_init_ok)
            {
                return;
            }
            // The singleton gets a back-reference to this definition before its own init runs.
            DALTEDOR.Global.global.Instance.DALTEDOR = this;
            DALTEDOR.Global.global.Instance.init();
            #region ReadIniFile
            // Missing keys are written back with their defaults, so after the first run daltedor.ini
            // lists every setting it reads.
            m_pIniDaltedor = new IniFile("daltedor.ini");
            // Defaults written back when keys are missing: logging on, 9 files, 99 MB each.
            // Convert.ToInt16 throws on non-numeric text or values above 32767, and nothing in
            // Init catches that.
            Boolean b_log_file = true;
            int iLogFiles = 9;
            int iLogFileSize = 99;
            if (m_pIniDaltedor != null)
            {
                if (m_pIniDaltedor.KeyExists("Enabled", "Logging"))
                {
                    b_log_file = Convert.ToBoolean(m_pIniDaltedor.Read("Enabled", "Logging"));
                }
                else
                {
                    m_pIniDaltedor.Write("Enabled", b_log_file.ToString(), "Logging");
                }
                if (m_pIniDaltedor.KeyExists("SizeMB", "Logging"))
                {
                    iLogFileSize = Convert.ToInt16(m_pIniDaltedor.Read("SizeMB", "Logging"));
                }
                else
                {
                    m_pIniDaltedor.Write("SizeMB", Convert.ToString(iLogFileSize), "Logging");
                }
                if (m_pIniDaltedor.KeyExists("FileCount", "Logging"))
                {
                    iLogFiles = Convert.ToInt16(m_pIniDaltedor.Read("FileCount", "Logging"));
                }
                else
                {
                    m_pIniDaltedor.Write("FileCount", Convert.ToString(iLogFiles), "Logging");
                }
            }
            // With logging disabled m_pLogFile stays null, so every addToLog call below, including
            // the startup banner, writes nothing.
            if (b_log_file == true)
            {
                #region OpenLog
                // The log file name is fixed; the size and count from the ini are passed both to
                // this log and to the global log.
                m_pLogFile = new DALTEDOR.Global.LogFile("sdcplugin.log", iLogFileSize, iLogFiles);
                DALTEDOR.Global.global.Instance.globalLog(iLogFileSize, iLogFiles);
                #endregion
            }
            addToLog("###########");
            addToLog("# STARTUP #");
            addToLog("###########");
            addToLog("Logging enabled, max " + iLogFiles + " Files with " + iLogFileSize + " MB");
            #region readConfig
            // Fills the camera, event, alarm and PTZ tables in the singleton; the Dark lookup
            // below depends on m_mGlobalCameraList built here.
            this.readConfiguration();
            #endregion
            // iPort stays 0 unless ListeningPort exists, and the server is only created for a
            // positive port.
            int iPort = 0;
            if (m_pIniDaltedor != null)
            {
                if (m_pIniDaltedor.KeyExists("Enabled", "LogicServer"))
                {
                    // When the key is missing, the singleton's current bLsEnabled value is written
                    // as the default.
                    DALTEDOR.Global.global.Instance.bLsEnabled = Convert.ToBoolean(m_pIniDaltedor.Read("Enabled", "LogicServer"));
                }
                else
                {
                    m_pIniDaltedor.Write("Enabled", DALTEDOR.Global.global.Instance.bLsEnabled.ToString(), "LogicServer");
                }
                if (m_pIniDaltedor.KeyExists("ListeningPort", "LogicServer"))
                {
                    // Int32.Parse throws on an empty or non-numeric ListeningPort. A missing key
                    // leaves iPort at 0.
                    iPort = Int32.Parse(m_pIniDaltedor.Read("ListeningPort", "LogicServer"));
                }
                // Only when the LogicServer is enabled is the port normalised and written back.
                // Example: ListeningPort missing gives iPort 0, which becomes 22082 and is stored
                // in the ini.
                if (DALTEDOR.Global.global.Instance.bLsEnabled)
                {
                    if (iPort < 1)
                    {
                        iPort = 22082;
                    }
                    m_pIniDaltedor.Write("ListeningPort", Convert.ToString(iPort), "LogicServer");
                }
                // Dark is a number from cameras.ini. Example: Dark=3 matches the
                // m_mGlobalCameraList entry with key "3", and that camera's ObjectId becomes
                // m_sDarkCamera.
                if (m_pIniDaltedor.KeyExists("Dark", "Matrix"))
                {
                    DALTEDOR.Global.global.Instance.iDark = Int16.Parse(m_pIniDaltedor.Read("Dark", "Matrix"));
                }
                if (DALTEDOR.Global.global.Instance.iDark > 0)
                {
                    foreach (KeyValuePair<string, VideoOS.Platform.Item> kvp1 in DALTEDOR.Global.global.Instance.m_mGlobalCameraList)
                    {
                        if (kvp1.Key == DALTEDOR.Global.global.Instance.iDark.ToString())
                        {
                            DALTEDOR.Global.global.Instance.m_sDarkCamera = kvp1.Value.FQID.ObjectId.ToString();
                        }
                    }
                }
                // When m_sDarkCamera holds "leer" after the lookup, iDark is reset to 0 so the
                // Dark setting is dropped.
                if (DALTEDOR.Global.global.Instance.m_sDarkCamera == "leer")
                {
                    DALTEDOR.Global.global.Instance.iDark = 0;
                }
            }
            // A port read from the ini is ignored when the LogicServer is disabled; m_pLsTcpServer
            // then stays null and send2Ls returns false.
            if (DALTEDOR.Global.global.Instance.bLsEnabled && iPort > 0)
            {
                addToLog("LogicServer on Port " + Convert.ToString(iPort) + " enabled");
                m_pLsTcpServer = new LsTcpServer(this, iPort);
            }
            else
            {
                addToLog("LogicServer disabled");
            }
            addToLog("Drag & Drop enabled");
            // Drag and drop has no ini switch and is always created on the first Init.
            m_pDragAndDrop = new DragAndDrop(this);
            // SUT defaults to disabled, and the default is written back when the key is missing.
            bool b_SutEnabled = false;
            if (m_pIniDaltedor != null)
            {
                if (m_pIniDaltedor.KeyExists("Enabled", "SUT"))
                {
                    b_SutEnabled = Convert.ToBoolean(m_pIniDaltedor.Read("Enabled", "SUT"));
                }
                else
                {
                    m_pIniDaltedor.Write("Enabled", b_SutEnabled.ToString(), "SUT");
                }
            }
            if (b_SutEnabled)
            {
                addToLog("SUT enabled");
                m_pSutController = new SutController(this);
            }
            else
            {
                addToLog("SUT disabled");
            }
            #endregion
            // One configuration tree node of DALTEDORKind allowing many items, managed by
            // DALTEDORItemManager.
            _itemNodes.Add(new VideoOS.Platform.Admin.ItemNode(DALTEDORKind, Guid.Empty,
                "DALTEDOR", _treeNodeImage, "SDCs", _treeNodeImage,
                VideoOS.Platform.Admin.Category.Text, true,
                VideoOS.Platform.Admin.ItemsAllowed.Many,
                new DALTEDOR.Admin.DALTEDORItemManager(DALTEDORKind), null));
            #region GetServerId/Info
            // Client plugins are added only in the Smart Client; other environments get the item
            // node and the view layout only.
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient)
            {
                // At most one of the SUT and LogicServer side panels is added, and SUT wins when
                // both features are enabled.
                if (b_SutEnabled)
                {
                    _sidePanelPlugins.Add(new SutSidePanelPlugin());
                }
                else if (DALTEDOR.Global.global.Instance.bLsEnabled)
                {
                    _sidePanelPlugins.Add(new LsSidePanelPlugin());
                }
                _sidePanelPlugins.Add(new DALTEDOR.Client.DALTEDORSidePanelPlugin());
                _settingsPanelPlugins.Add(new DALTEDOR.Client.DALTEDORSettingsPanelPlugin());
                _backgroundPlugins.Add(new DALTEDOR.Background.DALTEDORBackgroundPlugin());
                _viewItemPlugins.Add(new DALTEDOR.Client.DALTEDORViewItemPlugin());
                _viewItemToolbarPlugins.Add(new DALTEDORViewItemToolbarPlugin());
            }
            #endregion
            // Set last, so an exception thrown earlier in Init propagates and leaves the flag
            // false, and the next Init repeats the full setup.
            DALTEDOR.Global.global.b_init_ok = true;
        }
        /// <summary>
        /// Returns true only when the LogicServer is enabled and the server exists; true means the
        /// message was passed to LsTcpServer.send, not that it was delivered.
        /// </summary>
        public bool send2Ls(string msg)
        {
            if (!DALTEDOR.Global.global.Instance.bLsEnabled)
            {
                return false;
            }
            if (m_pLsTcpServer != null)
            {
                m_pLsTcpServer.send(msg);
                return true;
            }
            else
            {
                addToLog("LogicServer disabled");
                return false;
            }
        }
        #region readConfiguration
        /// <summary>
        /// Rebuilds the singleton's lookup tables from the current configuration and writes
        /// cameras.ini and presets.ini only when they lack their OK marker. Any exception shows a
        /// dialog and skips the remaining steps, and the result is true in every case. Called from
        /// Init and on every configuration change.
        /// </summary>
        private bool readConfiguration()
        {
            try
            {
                Dictionary<string, VideoOS.Platform.Item> mNewCameraList = new Dictionary<string, VideoOS.Platform.Item>();
                List<VideoOS.Platform.Item> alltop = VideoOS.Platform.Configuration.Instance.GetItems();
                List<VideoOS.Platform.Item> clientprofiles = VideoOS.Platform.Configuration.Instance.GetItems(VideoOS.Platform.ItemHierarchy.SystemDefined);
                DALTEDOR.Global.global.Instance.m_mAlertDefConfDict.Clear();

                VideoOS.Platform.ConfigurationItems.ManagementServer mserver =
                    new VideoOS.Platform.ConfigurationItems.ManagementServer(EnvironmentManager.Instance.MasterSite.ServerId);
                // Alarm definitions from the master site's management server are keyed by their Id
                // string; the dictionary is cleared first so removed definitions disappear.
                foreach (VideoOS.Platform.ConfigurationItems.AlarmDefinition alarmdef in mserver.AlarmDefinitionFolder.AlarmDefinitions)
                {
                    DALTEDOR.Global.global.Instance.m_mAlertDefConfDict[alarmdef.Id.ToString()] = alarmdef;
                }

                DALTEDOR.Global.global.Instance.m_mEventList.Clear();
                // Top-level trigger-event items are searched recursively by CheckEventChildren,
                // which stores the leaf events.
                List<VideoOS.Platform.Item> eventlist = VideoOS.Platform.Configuration.Instance.GetItemsByKind(VideoOS.Platform.Kind.TriggerEvent);
                foreach (VideoOS.Platform.Item item in eventlist)
                {
                    CheckEventChildren(item);
                }
                // Cleared before the recursive camera search, so cameras removed from the
                // configuration drop out on reload.
                DALTEDOR.Global.global.Instance.m_mCameraList.Clear();
                List<VideoOS.Platform.Item> cameralist = VideoOS.Platform.Configuration.Instance.GetItemsByKind(VideoOS.Platform.Kind.Camera);
                foreach (VideoOS.Platform.Item item in cameralist)
                {
                    CheckChildren(item);
                }
                // A camera counts as PTZ from any property whose key contains "PTZ" in any case,
                // true only for value "yes" in any case; with several such keys the last one read
                // decides. m_mPtzList is not cleared, so entries only get overwritten.
                foreach(KeyValuePair<string, Item> kv1 in DALTEDOR.Global.global.Instance.m_mCameraList)
                {
                    foreach (KeyValuePair<string, string> kv2 in kv1.Value.Properties)
                    {
                        if (kv2.Key.ToUpper().Contains("PTZ"))
                        {
                            if (kv2.Value.ToLower() == "yes")
                            {
                                DALTEDOR.Global.global.Instance.m_mPtzList[kv1.Value.FQID.ObjectId.ToString()] = true;
                            }
                            else
                            {
                                DALTEDOR.Global.global.Instance.m_mPtzList[kv1.Value.FQID.ObjectId.ToString()] = false;
                            }
                        }
                    }
                }
                int i = 1;
                // cameras.ini numbers the cameras once, on the first run without the OK key, as "n
                // = ObjectId_Name" in m_mCameraList order. Later runs keep the file as is, so new
                // cameras are not numbered automatically.
                IniFile pIni = new IniFile("cameras.ini");
                if (!pIni.KeyExists("OK", "Cameras"))
                {
                    pIni.Write("OK", "true", "Cameras");
                    foreach (KeyValuePair<string, Item> kv1 in DALTEDOR.Global.global.Instance.m_mCameraList)
                    {
                        pIni.Write(i.ToString(), kv1.Key + "_" + kv1.Value.Name, "Cameras");
                        i++;
                    }
                }
                addToLog(DALTEDOR.Global.global.Instance.m_mCameraList.Count + " Kameras found");
                string sKeyCamera = "";
                // Numbers 1 to 9999 are probed. The text before the first '_' is taken as the
                // camera ObjectId. Example: 4=<id>_Gate adds the camera with that id under key
                // "4". Numbers whose id matches no current camera are skipped.
                DALTEDOR.Global.global.Instance.m_mGlobalCameraList.Clear();
                for (i = 1; i <= 9999; i++)
                { 
                    if (pIni.KeyExists(i.ToString(), "Cameras"))
                    {
                        String[] pParameter = pIni.Read(i.ToString(), "Cameras").Split('_');
                        if (pParameter.Length > 0)
                        {
                            sKeyCamera = pParameter[0];
                        }
                        foreach (KeyValuePair<string, Item> kv1 in DALTEDOR.Global.global.Instance.m_mCameraList)
                        {
                            if (kv1.Value.FQID.ObjectId.ToString() == sKeyCamera)
                            {
                                DALTEDOR.Global.global.Instance.m_mGlobalCameraList.Add(i.ToString(), kv1.Value);
                                // Positions are loaded only when a camera has no "_1" entry yet,
                                // so a camera already loaded keeps its old positions on later
                                // reloads. A camera with no children is queried again every time.
                                if (!DALTEDOR.Global.global.Instance.m_mPtzPosList.ContainsKey(kv1.Value.FQID.ObjectId.ToString() + "_1"))
                                {
                                    List<VideoOS.Platform.Item> lPtzPositions = kv1.Value.GetChildren();
                                    if (lPtzPositions != null)
                                    {
                                        if (lPtzPositions.Count > 0)
                                        {
                                            int ip = 1;
                                            foreach (Item pPtz in lPtzPositions)
                                            {
                                                // Keys are the camera ObjectId plus a 1-based
                                                // position index. Example: a camera's second preset
                                                // is stored under "<id>_2" in m_mPtzPosList, and
                                                // also by its own ObjectId in m_mPosList.
                                                DALTEDOR.Global.global.Instance.m_mPtzPosList.Add(kv1.Value.FQID.ObjectId.ToString() + "_" + ip.ToString(), pPtz);
                                                DALTEDOR.Global.global.Instance.m_mPosList.Add(pPtz.FQID.ObjectId.ToString(), pPtz);
                                                ip++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // presets.ini is written once, on the first run without its OK key: one section
                // "Kamera<n>" per numbered camera, listing its positions in m_mPtzPosList order.
                IniFile pPreset = new IniFile("presets.ini");
                if (!pPreset.KeyExists("OK", "Positions"))
                {
                    pPreset.Write("OK", "true", "Positions");
                    for (i=1;i <= 9999;i++)
                    {
                        if (pIni.KeyExists(i.ToString(), "Cameras"))
                        {
                            string sCam = "";
                            String[] pParameter = pIni.Read(i.ToString(), "Cameras").Split('_');
                            if (pParameter.Length > 0)
                            {
                                sKeyCamera = pParameter[0];
                            }
                            int t = 1;
                            foreach (KeyValuePair<string, Item> kv1 in DALTEDOR.Global.global.Instance.m_mPtzPosList)
                            {
                                // The camera id is the text before the first '_' in the
                                // m_mPtzPosList key. Example: camera 2 with two presets gives
                                // [Kamera2] 1=Name_<id>_1 and 2=Name_<id>_2.
                                String[] pPara = kv1.Key.Split('_');
                                if (pPara.Length > 0)
                                {
                                    sCam = pPara[0];
                                }
                                if (sCam == sKeyCamera)
                                {
                                    pPreset.Write(t.ToString(), kv1.Value.Name.ToString() + "_" + kv1.Key, "Kamera" + i.ToString());
                                    t++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("DALTEDOR Pos. Definition:", ex);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Logs the close marker and runs shutdown; an exception is shown as a dialog instead of
        /// propagating to the platform.
        /// </summary>
        public override void Close()
        {
            try
            {
                addToLog("# DALTEDOR Definiton closed #");
                shutdown();
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("Close", ex);
            }
        }
        // PluginDefinedMessageIds is a list of additional messages this plugin communicates with.
        public override List<string> PluginDefinedMessageIds { get { return _messageIdStrings; } }
        // SecurityActions is a list of security actions (SecurityActions) that are defined for this plugin.
        // This returns an empty list because this plugin does not wish to uses user security for its functionality.
        public override List<VideoOS.Platform.Admin.SecurityAction> SecurityActions { get { return _securityActions; } set { } }

        // The ID: DALTEDORPluginId is the id of the plugin definition.  It is used internally to find the plugin definition to match what is obtained from the XProtect system.
        public override Guid Id { get { return DALTEDORPluginId; } }
        // Not Used
        public override Guid SharedNodeId { get { return Guid.Empty; } }
        // The name: DALTEDOR is used when the plugin needs to be described to the user.
        public override string Name { get { return "DALTEDOR"; } }
        // The name of the the manufacturer, which would be displayed in the XProtect installation.
        public override string Manufacturer { get { return "Northwind Video Solutions"; } }
        // The version number of this plugin.  It is displayed in the System Information user control.
        public override string VersionString { get { return "0.9.5.5"; } }
        // The icon representing this plugin is used if there is a list of Plugins, not used for the configuration tree.
        public override System.Drawing.Image Icon { get { return _topTreeNodeImage; } }

        // The ItemNode is the configuration tree node to be added to the tree.
        // Beneath the config item, only a single level of items is supported.  Each item has a display name.
        public override List<VideoOS.Platform.Admin.ItemNode> ItemNodes { get { return _itemNodes; } }

        /// <summary>
        /// Returns an empty list, since nothing in this definition adds tab plugins.
        /// </summary>
        public override ICollection<VideoOS.Platform.Admin.TabPlugin> TabPlugins  { get { return _tabPlugins; } }

        /// <summary>
        /// Returns an empty list, since nothing in this definition adds tools-options dialogs.
        /// </summary>
        public override List<VideoOS.Platform.Admin.ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins { get { return _toolsOptionsDialogPlugins; } }

        #region Managment UserControl
        // GenerateUserControl is a method that should return a System.Windows.Forms.UserControl wrapping the user control for the configuration tree item.
        override public System.Windows.Forms.UserControl GenerateUserControl()
        {
            // Builds a new HelpPage on every call and keeps it in _treeNodeInfoUserControl.
            return _treeNodeInfoUserControl = new DALTEDOR.Admin.HelpPage();
        }

        // UserControlFillEntirePanel determines if the user control uses the windows default border and back ground colors.
        // Default is false meaning it uses the standard.  If true, then it fills the rectangle.
        public override bool UserControlFillEntirePanel { get { return false; } }
        #endregion

        #region Client plugins
        // ViewItemPlugins are contained in View regions in the XProtect Smart Client.  
        // They are also displayed in the Setup mode and probably need to react.  
        public override List<VideoOS.Platform.Client.ViewItemPlugin> ViewItemPlugins { get { return _viewItemPlugins; } }

        // SettingsPanelPlugins are plugins which generate a panel for the Settings boxes. 
        // They are grouped into pages and groups with pages.
        public override Collection<VideoOS.Platform.Client.SettingsPanelPlugin> SettingsPanelPlugins { get { return _settingsPanelPlugins; } }

        // SidePanelPlugin provides ability to display small windows in the top portion of the XProtect Smart Client.
        public override List<VideoOS.Platform.Client.SidePanelPlugin> SidePanelPlugins { get { return _sidePanelPlugins; } }

        // WorkSpacePlugin provides ability to display a full view in the XProtect Smart Client.
        public override List<VideoOS.Platform.Client.WorkSpacePlugin> WorkSpacePlugins { get { return _workSpacePlugins; } }

        // ViewItemToolbarPlugin provides ability to add buttons and toolbars to ViewItems in the XProtect Smart Client.
        public override List<VideoOS.Platform.Client.ViewItemToolbarPlugin> ViewItemToolbarPlugins { get { return _viewItemToolbarPlugins; } }

        // WorkSpaceToolbarPlugin provides ability to add buttons and toolbars to Workspaces in the XProtect Smart Client.
        public override List<VideoOS.Platform.Client.WorkSpaceToolbarPlugin> WorkSpaceToolbarPlugins { get { return _workSpaceToolbarPlugins; } }

        /// <summary>
        /// Returns the list that already holds the DALTEDOR view layout from construction.
        /// </summary>
        public override List<VideoOS.Platform.Client.ViewLayout> ViewLayouts { get { return _viewLayouts; } }
        #endregion

        #region Background Plugin
        // This provides a handle into the XProtect Smart Client background processing.
        public override List<VideoOS.Platform.Background.BackgroundPlugin> BackgroundPlugins { get { return _backgroundPlugins; } }
        #endregion

        // MessageHandling
        private object ViewItemControlCommandHandler(VideoOS.Platform.Messaging.Message message, FQID dest, FQID source)
        {

            if (DALTEDOR.Global.global.b_background_close == true) { return null; }
            return null;
        }
        private object SelectedCameraChangedIndicationHandler(VideoOS.Platform.Messaging.Message message, FQID dest, FQID source)
        {

            if (DALTEDOR.Global.global.b_background_close == true) { return null; }
            return null;
        }
        /// <summary>
        /// Walks every window, its layouts and their fields, and records the field whose ObjectId
        /// equals the message's RelatedFQID as active. There is no break, so when several fields
        /// match, the last one visited wins.
        /// </summary>
        private object SelectedViewChangedIndicationHandler(VideoOS.Platform.Messaging.Message message, FQID dest, FQID source)
        {
            if (DALTEDOR.Global.global.b_background_close == true) { return null; }
            try
            {
                List<VideoOS.Platform.Item> mWindows = VideoOS.Platform.Configuration.Instance.GetItemsByKind(VideoOS.Platform.Kind.Window);
                foreach (VideoOS.Platform.Item pWindow in mWindows)
                {
                    if (pWindow.HasChildren != HasChildren.No)
                    {
                        foreach (VideoOS.Platform.Item pLayout in pWindow.GetChildren())
                        {
                            foreach (VideoOS.Platform.Item pField in pLayout.GetChildren())
                            {
                                // A null message or RelatedFQID matches nothing, leaving the
                                // active window, layout and field unchanged.
                                if (message != null)
                                {
                                    if (message.RelatedFQID != null)
                                    {
                                        if (pField.FQID.ObjectId == message.RelatedFQID.ObjectId)
                                        {
                                            DALTEDOR.Global.global.Instance.ActiveWindow = pWindow;
                                            DALTEDOR.Global.global.Instance.ActiveLayout = pLayout;
                                            DALTEDOR.Global.global.Instance.ActiveField = pField;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.ExceptionDialog("SelectedViewChangedIndicationHandler", e);
            }
            return null;
        }
        /// <summary>
        /// Registered in Init for SmartClient.SelectedViewItemChangedIndication. It first records
        /// the window, layout and field holding the selected view item, then, for view item
        /// instances, updates the current camera and notifies the LogicServer and SUT helpers. A
        /// null RelatedFQID throws inside the try and ends in the exception dialog.
        /// </summary>
        private object SelectedViewItemChangedHandler(VideoOS.Platform.Messaging.Message message, FQID dest, FQID source)
        {
            if (DALTEDOR.Global.global.b_background_close == true) { return null; }
            try
            {
                List<VideoOS.Platform.Item> mWindows = VideoOS.Platform.Configuration.Instance.GetItemsByKind(VideoOS.Platform.Kind.Window);
                foreach (VideoOS.Platform.Item pWindow in mWindows)
                {
                    if (pWindow.HasChildren != HasChildren.No)
                    {
                        foreach (VideoOS.Platform.Item pLayout in pWindow.GetChildren())
                        {
                            List<VideoOS.Platform.Item> mFields = pLayout.GetChildren();
                            foreach (VideoOS.Platform.Item tmpViewItem in mFields)
                            {
                                if (tmpViewItem.FQID.ObjectId == message.RelatedFQID.ObjectId)
                                {
                                    DALTEDOR.Global.global.Instance.ActiveWindow = pWindow;
                                    DALTEDOR.Global.global.Instance.ActiveLayout = pLayout;
                                    DALTEDOR.Global.global.Instance.ActiveField = tmpViewItem;
                                    // FindIndex returns the zero-based position of the first field
                                    // with the same ObjectId. Example: selecting the third field
                                    // of a layout gives 2.
                                    DALTEDOR.Global.global.Instance.ActiveFieldIndex = mFields.FindIndex(f => f.FQID.ObjectId == tmpViewItem.FQID.ObjectId);
                                    if (m_pLsTcpServer != null)
                                    {
                                        // Called once for every matching field, before the camera
                                        // step below.
                                        m_pLsTcpServer.CurrentMonitor();
                                    }
                                }
                            }
                        }
                    }
                }
                // Only a view item instance carries the CurrentCameraId property read below; other
                // kinds stop after the active-field update.
                if (message.RelatedFQID.Kind == VideoOS.Platform.Kind.ViewItemInstance)
                {
                    VideoOS.Platform.Item item = VideoOS.Platform.Configuration.Instance.GetItem(message.RelatedFQID);
                    if (item == null)
                    {
                        // The item may be gone from the configuration, so a null lookup ends the
                        // handler without touching the current camera.
                        return null;
                    }
                    string sCamName = item.Name;
                    string sCamId = "";
                    if (item.Properties.ContainsKey("CurrentCameraId"))
                    {
                        sCamId = item.Properties["CurrentCameraId"];
                    }
                    if (sCamId != "")
                    {
                        // The id is stored even when the camera is unknown; m_pCurrentCamera is
                        // null in that case.
                        DALTEDOR.Global.global.Instance.m_sCurrentCamera = sCamId;
                        if (DALTEDOR.Global.global.Instance.m_mCameraList.ContainsKey(sCamId))
                            DALTEDOR.Global.global.Instance.m_pCurrentCamera = DALTEDOR.Global.global.Instance.m_mCameraList[sCamId];
                        else
                            DALTEDOR.Global.global.Instance.m_pCurrentCamera = null;
                        if (m_pLsTcpServer != null)
                        {
                            m_pLsTcpServer.CurrentCamera(sCamId);
                        }
                        if (m_pSutController != null)
                        {
                            m_pSutController.CurrentCamera(sCamId);
                        }
                    }
                    else
                    {
                        // An empty CurrentCameraId means no camera is shown, and both helpers are
                        // told "0".
                        DALTEDOR.Global.global.Instance.m_pCurrentCamera = null;
                        if (m_pSutController != null)
                        {
                            m_pSutController.CurrentCamera("0");
                        }
                        if (m_pLsTcpServer != null)
                        {
                            m_pLsTcpServer.CurrentCamera("0");
                        }
                    }
                    // The monitor update with the camera id depends only on bLsEnabled, not on
                    // whether the server was created.
                    if (DALTEDOR.Global.global.Instance.bLsEnabled)
                    {
                        m_pLsTcpServer.CurrentMonitor(sCamId);
                    }
                }
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.ExceptionDialog("SelectedViewItemChangedIndicationHandler", e);
            }
            return null;
        }
        /// <summary>
        /// Registered for Server.NewAlarmIndication. Non-alarm data is ignored. For an alarm, the
        /// histories shift one slot (2 gets 1, 1 gets 0) before slot 0 gets the source FQID and a
        /// one-line text.
        /// </summary>
        private object NewAlarmMessageHandler(VideoOS.Platform.Messaging.Message message, FQID dest, FQID source)
        {
            try
            {
                Alarm pAlarm = message.Data as Alarm;
                if (pAlarm != null)
                {
                    for (Int32 i = 2; i > 0; i--)
                    {
                        DALTEDORDefinition._AlarmObjectString[i] = DALTEDORDefinition._AlarmObjectString[i - 1];
                        DALTEDORDefinition._AlarmCameraFQID[i] = DALTEDORDefinition._AlarmCameraFQID[i - 1];
                    }
                    DALTEDORDefinition._AlarmCameraFQID[0] = pAlarm.EventHeader.Source.FQID;
                    string pDescription = "";
                    if (pAlarm.Description != null)
                    {
                        // Line breaks become spaces so the stored text is a single line. Example:
                        // description "Door\r\nopen", message "M", tag "T" give "Door open M T"
                        // before any analytics object values are appended.
                        pDescription = pAlarm.Description.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
                    }
                    DALTEDORDefinition._AlarmObjectString[0] = pDescription + " " + pAlarm.EventHeader.Message + " " + pAlarm.EventHeader.CustomTag;
                    if (pAlarm.ObjectList != null)
                    {
                        foreach (AnalyticsObject ao in pAlarm.ObjectList)
                        {
                            if (ao != null)
                                DALTEDORDefinition._AlarmObjectString[0] += " " + ao.Value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.ExceptionDialog("MessageHandler", e);
            }
            return null;
        }
        /// <summary>
        /// Re-runs readConfiguration on every configuration change, rebuilding the lookup tables.
        /// The ini files are not rewritten while their OK keys exist.
        /// </summary>
        private object ConfigurationChangedIndicationMessageHandler(VideoOS.Platform.Messaging.Message message, FQID dest, FQID source)
        {
            this.readConfiguration();
            return null;
        }
        /// <summary>
        /// Registered for Server.NewEventIndication. The AnalyticsEvent cast is tested first, so
        /// analytics data goes to the analytics history. Any other BaseEvent goes to the event-name
        /// history. Data of neither type is ignored.
        /// </summary>
        private object NewEventIndicationMessageHandler(VideoOS.Platform.Messaging.Message message, FQID dest, FQID source)
        {
            try
            {
                BaseEvent pBaseEvent = message.Data as BaseEvent;
                AnalyticsEvent pEvent = message.Data as AnalyticsEvent;
                if (pEvent != null)
                {
                    for (Int32 i = 2; i > 0; i--)
                    {
                        DALTEDORDefinition._AnalyticsEventObjectString[i] = DALTEDORDefinition._AnalyticsEventObjectString[i - 1];
                        DALTEDORDefinition._AnalyticsEventCameraFQID[i] = DALTEDORDefinition._AnalyticsEventCameraFQID[i - 1];
                    }
                    DALTEDORDefinition._AnalyticsEventCameraFQID[0] = pEvent.EventHeader.Source.FQID;
                    // Stored as message, custom tag and each non-null analytics object value,
                    // separated by spaces.
                    DALTEDORDefinition._AnalyticsEventObjectString[0] = pEvent.EventHeader.Message + " " + pEvent.EventHeader.CustomTag;
                    if (pEvent.ObjectList != null)
                    {
                        foreach (AnalyticsObject ao in pEvent.ObjectList)
                        {
                            if (ao != null)
                                DALTEDORDefinition._AnalyticsEventObjectString[0] += " " + ao.Value;
                        }
                    }
                }
                else if (pBaseEvent != null)
                {
                    for (Int32 i = 2; i > 0; i--)
                    {
                        DALTEDORDefinition._EventName[i] = DALTEDORDefinition._EventName[i - 1];
                        DALTEDORDefinition._EventCameraFQID[i] = DALTEDORDefinition._EventCameraFQID[i - 1];
                    }
                    DALTEDORDefinition._EventCameraFQID[0] = pBaseEvent.EventHeader.Source.FQID;
                    // Example: an event named "Motion" from source "Cam 1" is stored as "Motion
                    // Cam 1".
                    DALTEDORDefinition._EventName[0] = pBaseEvent.EventHeader.Name + " " + pBaseEvent.EventHeader.Source.Name;
                }
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.ExceptionDialog("MessageHandler", e);
            }
            return null;
        }
        #region Define Functions
        /// <summary>
        /// Depth-first search. A non-folder TriggerEvent child is stored in m_mEventList by
        /// ObjectId and not descended into, while any other child with children is searched. An
        /// exception is swallowed silently and ends the search of that parent's remaining children.
        /// </summary>
        private void CheckEventChildren(VideoOS.Platform.Item parent)
        {
            try
            {
                List<VideoOS.Platform.Item> children = parent.GetChildren();
                if (children != null)
                {
                    foreach (VideoOS.Platform.Item curChild in children)
                    {
                        if (curChild.FQID.Kind == VideoOS.Platform.Kind.TriggerEvent && curChild.FQID.FolderType == VideoOS.Platform.FolderType.No)
                        {
                            DALTEDOR.Global.global.Instance.m_mEventList[curChild.FQID.ObjectId.ToString()] = curChild;
                        }
                        else if (curChild.HasChildren != HasChildren.No)
                            CheckEventChildren(curChild);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores the non-folder children of the given kind in dic, keyed by ObjectId string.
        /// bClear empties dic first; errors are swallowed without logging.
        /// </summary>
        private void CheckChildren(VideoOS.Platform.Item parent, Guid kindGuid, Dictionary<string, VideoOS.Platform.Item> dic, bool bClear)
        {
            try
            {
                if (bClear)
                {
                    dic.Clear();
                }
                List<VideoOS.Platform.Item> children = parent.GetChildren();
                if (children != null)
                {
                    foreach (VideoOS.Platform.Item curChild in children)
                    {
                        if (curChild.FQID.Kind == kindGuid && curChild.FQID.FolderType == VideoOS.Platform.FolderType.No)
                        {
                            dic[curChild.FQID.ObjectId.ToString()] = curChild;
                        }
                        else if (curChild.HasChildren != HasChildren.No)
                            CheckChildren(curChild);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Depth-first search for non-folder cameras into the global m_mCameraList, keyed by
        /// ObjectId string so a camera reached twice is stored once. An exception is written to the
        /// global error log with the parent's name and ends this parent's loop.
        /// </summary>
        private void CheckChildren(VideoOS.Platform.Item parent)
        {
            try
            {
                List<VideoOS.Platform.Item> children = parent.GetChildren();
                if (children != null)
                {
                    foreach (VideoOS.Platform.Item curChild in children)
                    {
                        if (curChild.FQID.Kind == VideoOS.Platform.Kind.Camera && curChild.FQID.FolderType == VideoOS.Platform.FolderType.No)
                        {
                            DALTEDOR.Global.global.Instance.m_mCameraList[curChild.FQID.ObjectId.ToString()] = curChild;
                        }
                        else if (curChild.HasChildren != HasChildren.No)
                            CheckChildren(curChild);
                    }
                }
            }
            catch (Exception e)
            {
                DALTEDOR.Global.global.Instance.addToErrorLog("CheckChildren(" + parent.Name + ") " + e.Message);
            }
        }
        /// <summary>
        /// Does nothing while m_pLogFile is null, that is before Init opens the log or when logging
        /// is disabled in daltedor.ini.
        /// </summary>
        public void addToLog(string sMessage)
        {
            if (m_pLogFile != null)
            {
                m_pLogFile.addToLog(sMessage);
            }
        }
        /// <summary>
        /// Builds '^'-separated folder paths while descending. Views found under a path are stored
        /// under that path plus a trailing '^'. Example: views V1 and V2 in folder "Site" reached
        /// from path "" both use key "^Site^", so m_mViewList keeps V2 while m_mAllViewList holds
        /// both.
        /// </summary>
        private void CheckChildren(VideoOS.Platform.Item parent, string path)
        {
            try
            {
                string pPath = path;
                List<VideoOS.Platform.Item> children = parent.GetChildren();
                if (children != null)
                {
                    foreach (VideoOS.Platform.Item curChild in children)
                    {
                        if (curChild.FQID.Kind == VideoOS.Platform.Kind.View && curChild.FQID.FolderType == VideoOS.Platform.FolderType.No)
                        {
                            m_mViewList[pPath + "^"] = curChild;
                            m_mAllViewList.Add(curChild);
                        }
                        else if (curChild.HasChildren != HasChildren.No)
                            CheckChildren(curChild, pPath + "^" + curChild.Name);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
