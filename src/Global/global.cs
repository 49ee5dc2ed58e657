/*
 * Holds one shared instance of plugin-wide state: dictionaries of camera, event, alert and PTZ
 * items, the active window, layout and field, license data, keypad mappings and two log files.
 * Instance creates it lazily, and the private constructor builds square grid layouts. init finds
 * the plugin folder, and globalLog then starts the logs. addToLog and addToErrorLog do nothing
 * before that. shutdown, which the finalizer also runs, stops both logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Reflection;
using VideoOS.Platform;
using VideoOS.Platform.Client;


namespace DALTEDOR.Global
{
	public class global
	{
		public static string version = "v1.53";
		public static bool bIst_ein_SUT50 = false;
		public static bool b_background_close = false;
		public static bool b_init_ok = false;

		public VideoOS.Platform.ConfigItem m_ciTempGroupItem;
		public VideoOS.Platform.ConfigItem m_ciGroupItemNew;

		private UdpClient m_udpWatcher = new UdpClient();

		public string m_sPluginPath = "";

		public string m_sDarkCamera = "leer";
		public string m_sDarkTX = "";

		public Dictionary<string, System.Drawing.Rectangle[]> m_dLayouts = new Dictionary<string, System.Drawing.Rectangle[]>();
		public Dictionary<string, string> m_View_Camera = new Dictionary<string, string>();
		/// <summary>
		/// Maps each keypad button's enum value to the same digit; star gives 10 and hash gives 11.
		/// </summary>
		Dictionary<int, int> m_mNumBlockTel = new Dictionary<int, int>() { { (int)enumButtonStr.ptz_tp_1, 1 },
																		   { (int)enumButtonStr.ptz_tp_2, 2 },
																		   { (int)enumButtonStr.ptz_tp_3, 3 },
		                                                                   { (int)enumButtonStr.ptz_tp_4, 4 },
																		   { (int)enumButtonStr.ptz_tp_5, 5 },
																		   { (int)enumButtonStr.ptz_tp_6, 6 },
		                                                                   { (int)enumButtonStr.ptz_tp_7, 7 },
																		   { (int)enumButtonStr.ptz_tp_8, 8 },
																		   { (int)enumButtonStr.ptz_tp_9, 9 },
		                                                                   { (int)enumButtonStr.ptz_tp_stern, 10},
																		   { (int)enumButtonStr.ptz_tp_0, 0},
																		   { (int)enumButtonStr.ptz_tp_hash, 11} };
		/// <summary>
		/// Swaps the rows: ptz_tp_1 gives 7 and ptz_tp_7 gives 1, while 4 to 6 and 0 keep their
		/// digits. Star and hash give 11 and 10.
		/// </summary>
		Dictionary<int, int> m_mNumBlockPC = new Dictionary<int, int>() { { (int)enumButtonStr.ptz_tp_1, 7 },
																		  { (int)enumButtonStr.ptz_tp_2, 8 },
																		  { (int)enumButtonStr.ptz_tp_3, 9 },
		                                                                  { (int)enumButtonStr.ptz_tp_4, 4 },
																		  { (int)enumButtonStr.ptz_tp_5, 5 },
																		  { (int)enumButtonStr.ptz_tp_6, 6 },
		                                                                  { (int)enumButtonStr.ptz_tp_7, 1 },
																		  { (int)enumButtonStr.ptz_tp_8, 2 },
																		  { (int)enumButtonStr.ptz_tp_9, 3 },
		                                                                  { (int)enumButtonStr.ptz_tp_stern, 11 },
																		  { (int)enumButtonStr.ptz_tp_0, 0 },
																		  { (int)enumButtonStr.ptz_tp_hash, 10} };

		Dictionary<int, int> m_mNumBlock = new Dictionary<int, int>();
		public string m_sCurrentCamera = "";

		public Dictionary<string, VideoOS.Platform.Item> m_mCameraList = new Dictionary<string, VideoOS.Platform.Item>();
		public Dictionary<string, VideoOS.Platform.Item> m_mGlobalCameraList = new Dictionary<string, VideoOS.Platform.Item>();
		public Dictionary<string, VideoOS.Platform.Item> m_mEventList = new Dictionary<string, VideoOS.Platform.Item>();
		public Dictionary<string, VideoOS.Platform.Item> m_mAlertList = new Dictionary<string, VideoOS.Platform.Item>();
		public Dictionary<string, VideoOS.Platform.ConfigurationItems.AlarmDefinition> m_mAlertDefConfDict = new Dictionary<string, VideoOS.Platform.ConfigurationItems.AlarmDefinition>();
		public Dictionary<string, int> m_mGlobalDragDropList = new Dictionary<string, int>();
		public Dictionary<string, bool> m_mPtzList = new Dictionary<string, bool>(); 
		public Dictionary<string, int> m_mPtzPosMaxList = new Dictionary<string, int>();
		public Dictionary<string, VideoOS.Platform.Item> m_mPtzPosList = new Dictionary<string, VideoOS.Platform.Item>();
		public Dictionary<string, VideoOS.Platform.Item> m_mPosList = new Dictionary<string, VideoOS.Platform.Item>();

		/// <summary>
		/// Both speed limits start at 7; DefinedMaxSpeed and MaxSpeed read and write them
		/// independently.
		/// </summary>
		public int m_iDefMaxSpeed = 7;
		private int m_iMaxSpeed = 7;

		public bool m_bTiltInverse = false;

		public int DefinedMaxSpeed {
			get { return m_iDefMaxSpeed; }
			set { m_iDefMaxSpeed = value; }
		}
		public int MaxSpeed {
			get { return m_iMaxSpeed; }
			set { m_iMaxSpeed = value; }
		}
		public bool DefinedTiltInverse	{
			get { return m_bTiltInverse; }
			set { m_bTiltInverse = value; }
		}

		private int m_iDefinedCamera_left;
		private int m_iDefinedCamera_right;

		public int DefinedCamera_left {
			get { return m_iDefinedCamera_left; }
			set { m_iDefinedCamera_left = value; }
		}
		public int DefinedCamera_right	{
			get { return m_iDefinedCamera_right; }
			set { m_iDefinedCamera_right = value; }
		}

		private string m_sLicenseKey;
		private string m_sMacAdress;

		public string LicenseKey {
			get { return m_sLicenseKey; }
			set { m_sLicenseKey = value; }
		}
		public string MacAddress {
			get { return m_sMacAdress; }
			set { m_sMacAdress = value; }
		}

		private VideoOS.Platform.Item m_pActiveWindow = null;
		private VideoOS.Platform.Item m_ActiveLayout = null;
		private VideoOS.Platform.Item m_ActiveField = null;
		private int m_ActiveFieldIndex;

		/// <summary>
		/// Returns the mapped number for a keypad button and -1 for any other button. It always
		/// points m_mNumBlock at the telephone table first, so that table decides the result.
		/// </summary>
		public int getNumFromNumBlock (int iButton) 
		{
			m_mNumBlock = m_mNumBlockTel; // PC und Telefon erlaubt
			if (m_mNumBlock.ContainsKey(iButton)) {
				return m_mNumBlock[iButton];
			} else {
				return -1;
			}
		}

		public DALTEDORDefinition DALTEDOR
		{
			get { return m_pDALTEDOR; }
			set { m_pDALTEDOR = value; }
		}

		public LsTcpServer LS
		{
			get { return m_pLS; }
			set { m_pLS = value; } 
		}
		public void setDALTEDOR(DALTEDORDefinition value)
		{
			m_pDALTEDOR = value;
		}
		public VideoOS.Platform.Item ActiveWindow
		{
			get { return m_pActiveWindow; }
			set { m_pActiveWindow = value; }
		}
		public VideoOS.Platform.Item ActiveLayout
		{
			get { return m_ActiveLayout; }
			set { m_ActiveLayout = value; }
		}
		public VideoOS.Platform.Item ActiveField
		{
			get { return m_ActiveField; }
			set { m_ActiveField = value; }
		}
		public int ActiveFieldIndex
		{
			get { return m_ActiveFieldIndex; }
			set { m_ActiveFieldIndex = value; }
		}

		/// <summary>
		/// True exactly when the button is in the table, because every mapped value is 0 or more.
		/// </summary>
		public bool isNumBlock (int iButton) 
		{
			if (getNumFromNumBlock (iButton) > -1)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Turns a button into text: the numbers matching enumButtonNum.numStern and numRaute
		/// become "S" and "C", and any other number is written with ToString.
		/// </summary>
		public string getStringFromNumBlockButton(int iButton) 
		{
			string s = "";
			int num = getNumFromNumBlock(iButton);
			if (num == (int)enumButtonNum.numStern)
				s = "S";
			else if (num == (int)enumButtonNum.numRaute)
				s = "C";
			else
				s = num.ToString();

			return s;
		}
		/// <summary>
		/// Private, so Instance is the only way to get the object; building the layouts here makes
		/// them ready for every caller.
		/// </summary>
		private global()
		{
			buildLayouts();
		}
		/// <summary>
		/// Adds square grids "0x0" to "10x10" to m_dLayouts. Cells are 100 by 100 and filled row by
		/// row, so index i * s + j sits at (j * 100, i * 100); in "3x3", index 5 is at (200, 100).
		/// Each array has s * s + 1 entries, so its last entry stays an empty rectangle.
		/// </summary>
		private void buildLayouts()
		{
			try
			{
				int w_smax = 10;
				for (int s = 0; s < w_smax + 1; s++)
				{
					System.Drawing.Rectangle[] r = new System.Drawing.Rectangle[s * s + 1];
					int index = 0;
					for (int i = 0; i < s; i++)
					{
						for (int j = 0; j < s; j++)
						{
							r[index] = new System.Drawing.Rectangle(j * 100, i * 100, 100, 100);
							index++;
						}
					}
					m_dLayouts.Add(s + "x" + s, r);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Creates the instance on the first read; later reads return the same object.
		/// </summary>
		public static global Instance
		{
			get
			{
				if (instance == null)
					instance = new global();

				return instance;
			}
		}

		/// <summary>
		/// The finalizer stops both log threads in case shutdown was not called.
		/// </summary>
		~global()
		{
			shutdown();
		}
		private static global instance;

		private LogFile m_pLogFile;
		private LogFile m_pErrorLog;
		private int m_iParsingErrorCounter;

		public bool m_bListeneriszu = false;

		public int iDark;
		public bool bDark;
		public bool bLsEnabled;
		public bool bStartMatrix;
		public bool bFocus_Kachel;
		public int iFocus_Kamera_left;
		public int iFocus_Kamera_right;

		public DALTEDORDefinition m_pDALTEDOR;
		public LsTcpServer m_pLS;
		public VideoOS.Platform.Item m_pCurrentCamera;

		/// <summary>
		/// Takes the folder of the executing assembly as the plugin path; the logs folder created
		/// here is the one LogFile writes into.
		/// </summary>
		public void init()
		{
			m_sPluginPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string logPath = m_sPluginPath + "\\logs";
			if (!Directory.Exists(logPath))
			{
				Directory.CreateDirectory(logPath);
			}
		}

		/// <summary>
		/// Both logs share the size limit in MB and the archive count. The names already end in
		/// ".log", so LogFile keeps them as given.
		/// </summary>
		public void globalLog(int size, int count)
		{
			m_pErrorLog = new LogFile("sdcerrors.log", size, count);
			m_pLogFile = new LogFile("sdcglobal.log", size, count);
		}
		public void shutdown()
		{
			if (m_pLogFile != null)
			{
				m_pLogFile.shutdown();
			}
			if (m_pErrorLog != null)
			{
				m_pErrorLog.shutdown();
			}
		}
		public string appVersion()
		{
			return version;
		}
		/// <summary>
		/// Messages are dropped silently until globalLog has created this log.
		/// </summary>
		public void addToLog(string sMessage)
		{
			if (m_pLogFile != null)
			{
				m_pLogFile.addToLog(sMessage);
			}
		}
		public void addToErrorLog(string sMessage)
		{
			if (m_pErrorLog != null)
			{
				m_pErrorLog.addToLog(sMessage);
			}
		}
		/// <summary>
		/// Picks the smallest square grid key in m_dLayouts with at least iMons cells, up to
		/// "10x10". For example, 10 monitors give "4x4" (16 cells), 9 give "3x3", and 1 or fewer
		/// give "1x1".
		/// </summary>
		public string getSymLayout( int iMons)
		{
			string sLayout = "1x1";
			if (iMons > 81)
				sLayout = "10x10";
			else if (iMons > 64)
				sLayout = "9x9";
			else if (iMons > 49)
				sLayout = "8x8";
			else if (iMons > 36)
				sLayout = "7x7";
			else if (iMons > 25)
				sLayout = "6x6";
			else if (iMons > 16)
				sLayout = "5x5";
			else if (iMons > 9)
				sLayout = "4x4";
			else if (iMons > 4)
				sLayout = "3x3";
			else if (iMons > 1)
				sLayout = "2x2";
			return sLayout;
		}
	}
}
