/*
 * Runs a line-based TCP text server inside a VideoOS.Platform client. It turns received commands
 * into view, layout, camera and alarm-window actions, and reports window and selection state back.
 * The constructor binds a TcpListener to the address in daltedor.ini, starts a listener thread
 * that gives each accepted client its own thread, builds the temporary view folder, and starts a
 * 200 ms timer that forwards pending outbound text from the global singleton. Each client thread
 * reads ASCII text, splits it on carriage returns, echoes every non-blank line and passes it to
 * prMessages, which dispatches to showCamera, checkView, the alarm builders or the query replies.
 * All replies go to every connected client through send. Client and view state is shared between
 * the listener thread, the client threads, the timer and the UI thread reached through
 * CallOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;


using VideoOS.Platform;

using VideoOS.Platform.ConfigurationItems;

using VideoOS.Platform.Messaging;
using System.Collections.ObjectModel;
using VideoOS.Platform.Proxy.AlarmClient;
using VideoOS.Platform.Data;

namespace DALTEDOR
{
    // *********************************************************************
    // LSTcpServer
    // *********************************************************************
    public class LsTcpServer
    {
        bool m_bConnect = false;
        /// <summary>
        /// Set by shutdown. The accept loop and every client loop test it before each pass, so they
        /// stop once their current blocking call returns.
        /// </summary>
        bool m_bshutdown;

        /// <summary>
        /// Keyed by view name; sendOpenWindowsSize adds an empty rectangle the first time it meets
        /// a view name.
        /// </summary>
        Dictionary<string, Rectangle> m_mViewRects = new Dictionary<string, Rectangle>();

        /// <summary>
        /// Filled by CheckChildren while answering ?VIEWS and cleared before each such query. Keys
        /// are the caret-joined folder path followed by the view name.
        /// </summary>
        Dictionary<string, VideoOS.Platform.Item> m_mViewList = new Dictionary<string, VideoOS.Platform.Item>();
        /// <summary>
        /// checkView stores each view it creates for a floating window here under the requested
        /// name, replacing any earlier entry of that name.
        /// </summary>
        Dictionary<string, VideoOS.Platform.Client.ViewAndLayoutItem> m_mViewAndLayoutItems = new Dictionary<string, VideoOS.Platform.Client.ViewAndLayoutItem>();

        /// <summary>
        /// The "active" view folder under the global temporary group. buildLayouts creates it when
        /// it is null, and checkView adds, replaces and removes its child views by name. Client
        /// threads reset it to null when the matrix-start flag is clear, so the next buildLayouts
        /// recreates it.
        /// </summary>
        VideoOS.Platform.ConfigItem m_ciGroupItemNew = null;
        bool m_ciGroupItemNew_ok = false;

        /// <summary>
        /// Window FQID returned by an OpenFloatingWindow command, keyed by the view name that
        /// checkView opened it for.
        /// </summary>
        Dictionary<string, FQID> m_dNameWindowFQID = new Dictionary<string, FQID>();
        /// <summary>
        /// Maps such a floating-window FQID to the screen it was opened on, which is always the
        /// first configured screen.
        /// </summary>
        Dictionary<FQID, FQID> m_dWindowFQIDscreenFQID = new Dictionary<FQID, FQID>();
        /// <summary>
        /// Last layout type string applied to each view name. checkView compares against it to
        /// decide whether an existing view must be rebuilt with a new layout.
        /// </summary>
        Dictionary<string, string> m_dNameLayout = new Dictionary<string, string>();
        /// <summary>
        /// Default port, replaced by the constructor argument only when that argument is positive.
        /// </summary>
        int m_iTcpPort = 22082;
        /// <summary>
        /// 200 ms auto-reset timer created by the constructor. Each tick sends any pending global
        /// outbound text; shutdown stops it.
        /// </summary>
        private System.Timers.Timer TXTimer;


        /// <summary>
        /// Cleared to false whenever handling a received line, or writing to the clients, throws.
        /// </summary>
        public bool m_bWorking = false;
        DALTEDORDefinition m_pDef;
        TcpListener m_pTcpServer;
        Thread m_pListenerThread;
        /// <summary>
        /// Connected clients keyed by remote endpoint. The listener adds entries, each client's own
        /// thread removes its entry on disconnect, send iterates the dictionary and shutdown closes
        /// a copy. Every access locks this dictionary.
        /// </summary>
        Dictionary<EndPoint, TcpClient> m_mTcpClients = new Dictionary<EndPoint, TcpClient>();
        /// <summary>
        /// Network stream per client endpoint. Only that client's thread adds and removes it, under
        /// its own lock.
        /// </summary>
        Dictionary<EndPoint, NetworkStream> m_mTcpStreams = new Dictionary<EndPoint, NetworkStream>();
        NetworkStream m_pTcpStream;

        /// <summary>
        /// Reader for daltedor.ini; it is used only to find the listening address.
        /// </summary>
        IniFile m_pIniLs;

        /// <summary>
        /// Repeats Uri.UnescapeDataString until the result stops changing, so text encoded several
        /// times is fully decoded. For example, "a%2520b" becomes "a%20b", then "a b", and the
        /// third pass returns it unchanged. Text without escapes comes back as is after one pass.
        /// </summary>
        private static string DecodeUrlString(string url)
        {
            string newUrl;
            while ((newUrl = Uri.UnescapeDataString(url)) != url)
                url = newUrl;
            return newUrl;
        }

        /// <summary>
        /// Percent-encodes a name before it goes into a caret-separated reply; for example, "Main
        /// View" becomes "Main%20View". Names the peer sends encoded in the same way are undone
        /// with DecodeUrlString.
        /// </summary>
        private static string EncodeStringUrl(string url)
        {
            return Uri.EscapeDataString(url);
        }

        //***************************************************************
        public LsTcpServer(DALTEDORDefinition pDef, int iTcpPort)
        {
            // Everything after the port choice runs in one try block. The listener must exist
            // before its thread starts, because listen calls Start on m_pTcpServer straight away.
            m_pDef = pDef;
            if (iTcpPort > 0)
            {
                m_iTcpPort = iTcpPort;
            }
            // If any step throws, m_pTcpServer is set to null and the later steps are skipped. A
            // listener thread that is already running then fails in Start, traces the error and
            // exits.
            try
            {
                // Loopback unless [LogicServer] ListeningAddress names an address a gateway elsewhere reaches.
                m_pIniLs = new IniFile("daltedor.ini");
                if (!m_pIniLs.KeyExists("ListeningAddress", "LogicServer"))
                {
                    m_pIniLs.Write("ListeningAddress", IPAddress.Loopback.ToString(), "LogicServer");
                }
                // IPAddress.Parse throws on a malformed address. That lands in the catch below,
                // and no listener is created.
                m_pTcpServer = new TcpListener(IPAddress.Parse(m_pIniLs.Read("ListeningAddress", "LogicServer")), m_iTcpPort);
                // Accepting clients blocks, so it runs on its own thread and the constructor
                // returns at once.
                m_pListenerThread = new Thread(new ThreadStart(this.listen));
                m_pListenerThread.Start();

                // Creates the view folder that checkView adds views to; it must exist before the
                // first ?SET or ?LAY command arrives.
                buildLayouts();
                startTXTimer();
            }
            catch (System.Exception e)
            {
                m_pTcpServer = null;
            }
            // Registered globally even when setup failed, so the Current... methods below can be
            // reached through the global LS reference.
            Global.@global.Instance.LS = this;
        }

        //**************************************************************************************
        private void startTXTimer()
        {
            // Elapsed runs on thread-pool threads, so OnTXEvent can run at the same time as client
            // threads that also call send. AutoReset keeps the timer firing until shutdown stops
            // it.
            TXTimer = new System.Timers.Timer(200);
            TXTimer.Elapsed += new ElapsedEventHandler(OnTXTimedEvent);
            TXTimer.AutoReset = true;
            TXTimer.Enabled = true;
        }
        //**************************************************************************************
        private void OnTXTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Only forwards to OnTXEvent, which holds the logic.
            OnTXEvent();
        }
        //**************************************************************************************
        private void OnTXEvent()
        {
            // Interlocked.Exchange takes the pending text and leaves an empty string in one atomic
            // step. Text stored by another thread after the read therefore can't be wiped by a
            // separate clear.
            string sDarkTX = Interlocked.Exchange(ref Global.@global.Instance.m_sDarkTX, "");
            // An empty string means nothing is queued, and nothing is sent.
            if (sDarkTX != "")
            {
                send(sDarkTX);
            }
        }
        //***************************************************************
        ~LsTcpServer()
        {
            // The finalizer runs the same teardown and drops the global reference that the
            // constructor set.
            shutdown();
            Global.@global.Instance.LS = null;
        }

        //***************************************************************
        public void shutdown()
        {
            // Set first, so the accept loop and the client loops stop at their next check once
            // closing the sockets below unblocks them.
            m_bshutdown = true;
            try
            {
                // TXTimer is null when the constructor failed before startTXTimer ran.
                if (TXTimer != null)
                {
                    TXTimer.Stop();
                }
                List<KeyValuePair<EndPoint, TcpClient>> lClients;
                // The copy is taken under the same lock that the listener and client threads use.
                lock (m_mTcpClients)
                {
                    lClients = m_mTcpClients.ToList();
                }
                // A copy: a client thread that sees its connection end removes itself meanwhile.
                foreach (var pair in lClients)
                {
                    TcpClient pTcpClient = pair.Value;
                    if (pTcpClient != null)
                    {
                        // Closing the client makes the blocked Read in that client's thread fail
                        // or return 0. That thread then leaves its loop and removes its own
                        // entries.
                        pTcpClient.Close();
                    }
                }
                if (m_pListenerThread != null)
                {
                    // Abort raises ThreadAbortException in listen, whose loop catches it and
                    // breaks. Join then waits for the thread to end before the listener socket is
                    // stopped.
                    m_pListenerThread.Abort();
                    m_pListenerThread.Join();
                }
                // Stopping the listener closes its socket, so no further connections are accepted.
                if (m_pTcpServer != null)
                {
                    m_pTcpServer.Stop();
                }
                // Clearing these references lets a later call skip the steps that are already
                // done; every exception during teardown is swallowed.
                m_pTcpServer = null;
                m_pListenerThread = null;
                m_pTcpServer = null;
            }
            catch (System.Exception e)
            {
            }
        }

        //***************************************************************
        public void listen()
        {
            try
            {
                // Start binds the socket. A failure, such as the port already being in use, ends
                // this thread after a trace, and no client is ever accepted.
                m_pTcpServer.Start();
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("LsTcpServer::listen() " + e.Message);
                return;
            }
            while (!m_bshutdown)
            {
                TcpClient pTcpClient;
                try
                {
                    // Blocks until a client connects.
                    pTcpClient = m_pTcpServer.AcceptTcpClient();
                    lock (m_mTcpClients)
                    {
                        // The client is registered by its remote endpoint before its thread
                        // starts, so send reaches it at once. Dictionary.Add throws on an endpoint
                        // that is already present; that exception goes to the general catch and
                        // the client gets no thread.
                        m_mTcpClients.Add(pTcpClient.Client.RemoteEndPoint, pTcpClient);
                    }
                    // One thread per client, each running listenClient with the TcpClient as its
                    // argument.
                    Thread x = new Thread(new ParameterizedThreadStart(this.listenClient));
                    x.Start(pTcpClient);
                }
                catch (ThreadAbortException e)
                {
                    // Abort from shutdown ends the loop. Any other exception is ignored, and the
                    // loop goes back to accepting.
                    break;
                }
                catch (System.Exception e)
                {

                }
            }
        }
        //***************************************************************
        private void listenClient(object client)
        {
            // Runs on a client's own thread until the peer closes the connection, the socket fails
            // or shutdown is set.
            TcpClient pTcpClient = (TcpClient)client;
            NetworkStream pTcpStream = pTcpClient.GetStream();
            lock (m_mTcpStreams)
            {
                // The stream is recorded under the same endpoint key that listen used for the
                // client.
                m_mTcpStreams.Add(pTcpClient.Client.RemoteEndPoint, pTcpStream);
            }
            // At most 4096 bytes are read per call, and nothing carries over between reads. A
            // command split across two reads is therefore handled as two separate texts.
            byte[] pBuffer = new byte[4096];
            string sReceivedText = "";
            int iBytesRead;
            IPEndPoint IPeClient = null;
            try
            {
                // RemoteEndPoint is not always an IPEndPoint; in that case the as-cast gives null,
                // and the trace shows no address.
                IPeClient = pTcpClient.Client.RemoteEndPoint as IPEndPoint;
            }
            catch (System.Exception e) { }

            // Captured once, because RemoteEndPoint can't be read after the socket is closed, and
            // the same key is needed to remove both entries at the end.
            EndPoint eClient = pTcpClient.Client.RemoteEndPoint;
            while (!m_bshutdown)
            {
                // Before each read, if the global matrix-start flag is clear and no background
                // close is in progress, the view folder is dropped and rebuilt and the per-field
                // camera cache is cleared. The next showCamera calls then fill every field again.
                // buildLayouts sets the flag, so this happens once per clearing.
                if (!Global.@global.Instance.bStartMatrix)
                {
                    if (!Global.@global.b_background_close)
                    {
                        m_ciGroupItemNew = null;
                        Global.@global.Instance.m_ciTempGroupItem = null;
                        buildLayouts();
                        Global.@global.Instance.m_View_Camera.Clear();
                    }
                }
                iBytesRead = 0;
                try
                {
                    // Blocks until data arrives, the peer closes the connection or the socket is
                    // closed by shutdown.
                    iBytesRead = pTcpStream.Read(pBuffer, 0, 4096);
                }
                catch
                {
                    break;  //socket error
                }
                // A read of zero bytes means the peer closed the connection.
                if (iBytesRead == 0)
                {
                    break;
                }
                // ASCII decoding turns every byte above 127 into '?', so the peer must
                // percent-encode any non-ASCII name.
                sReceivedText = System.Text.Encoding.ASCII.GetString(pBuffer, 0, iBytesRead);
                Trace.WriteLine(" clientReceived(eClient " + eClient + ", sReceivedText " + sReceivedText + ", IPeClient" + IPeClient + ")");
                // While a background close is flagged, received text is not processed, and
                // "^Logout" is broadcast to all clients instead.
                if (!Global.@global.b_background_close)
                {
                    clientReceived(eClient, sReceivedText, IPeClient);
                }
                else
                {
                    send("^Logout");
                }
            }
            // Each dictionary is locked separately, so send may still iterate the client list
            // until the removal here.
            lock (m_mTcpClients)
            {
                m_mTcpClients.Remove(eClient);
            }
            lock (m_mTcpStreams)
            {
                m_mTcpStreams.Remove(eClient);
            }
            pTcpClient.Close();
            m_bConnect = false;
        }
        //***************************************************************
        private void clientReceived(EndPoint eClient, string msg, IPEndPoint IPeClient)
        {
            try
            {
                // Splits on carriage return only; prMessages strips line feeds later. For example,
                // "?ALIVE\r?SCREENS\r" yields "?ALIVE", "?SCREENS" and an empty trailing piece,
                // which the blank check skips.
                foreach (string x in msg.Split('\r'))
                {
                    if (x.Trim(' ') != "")
                    {
                        // The echo goes to every connected client, not only the sender, and it
                        // goes out before any reply that the command itself produces.
                        send("ECHO: " + x);       // Send answer to client
                        prMessages(x);             // Interpretate message
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception ends the handling of the remaining lines from this read.
                m_bWorking = false;
            }
        }

        /// <summary>
        /// Broadcasts one message, terminated by a carriage return, to every connected client.
        /// Messages that start with "&gt;&gt;&gt;" are dropped without being sent.
        /// </summary>
        public void send(string msg)
        {
            if (!msg.StartsWith(">>>"))
            {
                try
                {
                    // The lock is held for the whole broadcast. The listener and any exiting
                    // client threads wait until it ends, and messages sent from different threads
                    // are written one after another, not mixed.
                    lock (m_mTcpClients)
                    foreach (var pair in m_mTcpClients)
                    {
                        TcpClient pTcpClient = pair.Value;
                        if (pTcpClient != null)
                        {
                            // The stream is taken from the TcpClient itself, not from
                            // m_mTcpStreams.
                            NetworkStream pTcpStream = pTcpClient.GetStream();
                            if (pTcpStream != null)
                            {
                                // ASCII encoding turns any non-ASCII character into '?'. This is
                                // why names are URL-encoded before they are placed in replies.
                                byte[] bytesSent = Encoding.ASCII.GetBytes(msg + "\r");
                                pTcpStream.Write(bytesSent, 0, bytesSent.Length);
                                pTcpStream.Flush();
                            }

                        }
                    }
                }
                catch (System.Exception e)
                {
                    // An exception on one client ends this broadcast for the clients after it and
                    // clears m_bWorking.
                    m_bWorking = false;
                }
            }
        }

        /// <summary>
        /// Dispatches one command line by its prefix; fields are separated by '^'. ?SCREENS and
        /// ?CAMERAS are matched case-sensitively, every other command after ToUpper. Only ?ALIVE
        /// and ?CLOSEALERT^ return early; no line matches two of the prefixes below. Any exception,
        /// such as a non-numeric field, is logged together with the whole line.
        /// </summary>
        private void prMessages(string msg)
        {
            msg = msg.Replace("\r", "");
            msg = msg.Replace("\n", "");
            try
            {
                // "?ALIVE^cam" stores cam as the global dark camera and resets iDark. The "!alive"
                // reply goes out first, with or without a camera part.
                if (msg.ToUpper().StartsWith("?ALIVE"))
                {
                    send("!alive");

                    string[] p = msg.Split('^');
                    if (p.Count() > 1)
                    {
                        Global.@global.Instance.m_sDarkCamera = p[1];
                        Global.@global.Instance.iDark = 0;
                    }
                    return;
                }

                if (msg.StartsWith("?SCREENS"))
                {
                    foreach (Item item in Configuration.Instance.GetItemsByKind(Kind.Screen))
                    {
                        // Each screen is reported as its name followed by its FQID in parentheses.
                        // The "\n" here comes before the "\r" that send appends.
                        send(item.Name + "(" + item.FQID.ToString() + ")\n");
                    }
                }

                if (msg.StartsWith("?CAMERAS"))
                {
                    // Reports every camera in the global camera list as its name followed by its
                    // key in parentheses.
                    foreach (var pair in Global.@global.Instance.m_mCameraList)
                    {
                        send(pair.Value.Name + " (" + pair.Key + ")");
                    }
                }

                if (msg.ToUpper().StartsWith("?VIEWS"))
                {
                    try
                    {
                        // The view list is rebuilt from the configuration on every query, so views
                        // removed since the last query disappear.
                        m_mViewList.Clear();
                        foreach (Item itemWindow in Configuration.Instance.GetItemsByKind(Kind.View))
                        {
                            CheckChildren(itemWindow, itemWindow.Name);
                        }
                        foreach (var pair in m_mViewList)
                        {
                            string s = ": ";
                            foreach (Item element in pair.Value.GetChildren())
                            {
                                s = s + element + " ";
                            }
                            // One line per user-defined view: the caret path, the view's object
                            // id, and the number of its children, which are its fields.
                            send(pair.Key + "(" + pair.Value.FQID.ObjectId.ToString() + ") " + pair.Value.GetChildren().Count() + "\n");
                        }
                    }
                    catch (System.Exception e) { }
                }

                if (msg.ToUpper().StartsWith("?WINDOWS"))
                {
                    try
                    {
                        // For each window, one line with its name and FQID, followed by one line
                        // per view with its name, FQID and field count.
                        foreach (Item itemWindow in Configuration.Instance.GetItemsByKind(Kind.Window))
                        {
                            send(itemWindow.Name + itemWindow.FQID.ToString() + " : ");
                            if (itemWindow.HasChildren != VideoOS.Platform.HasChildren.No)
                            {
                                foreach (Item itemView in itemWindow.GetChildren())
                                {
                                    send(itemView.Name + itemView.FQID.ToString() + "  " + itemView.GetChildren().Count());
                                }
                            }
                        }
                    }
                    catch (System.Exception e) { }
                }

                // Form: ?SHOWALERT^alarmId^definitionId[^n]. The optional n picks one camera,
                // counted from 1; 0, or a missing n, keeps all cameras. int.Parse throws on a
                // non-numeric n, so the outer catch logs the line and no window is built.
                if (msg.ToUpper().StartsWith("?SHOWALERT^"))
                {
                    // ?SHOWALERT^alarmid^alarmdefinition^cameraview
                    string[] p = msg.Split('^');
                    int iShowAlertCam = 0;
                    if (p.Count() > 3)
                    {
                        iShowAlertCam = int.Parse(p[3]);
                    }
                    // Both the alarm id and the definition id are needed; with fewer fields the
                    // command does nothing.
                    if (p.Count() > 2)
                    {
                        string sAlarmID = p[1];    // alarm id fuer diese alarm cameras
                        string sAlarmDefinitionObjectid = p[2];    // alarmdefinition for corresponding cameras

                        buildQuadAlarmWindow(sAlarmID, sAlarmDefinitionObjectid, iShowAlertCam);
                    }

                }

                if (msg.ToUpper().StartsWith("?SHOWALERTCAMS^"))
                {
                    // ?SHOWALERTCAMS^alarmid^alarmdefinition
                    string[] p = msg.Split('^');
                    int iShowAlertCam = 0;
                    if (p.Count() > 2)
                    {
                        string sAlarmID = p[1];    // alarm id fuer diese alarm cameras
                        string sAlarmDefinitionObjectid = p[2];    // alarmdefinition for corresponding cameras

                        // This form always passes 0, so the window gets every camera that is
                        // found.
                        buildAlarmCamsWindow(sAlarmID, sAlarmDefinitionObjectid, iShowAlertCam);
                    }

                }

                if (msg.ToUpper().StartsWith("?CLOSEALERT^"))
                {
                    // Anything after the caret is ignored; every alarm window is closed.
                    windowAndViewManager.Instance.closeAlarmWindows();
                    return;
                }


                // Form: ?SHOW^camera^view^field, matched case-insensitively but split from the
                // original text. For example, "?SHOW^Cam1^Front%20Door^2" gives camera "Cam1",
                // view "Front Door" and field 2.
                if (msg.ToUpper().StartsWith("?SHOW^"))
                {
                    // ?SHOW^camera^view^field
                    string[] p = msg.Split('^');
                    if (p.Count() > 3)
                    {
                        // Only the view part is URL-decoded; the camera part is used as sent.
                        string sViewobjectId = DecodeUrlString(p[2]);
                        string sCameraobjectId = p[1];
                        // Camera "0" is replaced by the global dark camera unless that camera is
                        // "leer". In that case "0" stays, and showCamera treats it as no camera.
                        if (sCameraobjectId == "0")
                        {
                            if (Global.@global.Instance.m_sDarkCamera != "leer")
                            {
                                sCameraobjectId = Global.@global.Instance.m_sDarkCamera;
                            }
                        }
                        // Convert.ToInt32 throws on a non-numeric field, which goes to the outer
                        // catch, so nothing is shown.
                        int iViewField = System.Convert.ToInt32(p[3]);
                        showCamera(sCameraobjectId, sViewobjectId, iViewField);
                    }
                }

                // Every caret field after the command is one checkView entry. For example,
                // "?SET^Name;2x2^Other;alarm;0;10;20;640;480" yields two entries.
                if (msg.ToUpper().StartsWith("?SET") || msg.ToUpper().StartsWith("?LAY"))
                {
                    string[] parts = msg.Split('^');
                    if (parts.Count() > 1)
                    {
                        for (int i = 1; i < parts.Count(); i++)
                        {
                            checkView(parts[i]);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Error in prMessages(" + msg + ") " + e.ToString());
            }

        }

        //*******************************************************************
        private void buildLayouts()
        {
            try
            {
                // The global temporary group is created only when it is null and then reused.
                // After the matrix-start flag is cleared, client threads null both references, so
                // this call recreates both.
                if (Global.@global.Instance.m_ciTempGroupItem == null)
                {
                    Global.@global.Instance.m_ciTempGroupItem = ClientControl.Instance.CreateTemporaryGroupItem("DALTEDOR");
                }
                if (m_ciGroupItemNew == null)
                {
                    // The "active" folder holds every view that checkView creates; it is a
                    // View-kind child without a folder type.
                    m_ciGroupItemNew = Global.@global.Instance.m_ciTempGroupItem.AddChild("active", Kind.View, FolderType.No);
                }
                // Set only when both creations succeeded, so a failure here leads to another
                // rebuild attempt before the client's next read.
                Global.@global.Instance.bStartMatrix = true;
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Collects camera object ids for an alarm and opens the alarm-cameras window with them.
        /// The first source is the alarm's own reference list, fetched from the master site's alarm
        /// client. Only when that yields no ids does it fall back to the cached alarm definition's
        /// related camera list. No window is opened when both sources are empty.
        /// </summary>
        private void buildAlarmCamsWindow(string sAlarmId, string sAlarmDefinitionObjectid, int iShowAlertCam)
        {
            try
            {
                String[] p = new String[0];
                ReferenceList rl = new ReferenceList();
                AlarmClientManager m = new AlarmClientManager();
                // A new alarm client manager is made on every call, and it always talks to the
                // master site's server.
                IAlarmClient ac = m.GetAlarmClient(EnvironmentManager.Instance.MasterSite.ServerId);
                Alarm r = null;
                // new Guid throws on a malformed id. There is no inner try here, so the outer
                // catch logs the error and no fallback to the definition is tried.
                r = ac.Get(new Guid(sAlarmId));     // get cameras of alarm 
                if (r != null)
                {
                    // building cameras for alarm window from alarm's cameras
                    rl = r.ReferenceList;
                    if (rl != null)
                    {
                        int i = rl.Count;
                        if (i > 0)
                        {
                            // The array is sized to the reference count and filled with each
                            // reference's object id as a string.
                            p = new String[i];
                            int n = 0;
                            foreach (Reference reference in rl)
                            {
                                p[n++] = reference.FQID.ObjectId.ToString();
                            }
                        }
                    }
                }

                // only in case no related cameras
                if (p.Count() < 1)
                {
                    // getting related camera list from alarm definition

                    AlarmDefinition pAlarmDefinition = null;
                    // Definitions are looked up in the global cache by object id string; an
                    // unknown id leaves pAlarmDefinition null, and nothing is built.
                    if (Global.@global.Instance.m_mAlertDefConfDict.ContainsKey(sAlarmDefinitionObjectid))
                    {
                        pAlarmDefinition = Global.@global.Instance.m_mAlertDefConfDict[sAlarmDefinitionObjectid];
                    }
                    Trace.WriteLine(" AlarmDefinition " + pAlarmDefinition?.Name);
                    if (pAlarmDefinition != null)
                    {
                        string sCameraList = pAlarmDefinition.RelatedCameraList;
                        Trace.WriteLine(sCameraList);
                        // Removes "Camera[" and "]" and splits on commas. For example, a list
                        // "Camera[a],Camera[b]" gives {"a","b"}. An empty list leaves p empty.
                        sCameraList = sCameraList.Replace("Camera[", "");
                        sCameraList = sCameraList.Replace("]", "");
                        if (sCameraList != "")
                        {
                            p = sCameraList.Split(',');
                        }
                    }
                }
                if (p.Count() > 0)
                {
                    // Only reached with at least one id; the array is passed as built.
                    windowAndViewManager.Instance.buildAlarmCamsWindows(p);
                }
            }
            catch (System.Exception e)
            {
                string sInnerText = "";
                // The inner exception's message, when present, is added to the trace, since
                // platform calls often wrap the real cause.
                if (e.InnerException != null)
                {
                    if (e.InnerException.Message != null)
                    {
                        sInnerText = " (" + e.InnerException.Message + ")";
                    }
                }
                Trace.WriteLine("ERROR buildAlarmCamsWindow(String sAlarmId '"+ sAlarmId+ "', String sAlarmDefinitionObjectid '"+ sAlarmDefinitionObjectid+ "', int iShowAlertCam) '"+ iShowAlertCam+"' )\n " + e.Message + "\n" + sInnerText);
            }
        }

        /// <summary>
        /// Works like buildAlarmCamsWindow, but also takes playback timing from the alarm and can
        /// narrow the window to one camera. Offset and duration default to 30 seconds each.
        /// Fetching the alarm has its own try, so a malformed alarm id still falls through to the
        /// definition's camera list.
        /// </summary>
        private void buildQuadAlarmWindow(String sAlarmId, String sAlarmDefinitionObjectid, int iShowAlertCam)
        {
            try
            {
                int iOffsetSeconds = 30;
                int iDurationSeconds = 30;
                String sAlarmEventHeaderTime = "";
                String[] p = new String[0];
                ReferenceList rl = new ReferenceList();

                AlarmClientManager m = new AlarmClientManager();
                IAlarmClient ac = m.GetAlarmClient(EnvironmentManager.Instance.MasterSite.ServerId);
                Alarm r = null;
                try
                {
                    r = ac.Get(new Guid(sAlarmId));     // get cameras of alarm 
                    if (r != null)
                    {
                        DateTime d1, d2, d3;
                        // The event time is formatted in local time as "yyyy-MM-dd HH:mm:ss" and
                        // passed to the window builder; it stays empty when the alarm couldn't be
                        // read.
                        sAlarmEventHeaderTime = r.EventHeader.Timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        // building cameras for alarm window from alarm's cameras
                        rl = r.ReferenceList;
                        d1 = r.StartTime.ToLocalTime();
                        d2 = r.EventHeader.Timestamp.ToLocalTime();
                        d3 = r.EndTime.ToLocalTime();
                        // Times are used only when the event's year is above 2000, and each bound
                        // only when its own year is too; otherwise the 30-second defaults stay.
                        // The offset is event minus start, and the duration is end minus event.
                        // For example, a start of 10:00:00, an event at 10:00:45 and an end at
                        // 10:02:00 give an offset of 45 and a duration of 75.
                        if (d2.Year > 2000)
                        {
                            if (d1.Year > 2000)
                            {
                                // The cast to int drops fractional seconds.
                                iOffsetSeconds = (int)d2.Subtract(d1).TotalSeconds;
                            }
                            if (d3.Year > 2000)
                            {
                                iDurationSeconds = (int)d3.Subtract(d2).TotalSeconds;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error Exception Getting Alarm " + e.Message);
                }

                p = new String[0];
                int i = 0;
                // rl is still the empty list created above when the alarm fetch failed or returned
                // null, so the count is 0 and the definition path is taken.
                if (rl != null)
                {
                    i = rl.Count;
                }
                if (i > 0)
                {
                    p = new String[i];
                    int n = 0;
                    foreach (Reference reference in rl)
                    {
                        p[n++] = reference.FQID.ObjectId.ToString();
                    }
                }
                else
                {

                    // getting related camera list from alarm definition

                    AlarmDefinition pAlarmDefinition = null;
                    if (Global.@global.Instance.m_mAlertDefConfDict.ContainsKey(sAlarmDefinitionObjectid))
                    {
                        pAlarmDefinition = Global.@global.Instance.m_mAlertDefConfDict[sAlarmDefinitionObjectid];
                    }
                    Trace.WriteLine(" sAlarmEventHeaderTime " + sAlarmEventHeaderTime + " AlarmDefinition " + pAlarmDefinition?.Name + " > " + r?.State);
                    if (pAlarmDefinition != null)
                    {
                        string sCameraList = pAlarmDefinition.RelatedCameraList;
                        Trace.WriteLine(sCameraList);
                        sCameraList = sCameraList.Replace("Camera[", "");
                        sCameraList = sCameraList.Replace("]", "");
                        if (sCameraList != "")
                        {
                            p = sCameraList.Split(',');
                        }
                    }
                }
                // The check on the first element also rejects the one-element array that splitting
                // a list of only blanks or commas can produce.
                if (p.Count() > 0 && p[0] != "")
                {
                    // iShowAlertCam counts from 1. With cameras {a,b,c}, a value of 2 picks b, and
                    // 5 is beyond the list, so it falls back to a.
                    if (iShowAlertCam > 0) // only build one alert cam
                    {
                        String[] p2 = new String[1];
                        if (p.Count() >= iShowAlertCam)
                        {
                            p2[0] = p[iShowAlertCam - 1];
                        }
                        else
                        {
                            p2[0] = p[0];
                        }
                        windowAndViewManager.Instance.buildQuadAlarmWindows(p2, sAlarmEventHeaderTime, true, iOffsetSeconds, iDurationSeconds);
                    }
                    else
                    {
                        windowAndViewManager.Instance.buildQuadAlarmWindows(p, sAlarmEventHeaderTime, true, iOffsetSeconds, iDurationSeconds);
                    }

                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("ERROR buildQuadAlarmWindow(" + sAlarmId + "(sAlarmId) " + sAlarmDefinitionObjectid + "(sAlarmDefinitionObjectid) " + e.Message);
            }
        }

        /// <summary>
        /// Handles one ?SET or ?LAY entry, either name;type or name;type;id;x;y;w;h, with the name
        /// URL-encoded. If some window already holds a view whose object id or name matches the
        /// name, that view's layout is rebuilt when the type has changed. Otherwise a full entry
        /// opens a search window, an alarm window or a floating window with a new view. After a
        /// floating window opens, the main window is selected again.
        /// </summary>
        private void checkView(String msg)
        {
            VideoOS.Platform.Item windowToCheck = null;
            VideoOS.Platform.Item viewToCheck = null;
            bool bShowedCamera = false;
            try
            {
                string[] data = msg.Split(';');
                string sCameraId = "";
                String name = "";
                string typ = "";
                int x = -1;
                int y = -1;
                int w = -1;
                int h = -1;
                bool bMultiWindow = true;
                // With a single field, name and type stay empty, and reading data[1] below throws,
                // so the entry is only logged.
                if (data.Count() > 1)
                {
                    sCameraId = DecodeUrlString(data[0]);
                    // The same decoded first field serves both as the lookup key for existing
                    // views and as the name of any view created.
                    name = DecodeUrlString(data[0]);
                    typ = data[1].ToLower();
                }
                // Seven or more fields switch to single-window mode, with x, y, w and h taken from
                // the fourth to seventh fields; a non-numeric value throws, and the entry is only
                // logged.
                if (data.Count() > 6)
                {
                    int idOnDisplay = Convert.ToInt32(data[2]);
                    x = Convert.ToInt32(data[3]);
                    y = Convert.ToInt32(data[4]);
                    w = Convert.ToInt32(data[5]);
                    h = Convert.ToInt32(data[6]);
                    bMultiWindow = false;
                }

                // Compared before lower-casing, so only the exact type "Recherche" stores the
                // name. sendOpenWindowsSize later reports a "Voralarm" view under this stored
                // name.
                if (DecodeUrlString(data[1]) == "Recherche")     // Store name of last search window
                {
                    s_recherche_tx = DecodeUrlString(data[0]);
                }

                Item windowToOpen = null;
                Item viewToOpen = null;
                bool bexisting = false;
                foreach (Item itemWindow in Configuration.Instance.GetItemsByKind(Kind.Window))
                {
                    if (itemWindow.Properties.ContainsKey("Location.X") && itemWindow.Properties.ContainsKey("Location.Y") &&
                        itemWindow.Properties.ContainsKey("Size.Width") && itemWindow.Properties.ContainsKey("Size.Height"))
                    {
                        int x1 = int.Parse(itemWindow.Properties["Location.X"]);
                        int y1 = int.Parse(itemWindow.Properties["Location.Y"]);
                        int w1 = int.Parse(itemWindow.Properties["Size.Width"]);
                        int h1 = int.Parse(itemWindow.Properties["Size.Height"]);
                        Rectangle rect = new Rectangle(new Point(x1, y1), new Size(w1, h1));
                    }

                    // The window with this name is kept for the final reselection; if several
                    // windows match, the last one wins.
                    if (itemWindow.Name == "Hauptfenster" || itemWindow.Name == "Main Window")
                    {
                        windowToCheck = itemWindow;
                    }

                    if (itemWindow.HasChildren != VideoOS.Platform.HasChildren.No)
                    {
                        foreach (Item itemView in itemWindow.GetChildren())
                        {
                            if (!bexisting)
                            {
                                // The first view in any window whose object id equals the key, or
                                // whose name matches it ignoring case, is taken; later matches are
                                // skipped.
                                if (itemView.FQID.ObjectId.ToString() == sCameraId || itemView.Name.ToLower() == sCameraId.ToLower())
                                {
                                    bexisting = true;
                                    viewToOpen = itemView;
                                    windowToOpen = itemWindow;
                                }
                            }
                        }
                    }
                }






                if (bexisting)
                {
                    // An existing view is changed only when a layout has been recorded for this
                    // name and differs from the new type. A name not yet recorded here is left
                    // unchanged.
                    if (m_dNameLayout.ContainsKey(name) && m_dNameLayout[name] != typ)
                    {
                        // The layout is swapped in two rounds. A "temp" view with the new layout
                        // is shown in the window so that the old view of this name can be removed.
                        // Then a new view under the real name is added and shown, and "temp" is
                        // removed.
                        MultiWindowCommandData pSetViewCommandData = new MultiWindowCommandData();
                        pSetViewCommandData.MultiWindowCommand = "SetViewInWindow";
                        pSetViewCommandData.Window = windowToOpen.FQID;

                        VideoOS.Platform.Client.ViewAndLayoutItem pViewAndLayoutItemX = m_ciGroupItemNew.AddChild("temp", Kind.View, FolderType.UserDefined) as VideoOS.Platform.Client.ViewAndLayoutItem;
                        // Falls back to the "1x1" layout when the type is not a known layout key.
                        pViewAndLayoutItemX.Layout = Global.@global.Instance.m_dLayouts["1x1"];
                        if (Global.@global.Instance.m_dLayouts.ContainsKey(typ))
                        {
                            pViewAndLayoutItemX.Layout = Global.@global.Instance.m_dLayouts[typ];
                        }
                        m_dNameLayout[name] = typ;
                        // Saving and signalling the property change run on the UI thread, in this
                        // order, before the new child is looked up.
                        ClientControl.Instance.CallOnUiThread(delegate ()
                        {
                            pViewAndLayoutItemX.Save();
                        });
                        ClientControl.Instance.CallOnUiThread(delegate ()
                        {
                            Global.@global.Instance.m_ciTempGroupItem.PropertiesModified();
                        });
                        // The lookup goes by name, so it finds the first child called "temp".
                        Item viewTempForSwitcher = m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals("temp"));
                        pSetViewCommandData.View = viewTempForSwitcher.FQID;
                        SendMessageOnUiThread(new Message(MessageId.SmartClient.MultiWindowCommand, pSetViewCommandData));

                        try
                        {
                            viewTempForSwitcher = m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(name));
                            if (viewTempForSwitcher != null)
                            {
                                // Removes the old view of this name while the window shows "temp".
                                m_ciGroupItemNew.RemoveChild(viewTempForSwitcher);
                            }
                        }
                        catch (System.Exception e)
                        {
                            Trace.WriteLine(e.ToString());
                        }
                        ClientControl.Instance.CallOnUiThread(delegate ()
                        {
                            pViewAndLayoutItemX.Save();
                        });
                        ClientControl.Instance.CallOnUiThread(delegate ()
                        {
                            Global.@global.Instance.m_ciTempGroupItem.PropertiesModified();
                        });

                        // The replacement view carries the real name, so later checkView and
                        // showCamera calls find it by that name.
                        pViewAndLayoutItemX = m_ciGroupItemNew.AddChild(name, Kind.View, FolderType.UserDefined) as VideoOS.Platform.Client.ViewAndLayoutItem;
                        pViewAndLayoutItemX.Layout = Global.@global.Instance.m_dLayouts["1x1"];
                        if (Global.@global.Instance.m_dLayouts.ContainsKey(typ))
                        {
                            pViewAndLayoutItemX.Layout = Global.@global.Instance.m_dLayouts[typ];
                        }
                        m_dNameLayout[name] = typ;
                        ClientControl.Instance.CallOnUiThread(delegate ()
                        {
                            pViewAndLayoutItemX.Save();
                        });
                        ClientControl.Instance.CallOnUiThread(delegate ()
                        {
                            Global.@global.Instance.m_ciTempGroupItem.PropertiesModified();
                        });
                        // This lookup can't find a previous view of this name, because that view
                        // was removed above.
                        viewTempForSwitcher = m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(name));
                        pSetViewCommandData.View = viewTempForSwitcher.FQID;
                        SendMessageOnUiThread(new Message(MessageId.SmartClient.MultiWindowCommand, pSetViewCommandData));

                        try
                        {
                            // "temp" is removed only after the window has switched to the new
                            // view.
                            viewTempForSwitcher = m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals("temp"));
                            if (viewTempForSwitcher != null)
                            {
                                m_ciGroupItemNew.RemoveChild(viewTempForSwitcher);
                            }
                        }
                        catch (System.Exception e)
                        {
                            Trace.WriteLine(e.ToString());
                        }
                        ClientControl.Instance.CallOnUiThread(delegate ()
                        {
                            pViewAndLayoutItemX.Save();
                        });
                        ClientControl.Instance.CallOnUiThread(delegate ()
                        {
                            Global.@global.Instance.m_ciTempGroupItem.PropertiesModified();
                        });
                    }
                }
                else if (!bMultiWindow && typ == "recherche")
                {
                    // A full "recherche" entry is passed on with its rectangle and creates no view
                    // here.
                    windowAndViewManager.Instance.addQuadAlarmWindow(name, new Rectangle(new Point(x, y), new Size(w, h)));
                }
                else if (!bMultiWindow && typ == "alarm")
                {
                    // A full "alarm" entry is handled in the same way by the alarm-cameras window.
                    windowAndViewManager.Instance.addAlarmCamsWindow(name, new Rectangle(new Point(x, y), new Size(w, h)));
                }

                else if (!bMultiWindow && typ != "recherche" && typ != "alarm")
                {
                    // Sends an M^ line for this name with position and size all zero before the
                    // window is opened.
                    send("M^^" + EncodeStringUrl(name) + "^0^0^0^0");

                    try
                    {
                        // Removes any earlier view of the same name, so the new one is the only
                        // match for the lookup below.
                        Item viewTempForSwitcher = m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(name));
                        if (viewTempForSwitcher != null)
                        {
                            m_ciGroupItemNew.RemoveChild(viewTempForSwitcher);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }

                    // The floating window goes to the first configured screen, if there is one.
                    Item itemScreen = Configuration.Instance.GetItemsByKind(Kind.Screen).FirstOrDefault<Item>();

                    // The new view uses the layout named by the type, or "1x1" when the type is
                    // unknown.
                    VideoOS.Platform.Client.ViewAndLayoutItem pViewAndLayout1x1 = (VideoOS.Platform.Client.ViewAndLayoutItem)m_ciGroupItemNew.AddChild(name, Kind.View, FolderType.UserDefined);
                    m_mViewAndLayoutItems[name] = pViewAndLayout1x1;
                    pViewAndLayout1x1.Layout = Global.@global.Instance.m_dLayouts["1x1"];
                    if (Global.@global.Instance.m_dLayouts.ContainsKey(typ))
                    {
                        pViewAndLayout1x1.Layout = Global.@global.Instance.m_dLayouts[typ];
                    }
                    m_dNameLayout[name] = typ;
                    ClientControl.Instance.CallOnUiThread(delegate ()
                    {
                        pViewAndLayout1x1.Save();
                    });
                    ClientControl.Instance.CallOnUiThread(delegate ()
                    {
                        Global.@global.Instance.m_ciTempGroupItem.PropertiesModified();
                    });

                    // The first configured window is used as the source window for the open
                    // command.
                    Item itemWindowSource = Configuration.Instance.GetItemsByKind(Kind.Window).FirstOrDefault<Item>();
                    Item viewTemp = m_ciGroupItemNew.GetChildren().FirstOrDefault(v => v.Name.Equals(name));

                    // Clearing the per-field camera cache makes showCamera send every camera
                    // again, even ones it has sent before.
                    Global.@global.Instance.m_View_Camera.Clear();

                    MultiWindowCommandData pMultiWindowCommandData;
                    pMultiWindowCommandData = new MultiWindowCommandData();
                    if (itemScreen != null)
                    {
                        pMultiWindowCommandData.Screen = itemScreen.FQID;
                    }
                    pMultiWindowCommandData.Window = itemWindowSource.FQID;
                    pMultiWindowCommandData.View = viewTemp.FQID;
                    pMultiWindowCommandData.X = x;
                    pMultiWindowCommandData.Y = y;

                    pMultiWindowCommandData.Height = h;
                    pMultiWindowCommandData.Width = w;

                    pMultiWindowCommandData.MultiWindowCommand = "OpenFloatingWindow";

                    pMultiWindowCommandData.PlaybackSupportedInFloatingWindow = false;

                    Collection<object> list1 = SendMessageOnUiThread(new Message(MessageId.SmartClient.MultiWindowCommand, pMultiWindowCommandData));

                    // A reply means the window opened. Its first element is taken as the new
                    // window's FQID; it is recorded under the name and, when a screen exists,
                    // mapped to that screen.
                    if (list1.Count() > 0)
                    {
                        bShowedCamera = true;
                        FQID retFQID = list1[0] as FQID;
                        if (itemScreen != null)
                        {
                            m_dWindowFQIDscreenFQID[retFQID] = itemScreen.FQID;
                        }

                        m_dNameWindowFQID[name] = retFQID;
                    }

                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e.ToString());
            }

            // Runs only after a floating window has opened and the main window was found. The loop
            // below leaves childView set to the main window's last view, which is selected again
            // with SelectWindow.
            if (windowToCheck != null && bShowedCamera)
            {
                Item childView = null;
                if (windowToCheck.HasChildren != VideoOS.Platform.HasChildren.No)
                {
                    foreach (Item itemView in windowToCheck.GetChildren())
                    {
                        childView = itemView;
                    }
                }
                MultiWindowCommandData pMultiWindowCommandDataSecond;
                pMultiWindowCommandDataSecond = new MultiWindowCommandData();
                pMultiWindowCommandDataSecond.Window = windowToCheck.FQID;
                pMultiWindowCommandDataSecond.View = childView.FQID;
                pMultiWindowCommandDataSecond.MultiWindowCommand = "SelectWindow";
                pMultiWindowCommandDataSecond.PlaybackSupportedInFloatingWindow = true;
                ClientControl.Instance.CallOnUiThread(delegate ()
                {
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.MultiWindowCommand, pMultiWindowCommandDataSecond));
                });
            }
        }

        /// <summary>
        /// Reports the geometry of every window except the main window. For each view of a window
        /// that has all four location and size properties, one M^ line is sent with the window
        /// name, the cleaned view name and the rectangle. Windows without those properties keep an
        /// empty rectangle and are not reported.
        /// </summary>
        public void sendOpenWindowsSize()
        {
            foreach (Item itemWindow in Configuration.Instance.GetItemsByKind(Kind.Window))
            {
                if (itemWindow.Name != "Hauptfenster" && itemWindow.Name != "Main Window")
                {
                    Rectangle rect = new Rectangle();
                    if (itemWindow.Properties.ContainsKey("Location.X") && itemWindow.Properties.ContainsKey("Location.Y") &&
                        itemWindow.Properties.ContainsKey("Size.Width") && itemWindow.Properties.ContainsKey("Size.Height"))
                    {
                        int x = int.Parse(itemWindow.Properties["Location.X"]);
                        int y = int.Parse(itemWindow.Properties["Location.Y"]);
                        int w = int.Parse(itemWindow.Properties["Size.Width"]);
                        int h = int.Parse(itemWindow.Properties["Size.Height"]);
                        rect = new Rectangle(new Point(x, y), new Size(w, h));
                    }
                    if (itemWindow.HasChildren != VideoOS.Platform.HasChildren.No)
                    {
                        foreach (Item itemView in itemWindow.GetChildren())
                        {
                            if (!rect.IsEmpty)
                            {
                                if (!m_mViewRects.ContainsKey(itemView.Name))
                                {
                                    m_mViewRects[itemView.Name] = new Rectangle();
                                }
                                string sName = itemView.Name;
                                // Drops everything up to the last ']' and then trims spaces, so
                                // "[2] Lobby" becomes "Lobby".
                                int pos = sName.LastIndexOf(']');
                                if (pos > -1)
                                {
                                    sName = sName.Substring(pos + 1);
                                }
                                sName = sName.Trim(' ');
                                // A "Voralarm" view is reported under the last search name stored
                                // by checkView, or "Recherche" when none is stored, and with its
                                // width and height doubled.
                                if (EncodeStringUrl(sName) == "Voralarm")
                                {
                                    if (s_recherche_tx != "")
                                    {
                                        sName = s_recherche_tx;
                                    }
                                    else
                                    {
                                        sName = "Recherche";
                                    }
                                    rect.Width = rect.Width * 2;
                                    rect.Height = rect.Height * 2;
                                }
                                // Views named "Alarmbild", "Nachalarm" or "Livebild" are not
                                // reported.
                                if (EncodeStringUrl(sName) != "Alarmbild" && EncodeStringUrl(sName) != "Nachalarm" && EncodeStringUrl(sName) != "Livebild")
                                {
                                    sendWindowSize(itemWindow.Name, sName, rect);
                                }
                            }
                        }

                    }
                }
            }
        }

        public void sendWindowSize(string sWindow, string name, Rectangle rect)
        {
            // Line format: M^window^encodedName^x^y^width^height, where only the view name is
            // encoded. For example, window "Screen 2", view "Lobby" and rectangle (100,50,800,600)
            // give "M^Screen 2^Lobby^100^50^800^600".
            send("M^" + sWindow + "^" + EncodeStringUrl(name) + "^" + Convert.ToString(rect.Location.X) + "^" + Convert.ToString(rect.Location.Y) + "^" + Convert.ToString(rect.Width) + "^" + Convert.ToString(rect.Height));
        }


        Collection<object> SendMessageOnUiThread(VideoOS.Platform.Messaging.Message message)
        {
            // Runs SendMessage on the UI thread and returns its replies. list stays null unless
            // the delegate has run by the time CallOnUiThread returns.
            Collection<object> list = null;
            ClientControl.Instance.CallOnUiThread(delegate ()
            {
                list = EnvironmentManager.Instance.SendMessage(message);
            });
            return list;
        }
        /// <summary>
        /// Puts a camera into one field of a view. m_View_Camera keeps the last camera per
        /// view-and-field key, so a repeated request does nothing. The view is found by object id
        /// or by name prefix, and the camera by key or by name prefix in the global camera list.
        /// The field counts from 1 and is clipped to the view's field count. When no camera is
        /// found, the dark camera is used, unless it is "leer"; then the field is emptied.
        /// </summary>
        private void showCamera(string sCameraObjectId, string sViewObjectId, int iViewField)
        {
            try
            {
                VideoOS.Platform.Item itemWindow = null;
                VideoOS.Platform.Item viewToCheck = null;
                string sCameraId = "";
                VideoOS.Platform.Item cameraToCheck = null;
                bool bignore = false;
                try
                {
                    // The key is the view text followed by the field number; for example, "Front
                    // Door" and 2 give "Front Door2".
                    string sViewFieldKey = sViewObjectId + iViewField.ToString();
                    if (Global.@global.Instance.m_View_Camera.ContainsKey(sViewFieldKey))
                    {
                        if (Global.@global.Instance.m_View_Camera[sViewFieldKey] == sCameraObjectId)
                        {
                            // The same camera is already in this field, so nothing is sent.
                            return;
                        }
                        else
                        {
                            Global.@global.Instance.m_View_Camera[sViewFieldKey] = sCameraObjectId;
                            // A changed camera updates the existing key; bignore then stops the
                            // Add below from throwing on the duplicate key.
                            bignore = true;
                        }
                    }
                    if (!bignore)
                    {
                        Global.@global.Instance.m_View_Camera.Add(sViewFieldKey, sCameraObjectId);
                    }

                    bignore = false;
                    foreach (Item itemWindow1 in Configuration.Instance.GetItemsByKind(Kind.Window))
                    {
                        if (!bignore)
                        {
                            if (itemWindow1.HasChildren != VideoOS.Platform.HasChildren.No)
                            {
                                foreach (Item itemView in itemWindow1.GetChildren())
                                {
                                    // Matches by exact object id or by name prefix ignoring case;
                                    // for example, "front" matches "Front Door".
                                    if (itemView.FQID.ObjectId.ToString() == sViewObjectId || itemView.Name.ToLower().StartsWith(sViewObjectId.ToLower()))
                                    {
                                        bignore = true;
                                        itemWindow = itemWindow1;
                                        viewToCheck = itemView;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e) { }

                try
                {
                    if (viewToCheck != null)
                    {
                        // Clamps the field to the view's field count: a view with 4 fields and a
                        // request for 6 uses field 4. A field of 0 stays 0 and is rejected below.
                        if (viewToCheck.GetChildren().Count() <= iViewField)
                        {
                            iViewField = viewToCheck.GetChildren().Count();
                        }

                        if (sCameraObjectId != "" && sCameraObjectId != "0")
                        {
                            bignore = false;
                            foreach (var x in Global.@global.Instance.m_mCameraList)
                            {
                                if (!bignore)
                                {
                                    // Matches by camera key or by name prefix ignoring case; the
                                    // first matching entry wins.
                                    if (x.Key == sCameraObjectId || x.Value.Name.ToLower().StartsWith(sCameraObjectId.ToLower()))
                                    {
                                        cameraToCheck = x.Value;
                                        sCameraId = cameraToCheck.FQID.ObjectId.ToString();
                                        bignore = true;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e) { }

                VideoOS.Platform.Client.ViewAndLayoutItem pViewAndLayout = null;
                Dictionary<string, string> properties = new Dictionary<string, string>();
                // Needs a window, a view and a field of at least 1; otherwise nothing is changed.
                if (itemWindow != null && viewToCheck != null && iViewField > 0)
                {
                    try
                    {
                        pViewAndLayout = (VideoOS.Platform.Client.ViewAndLayoutItem)viewToCheck;
                        // Without a matched camera, the dark camera fills the field unless it is
                        // "leer", and the global bDark flag records that it was used.
                        if (sCameraId == "" && Global.@global.Instance.m_sDarkCamera != "leer")
                        {
                            sCameraId = Global.@global.Instance.m_sDarkCamera;
                            Global.@global.Instance.bDark = true;
                        }

                        if (sCameraId != "" && sCameraId != null)
                        {
                            if (cameraToCheck != null)
                            {
                                new VideoOS.Platform.Data.StreamDataSource(cameraToCheck).GetTypes();
                            }
                            // The camera is passed to the built-in camera view item through its
                            // "CameraId" property.
                            properties.Add("CameraId", sCameraId);
                            try
                            {
                                ClientControl.Instance.CallOnUiThread(delegate ()
                                {
                                    // InsertBuiltinViewItem takes an index counted from 0, so
                                    // field 2 goes to index 1.
                                    pViewAndLayout.InsertBuiltinViewItem(iViewField - 1, VideoOS.Platform.Client.ViewAndLayoutItem.CameraBuiltinId, properties);
                                });
                            }
                            catch (System.Threading.ThreadAbortException e)
                            {
                                Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + e.ToString());
                                // ResetAbort cancels a pending abort on this thread, so the
                                // calling client thread survives, and the field is not selected.
                                System.Threading.Thread.ResetAbort();
                                return;
                            }
                            catch (System.Exception e)
                            {
                                Trace.WriteLine("SutController::showCamera()select Exception" + e.ToString());
                                return;
                            }
                        }
                        else
                        {
                            try
                            {
                                ClientControl.Instance.CallOnUiThread(delegate ()
                                {
                                    // With no camera id, the field gets the built-in empty item
                                    // with no properties.
                                    pViewAndLayout.InsertBuiltinViewItem(iViewField - 1, VideoOS.Platform.Client.ViewAndLayoutItem.EmptyBuiltinId, properties);
                                }
                                );
                            }
                            catch (System.Threading.ThreadAbortException e)
                            {
                                Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + e.ToString());
                                System.Threading.Thread.ResetAbort();
                                return;
                            }
                            catch (System.Exception e)
                            {
                                Trace.WriteLine("SutController::showCamera()select Exception" + e.ToString());
                                return;
                            }
                        }
                        try
                        {
                            ClientControl.Instance.CallOnUiThread(delegate ()
                            {
                                // Selects the field that was just filled, using the same index
                                // counted from 0.
                                EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SetSelectedViewItemCommand,
                                new SetSelectedViewItemData { LayoutIndex = (iViewField - 1), MoveCommand = "Index" }));
                            }
                            );
                        }
                        catch (System.Threading.ThreadAbortException e)
                        {
                            Trace.WriteLine("SutController::showCamera()select ThreadAbortException" + e.ToString());
                            System.Threading.Thread.ResetAbort();
                            return;
                        }
                        catch (System.Exception e)
                        {
                            Trace.WriteLine("SutController::showCamera()select Exception" + e.ToString());
                            return;
                        }
                    }
                    catch (System.Exception e)
                    {

                    }
                }
            }
            catch (System.Exception e) { }
        }


        public void CurrentCamera(string sCameraId)
        {
            // Sends "*S^id" only when it differs from the last one sent, so repeated notifications
            // for the same camera produce one message.
            string s = "*S^" + sCameraId;
            if (s_CurrentCamera_Merker == s)
            {
                return;
            }
            s_CurrentCamera_Merker = s;
            send(s);
        }

        /// <summary>
        /// The last "*M" and "*S" strings sent, kept to suppress repeats; both start empty, so the
        /// first call always sends.
        /// </summary>
        string s_CurrentMonitor_Merker = "";
        string s_CurrentCamera_Merker = "";

        //****************************************
        public void CurrentMonitor()
        {

        }

        public void CurrentMonitor(string sCameraId)
        {
            // Builds "*M^window^encodedLayout^fieldIndex^layoutObjectId^camera" from the global
            // active window, layout and field. It is sent only when it differs from the previous
            // one.
            string s = "*M^" + Global.@global.Instance.ActiveWindow.Name + "^" + LsTcpServer.EncodeStringUrl(Global.@global.Instance.ActiveLayout.Name) + "^" + Convert.ToString(Global.@global.Instance.ActiveFieldIndex) + "^" + Global.@global.Instance.ActiveLayout.FQID.ObjectId.ToString() + "^" + sCameraId;
            if (s_CurrentMonitor_Merker == s)
            {
                return;
            }
            s_CurrentMonitor_Merker = s;
            send(s);
        }
        /// <summary>
        /// Name of the last search window stored by checkView; it stays empty until a "Recherche"
        /// entry arrives.
        /// </summary>
        string s_recherche_tx = "";

        public static List<Item> AllScreenList = new List<Item>();

        // Recursive rolling through view structure
        private void CheckChildren(Item parent, string path)
        {
            // Walks the tree recursively. A user-defined view is recorded under path^name and not
            // walked into; any other child that has children is walked with its name added to the
            // path. For example, group "Views" holding folder "Site" with view "Gate" gives the
            // key "Views^Site^Gate". Exceptions are swallowed, which ends the walk of that branch.
            try
            {
                string currentpath = path;
                List<Item> children = parent.GetChildren();
                if (children != null && children.Count() > 0)
                {
                    foreach (var child in children)
                    {
                        if (child.FQID.Kind == VideoOS.Platform.Kind.View && child.FQID.FolderType == VideoOS.Platform.FolderType.UserDefined)
                        {
                            m_mViewList[currentpath + "^" + child.Name] = child;
                        }
                        else
                        {
                            if (child.HasChildren != VideoOS.Platform.HasChildren.No)
                            {
                                CheckChildren(child, currentpath + "^" + child.Name);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            { }
        }

    }

    //******************************************************************
}
