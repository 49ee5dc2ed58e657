/*
 * Bridges a networked SUT control panel (a 16-character LCD, buttons and a joystick) to the
 * VideoOS client. Button and joystick input from the panel is turned into camera, view, window,
 * PTZ, event and alarm commands, and short status texts are sent back to the panel display. The
 * constructor reads sut.ini and writes its values back, creates the display server, translator and
 * license server, starts three thread-pool timers and opens an alarm client. License and demo
 * state (LicOk, m_iDemoSeconds) gate every action method, which returns early once there is no
 * license and the demo time has run out. Temporary texts go through sendTemp2sut, which blocks
 * normal display updates until a one-shot timer restores the last text.
 */
using System;
using VideoOS.Platform;
using VideoOS.Platform.Proxy.AlarmClient;
using VideoOS.Platform.Proxy.Alarm;
using System.Collections.Generic;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Data;
using System.Linq;
using System.Windows;
using System.Text;
using System.Diagnostics;
using DALTEDOR.Global;

namespace DALTEDOR
{
    /// <summary>
    /// Holds all panel state shared between the network callbacks, the thread-pool timers and the
    /// delegates run on the UI thread; many fields are public so the server and translator objects
    /// can reach them.
    /// </summary>
    public class SutController
    {
        #region config / init


        // INIT variablen
        private DALTEDORDefinition dalteDorDefinition;
        /// <summary>
        /// Receives panel input and sends the display packets built in send2sut; the RX watchdog
        /// closes and restarts its listener.
        /// </summary>
        public SutServer m_pSutServer;        // SUT-Server
        public SutTranslator m_pSutTranslator;	// Prozessor des SUT-Telegrammes
        public SutLicServer m_pLicServer;	// Licence-Server
        /// <summary>
        /// Default 9000, replaced by the ini LicensePort; used both to create the license server
        /// and as the destination port of every license query.
        /// </summary>
        public int m_iSutLicPort = 9000;        // Licence-Port des SUT
        /// <summary>
        /// Destination port for display packets in send2sut; it stays 7000 here and is separate
        /// from the ini ListeningPort that is handed to the server.
        /// </summary>
        public int m_iSutListenPort =7000;     // Listen on Port

        /// <summary>
        /// Camera that last received a PTZ start, so a camera change can stop the old camera before
        /// the new one moves; the stop handler resets it to null.
        /// </summary>
        private VideoOS.Platform.Item m_pLastCamera;
        private IniFile m_pIniSut;
        /// <summary>
        /// Set once by shutdown; timer callbacks and action methods check it first and return, so
        /// nothing is sent while teardown runs.
        /// </summary>
        private bool m_bShutdown;
        /// <summary>
        /// Set when a PTZ start has put the control text on the display, so the next stop call
        /// knows to restore the normal display.
        /// </summary>
        private bool m_bPtz;

        /// <summary>
        /// Reads every setting before any server or timer exists, and writes each value back so a
        /// missing sut.ini is created with working defaults; the timers start last, after the
        /// servers they use have been created.
        /// </summary>
        public SutController(DALTEDORDefinition dalteDorDefinition)
        {
            this.dalteDorDefinition = dalteDorDefinition;

            // init ini
            m_pIniSut = new IniFile("sut.ini");

            // The license key is taken from the ini only when the key exists; otherwise the global
            // key keeps its current value and nothing is written back.
            if (m_pIniSut.KeyExists("Licensekey", "SUT"))
                global.Instance.LicenseKey = m_pIniSut.Read("Licensekey", "SUT");

            // maximale Kamerageschwindigkeit (Wert aus Config)
            int iDefaultMaxSpeed = global.Instance.DefinedMaxSpeed;

            // The ini value is clamped only from above. With a configured maximum of 100, an ini
            // value of 150 becomes 100, while 0 or a negative value is kept unchanged because the
            // cap applies only above zero; a non-numeric value throws and stops construction.
            int iMaxSpeed = iDefaultMaxSpeed;
            if (m_pIniSut.KeyExists("MaxSpeed", "SUT"))
                iMaxSpeed = Convert.ToInt32(m_pIniSut.Read("MaxSpeed", "SUT"));
            if (iMaxSpeed > 0)
                if (iMaxSpeed > iDefaultMaxSpeed)
                    iMaxSpeed = iDefaultMaxSpeed;
            global.Instance.MaxSpeed = iMaxSpeed;
            // Writing the value back records the clamped number, so the next start reads the
            // corrected value.
            m_pIniSut.Write("MaxSpeed", Convert.ToString(iMaxSpeed), "SUT");

            // TiltInverse (Wert aus Config)
            bool bDefaultTiltInverse = global.Instance.DefinedTiltInverse;
            // Defaults to false and is written only when the key is missing; a text that
            // Convert.ToBoolean cannot read throws here.
            bool bTiltInverse = false;
            if (m_pIniSut.KeyExists("TiltInverse", "SUT"))
                bTiltInverse = Convert.ToBoolean(m_pIniSut.Read("TiltInverse", "SUT"));
            else
                m_pIniSut.Write("TiltInverse", bTiltInverse.ToString(), "SUT");
            global.Instance.m_bTiltInverse = bTiltInverse;


            //Camera_Left
            int iDefaultCam_left = global.Instance.DefinedCamera_left;
            // The ini value replaces the global default and is stored back into the global state,
            // then written so the key exists on the next start.
            int iCam_left = iDefaultCam_left;
            if (m_pIniSut.KeyExists("Camera_Button_left", "SUT"))
                iCam_left = Convert.ToInt32(m_pIniSut.Read("Camera_Button_left", "SUT"));
            global.Instance.DefinedCamera_left = iCam_left;
            m_pIniSut.Write("Camera_Button_left", Convert.ToString(iCam_left), "SUT");

            //Camera_Right
            int iDefaultCam_right = global.Instance.DefinedCamera_right;
            // Same pattern as the left camera button: the ini value wins, the global value is
            // updated and the key is written back.
            int iCam_right = iDefaultCam_right;
            if (m_pIniSut.KeyExists("Camera_Button_right", "SUT"))
                iCam_right = Convert.ToInt32(m_pIniSut.Read("Camera_Button_right", "SUT"));
            global.Instance.DefinedCamera_right = iCam_right;
            m_pIniSut.Write("Camera_Button_right", Convert.ToString(iCam_right), "SUT");

            // Starts at 0 so that a missing key falls into the check below and becomes 7000.
            int iListeningPort = 0;
            if (m_pIniSut != null)
            {
                if (m_pIniSut.KeyExists("ListeningPort", "SUT"))
                    iListeningPort = Int32.Parse(m_pIniSut.Read("ListeningPort", "SUT"));

                // Zero or negative ports from the ini are also replaced by 7000 before the server
                // is created with them.
                if (iListeningPort < 1)
                    iListeningPort = 7000;

                // falls .ini noch nicht da
                m_pIniSut.Write("ListeningPort", Convert.ToString(iListeningPort), "SUT");
            }

            // The server gets this controller and the port read above; it must exist before the
            // timers start, because the RX watchdog calls it.
            m_pSutServer = new SutServer(this, iListeningPort);

            // The translator is created with this controller.
            m_pSutTranslator = new SutTranslator(this);

            if (m_pIniSut != null)
            {
                // Parsed as Int16, so a port above 32767 throws here; zero or negative values fall
                // back to 9000 below.
                if (m_pIniSut.KeyExists("LicensePort", "SUT"))
                    m_iSutLicPort = Int16.Parse(m_pIniSut.Read("LicensePort", "SUT"));

                if (m_iSutLicPort < 1)
                    m_iSutLicPort = 9000;

                // falls .ini noch nicht da
                m_pIniSut.Write("LicensePort", Convert.ToString(m_iSutLicPort), "SUT");

                // Only the first four characters are parsed: "12345" becomes "1234" and is then
                // capped to 3600, and an unreadable value such as "abc" also gives 3600. Without
                // the key the field keeps its default of 30, and that value is written back.
                if (m_pIniSut.KeyExists("DemoSecs", "SUT"))
                {
                    string sDemo = m_pIniSut.Read("DemoSecs", "SUT");
                    if (sDemo.Length > 4)
                        sDemo = sDemo.Substring(0, 4);

                    try
                    { 
                        m_iSutDemoSecs = Int16.Parse(sDemo);
                        if (m_iSutDemoSecs > 3600)
                            m_iSutDemoSecs = 3600;
                    }
                    catch
                    {
                        m_iSutDemoSecs = 3600;
                    }
                }
                // falls .ini noch nicht da
                m_pIniSut.Write("DemoSecs", Convert.ToString(m_iSutDemoSecs), "SUT");
            }

            // The license server listens on the same port that the queries are sent to.
            m_pLicServer = new SutLicServer(this, m_iSutLicPort);

            // timer für die lizenzabfrage
            m_fLicTimerFunction = new System.Threading.TimerCallback(this.onLicUpdateTimer);
            // First license check after 10 seconds, then every 10 seconds; the callback does not
            // read the AutoResetEvent passed as state.
            m_pLicTimer = new System.Threading.Timer(m_fLicTimerFunction, new System.Threading.AutoResetEvent(false), 10000, 10000);

            // The demo countdown starts from the configured number of seconds.
            m_iDemoSeconds = m_iSutDemoSecs;   // Sekunden im Demo Betrieb
            // timer für den demobetrieb
            m_fDemoTimerFunction = new System.Threading.TimerCallback(this.onDemoUpdateTimer);
            // Ticks once per second to count the demo time down.
            m_pDemoTimer = new System.Threading.Timer(m_fDemoTimerFunction, new System.Threading.AutoResetEvent(false), 1000, 1000);

            // timer für die rx überwachung
            m_fSUT_RX_TimerFunction = new System.Threading.TimerCallback(this.onSUT_RX_Timer);
            // Ticks once per second; the tick is also the unit of m_iSUT_RX_Timeout.
            m_pSUT_RX_Timer = new System.Threading.Timer(m_fSUT_RX_TimerFunction, new System.Threading.AutoResetEvent(false), 1000, 1000);

            //start the alarmClient
            this.b_alclient_ok = this.OpenAlarmCommandClient();
        }

        //Der Destruktor wird automatisch aufgerufen, wenn dieses Objekt
        //unreferenziert ist und vom Garbadge Collector abgeräumt wird
        ~SutController()
        {
            // The finalizer runs the same teardown, including the farewell text and the two-second
            // wait.
            shutdown();
        }

        //Setzt alle Objekte on null
        public void shutdown()
        {
            // Clears the selected camera before anything else, so code still running on other
            // threads finds no camera to act on.
            global.Instance.m_sCurrentCamera = "";
            global.Instance.m_pCurrentCamera = null;
            // Set before the timers are disposed, so callbacks that are already queued return at
            // their first check.
            m_bShutdown = true;

            // Each timer is disposed and set to null, so the null checks elsewhere see it as
            // stopped.
            if (m_pDemoTimer != null)
            {
                m_pDemoTimer.Dispose();
                m_pDemoTimer = null;
            }

            if (m_pLicTimer != null)
            {
                m_pLicTimer.Dispose();
                m_pLicTimer = null;
            }

            if (m_pSUT_RX_Timer != null)
            {
                m_pSUT_RX_Timer.Dispose();
                m_pSUT_RX_Timer = null;
            }

            if(m_pDisplayTimer != null)
            {
                m_pDisplayTimer.Dispose();
                m_pDisplayTimer = null;
            }

            if (m_pPosTimer != null)
            {
                m_pPosTimer.Dispose();
                m_pPosTimer = null;
            }


            // LCD-Display leeren
            m_sLastDisplay = "";
            // Clears the wait flag so the farewell is not dropped by a temporary text that is
            // still showing; m_sLastDisplay is emptied first.
            bWaitForDisplay = false;
            // The farewell is shown for two seconds, then the empty string blanks the display with
            // 16 spaces; the two texts differ, so duplicate suppression does not drop the second
            // one.
            send2sut("AUF WIEDERSEHEN!");
            System.Threading.Thread.Sleep(2000);
            send2sut("");

            // The servers are shut down only after the last send, because send2sut sends through
            // m_pSutServer.
            if (m_pSutServer != null)
                m_pSutServer.shutdown();

            if (m_pLicServer != null)
                m_pLicServer.shutdown();
            // Stops the finalizer from running shutdown a second time after an explicit call.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Timer

        // timer für letzte Lizenzbestätigung
        private System.Threading.Timer m_pLicTimer;
        /// <summary>
        /// The callback delegate is kept in a field for the whole life of the timer.
        /// </summary>
        System.Threading.TimerCallback m_fLicTimerFunction;

        // timer für demo         
        private System.Threading.Timer m_pDemoTimer;
        System.Threading.TimerCallback m_fDemoTimerFunction;
        /// <summary>
        /// Remaining demo seconds. The demo timer counts it down, the LicOk setter resets it to
        /// 3600 when a license is lost, and every action method checks it together with LicOk.
        /// </summary>
        private int m_iDemoSeconds;

        /// <summary>
        /// Timer-Funktion Demosekunden herunterzählen
        /// </summary>
        /// <param name="stateInfo"></param>
        public void onDemoUpdateTimer(Object stateInfo)
        {
            // Decrements first, then checks: a start value of 30 reaches 0 on the 30th tick, which
            // disposes the timer and shows the end text.
            if (m_iDemoSeconds > 0)
                m_iDemoSeconds--;

            if (m_iDemoSeconds <= 0)
            {
                // Disposing the timer inside its own callback ends further ticks; the field is set
                // to null so other code sees the demo timer as stopped.
                m_pDemoTimer.Dispose();
                m_pDemoTimer = null;
                send2sut("! DEMO BEENDET !");
                return;
            }
            else
            {
                // While unlicensed, every tenth second shows the countdown. The padding
                // right-aligns the number in 16 characters: 30 gives "DEMO MODE    30s" and 3600
                // gives "DEMO MODE  3600s".
                if ((LicOk == false) && (m_iDemoSeconds % 10 == 0))
                {
                    // Anzeige der Demosekunden im SUT
                    String sDemoSeconds = "DEMO MODE  ";
                    if (m_iDemoSeconds < 10)
                        sDemoSeconds += "   ";
                    else if (m_iDemoSeconds < 100)
                        sDemoSeconds += "  ";
                    else if (m_iDemoSeconds < 1000)
                        sDemoSeconds += " ";

                    // Shown for 1.5 seconds, then the display timer restores the previous text.
                    sendTemp2sut(sDemoSeconds + Convert.ToString(m_iDemoSeconds) + "s", 1500);
                }
            }
        }

        // timer für die rx überwachung         
        private System.Threading.Timer m_pSUT_RX_Timer;
        System.Threading.TimerCallback m_fSUT_RX_TimerFunction;
        /// <summary>
        /// Number of one-second watchdog ticks without reception before the listener is restarted.
        /// </summary>
        public int m_iSUT_RX_Timeout = 10;  // Timeout in sekunden
        /// <summary>
        /// Watchdog counter, where 0 means inactive. It advances only after other code has set it
        /// above zero, which is why it is public.
        /// </summary>
        public int m_iSUT_RX_Timer;
        /// <summary>
        /// Guard held during the restart, because the timer keeps firing every second on other
        /// threads while this callback sleeps.
        /// </summary>
        public bool m_bSUT_RX_Timeout_aktiv = false;
        /// <summary>
        /// Timer-Funktion RX Warten bis SUT sendet
        /// </summary>
        /// <param name="stateInfo"></param>
        public void onSUT_RX_Timer(Object stateInfo)
        {
            if (m_bShutdown)
                return;

            if (m_bSUT_RX_Timeout_aktiv)
                return;

            // With the default timeout of 10 the counter passes it at 11. It then marks the
            // listener as closed and goes back to 1, so without a reset from elsewhere a restart
            // follows about every ten seconds.
            if (m_iSUT_RX_Timer > 0)
            {
                m_iSUT_RX_Timer++;
                if (m_iSUT_RX_Timer > m_iSUT_RX_Timeout)
                {
                    // The global flag can also be set by other code; the block below handles both
                    // cases.
                    global.Instance.m_bListeneriszu = true;
                    global.Instance.addToErrorLog("SUT UDP RX Timeout !");
                    m_iSUT_RX_Timer = 1;
                }

            }
            if (global.Instance.m_bListeneriszu)
            {
                // The guard is set before the close and the two-second pause, so overlapping ticks
                // return at the check above instead of restarting the listener again.
                m_bSUT_RX_Timeout_aktiv = true;
                m_pSutServer.closeListener();
                // A pause between closing and starting the listener again.
                System.Threading.Thread.Sleep(2000);
                m_pSutServer.startNetworkListener();
                global.Instance.addToErrorLog("Start SUT RX Listener !");
                // The global flag is cleared only after the restart, so a failure during the
                // restart leaves it set.
                global.Instance.m_bListeneriszu = false;
                m_bSUT_RX_Timeout_aktiv = false;
            }
        }
        #endregion

        #region LISENCE & DEMO

        // Anzahl Demosekunden
        private int m_iSutDemoSecs = 30;
        // v0.1.28 Demo-Mode
        private bool m_bDemoActive = true;
        private bool m_bLicOk;
        /// <summary>
        /// Licensed state, read by every action method together with m_iDemoSeconds.
        /// </summary>
        public bool LicOk
        {
            get
            {
                return m_bLicOk;
            }
            set
            {
                // Acts only on a change from true to false. It then refills the demo counter to
                // 3600 and stops the demo timer if it is still running.
                if (m_bLicOk != value && m_bLicOk == true)
                {
                    m_iDemoSeconds = 3600;
                    if (m_pDemoTimer != null)
                    {
                        m_pDemoTimer.Dispose();
                        m_pDemoTimer = null;
                    }
                }
                m_bLicOk = value;
            }
        }
        /// <summary>
        /// Starts an hour in the past, so the license counts as expired until a first confirmation
        /// arrives.
        /// </summary>
        public DateTime m_dtLastLicOk = DateTime.Now.AddMinutes(-60);
        public DateTime LastLicOk
        {
            get
            {
                return m_dtLastLicOk;
            }
            set
            {
                m_dtLastLicOk = value;
            }
        }

        /// <summary>
        /// Fragt die Lizenz beim SUT an
        /// </summary>
        /// <param name="SutIp">Ip-String</param>
        public void check4License(string SutIp)
        {
            // An empty IP sends nothing; otherwise the license query "(CF:?)" goes to the panel on
            // the license port.
            if (SutIp != "")
            {
                if (m_pLicServer != null)
                    m_pLicServer.send("(CF:?)", SutIp, m_iSutLicPort);
            }
        }

        /// <summary>
        /// Erzeugt den Licence-Key aus der Macadresse
        /// </summary>
        /// <param name="sMac"></param>
        public void checkMac(string sMac)
        {
            // Stores the MAC, then builds the expected key. It hashes the MAC text (as bytes in
            // the system default encoding) with MD5, writes the hash as hex without dashes, and
            // keeps the characters at positions 1 to 16 in groups of four. For example, a hex
            // string starting "0123456789ABCDEF0" gives "1234-5678-9ABC-DEF0".
            global.Instance.MacAddress = sMac;
            string identHash = string.Empty;
            // Create a new instance of the MD5CryptoServiceProvider object.
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();

            // Convert sMac to a byte array.
            byte[] arrbytHashValue = System.Text.Encoding.Default.GetBytes(sMac);
            identHash = BitConverter.ToString(md5Hasher.ComputeHash(arrbytHashValue));
            identHash = identHash.Replace("-", "");

            string licKey = "";
            // Include formatting characters.
            for (int i = 1; i < 17; i++)
            {
                licKey += identHash[i];
                // A dash follows every fourth character, so the loop ends with a trailing dash,
                // which the Substring below removes.
                if (i % 4 == 0)
                    licKey += "-";
            }
            licKey = licKey.Substring(0, licKey.Length - 1);

            // A match stamps the license as confirmed now; a mismatch moves the stamp an hour
            // back. In both cases the license check runs immediately instead of waiting for the
            // next timer tick.
            if (global.Instance.LicenseKey == licKey)
            {
                m_dtLastLicOk = DateTime.Now;
                onLicUpdateTimer();
            }
            else
            {
                m_dtLastLicOk = DateTime.Now.AddMinutes(-60);
                onLicUpdateTimer();
            }
        }

        /// <summary>
        /// Timer-Funktion Lizenz checken
        /// </summary>
        public void onLicUpdateTimer(Object stateInfo)
        {
            // Evaluates the current license state, then sends the next query; the answer is
            // processed later, when it arrives.
            onLicUpdateTimer();
            if (SutIp != "")
            {
                m_pLicServer.send("(CF:?)", SutIp, m_iSutLicPort);
            }
        }

        /// <summary>
        /// Setting a different, non-empty IP starts a license query at once; setting the same value
        /// again does nothing.
        /// </summary>
        public string SutIp
        {
            get
            {
                return m_sSutIp;
            }
            set
            {
                if (value != m_sSutIp)
                {
                    m_sSutIp = value;
                    if (m_sSutIp != "")
                        check4License(m_sSutIp);
                }
            }
        }

        /// <summary>
        /// Prüfen des Lizenz-Timeouts
        /// Demo aktiv -> 30s Unlizensiert anzeigen
        //   sonst Return demo beedet
        /// Lizenz aktiv -> Unlizensiert aus
        /// in allen anderen Fällen: kurz ! FREIGESCHALTET ! anzeigen !
        /// </summary>
        public void onLicUpdateTimer()
        {
            // A confirmation older than 60 seconds counts as lost; with a query every 10 seconds,
            // that is about six missed answers in a row.
            if (m_dtLastLicOk < DateTime.Now.AddSeconds(-60))
            {
                // Going through the property, not the field, so a change from licensed to
                // unlicensed also refills the demo counter.
                LicOk = false;

                if (m_iDemoSeconds <= 0)
                {
                    // The end text is stored in m_sLastDisplay too, so it comes back after any
                    // temporary message.
                    m_sLastDisplay = "! DEMO BEENDET !";
                    send2sut(m_sLastDisplay);
                    return;
                }
                else if (m_pLicTimer == null) // Demo für SW-Update 1.0.3.2
                {
                    // Reached only when the license timer is gone, which in this code happens
                    // after shutdown has disposed it.
                    send2sut("! UNLIZENSIERT !");
                    return;
                }
            }
            else
            {
                // With a valid license and a selected camera, the last display text is sent again
                // only when the camera name has changed since the previous check.
                if (global.Instance.m_pCurrentCamera != null)
                {
                    if (m_sLastCamera != global.Instance.m_pCurrentCamera.Name.ToString())
                    {
                        m_sLastCamera = global.Instance.m_pCurrentCamera.Name.ToString();
                        send2sut(m_sLastDisplay);
                    }
                }
                else
                {
                    // With no camera selected, a change from unlicensed to licensed briefly shows
                    // the unlock text.
                    if (LicOk == false)
                    {
                        sendTemp2sut("!FREIGESCHALTET!", 1500);
                    }
                }
                // LicOk is set only after the message choice above, which depends on the old
                // value; the demo timer is stopped so countdown texts end.
                LicOk = true;
                if (m_pDemoTimer != null)
                {
                    m_pDemoTimer.Dispose();
                    m_pDemoTimer = null;
                }
            }
        }
        #endregion

        #region Display

        // timer für die Rückschaltung des LCD-Display
        private string m_sDisplayTimer = "";
        /// <summary>
        /// One-shot timer that restores the display after a temporary text; each new temporary text
        /// replaces it.
        /// </summary>
        private System.Threading.Timer m_pDisplayTimer;
        System.Threading.TimerCallback m_fDisplayTimerFunction;
        /// <summary>
        /// True while a temporary text is showing; during that time send2sut drops calls that do
        /// not pass send_fast.
        /// </summary>
        bool bWaitForDisplay;

        //timer für timeout der Postionseingabe
        private string m_sPosTimer = "";
        /// <summary>
        /// One-shot 500 ms timer that separates a single press of the position button from a double
        /// press.
        /// </summary>
        private System.Threading.Timer m_pPosTimer;
        System.Threading.TimerCallback m_fPosTimerFunction;
        /// <summary>
        /// True between a first press of the position button and the expiry of the 500 ms timer.
        /// </summary>
        bool bWaitForPos;
        /// <summary>
        /// Set by the position timer, so the next prPtzPos call skips the waiting step and moves on
        /// to the home position.
        /// </summary>
        bool bForceHomePos = false;

        //Alarms | https://doc.developer.milestonesys.com/html/index.html?base=integrationtopics/alarmintegration/alarmintegration_start.html&tree=tree_main_samples_briefcasesdk_alarmfilter_subprogram.html
        public bool m_bNumBlock;
        /// <summary>
        /// Number being typed on the keypad, where 0 means none. It is used as a camera number, a
        /// preset number, an alarm count or a special code.
        /// </summary>
        public int m_iEingabe;
        /// <summary>
        /// True once the input prompt is on the display, so following digits are not prompted
        /// again.
        /// </summary>
        public bool m_bEingabe_mode;
        /// <summary>
        /// Set after a home or preset move has been issued; prPtzPos only moves when it is false.
        /// </summary>
        public bool m_bEingabe_pos;
        // hashtable mapping alarmids to the alarm objects
        private Dictionary<string, VideoOS.Platform.Data.Alarm> m_hId2Alarm = new Dictionary<string, VideoOS.Platform.Data.Alarm>();
        /// <summary>
        /// Creates the alarm client in OpenAlarmCommandClient.
        /// </summary>
        private VideoOS.Platform.Proxy.AlarmClient.AlarmClientManager _alarmClientManager = new VideoOS.Platform.Proxy.AlarmClient.AlarmClientManager();
        /// <summary>
        /// Shared by ConfigureFilter, which fills it, and GetAlarmData, which queries with it.
        /// </summary>
        private VideoOS.Platform.Proxy.Alarm.AlarmFilter _filter = new VideoOS.Platform.Proxy.Alarm.AlarmFilter();
        private VideoOS.Platform.Proxy.Alarm.OrderBy _orderBy = new VideoOS.Platform.Proxy.Alarm.OrderBy();
        /// <summary>
        /// Alarm client for the configured server; it stays null when opening fails.
        /// </summary>
        private VideoOS.Platform.Proxy.AlarmClient.IAlarmClient _alarmCommandClient;
        private DateTime _lastUsedTimestamp = System.DateTime.Now.ToUniversalTime();
        bool b_alclient_ok = false;
        bool _exit = false;
        /// <summary>
        /// Delegates that we must use since we are dealing with another thread
        /// </summary>
        private delegate void OnAlarmsReceived();
        private delegate void OnStatsReceived();
        private OnAlarmsReceived _onAlarmsReceived;
        private OnStatsReceived _onStatsReceived;
        private System.Random _rand = new System.Random();
        //Our cached list of lines.
        private AlarmLine[] _alarms;
        /// <summary>
        /// Alarms from the last GetAlarmData call that are not in the closed state, in the order of
        /// the filter (newest first). The alarm buttons index into this list.
        /// </summary>
        private List<AlarmLine> new_alarms = new List<AlarmLine>();

        /// <summary>
        /// Runs once from the constructor; its result goes to b_alclient_ok.
        /// </summary>
        private bool OpenAlarmCommandClient()
        {
            try
            {
                //Open up a client to the Event Server
                _alarmCommandClient = _alarmClientManager.GetAlarmClient(VideoOS.Platform.Configuration.Instance.ServerFQID.ServerId);         
            }
            catch (Exception ex)
            {
                // A failure is reported in a message box and gives false instead of throwing.
                MessageBox.Show(ex.Message, "Exception in open alarmclient");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the condition and order arrays on every call, so calling it before each query
        /// does not stack conditions.
        /// </summary>
        private void ConfigureFilter()
        {
            //Add a condition.
            List<VideoOS.Platform.Proxy.Alarm.Condition> conditions = new List<VideoOS.Platform.Proxy.Alarm.Condition>();
            VideoOS.Platform.Proxy.Alarm.Condition condition = new VideoOS.Platform.Proxy.Alarm.Condition();
            // One condition on the state id, compared against an empty value.
            condition.Operator = VideoOS.Platform.Proxy.Alarm.Operator.NotEqual;
            condition.Target = VideoOS.Platform.Proxy.Alarm.Target.StateId;
            condition.Value = "";
            conditions.Add(condition);
            _filter.Conditions = conditions.ToArray();

            //Add ordering for our alarm.
            _orderBy.Order = VideoOS.Platform.Proxy.Alarm.Order.Descending;
            // Sorts by timestamp, newest first, so index 0 of new_alarms is the newest alarm and
            // the last index the oldest.
            _orderBy.Target = VideoOS.Platform.Proxy.Alarm.Target.Timestamp; ;
            _filter.Orders = new VideoOS.Platform.Proxy.Alarm.OrderBy[] { _orderBy };
        }

        // Get all alarms from the Event Server
        // and return the number of alarms that are not closed.
        private int GetAlarmData()
        {
            // Returns the count of alarms not in the closed state, or -1 on failure; callers close
            // alarms only when the result is above zero.
            int new_alarm = 0;
            try
            {
                // Reads up to 99999 alarm lines from position 0, then filters them on the client.
                _alarms = _alarmCommandClient.GetAlarmLines(0, 99999, _filter);  
                new_alarms.Clear();
                foreach (AlarmLine line in _alarms)
                {
                    if (line.State != 11) // 11 has been closed
                    {
                        new_alarms.Add(line);
                    }
                }
                new_alarm = new_alarms.Count();
            }
            catch (Exception ex)
            {
                // Any error, including a client that never opened, is shown in a message box and
                // reported as -1.
                MessageBox.Show(ex.Message, "Exception");
                new_alarm = -1;
            }
            return new_alarm;
        }

        /// <summary>
        /// Text restored after temporary messages; it starts as the welcome text.
        /// </summary>
        private string m_sLastDisplay = "!! WILLKOMMEN !!";
        /// <summary>
        /// Last text actually sent, used by send2sut to skip repeats.
        /// </summary>
        private string m_sLastSendDisplay = "";
        /// <summary>
        /// Camera name last seen by the license check, used to decide when to resend the display.
        /// </summary>
        private string m_sLastCamera = "";
        /// <summary>
        /// The default loopback address makes send2sut send nothing until the real panel IP is set.
        /// </summary>
        public string m_sSutIp = "127.0.0.1";
        /// <summary>
        /// Runs when a temporary text expires and restores the display; also called directly to end
        /// the PTZ control text.
        /// </summary>
        public void onDisplayTimer()
        {
            try
            {
                // Leaving a temporary text ends dark mode, so CurrentCamera updates the display
                // again.
                global.Instance.bDark = false;
                if (m_pDisplayTimer != null)
                {
                    m_pDisplayTimer.Dispose();
                    m_pDisplayTimer = null;
                }
                bWaitForDisplay = false;
                // In number-block mode the display goes back to the input prompt and the typed
                // number is reset; otherwise the last stored text is sent.
                if (m_bNumBlock)
                {
                    m_bEingabe_mode = true;
                    m_iEingabe = 0;
                    send2sut("Eingabe:    ", true, true);
                }
                else
                    send2sut(m_sLastDisplay, false, true);
            }
            catch (System.Threading.ThreadAbortException e)
            {
                // A thread abort is logged and reset, so the timer thread keeps running.
                Trace.WriteLine("SutController:onDisplayTimer " + e.ToString());
                System.Threading.Thread.ResetAbort();
            }
        }

        /// <summary>
        /// Runs 500 ms after a single press of the position button that was not followed by a
        /// second one.
        /// </summary>
        public void onPosTimer()
        {
            if (m_pPosTimer != null)
            {
                m_pPosTimer.Dispose();
                m_pPosTimer = null;
                bWaitForPos = false;
            }
            // The force flag makes the next prPtzPos call skip the waiting branch and go straight
            // to the home move.
            bForceHomePos = true;
            prPtzPos();
        }
        #endregion


        /// <summary>
        /// Protocol bytes for the panel. ADRESSE starts every display packet, and the others are
        /// placed in the header or spacer by send2sut.
        /// </summary>
        public static byte ADRESSE = 129;

        public static byte LED_CHG = 0;
        public static byte PIEP_ON = 30;
        public static byte LED_OFF = 31;
        /// <summary>
        /// Joystickmodus bei SUT: Analog
        /// </summary>
        public static byte JOY_ANALOG = 92;
        /// <summary>
        /// Joystickmodus bei SUT: Digital
        /// </summary>
        public static byte JOY_DIGITAL = 123;
        /// <summary>
        /// Textausrichtubng bei jedzigem Steur-Led-Chr Aufruf verschieben
        /// /// </summary>
        public static byte SCHIEB_3 = 124;

        public static byte SCHIEB_VOLL = 125;
        public static byte ADR_OFF = 126;
        public static byte DISP_CLEAR = 127;


        #region PTZ & Display

        #region high evel // Pröes
        /// <summary>
        /// Ermöglicht das Steuern der PTZ Kamera
        /// </summary>
        public void prPtzPos()
        {
            // Handles the position button as a small state machine: a first press waits 500 ms, a
            // second press within that time opens number input, and expiry or a typed number moves
            // the camera.
            if (m_bShutdown)
                return;

            if ((LicOk == false) && (m_iDemoSeconds <= 0))
                return;

            // Second press inside the 500 ms window: switches to number-block mode, stops the
            // timer and shows the input prompt without moving the camera.
            if (bWaitForPos)
            {
                m_bNumBlock = true;
                bWaitForPos = false;
                if (m_pPosTimer != null)
                {
                    m_pPosTimer.Dispose();
                    m_pPosTimer = null;
                }
                m_iEingabe = 0;
                send2sut("Eingabe:    ", true, false, true);
                return;
            }
            else if ((m_iEingabe == 0) && (bForceHomePos == false))
            {
                // timer
                bWaitForPos = true;
                // First press with no number typed: starts the 500 ms timer and returns;
                // onPosTimer calls back into this method when it expires.
                m_pPosTimer =
                  new System.Threading.Timer((e) =>
                  {
                      onPosTimer();
                  }, null,
                                                   500,  // normal
                                                   System.Threading.Timeout.Infinite);
                return;
            }

            // Reached after the timer has expired (home position) or when a number was typed
            // first. For example, typing 5 and then pressing the position button goes straight to
            // preset 5.
            bForceHomePos = false;
            bool bPositionFound = false;
            VideoOS.Platform.Item pCamera = global.Instance.m_pCurrentCamera;
            if (pCamera != null)
            {
                if (!m_bEingabe_pos)
                {
                    // The PTZ list maps camera object ids to a flag; only cameras listed with true
                    // are moved.
                    if (global.Instance.m_mPtzList.ContainsKey(pCamera.FQID.ObjectId.ToString()))
                    {

                        if (global.Instance.m_mPtzList[pCamera.FQID.ObjectId.ToString()])
                        {
                            // No number typed: the camera is sent to its home position.
                            if (m_iEingabe == 0)
                            {
                                sendTemp2sut(" HEIMATPOSITION", 1200, false, true);
                                bPositionFound = true;
                                m_bEingabe_pos = true;
                                EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.Control.PTZMoveCommand, "Home"), pCamera.FQID, null);
                            }
                            else
                            {
                                // Preset key is "<camera object id>_<number>"; for number 5 that
                                // is the camera id followed by "_5".
                                if (global.Instance.m_mPtzPosList.ContainsKey(pCamera.FQID.ObjectId.ToString()+"_"+ m_iEingabe.ToString()))
                                {
                                    // 1.00.1.17
                                    Item pPtzPos = global.Instance.m_mPtzPosList[pCamera.FQID.ObjectId.ToString() + "_" + m_iEingabe.ToString()];
                                    Message m = new Message(MessageId.Control.TriggerCommand);
                                    // The preset item is triggered, and its name is shown for one
                                    // second.
                                    EnvironmentManager.Instance.SendMessage(m, pPtzPos.FQID);
                                    bPositionFound = true;
                                    m_bEingabe_pos = true;
                                    sendTemp2sut(pPtzPos.Name.ToString(), 1000, false, true);
                                    m_iEingabe = 0;
                                }
                                else
                                {
                                    // An unknown preset number shows a message and counts as
                                    // handled, so the no-PTZ text is not shown as well.
                                    sendTemp2sut("Keine Pos.: " + m_iEingabe.ToString(), 1000, false, true);
                                    m_iEingabe = 0;
                                    bPositionFound = true;
                                }
                            }
                        }


                    }
                }
            }
            // No selected camera, a camera without PTZ, or m_bEingabe_pos already set all end here
            // with the no-PTZ text.
            if (bPositionFound == false)
            {
                sendTemp2sut("Keine PTZ Kamera", 500);
            }
            // Input mode and number are reset on every path that reaches this point.
            m_bEingabe_mode = false;
            m_iEingabe = 0;
        }

        /// <summary>
        /// Stoppte PTZ für alte Kamera wenn Kameras gewechselt wurden (Ausfgeführt vom Puffer Timer)
        /// steuert die PTZ Kamera
        /// </summary>
        public void prPtz()
        {
            // Stop handler: if a PTZ start showed the control text, the display is restored first.
            if (m_bPtz)
            {
                m_bPtz = false;
                // onDisplayTimer is reused as the restore step, which also brings back the input
                // prompt in number-block mode.
                onDisplayTimer();
            }
            if (m_bShutdown)
                return;

            if ((LicOk == false) && (m_iDemoSeconds <= 0))
                return;

            try
            {
                VideoOS.Platform.Item pCamera = global.Instance.m_pCurrentCamera;
                if (pCamera != null)
                {
                    if (global.Instance.m_mPtzList.ContainsKey(pCamera.FQID.ObjectId.ToString()))
                    {
                        if (global.Instance.m_mPtzList[pCamera.FQID.ObjectId.ToString()])
                        {
                            // Cleared so the next start does not treat the camera as changed and
                            // send a second stop.
                            m_pLastCamera = null;
                            try
                            {
                                // The stop command is sent from the UI thread; errors are logged
                                // and not passed on.
                                ClientControl.Instance.CallOnUiThread(delegate
                                {
                                    EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.Control.PTZMoveStopCommand), pCamera.FQID);
                                });
                            }
                            catch (System.Threading.ThreadAbortException e)
                            {
                                Trace.WriteLine("SutController::prPTZ() ThreadAbortException" + e.ToString());
                                System.Threading.Thread.ResetAbort();
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine("SutController::prPTZ() Exception" + e.ToString());
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("SutController::prPTZ() " + e);
            }
        }

        /// <summary>
        /// steuert die PTZ Kamera
        /// </summary>
        public void prPtz(PTZMoveStartCommandData2 data)
        {
            if (m_bShutdown)
                return;

            if ((LicOk == false) && (m_iDemoSeconds <= 0))
                return;

            bool bPtzFound = false;
            VideoOS.Platform.Item pCamera = global.Instance.m_pCurrentCamera;
            if (pCamera != null)
            {
                // The first start records the camera, so the change check below does not fire.
                if (m_pLastCamera == null)
                    m_pLastCamera = pCamera;

                // The camera changed since the last start: the old PTZ camera is stopped first,
                // and if that fails the method returns without starting the new one.
                if (m_pLastCamera != pCamera)
                {

                    // 1.0.0.1:04 PTZ-FIX (Wird der Button gedrückt bevor alle Daten SUT Daten behandelt wurden wird für die letze Kamera ein send() abgesetzt)
                   if (global.Instance.m_mPtzList.ContainsKey(m_pLastCamera.FQID.ObjectId.ToString()))
                   {
                        if (global.Instance.m_mPtzList[m_pLastCamera.FQID.ObjectId.ToString()])
                        {
                            try
                            {
                                ClientControl.Instance.CallOnUiThread(delegate
                                {
                                    EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.Control.PTZMoveStopCommand), m_pLastCamera.FQID);
                                });
                            }
                            catch (System.Threading.ThreadAbortException e)
                            {
                                Trace.WriteLine("SutController::prPTZ() ThreadAbortException" + e.ToString());
                                System.Threading.Thread.ResetAbort();
                                return;
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine("SutController::prPTZ() Exception" + e.ToString());
                                return;
                            }
                        }
                    }
                }

                if (global.Instance.m_mPtzList.ContainsKey(pCamera.FQID.ObjectId.ToString()))
                {

                    if (global.Instance.m_mPtzList[pCamera.FQID.ObjectId.ToString()])
                    {
                        bPtzFound = true;
                        // Tells the next stop call to restore the display.
                        m_bPtz = true;
                        // Sent with send_fast, so the control text appears even while a temporary
                        // text is blocking the display.
                        send2sut("<<< STEUERUNG >>", false,false,true);
                        m_pLastCamera = pCamera;
                       
                        try
                        {
                            ClientControl.Instance.CallOnUiThread(delegate
                            {
                                // The joystick data passed by the caller goes unchanged into the
                                // start command for the current camera.
                                EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.Control.PTZMoveStartCommand, data), pCamera.FQID);
                            });
                        }
                        catch (System.Threading.ThreadAbortException e)
                        {
                            Trace.WriteLine("SutController::prPTZ() ThreadAbortException" + e.ToString());
                            System.Threading.Thread.ResetAbort();
                        }
                        catch(Exception e)
                        {
                            Trace.WriteLine("SutController::prPTZ() Exception" + e.ToString());
                        }
                    }
                } 
            }

            // No PTZ camera selected: a short message instead of a move.
            if (bPtzFound == false)
            {
                sendTemp2sut("Keine PTZ Kamera", 500);
            }
        }

        #endregion
        #endregion



        #region Cameras
        /// <summary>
        /// Shows the name of the current camera in the SUT display
        /// </summary>
        /// <param name="sCurrentCamera"></param>
        public void CurrentCamera(string sCurrentCamera)
        {
            // Shows the name of the camera with the given key from the camera list.
            if (m_bShutdown)
                return;

            if ((LicOk == false) && (m_iDemoSeconds <= 0))
                return;

            // In dark mode the display keeps the dark text and camera names are not shown.
            if (!global.Instance.bDark)
            {
                // "0" means no camera and shows dashes; a key that is not in the camera list
                // changes nothing.
                if (sCurrentCamera != "0")
                {
                    if (global.Instance.m_mCameraList.ContainsKey(sCurrentCamera))
                    {
                        m_sLastDisplay = global.Instance.m_mCameraList[sCurrentCamera].Name;
                        // The name becomes the restore text and is sent with send_fast, so it
                        // shows even during a temporary text.
                        send2sut(m_sLastDisplay, false, false, true);
                    }
                }
                else
                {
                    m_sLastDisplay = "   -   -   -    ";
                        send2sut(m_sLastDisplay);
                }
            }
        }
        #endregion

        #region Button

        /// <summary>
        /// Handle Button pressed on SUT
        /// </summary>
        /// <param name="iButton"></param>
        public void buttonPressed(int iButton)
        {
            // Dispatches panel button codes: 32 dark/empty, 31 position, 30 number-block toggle,
            // 28 and 29 close alarms, below 28 configured buttons, 51 to 54 window and tile
            // switching; any other code does nothing.
            if ((LicOk == false) && (m_iDemoSeconds <= 0))
                return;
            // Camera number 0 lets showCamera choose the dark camera or an empty tile.
            if (iButton == 32)  // camera with return
                {
                    showCamera(0, false, "");
                }
            else if(iButton == 31)  // pos with ptz-start
                {
                    prPtzPos();
                }
                else if (iButton == 30)  // num block with shutdown
                {
                    // Toggling number-block mode also clears any typed number and prompt state.
                    m_iEingabe = 0;
                    m_bEingabe_mode = false;
                    m_bNumBlock = !m_bNumBlock;
                    if (m_bNumBlock)
                        sendTemp2sut("Nummernanwahl", 2000);
                    else
                        sendTemp2sut("Direktanwahl", 2000);
                    return;
                }

            // alarms
            else if (iButton == 28 || iButton == 29)
            {
                // The filter is rebuilt and the open alarms are fetched again on every press.
                this.ConfigureFilter();
                int new_alarm = this.GetAlarmData();
                // A result of 0, or -1 after an error, only shows the no-alarm text.
                if (new_alarm > 0)
                { 
                    // No number typed: button 28 closes the first (newest) alarm and button 29 the
                    // last (oldest).
                    if(m_iEingabe == 0)
                    {
                        if(iButton == 28) // alarm buttons is buttons 4
                            this._alarmCommandClient.UpdateAlarm(new_alarms.First().Id, "Kims Super Reset", 11, 1, DateTime.UtcNow, "");
                        else // if (iButton == 29) // alarm buttons is buttons 4
                        this._alarmCommandClient.UpdateAlarm(new_alarms[new_alarm - 1].Id, "Kims Super Reset", 11, 1, DateTime.UtcNow, "");
                        sendTemp2sut("Close alarm !", 2000);
                    }
                    else
                    {
                        // A typed number is the count of alarms to close, capped at the number of
                        // open alarms.
                        if (m_iEingabe > new_alarm)
                            m_iEingabe = new_alarm;

                        if (new_alarms.Any())
                        {
                            if (iButton == 29)
                            {
                                // Button 29 closes from the end of the list: with 5 open alarms
                                // and a typed 3, it closes indices 4, 3 and 2.
                                for (int i = new_alarms.Count-1; i >= new_alarms.Count-m_iEingabe; i--)
                                    this._alarmCommandClient.UpdateAlarm(new_alarms[i].Id, "Kims Super Reset", 11, 1, DateTime.UtcNow, "");
                            }
                            else
                            {
                                // Button 28 closes the first n alarms, starting at index 0.
                                for (int i = 0; i < m_iEingabe; i++)
                                    this._alarmCommandClient.UpdateAlarm(new_alarms[i].Id, "Kims Super Reset", 11, 1, DateTime.UtcNow, "");
                            }
                            sendTemp2sut("Close " + m_iEingabe.ToString() + " alarms !", 2000);
                        }
                    }
                }
                else
                    sendTemp2sut("No new alarm !", 2000);

                // The typed number is used up on every alarm path.
                m_iEingabe = 0;
                return;

            }
            else if (iButton < 28)// all other with Button_xx (test)
                showButton(iButton);
            else if (iButton == 51)  // angle left with pg up (next window)
                switchWindow(false);
            else if (iButton == 52)  // angle right with pg down (prev window)
                switchWindow(true);
            else if (iButton == 53)  // angle bottom with del key (next viewfield)
                switchViewItem(false);
            else if (iButton == 54)  // angle top with ins key (prev viewfield)
                switchViewItem(true);

        }

        /// <summary>
        /// Button beachten
        /// </summary>
        /// <param name="iButton"></param>
        public void showButton(int iButton)
        {
            // Handles keypad keys in number-block mode and otherwise runs the action configured
            // for the button in sut.ini.
            if (m_bShutdown)
                return;

            if ((LicOk == false) && (m_iDemoSeconds <= 0))
                return;

            bool bEvent = false;
            // Keypad keys only count as digits or control keys while number-block mode is on.
            if ((m_bNumBlock == true) && global.Instance.isNumBlock(iButton))
            {
                // The star key confirms the typed number, which is either a special code or a
                // camera number.
                if (global.Instance.getNumFromNumBlock(iButton) == (int)enumButtonNum.numStern)
                {
                    string kommando="";
                    // event special 991 = first alarms, 992 = last alarms (max. 100)
                    if (m_iEingabe == 992 || m_iEingabe == 991)
                    {
                        // Codes 991 and 992 close the first or the last open alarms, at most 100
                        // of them.
                        this.ConfigureFilter();
                        int new_alarm = this.GetAlarmData();
                        if (new_alarm > 0)
                        {
                            // The count is capped at 100, so 250 open alarms close only 100.
                            if (new_alarm > 100)
                                new_alarm = 100;

                            if (new_alarms.Any())
                            {
                                if (m_iEingabe == 992)
                                {
                                    // 992 walks back from the end of the list, 991 forward from
                                    // index 0.
                                    for (int i = new_alarms.Count - 1; i >= new_alarms.Count - new_alarm; i--)
                                        this._alarmCommandClient.UpdateAlarm(new_alarms[i].Id, "Kims Super Reset", 11, 1, DateTime.UtcNow, "");
                                }
                                else // m_iEingabe == 991
                                {
                                    for (int i = 0; i < new_alarm; i++)
                                        this._alarmCommandClient.UpdateAlarm(new_alarms[i].Id, "Kims Super Reset", 11, 1, DateTime.UtcNow, "");
                                }
                            }

                            // Returns only when alarms were found; with none open the code falls
                            // through to the checks below.
                            m_iEingabe = 0;
                            return;
                        }
                    }

                    // event special
                    if (m_iEingabe == 993)
                        kommando = "ShowSidePanel";
                    // Codes 993 to 997 each map to an application control command for the client.
                    if (m_iEingabe == 994)
                        kommando = "HideSidePanel";
                    if (m_iEingabe == 995)
                        kommando = "EnterFullScreenMode";
                    if (m_iEingabe == 996)
                        kommando = "ExitFullScreenMode";
                    if (m_iEingabe == 997)
                        kommando = "ToggleFullScreenMode";
                    // 998 sends a configuration reload; the command name also serves as the
                    // message data.
                    if (m_iEingabe == 998)
                    {
                        kommando = "SmartClient.ReloadConfigurationCommand";
                        ClientControl.Instance.CallOnUiThread(delegate
                        {
                            EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message("SmartClient.ReloadConfigurationCommand", kommando), null, null);
                        });
                        m_iEingabe = 0;
                        return;
                    }
                    // 999 sends the close command to the client application.
                    if (m_iEingabe == 999)
                    {
                        ClientControl.Instance.CallOnUiThread(delegate
                        {
                            EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.SmartClient.ApplicationControlCommand, "Close"), null, null);
                        });
                        m_iEingabe = 0;
                        return;
                    }

                    // send application control command to the smart client
                    if (kommando != "")
                    {
                        ClientControl.Instance.CallOnUiThread(delegate
                        {
                            EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.SmartClient.ApplicationControlCommand, kommando), null, null);
                        });
                        m_iEingabe = 0;
                        return;
                    }



                    // Any other confirmed number becomes a camera number by global id, handled
                    // below because bEvent is set.
                    m_bEingabe_mode = false;
                    bEvent = true;
                }
                else if (global.Instance.getNumFromNumBlock(iButton) == (int)enumButtonNum.numRaute)
                {
                    // The hash key discards the typed number and clears the shown digits.
                    m_iEingabe = 0;
                    send2sut("   ", false, true);
                    return;
                }
                else  // 0 - 9
                {
                    // Digits build a number of up to three places: 1, 2, 3 gives 1, 12, 123, and a
                    // fourth digit 4 starts again at 4.
                    int iButtonDigit = global.Instance.getNumFromNumBlock(iButton);
                    // A value of 100 or more is already three digits, so the new digit starts a
                    // fresh number.
                    if (m_iEingabe >= 100)
                    { 
                        m_iEingabe = iButtonDigit;
                        send2sut("  " + m_iEingabe.ToString(), false, true, true);
                        return;
                    }
                    if (m_iEingabe > 0)
                    {
                        string sZero = "";
                        m_iEingabe = m_iEingabe * 10 + iButtonDigit;

                        // Left padding keeps the number right-aligned in three places: 12 is shown
                        // as " 12".
                        if (m_iEingabe < 10)
                            sZero = "  ";
                        else if (m_iEingabe < 100)
                            sZero = " ";

                        sZero += m_iEingabe.ToString();

                        send2sut(sZero, false, true, true);
                        return;
                    }

                    // The first digit brings up the prompt once, then shows the digit after it.
                    if (m_bEingabe_mode == false)
                    {
                        m_bEingabe_mode = true;
                        send2sut("Eingabe:    ", true, false, true);
                    }
                    m_iEingabe = iButtonDigit;
                    send2sut(m_iEingabe.ToString(), false, true, true);
                    return;
                }
            }

            // Anzeige, da Button in Config-Datei vorhanden
            if (iButton > 0)
            {
                // Without a confirmed number the button's sut.ini entry decides the action; a
                // confirmed number opens a camera by global id.
                if (bEvent == false)
                {

                    string sCameraObjectId = "";
                    string sButtonType = "";
                    string sEventName = "";
                    // sut.ini is read again on every press, so edits apply without a restart.
                    IniFile pIniSut = new IniFile("sut.ini");
                    if (pIniSut != null)
                    {
                        if (pIniSut.KeyExists(Convert.ToString(iButton), "Buttons"))
                            sCameraObjectId = pIniSut.Read(Convert.ToString(iButton), "Buttons");
                        else
                            sendTemp2sut("# " + Convert.ToString(iButton) + " unbelegt !", 800);
                    }

                    if (sCameraObjectId != "")
                    {
                        // Entries are split on "_": four parts give type, object id, an unused
                        // third part and a camera id; three parts give type and object id; any
                        // other count leaves the type empty, so nothing runs.
                        string[] sArray1 = sCameraObjectId.Split('_');
                        if (sArray1.Length == 4)
                        {
                            sButtonType = sArray1[0];
                            sCameraObjectId = sArray1[1];
                            sArray1[2] = "";
                            sEventName = sArray1[3];
                        }
                        else if (sArray1.Length == 3)
                        { 
                            sButtonType = sArray1[0]; 
                            sCameraObjectId = sArray1[1];
                            sArray1[2] = "";
                        }
                        else
                            sButtonType = "";
                    }

                    if (sCameraObjectId != "")
                    {
                        // The type letter is case-insensitive: E triggers an event, K shows a
                        // camera, and P triggers a position item and shows a camera in the active
                        // tile.
                        if (sButtonType.ToUpper() == "E")
                            callEvent(sCameraObjectId);
                        else if (sButtonType.ToUpper() == "K") 
                            showCamera(iButton, false, sCameraObjectId);
                        else if (sButtonType.ToUpper() == "P" && !global.Instance.m_mPosList.ContainsKey(sCameraObjectId))
                            sendTemp2sut("Keine Pos.: " + Convert.ToString(iButton), 1000);
                        else if (sButtonType.ToUpper() == "P")
                        {
                            // The position item is triggered, then the camera from the fourth part
                            // of the entry is placed in the active tile.
                            VideoOS.Platform.Item Pos = global.Instance.m_mPosList[sCameraObjectId];
                            Message m = new Message(MessageId.Control.TriggerCommand);
                            EnvironmentManager.Instance.SendMessage(m, Pos.FQID);
                            int iViewField = 0;
                            List<VideoOS.Platform.Item> Views = new List<Item>();
                            if(global.Instance.ActiveLayout != null)
                                Views = global.Instance.ActiveLayout.GetChildren();
                            else
                            {
                                global.Instance.addToErrorLog("No valid layout, check server status!");
                                return;
                            }
                            if (Views.Count > 0)
                            {
                                // Active tile index in the current layout, or 0 when the active
                                // field is not found.
                                iViewField = Views.FindIndex(f => f.FQID.ObjectId == global.Instance.ActiveField.FQID.ObjectId);
                            }

                            if (iViewField < 0)
                                iViewField = 0;

                            VideoOS.Platform.Client.ViewAndLayoutItem pViewAndLayout = null;
                            Dictionary<string, string> properties = new Dictionary<string, string>();
                            pViewAndLayout = (VideoOS.Platform.Client.ViewAndLayoutItem)global.Instance.ActiveLayout;
                            global.Instance.addToLog("Layout: " + global.Instance.ActiveLayout.Name);

                            global.Instance.bDark = false;

                            // The fourth part of the entry is the camera id; a three-part P entry
                            // leaves it empty.
                            properties.Add("CameraId", sEventName);
                            ClientControl.Instance.CallOnUiThread(delegate
                            {
                                // The camera is inserted on the UI thread, and the tile is
                                // selected after that.
                                pViewAndLayout.InsertBuiltinViewItem(iViewField, VideoOS.Platform.Client.ViewAndLayoutItem.CameraBuiltinId, properties);
                            });
                            if ((new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.SmartClient.SetSelectedViewItemCommand, new VideoOS.Platform.Messaging.SetSelectedViewItemData() { LayoutIndex = iViewField, MoveCommand = "Index" })) != null)
                            {
                                ClientControl.Instance.CallOnUiThread(delegate
                                {
                                    EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.SmartClient.SetSelectedViewItemCommand, new VideoOS.Platform.Messaging.SetSelectedViewItemData() { LayoutIndex = iViewField, MoveCommand = "Index" }));
                                });
                            }
                        }
                    }
                }
                else
                {
                    // Confirmed keypad number: opened as a global camera number, then the number
                    // is cleared.
                    showCamera(m_iEingabe, true);
                    m_iEingabe = 0;
                }
            }
        }
        #endregion

        #region events

        /// <summary>
        /// call Event
        /// </summary>
        public void callEvent(string sObjectId)
        {
            // Looks up the event by object id and triggers it; any exception is only traced.
            try
            {
                if (global.Instance.m_mEventList.ContainsKey(sObjectId))
                {
                    Message m = new Message(MessageId.Control.TriggerCommand);
                    // Not necessary to use the server, so using 'PostMessage' returns quicker.
                    EnvironmentManager.Instance.PostMessage(m, global.Instance.m_mEventList[sObjectId].FQID); // v2.9.0
                    // The event name is shown for 1.5 seconds as confirmation.
                    sendTemp2sut("! " + global.Instance.m_mEventList[sObjectId].Name, 1500);
                }
                else
                {
                    // An unknown id shows a message and triggers nothing.
                    sendTemp2sut("kein Event ...", 1500);
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("SutController::callEvent() Exception" + e.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Fenster anzeigen
        /// </summary>
        public void showCamera(int iCamera, bool globalId = false, string sCameraObjectId = "")
        {
            // Puts a camera (or an empty item) into the active tile and selects it. iCamera is a
            // button number from sut.ini, or a global camera number when globalId is true.
            if (m_bShutdown)
                return;

            if ((LicOk == false) && (m_iDemoSeconds <= 0))
                return;

            //View index
            int iViewField = 0;
            List<VideoOS.Platform.Item> Views = new List<Item>();
            // Without an active layout the call only logs an error and returns.
            if(global.Instance.ActiveLayout != null)
                Views = global.Instance.ActiveLayout.GetChildren();
            else
            {
                global.Instance.addToErrorLog("No valid layout, check server status!");
                return;
            }
            if (Views.Count > 0)
            {
                // Active tile index inside the layout, or -1 when the active field is not found.
                iViewField = Views.FindIndex(f => f.FQID.ObjectId == global.Instance.ActiveField.FQID.ObjectId);
            }

            // Logs the object id of every tile in the layout.
            for (int i = 0; i < Views.Count; i++)
            {
                global.Instance.addToLog(i.ToString() + ". Kachel:" + Views[i].FQID.ObjectId.ToString());
            }
            // A tile that is not found falls back to tile 0.
            if (iViewField < 0)
                iViewField = 0;

            VideoOS.Platform.Client.ViewAndLayoutItem pViewAndLayout = null;
            Dictionary<string, string> properties = new Dictionary<string, string>();
            pViewAndLayout = (VideoOS.Platform.Client.ViewAndLayoutItem)global.Instance.ActiveLayout;
            global.Instance.addToLog("Layout: " + global.Instance.ActiveLayout.Name);

            // Dark mode is cleared first and set again below only when the dark camera is used.
            global.Instance.bDark = false;
            // A dark camera set by the gateway (iDark 0, m_sDarkCamera its id) is used by its
            // number from cameras.ini.
            int iDark = global.Instance.iDark;
            foreach (KeyValuePair<string, VideoOS.Platform.Item> kv in global.Instance.m_mGlobalCameraList)
                if (iDark == 0 && kv.Value.FQID.ObjectId.ToString() == global.Instance.m_sDarkCamera)
                    iDark = Convert.ToInt32(kv.Key);
            // Camera 0 with a known dark camera switches to that camera by global number and
            // enters dark mode.
            if (iCamera == 0 && iDark > 0)
            {
                sendTemp2sut(" DUNKELSTEUERUNG", 1200);
                m_sLastDisplay = " DUNKELSTEUERUNG";
                globalId = true;
                iCamera = iDark;
                // While bDark is set, CurrentCamera does not overwrite the display text.
                global.Instance.bDark = true;
            }

            // With no dark camera, camera 0 or below inserts an empty item into the active tile.
            if (iCamera < 1)
            {
                sendTemp2sut(" DUNKELSTEUERUNG", 1200);
                try
                {
                    ClientControl.Instance.CallOnUiThread(delegate
                    {
                        pViewAndLayout.InsertBuiltinViewItem(iViewField, VideoOS.Platform.Client.ViewAndLayoutItem.EmptyBuiltinId, properties);
                    });
                }
                catch (System.Threading.ThreadAbortException e)
                {
                    Trace.WriteLine("SutController::showCamera()dark ThreadAbortException" + e.ToString());
                    System.Threading.Thread.ResetAbort();
                    return;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("SutController::showCamera()dark Exception" + e.ToString());
                    return;
                }
            }
            else
            {
                // Button numbers are looked up in the Buttons section of sut.ini; any typed number
                // is cleared whether or not the key exists.
                if (globalId == false)
                {
                    IniFile pIniSut = new IniFile("sut.ini");
                    if (pIniSut != null)
                    {
                        if (pIniSut.KeyExists(Convert.ToString(iCamera), "Buttons"))
                        {
                            sCameraObjectId = pIniSut.Read(Convert.ToString(iCamera), "Buttons");
                            if (m_bNumBlock)
                            {
                                m_iEingabe = 0;
                                m_bEingabe_mode = false;
                            }
                        }
                        else
                        {
                            sendTemp2sut("# " + Convert.ToString(iCamera) + " unbelegt !", 1000);

                            if (m_bNumBlock)
                            {
                                m_iEingabe = 0;
                                m_bEingabe_mode = false;
                            }
                        }
                    }

                    if (sCameraObjectId != "")
                    {
                        // [0] = Shared,PC,Guid
                        // [1] = GUID
                        // [2] = D=Device, K=Camera
                        string[] sArray1 = sCameraObjectId.Split('_');
                        // Only three-part entries give a camera GUID (the middle part); other
                        // entries leave the id empty, so nothing is inserted, but the tile is
                        // still selected below.
                        if (sArray1.Length == 3)
                            sCameraObjectId = sArray1[1];
                        else
                            sCameraObjectId = "";
                    }
                }
                else  // (globalId == true)
                {
                    sCameraObjectId = "";

                    // Global numbers are looked up in the global camera list; an unknown number
                    // shows a message for two seconds.
                    if (global.Instance.m_mGlobalCameraList.ContainsKey(iCamera.ToString()))
                        sCameraObjectId = global.Instance.m_mGlobalCameraList[iCamera.ToString()].FQID.ObjectId.ToString();
                    else
                        sendTemp2sut(Convert.ToString(iCamera) + " ungueltig!", 2000);

                    m_bEingabe_mode = false;

                    if (sCameraObjectId != "")
                    {
                        string[]TmpCams = sCameraObjectId.Split('_');
                        // Only the part before the first "_" of the object id is used.
                        if (TmpCams.Length > 0)
                            sCameraObjectId = TmpCams[0];
                        else
                            sCameraObjectId = "";
                    }
                }

                global.Instance.addToLog("Camera-Object Id:" + sCameraObjectId.ToString());

                // The camera is inserted on the UI thread; a failure returns before the tile is
                // selected.
                if (sCameraObjectId != "")
                {
                    properties.Add("CameraId", sCameraObjectId);
                    try
                    {
                        global.Instance.addToLog("-> View Id:"+ pViewAndLayout.FQID.ToString());
                        ClientControl.Instance.CallOnUiThread(delegate
                        {
                            pViewAndLayout.InsertBuiltinViewItem(iViewField, VideoOS.Platform.Client.ViewAndLayoutItem.CameraBuiltinId, properties);
                        });
                    }
                    catch (System.Threading.ThreadAbortException e)
                    {
                        Trace.WriteLine("SutController::showCamera() ThreadAbortException" + e.ToString());
                        System.Threading.Thread.ResetAbort();
                        return;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("SutController::showCamera() Exception" + e.ToString());
                        return;
                    }
                }
            }

            // Ansicht wechseln
            try
            {
                // Selects the tile by index, so the inserted item becomes the active view.
                if ((new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.SmartClient.SetSelectedViewItemCommand, new VideoOS.Platform.Messaging.SetSelectedViewItemData() { LayoutIndex = iViewField, MoveCommand = "Index" })) != null)
                {
                    global.Instance.addToLog("-> Index:" + iViewField.ToString());
                    ClientControl.Instance.CallOnUiThread(delegate
                    {
                        EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.SmartClient.SetSelectedViewItemCommand, new VideoOS.Platform.Messaging.SetSelectedViewItemData() { LayoutIndex = iViewField, MoveCommand = "Index" }));
                    });
                }
            }
            catch (System.Threading.ThreadAbortException e)
            {
                Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + e.ToString());
                System.Threading.Thread.ResetAbort();
            }
            catch (Exception e)
            {
                Trace.WriteLine("SutController::showCamera()select Exception" + e.ToString());
            }
        }

        /// <summary>
        /// Moves the selection to the next or previous tile and wraps around at both ends.
        /// </summary>
        public void switchViewItem(bool bForward)
        {
            if (m_bShutdown)
                return;

            if ((LicOk == false) && (m_iDemoSeconds <= 0))
                return;

            if (global.Instance.ActiveLayout != null)
            {
                List<VideoOS.Platform.Item> Views = global.Instance.ActiveLayout.GetChildren();
                // Gives -1 when the active field is not in the layout.
                int iView = Views.FindIndex(f => f.FQID.ObjectId == global.Instance.ActiveField.FQID.ObjectId);

                int iViewLetzter = Views.Count - 1;
                int iViewNext = 0;
                // With 4 tiles, forward from tile 3 wraps to 0 and backward from 0 wraps to 3;
                // from the not-found index -1, forward gives 0 and backward gives -2, which wraps
                // to 3.
                if (bForward)
                {
                    iViewNext = iView + 1;
                    if (iViewNext > iViewLetzter)
                        iViewNext = 0;
                }
                else
                {
                    iViewNext = iView - 1;
                    if (iViewNext < 0)
                        iViewNext = iViewLetzter;
                }

                try
                {
                    ClientControl.Instance.CallOnUiThread(delegate
                        {
                            EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.SmartClient.SetSelectedViewItemCommand,
                                                   new VideoOS.Platform.Messaging.SetSelectedViewItemData() { LayoutIndex = iViewNext, MoveCommand = "Index" }));
                        });
                }
                catch (System.Threading.ThreadAbortException e)
                {
                    Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + e.ToString());
                    System.Threading.Thread.ResetAbort();
                    return;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("SutController::showCamera()select Exception" + e.ToString());
                    return;
                }

                // The direction text is shown only after the select command succeeded.
                if (bForward)
                    sendTemp2sut("  Kachel > > > ", 900);
                else
                    sendTemp2sut(" < < < Kachel  ", 900);
            }
        }

        /// <summary>
        /// Cycles the selection to the next or previous client window and then selects its first
        /// tile.
        /// </summary>
        public void switchWindow(bool bForward)
        {
            if (m_bShutdown)
                return;

            if ((LicOk == false) && (m_iDemoSeconds <= 0))
                return;

            // All windows known to the configuration, in the order used for cycling.
            List<VideoOS.Platform.Item> Windows = VideoOS.Platform.Configuration.Instance.GetItemsByKind(VideoOS.Platform.Kind.Window);
            int iWindow = -1;
            for (int i = 0; i < Windows.Count; i++)
            {
                VideoOS.Platform.Item Window = Windows[i];
                if (Window.HasChildren != VideoOS.Platform.HasChildren.No)
                {
                    foreach (Item Layout in Window.GetChildren())
                    {
                        List<VideoOS.Platform.Item> Views = Layout.GetChildren();
                        foreach (VideoOS.Platform.Item View in Views)
                        {
                            // The window whose layouts contain the active field is the current
                            // one; when several match, the last wins.
                            if ((global.Instance.ActiveField != null) && (View.FQID.ObjectId == global.Instance.ActiveField.FQID.ObjectId))
                            {
                                iWindow = i;
                            }
                        }
                    }
                }
            }

            if (iWindow > -1)
            {
                int WindowNext = 0;
                // Wraps at both ends: with 3 windows, forward from index 2 goes to 0 and backward
                // from 0 goes to 2.
                if (bForward)
                {
                    WindowNext = iWindow + 1;
                    if (WindowNext >= Windows.Count)
                        WindowNext = 0;
                }
                else
                {
                    WindowNext = iWindow - 1;
                    if (WindowNext < 0)
                        WindowNext = Windows.Count - 1;
                }

                // Command data that selects the target window.
                VideoOS.Platform.Messaging.MultiWindowCommandData data = new VideoOS.Platform.Messaging.MultiWindowCommandData()
                {
                    Window = Windows[WindowNext].FQID,

                    MultiWindowCommand = "SelectWindow",
                    PlaybackSupportedInFloatingWindow = true
                };

                try
                {
                    ClientControl.Instance.CallOnUiThread(delegate
                    {
                        EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.SmartClient.MultiWindowCommand, data), null, null); // v2.9.3 combined
                    });
                }
                catch (System.Threading.ThreadAbortException e)
                {
                    Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + e.ToString());
                    System.Threading.Thread.ResetAbort();
                    return;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("SutController::showCamera()select Exception" + e.ToString());
                    return;
                }

                try
                {
                    // After the window changes, tile 0 in it is selected.
                    ClientControl.Instance.CallOnUiThread(delegate
                    {
                        EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.SmartClient.SetSelectedViewItemCommand, new VideoOS.Platform.Messaging.SetSelectedViewItemData() { LayoutIndex = 0, MoveCommand = "Index" }));
                    });
                }
                catch (System.Threading.ThreadAbortException e)
                {
                    Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + e.ToString());
                    System.Threading.Thread.ResetAbort();
                    return;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("SutController::showCamera()select Exception" + e.ToString());
                    return;
                }
            }

            // The direction text is shown even when no current window was found and nothing was
            // sent.
            if (bForward)
                sendTemp2sut(" Fenster > > > ", 900);
            else
                sendTemp2sut(" < < < Fenster ", 900);
        }


        /// <summary>
        /// Zeigt den Text kurz im SUT an
        /// </summary>
        /// <param name="sSutDisplay" ></param>
        public void sendTemp2sut(string sSutDisplay, int delay, bool bRight = false, bool force_tx=false)
        {
            // Any pending restore is cancelled, so only the latest temporary text decides when the
            // display goes back.
            if (m_pDisplayTimer != null)
            {
                m_pDisplayTimer.Dispose();
                m_pDisplayTimer = null;
            }
       
            // One-shot timer: after delay milliseconds onDisplayTimer restores the stored text or
            // the input prompt.
            m_pDisplayTimer =
                   new System.Threading.Timer((e) =>
                   {
                       onDisplayTimer();
                   }, null,
                                                    delay,  // normal
                                                    System.Threading.Timeout.Infinite);
            // The wait flag is cleared so this text itself is sent, then set so normal updates are
            // dropped until the restore.
            bWaitForDisplay = false;
            send2sut(sSutDisplay,bRight,false, force_tx);
            bWaitForDisplay = true;
        }



        #region high level

        #endregion
        #region low level

        /// <summary>
        /// Sendet den Text an das SUT (über dessen Adresse)
        /// </summary>
        /// <param name="sSutDisplay"></param>
        public void send2sut(string sSutDisplay, bool bRight = false, bool schieb_3 = false, bool send_fast = false)
        {
            // Builds and sends one display packet: a header, the text and a spacer. The text is
            // cut to 16 characters and not sent again if it matches the last one.
            try
            {
                // While a temporary text is showing, only calls with send_fast get through.
                if ((bWaitForDisplay == true) &&  (send_fast==false))
                    return;

                // fuer Windows-Btn-Test
                if (SutIp == "127.0.0.1")
                    return;

                // Display max: 16 Stellen lang:
                if (sSutDisplay.Length > 16)
                {
                    // The display has 16 places, so "LONG CAMERA NAME X" is cut to "LONG CAMERA
                    // NAME".
                    sSutDisplay = sSutDisplay.Substring(0, 16);
                }

                // Check, dass nicht die selbe Anzeige doppelt versendet wird
                // v1.0.17
                if (m_sLastSendDisplay == sSutDisplay)
                {
                    // Repeats of the last sent text are traced and dropped, which is why shutdown
                    // can blank the display only after a different text.
                    string sMsg = "SEND2SUT: " + sSutDisplay + " -> Double, ignored!";

                    System.Diagnostics.Trace.WriteLine(sMsg);

                    return;
                }

                // Remembered before sending, so a failed send still counts as the last text.
                m_sLastSendDisplay = sSutDisplay;

                System.Diagnostics.Trace.WriteLine("SEND2SUT: " + sSutDisplay);

                // byte-Array für die Textanzeige erzeugen
                byte[] bSutText = Encoding.UTF8.GetBytes(sSutDisplay);

                // The length counts the text's UTF-8 bytes and is used to size the packet.
                int iSutTextLaenge = bSutText.Length;

                // Vorspann erzeugen für: Adresse & Display clear (+ ohne Rollover)
                byte[] headByte = new byte[3];
                // The normal header is address, clear display and full shift.
                if (schieb_3 == false)
                {
                    headByte[0] = ADRESSE;
                    headByte[1] = DISP_CLEAR;
                    headByte[2] = SCHIEB_VOLL;
                }
                else
                {
                    // In shift mode, texts longer than three characters still use the full header;
                    // shorter ones send only the address byte, and the other two header bytes stay
                    // zero.
                    if (sSutDisplay.Length > 3)
                    {
                        headByte[0] = ADRESSE;
                        headByte[1] = DISP_CLEAR;
                        headByte[2] = SCHIEB_VOLL;
                    }
                    else if ((sSutDisplay.Length <= 3) & schieb_3)
                    {
                        headByte[0] = ADRESSE;
                    }
                }

                int iHeadLaenge = headByte.Length;
                // The spacer fills the display: "ABC" gets 13 spaces, so the packet is 3 header
                // bytes, 3 text bytes and 13 spaces, 19 bytes in all; an empty text gets 16
                // spaces.
                int spacerLaenge = 16 - sSutDisplay.Length;
                // Right alignment uses a single space instead of the fill.
                if (bRight)
                    spacerLaenge = 1;
                byte[] cSpacer = new byte[spacerLaenge];

                for (int i = 0; i < spacerLaenge; i++)
                {
                    cSpacer[i] = Convert.ToByte(' ');
                }
                // In shift mode the spacer is replaced by one SCHIEB_3 byte.
                if (schieb_3)
                {
                    cSpacer = new byte[] { SCHIEB_3 };
                    spacerLaenge = 1;
                }

                // Nachspann erzeugen (Leerzeichen)
                byte[] body = new byte[iHeadLaenge + iSutTextLaenge + spacerLaenge];

                // Nachricht erstellen
                Array.Copy(headByte, 0, body, 0, iHeadLaenge);
                // The text follows the header, and the spacer comes after the text.
                Array.Copy(bSutText, 0, body, iHeadLaenge, iSutTextLaenge);
                Array.Copy(cSpacer, 0, body, iHeadLaenge + iSutTextLaenge, spacerLaenge);

                // Sent to the panel IP on m_iSutListenPort, not on the port the server listens on.
                if (m_pSutServer != null)
                    m_pSutServer.send(body, body.Length, SutIp, m_iSutListenPort);

            }
            catch (Exception e)
            {
                // Errors are logged and traced, never passed on to the caller.
                global.Instance.addToErrorLog("Exception: " + e);
                Trace.WriteLine("Exception: " + e);
            }
        }

        #endregion
    }
}
