/*
 * Receives the controller's UDP datagrams on a background thread and keeps SutController.SutIp
 * pointed at whoever sent the latest one. Each raw datagram is handed on to the controller's
 * SutTranslator. The constructor binds and starts the thread. listen polls the socket and stops
 * when m_bShutdown is set or the thread is aborted, and an exit without shutdown logs a restart
 * message and raises a global flag. prData is a separate text-command path that maps view, window
 * and show commands onto controller calls, and send reuses the bound socket.
 */
using DALTEDOR;
using DALTEDOR.Global;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VideoOS.Platform;

namespace DALTEDOR
{
    /**********************************************************************/
    /* SUT - SERVER                                                       */
    /**********************************************************************/
    public class SutServer
    {
        UdpClient m_pUdpListener;
        System.Net.IPEndPoint m_pEndPoint;
        Thread m_ThreadUdp;
        int m_iNetworkPort;
 
        private SutController m_pSutController;




        /// <summary>
        /// Checked by the listen loop and by its finally block, which uses it to tell a requested
        /// stop from any other exit.
        /// </summary>
        private bool m_bShutdown = false;  // Shut down UDP 


        /**********************************************************************************/
        /* Als Thread "Listener" ablaufen lassen.                                         */
        /**********************************************************************************/
        public SutServer(SutController pSutController, int iPort)
        {
            m_pSutController = pSutController;
            m_iNetworkPort = iPort;
            startNetworkListener();
        }

        /// <summary>
        /// Runs on the finalizer thread at collection and takes the same shutdown path as an
        /// explicit call.
        /// </summary>
        ~SutServer()                                                       // destructor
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
                this.m_ThreadUdp = new Thread(listen);

                // Binds on all local IPv4 addresses at the port; if the port is taken, the
                // SocketException is logged, the socket stays null and the thread never starts.
                m_pUdpListener = new UdpClient(m_iNetworkPort);
                m_pEndPoint = new IPEndPoint(IPAddress.Any, m_iNetworkPort);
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
                // Abort makes listen reset the abort and run its finally block; that block raises
                // the restart flag unless m_bShutdown is already true, as it is when this is
                // reached through shutdown.
                m_ThreadUdp.Abort();
                m_ThreadUdp.Join();

                if (m_pUdpListener != null)
                {
                    m_pUdpListener.Close();
                }
            }
            catch (Exception error)
            {
                Global.@global.Instance.addToErrorLog("Error in Edit Watcher->closeListener. " + error.ToString());
            }
        }

        /**************************************************************************/
        /* LISTEN auf UDP Netwerk-Schnittstelle                                   */
        /* Receive data from UDP                                                  */
        /**************************************************************************/
        public void listen()
        {
            try
            {
                string sUdpResult = "";
                while (!m_bShutdown)
                {
                    if (m_pUdpListener.Available > 0)
                    {
                        // Set to 1 as soon as data is waiting, before it is read.
                        m_pSutController.m_iSUT_RX_Timer = 1;

                        // Returning here still runs the finally block, so this exit is also
                        // reported as a restart.
                        if (m_pEndPoint == null)
                        {
                            Global.@global.Instance.addToErrorLog("UDP RX EndPoint=0!");
                            return;
                        }

                       
                        // Receive overwrites m_pEndPoint with the sender's address and port.
                        byte[] dgram2 = m_pUdpListener.Receive(ref m_pEndPoint);
                        sUdpResult = System.Text.Encoding.ASCII.GetString(dgram2, 0, dgram2.Length);
                        Trace.WriteLine("SUT50 UDP: "+ sUdpResult);

                        // SutIp always follows the sender of the latest datagram, so the
                        // translator call below receives the new address.
                        if (m_pEndPoint.Address.ToString() != m_pSutController.SutIp)
                        {
                            m_pSutController.SutIp = m_pEndPoint.Address.ToString();
                            Trace.WriteLine("SUT IP Adress changed to: " + m_pEndPoint.Address.ToString());
                        }

                        Global.@global.Instance.addToLog("Received UDP: " + sUdpResult);

                        // The translator gets the raw bytes rather than the decoded string, so
                        // bytes above 127 reach it unchanged.
                        m_pSutController.m_pSutTranslator.SUT_Datagram(m_pSutController.SutIp, dgram2);
                    }
                    else
                    {
                        // Idle polling; the sleep bounds CPU use and keeps the shutdown check
                        // within about 10 ms.
                        Thread.Sleep(10);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // ResetAbort lets the thread finish normally after closeListener's Abort instead
                // of re-raising.
                Thread.ResetAbort();
            }
            catch (Exception error)
            {
                Global.@global.Instance.addToLog("Generic Exception Handler -> listen(): " + error.ToString());
            }
            finally
            {
                // Runs on every exit; when the loop ended without m_bShutdown (an error, a null
                // endpoint, or closeListener called directly), the restart message is logged and
                // m_bListeneriszu is set.
                if (m_pUdpListener != null && !m_bShutdown)
                {
                    Global.@global.Instance.addToErrorLog("SUT-RX -> Restart Listener !");
                    Global.@global.Instance.m_bListeneriszu = true;
                }
            }
        }// end thread


        /**********************************************************************/
        /* SHUTDOW                                                            */
        /**********************************************************************/
        public void shutdown()
        {
            // Set before closing so the listen finally block sees a requested stop and does not
            // raise the restart flag.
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
            // Adopts the sender's address as SutIp when it differs, then dispatches the text as a
            // command.
            if (refEndPoint.Address.ToString() != m_pSutController.SutIp)
            {
                m_pSutController.SutIp = refEndPoint.Address.ToString();
            }
            prData(sData);
        }

        /**********************************************************************/
        /* prData                                                             */
        /**********************************************************************/
        public void prData(String sData)
        {

            // Commands match only exactly, optionally with one trailing carriage return;
            // "view+\r\n" or added spaces match nothing.
            if ((sData == "view+")   || (sData == "view+\r"))
                m_pSutController.switchViewItem(true);

            if ((sData == "view-") || (sData == "view-\r"))
                m_pSutController.switchViewItem(false);

            if ((sData == "window+") || (sData == "window+\r"))
                m_pSutController.switchWindow(true);

            if ((sData == "window-") || (sData == "window-\r"))
                m_pSutController.switchWindow(false);

            // Every "show" occurrence is removed, and carriage returns and question marks are
            // stripped; for example, "show12\r" becomes "12" and shows camera 12. Text that is not
            // a number in the Int16 range makes Int16.Parse throw, and nothing here catches it.
            if (sData.StartsWith("show"))
            {
                sData = sData.Replace("show", "");
                sData = sData.Replace('\r', '?');
                sData = sData.Replace("?", "");

                m_pSutController.showCamera(Int16.Parse(sData), false, "");
            }
        }

        /**********************************************************************/
        /* SEND                                                               */
        /**********************************************************************/
        public void send(byte[] dgram, int bytes, String hostname, int port)
        {
            // Sends through the bound client so the source port is m_iNetworkPort; unlike the
            // license server's send, exceptions reach the caller.
            m_pUdpListener.Send(dgram, bytes, hostname, port);
        }
    }
}
