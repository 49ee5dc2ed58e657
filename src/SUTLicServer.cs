/*
 * Runs a background UDP listener that receives datagrams and turns each one of six or more bytes
 * into an address string for SutController.checkMac. It also sets a global flag when the payload
 * text contains "SUT50". The constructor binds the socket and starts the thread at once. The
 * listen loop polls the socket and checks m_bShutdown between polls, so shutdown sets that flag
 * before closeListener aborts and joins the thread and closes the socket. send uses the same
 * UdpClient, so its datagrams leave from the listening port.
 */
using DALTEDOR;
using DALTEDOR.Global;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VideoOS.Platform;

namespace DALTEDOR
{
    /**********************************************************************/
    /* LICENSE SERVER                                                     */
    /**********************************************************************/
    public  class SutLicServer
    {
        /// <summary>
        /// Bound in startNetworkListener and shared by the listener thread and send; it stays null
        /// if binding threw, which is why closeListener tests it before closing.
        /// </summary>
        UdpClient m_pLicUdpListener;
        /// <summary>
        /// Passed by ref to Receive, which overwrites it with the sender's address, so after the
        /// first datagram it holds the last sender rather than the local port.
        /// </summary>
        System.Net.IPEndPoint m_pEndPoint;
        Thread m_ThreadUdp;
        int m_iNetworkPort;
        private SutController m_pSutController;
 
        /// <summary>
        /// Read by the listener thread on every loop pass; once true, the loop ends after its
        /// current poll or sleep.
        /// </summary>
        private bool m_bShutdown = false; 

        // Demo
        System.Threading.Timer m_pDemoTimer;
        private TimerCallback m_fDemoTimerFunction;

        /**********************************************************************************/
        /* Als Thread "Listener" ablaufen lassen.                                         */
        /**********************************************************************************/
        public SutLicServer(SutController pSutController, int iPort)
        {
            m_pSutController = pSutController;
            m_iNetworkPort = iPort;
            // Binding and thread start happen inside the constructor, so a port already in use is
            // only written to the error log and never thrown to the caller.
            startNetworkListener();
        }

        /// <summary>
        /// Runs on the finalizer thread when the object is collected and goes through the same
        /// shutdown path as an explicit call.
        /// </summary>
        ~SutLicServer()                                                       // destructor
        {
            shutdown();
        }

        /**********************************************************************************/
        /* Als Thread "Listener" ablaufen lassen.                                         */
        /**********************************************************************************/
        public void startNetworkListener()
        {
            try
            {
                // The thread object is created before the socket, so if binding throws, the thread
                // is never started.
                this.m_ThreadUdp = new Thread(listen);

                m_pLicUdpListener = new UdpClient(new System.Net.IPEndPoint(IPAddress.Parse("0.0.0.0"), m_iNetworkPort));
                m_pEndPoint = new IPEndPoint(IPAddress.Any, m_iNetworkPort);
                // Started last because listen reads both the socket and the endpoint as soon as it
                // runs.
                m_ThreadUdp.Start();
            }
            catch (SocketException socketException)
            {
                Global.@global.Instance.addToErrorLog("SocketException: " + socketException);
            }
            catch (System.Exception exception)
            {
                Global.@global.Instance.addToErrorLog("Exception: " + exception);
            }
        }//end start

        /**************************************************************************/
        /* Verbindung schliessen                                                  */
        /**************************************************************************/
        public void closeListener()
        {
            try
            {
                // Abort raises ThreadAbortException inside listen, which catches and resets it, so
                // Join returns once the loop has unwound; only then is the socket closed, so the
                // thread never polls a closed socket.
                m_ThreadUdp.Abort();
                m_ThreadUdp.Join();

                if (m_pLicUdpListener != null)
                {
                    m_pLicUdpListener.Close();
                }
            }
            catch (System.Exception error)
            {
                Global.@global.Instance.addToErrorLog("Error in Edit Watcher->closeListener. " + error.ToString());
            }
        }

        /**********************************************************************/
        /* SEND                                                               */
        /**********************************************************************/
        public void send(String sMessage, String sIp, int iPort)
        {
            try
            {
                byte[] udpData;
                // ASCII encoding turns every character above 127 into '?', so only 7-bit text
                // arrives intact.
                udpData = System.Text.Encoding.ASCII.GetBytes(sMessage);
                // Because the listening client sends, the datagram's source port is
                // m_iNetworkPort; any failure, including a client that never bound, is only
                // written to the console.
                m_pLicUdpListener.Send(udpData, udpData.Length, sIp, iPort);
            }
            catch (System.Exception error)
            {
                Console.WriteLine(error.ToString());
            }
        }//End send

        /**************************************************************************/
        /* LISTEN auf UDP Netwerk-Schnittstelle                                   */
        /* Receive data from UDP                                                  */
        /**************************************************************************/
        public void listen()
        {
            byte[] dgram2;
            byte[] struc = new byte[1];
            int i;
            string sUdpResult = "";

            try
            {
                while (!m_bShutdown)
                {
                    // Polling Available instead of blocking in Receive lets the loop notice
                    // m_bShutdown within about 10 ms.
                    if (m_pLicUdpListener.Available > 0)
                    {
                        dgram2 = m_pLicUdpListener.Receive(ref m_pEndPoint);

                        int iUdpLen = dgram2.Length;
                        // Datagrams shorter than six bytes are read and dropped without logging.
                        if (iUdpLen >= 6)
                        {
                            // Mische test MAC
                            string sMac = "";
                            // Builds a space-separated hex dump; a datagram of exactly the six
                            // bytes 0A 1B 2C 3D 4E 5F gives "0A 1B 2C 3D 4E 5F " with a trailing
                            // space, and that form is what checkMac receives for six-byte
                            // datagrams.
                            for (i = 0; i < dgram2.Length; i++)
                            {
                                struc[0] = dgram2[i];
                                sMac = sMac + BitConverter.ToString(struc, 0) + " ";
                            } // end for

                            // Longer datagrams discard the dump and take the six bytes starting at
                            // offset 44, each as two uppercase hex digits joined by colons; for
                            // example, bytes 00 11 22 33 44 55 there give "00:11:22:33:44:55".
                            if (dgram2.Length > 6)
                            {
                                sMac = "";
                                int k = 44;
                                struc[0] = dgram2[k];
                                sMac += BitConverter.ToString(struc, 0);
                                sMac += ":";
                                struc[0] = dgram2[k + 1];
                                sMac += BitConverter.ToString(struc, 0);
                                sMac += ":";
                                struc[0] = dgram2[k + 2];
                                sMac += BitConverter.ToString(struc, 0);
                                sMac += ":";
                                struc[0] = dgram2[k + 3];
                                sMac += BitConverter.ToString(struc, 0);
                                sMac += ":";
                                struc[0] = dgram2[k + 4];
                                sMac += BitConverter.ToString(struc, 0);
                                sMac += ":";
                                struc[0] = dgram2[k + 5];
                                sMac += BitConverter.ToString(struc, 0);
                            }

                            m_pSutController.checkMac(sMac);


                            // GET STRING
                            sUdpResult = System.Text.Encoding.ASCII.GetString(dgram2, 0, dgram2.Length);
                            // The marker is searched for across the whole decoded datagram,
                            // address bytes included, and the global flag is never cleared in this
                            // class.
                            if (sUdpResult.Contains("SUT50"))
                            {
                                DALTEDOR.Global.@global.bIst_ein_SUT50 = true;
                            }
                            Global.@global.Instance.addToLog("LicServer Received UDP: " + sUdpResult);
                        }
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the automatic re-raise, so the thread ends normally after
                // closeListener's Abort.
                Thread.ResetAbort();
            }
            catch (System.Exception error)
            {
                // Any other exception ends the listener thread for good; nothing in this class
                // starts it again.
                Global.@global.Instance.addToLog("Generic Exception Handler -> listen(): " + error.ToString());
            }
        }// end thread

        /**********************************************************************/
        /* SHUTDOW                                                            */
        /**********************************************************************/
        public void shutdown()
        {
            // The flag is set before closing, so a loop between polls stops on its own even if
            // Abort fails.
            m_bShutdown = true;
            try
            {
                closeListener();
            }
            catch (System.Exception error)
            {
                Global.@global.Instance.addToLog("Error in Watcher->shutdown. " + error.ToString());
            }
        }//End shutdown

        /**********************************************************************/
        /* prData                                                             */
        /**********************************************************************/
        public void prData(String sData, IPEndPoint refEndPoint)
        {
            // LicOk is set only when the sender's address already equals the controller's SutIp,
            // and the assignment writes that same address back; a different sender leaves SutIp
            // and LicOk unchanged.
            if (refEndPoint.Address.ToString() == m_pSutController.SutIp)
            {
                m_pSutController.SutIp = refEndPoint.Address.ToString();
                m_pSutController.LicOk = true;
            }
            prData(sData);
        }

        /**********************************************************************/
        /* prData                                                             */
        /**********************************************************************/
         public void prData(String sData)
         {
         }

    }
}
