/*
 * Plays the SUT desk from 127.0.0.2. Each test starts the plug-in through Desk and sends key byte
 * pairs by UDP to port 22281. It then checks the result in three ways: the text lines the plug-in
 * sends back to the desk's port 7000, the lines it prints to standard output, and the tile cameras
 * or alarm states read through the platform configuration and the alarm client. Desk owns the UDP
 * socket and a background reader that collects display lines. Mark clears both the display list
 * and the printed output, so later checks see only what follows. Dispose stops the host before it
 * closes the socket.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SmartClient;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Proxy.AlarmClient;
using Xunit;

namespace DALTEDOR.Tests
{
    /// <summary>The SUT desk played from 127.0.0.2: sends its byte pairs to the plug-in and reads its LCD on port 7000.</summary>
    public class SutTests
    {
        /// <summary>
        /// Appends one character to the fixed prefix, so n must be 0 to 9; Cam(4), for example, is
        /// the id that cameras.ini pairs with Yard.
        /// </summary>
        static string Cam(int n) { return "c0000000-0000-0000-0000-00000000000" + n; }
        /// <summary>
        /// The two alarms the tests close; the tests read state 1 for an open alarm and 11 for a
        /// closed one.
        /// </summary>
        static readonly Guid Alarm1 = new Guid("b0000000-0000-0000-0000-000000000001"), Alarm2 = new Guid("b0000000-0000-0000-0000-000000000002");
        // Desk key codes: buttons 4..7 (K, E, P, empty), 28, 29, 30 (keypad), 31 (H), 32 (dark), 51..54; the fixed-speed key "right".
        const byte B4 = 20, B5 = 21, B6 = 26, B7 = 27, Newest = 41, Oldest = 32, NumPad = 45, H = 46, Dark = 47, WinPrev = 48, WinNext = 53, TilePrev = 55, TileNext = 58, Right = 50;
        /// <summary>
        /// Passed as the [Buttons] section: the letter before the first underscore picks the action
        /// (camera, event or preset), and button 7 is left out so that it reports as unassigned.
        /// </summary>
        const string Buttons = "4=K_c0000000-0000-0000-0000-000000000004_Yard\r\n5=E_e0000000-0000-0000-0000-000000000001_Door\r\n6=P_a0000000-0000-0000-0000-000000000001_Gate_c0000000-0000-0000-0000-000000000002\r\n";

        [Fact]
        public void ButtonsShowACameraTriggerAnEventOrGoToAPresetAndAnEmptyOneSaysSo()
        {
            // Tile 2 is selected first, so the camera from button 4 lands there, and the preset on
            // button 6 then puts camera 2 into the same tile.
            using (var d = new Desk())
            {
                d.Select(2);
                d.Press(B4);
                d.Shows("Yard");
                Assert.Equal(Cam(4), d.Tile(2));
                d.Printed("SetSelectedViewItemCommand 2 camera=" + Cam(4));
                d.Press(B5);
                d.Shows("! Door forced");
                d.Printed("TriggerCommand  to Door forced");
                d.Press(B6);
                d.Printed("TriggerCommand  to Gate");
                d.Shows("Parking");
                Assert.Equal(Cam(2), d.Tile(2));
                d.Press(B7);
                d.Shows("# 7 unbelegt !");
            }
        }

        [Fact]
        public void KeypadNumbersSelectCamerasAndRunTheSpecialCommands()
        {
            using (var d = new Desk())
            {
                // NumPad toggles the keypad between two modes, each named on the display; the
                // press at the end of the test switches it back.
                d.Press(NumPad);
                d.Shows("Nummernanwahl");
                d.Shows("Eingabe:");
                d.Keys("12");
                d.Shows(" 12");
                // The 12 typed before is not used: after #, the entry 2 followed by * puts camera
                // 2 into tile 0.
                d.Keys("#2*");
                d.Shows("Parking");
                Assert.Equal(Cam(2), d.Tile(0));
                // Numbers from 991 up act as commands rather than cameras: 991 closes both alarms,
                // 993 shows the side panel, 998 reloads the configuration and 999 closes the
                // application.
                d.Keys("991*");
                Assert.True(Plugin.WaitFor(() => d.AlarmState(Alarm1) == 11 && d.AlarmState(Alarm2) == 11));
                d.Keys("993*");
                d.Printed("ApplicationControlCommand ShowSidePanel");
                d.Keys("998*");
                d.Printed("ReloadConfigurationCommand");
                // 999 is not rejected as an invalid number, and the 3* that follows still selects
                // Lobby.
                d.Keys("999*3*");
                d.Printed("ApplicationControlCommand Close");
                d.Shows("Lobby");
                Assert.DoesNotContain("999 ungueltig!", d.Shown);
                d.Press(NumPad);
                d.Shows("Direktanwahl");
            }
        }

        [Fact]
        public void DarkPutsTheDarkCameraIntoTheTileOrEmptiesIt()
        {
            // Three setups are tried: dark camera 4, dark camera 0 alone, and dark camera 0 with
            // the gateway running, where the ?ALIVE message names camera 3.
            foreach (var dark in new[] { "4", "0", "gateway" })
                using (var d = new Desk(matrix: (dark == "gateway" ? "[LogicServer]\r\nEnabled=True\r\nListeningPort=22283\r\n" : "") + "[Matrix]\r\nDark=" + (dark == "4" ? 4 : 0) + "\r\n"))
                {
                    if (dark == "gateway")
                        using (var gateway = new Gateway(22283))
                            Assert.True(gateway.Ask("?ALIVE^" + Cam(3), "!alive"));
                    d.Press(Dark);
                    d.Shows(" DUNKELSTEUERUNG");
                    // Dark 4 shows camera 4, the gateway case shows the camera the gateway named,
                    // and 0 alone leaves the tile empty.
                    Assert.True(Plugin.WaitFor(() => d.Tile(0) == (dark == "4" ? Cam(4) : dark == "gateway" ? Cam(3) : "")));
                }
        }

        [Fact]
        public void HGoesHomeOnAPtzCameraOnly()
        {
            using (var d = new Desk())
            {
                // Tile 1 holds the PTZ camera Parking and the camera in tile 2 has no PTZ, so the
                // same key gives a home move in one tile and a refusal in the other.
                d.Select(1);
                d.Press(H);
                d.Printed("PTZMoveCommand Home to Parking");
                d.Shows(" HEIMATPOSITION");
                d.Select(2);
                d.Press(H);
                d.Shows("Keine PTZ Kamera");
            }
        }

        [Fact]
        public void HAfterANumberGoesToThatPresetOrSaysThereIsNone()
        {
            using (var d = new Desk())
            {
                d.Press(NumPad);
                d.Shows("Eingabe:");
                // In number entry with the PTZ tile selected, a typed number followed by H goes to
                // that preset: preset 2 of this camera is Barrier and preset 9 does not exist.
                d.Select(1);
                d.Keys("2");
                d.Press(H);
                d.Printed("TriggerCommand  to Barrier");
                d.Shows("Barrier");
                d.Keys("9");
                d.Press(H);
                d.Shows("Keine Pos.: 9");
            }
        }

        [Fact]
        public void AlarmButtonsCloseTheNewestAndTheOldestOpenAlarm()
        {
            using (var d = new Desk())
            {
                // Newest closes alarm 2 and leaves alarm 1 open, Oldest then closes alarm 1, and a
                // further Newest finds no open alarm.
                d.Press(Newest);
                Assert.True(Plugin.WaitFor(() => d.AlarmState(Alarm2) == 11));
                Assert.Equal(1, d.AlarmState(Alarm1));
                d.Shows("Close alarm !");
                d.Press(Oldest);
                Assert.True(Plugin.WaitFor(() => d.AlarmState(Alarm1) == 11));
                d.Press(Newest);
                d.Shows("No new alarm !");
            }
        }

        [Fact]
        public void AnEnteredCountClosesThatManyAlarms()
        {
            using (var d = new Desk())
            {
                // A count typed before Oldest closes that many alarms, starting from the oldest,
                // so 1 closes alarm 1 only.
                d.Press(NumPad);
                d.Shows("Eingabe:");
                d.Keys("1");
                d.Press(Oldest);
                d.Shows("Close 1 alarms !");
                Assert.Equal(11, d.AlarmState(Alarm1));
                Assert.Equal(1, d.AlarmState(Alarm2));
            }
        }

        [Fact]
        public void AngleButtonsSwitchTilesAndWindows()
        {
            using (var d = new Desk())
            {
                // From tile 0, next goes to tile 1, and two previous steps wrap round to tile 3,
                // which holds no camera.
                d.Press(TileNext);
                d.Printed("SetSelectedViewItemCommand 1 camera=" + Cam(2));
                d.Shows("  Kachel > > >");
                d.Press(TilePrev);
                d.Press(TilePrev);
                d.Printed("SetSelectedViewItemCommand 3 camera=");
                d.Shows(" < < < Kachel");
                d.Press(WinNext);
                d.Printed("MultiWindowCommand SelectWindow window=Main Window");
                d.Shows(" Fenster > > >");
                d.Press(WinPrev);
                d.Shows(" < < < Fenster");
            }
        }

        [Fact]
        public void KeysAndJoystickMoveThePtzCameraAndStop()
        {
            // MaxSpeed 2 caps the joystick speed and TiltInverse flips the sign of the tilt.
            using (var d = new Desk(sut: "MaxSpeed=2\r\nTiltInverse=True\r\n"))
            {
                d.Select(1);
                // The fixed-speed Right key starts a full pan, and the zero code that follows
                // stops the move.
                d.Send(129, Right);
                d.Printed("PTZMoveStartCommand pan=1 tilt=0 zoom=0 speed=1,0,0 to Parking");
                d.Shows("<<< STEUERUNG >>");
                d.Send(129, 0);
                d.Printed("PTZMoveStopCommand  to Parking");
                // Earlier output is cleared, so the next check can match only the joystick move.
                d.Mark();
                d.Send(128 + 64 + 1, 5 * 16 + 8 + 1); // joystick down right: pan 5 (capped at MaxSpeed 2), tilt 1; down is up with TiltInverse
                // Speeds are steps divided by 7: pan 5 is capped to 2, giving 2/7, and tilt 1
                // becomes -1/7 through TiltInverse, while the speed triple carries the pan value
                // and the tilt magnitude 1/7.
                d.Printed(string.Format(CultureInfo.InvariantCulture, "pan={0} tilt={1} zoom=0 speed={0},{2},0 to Parking", 1.0 / 7 * 2, -1.0 / 7, 1.0 / 7));
                d.Send(128 + 64 + 1, 0);
                d.Printed("PTZMoveStopCommand  to Parking");
            }
        }

        [Fact]
        public void PtzKeysMoveThePtzCameraSelectedAfterANonPtzOne()
        {
            using (var d = new Desk())
            {
                // The move key on a non-PTZ tile is refused; after the PTZ tile is selected, the
                // same key moves the camera.
                d.Select(2);
                d.Press(Right);
                d.Shows("Keine PTZ Kamera");
                d.Select(1);
                d.Press(Right);
                d.Printed("PTZMoveStartCommand pan=1 tilt=0 zoom=0 speed=1,0,0 to Parking");
            }
        }

        [Fact]
        public void DisplayShowsTheCameraTemporaryTextsCutTextsAndGoodbye()
        {
            using (var d = new Desk())
            {
                // A temporary text replaces the display and the camera name then returns; tile 3,
                // which has no camera, shows dashes instead of a name.
                d.Select(1);
                d.Shows("Parking");
                d.Mark();
                d.Press(B7);
                d.Shows("# 7 unbelegt !");
                d.Shows("Parking");
                d.Select(3);
                d.Shows("   -   -   -");
                d.Mark();
                d.Press(B7);
                d.Shows("# 7 unbelegt !");
                d.Shows("   -   -   -");
                // The longer event name no longer fits the display line, so only its first 16
                // characters are shown.
                Configuration.Instance.GetItem(new Guid("e0000000-0000-0000-0000-000000000001"), Kind.TriggerEvent).Name = "Door forced at the gate";
                d.Press(B5);
                d.Shows("! Door forced at");
                d.Press(B7);
                // Stopping the host sends the goodbye text as a display line.
                d.Stop();
                d.Shows("AUF WIEDERSEHEN!");
            }
        }

        [Fact]
        public void WithoutALicenceTheDemoCountsDownAndThenEverythingIsRefused()
        {
            // DemoSecs=12 shortens the demo, so the countdown reaches its end within the 15-second
            // wait.
            using (var d = new Desk(sut: "DemoSecs=12\r\nLicensekey=0000-0000-0000-0000\r\n"))
            {
                d.Controller.m_iSUT_RX_Timeout = 60; // the silent desk would have the listener (and the display) closed for a restart
                d.Shows("DEMO MODE    10s");
                d.Shows("! DEMO BEENDET !", 15000);
                // After the demo ends, buttons, alarm keys and the keypad change nothing: tile 0
                // keeps camera 1, alarm 2 stays open and no display line arrives.
                d.Mark();
                d.Press(B4);
                d.Press(Newest);
                d.Press(NumPad);
                Thread.Sleep(1000);
                Assert.Equal(Cam(1), d.Tile(0));
                Assert.Equal(1, d.AlarmState(Alarm2));
                Assert.Empty(d.Shown);
            }
        }

        [Fact]
        public void TheListenerRestartsAfterSilenceAndReceivesAgain()
        {
            using (var d = new Desk())
            {
                // Splitting the error log on the listener start message gives one more piece per
                // restart, so only growth of the count is compared.
                Func<int> restarts = () => Plugin.ReadShared(Plugin.Path_("logs/sdcerrors.log")).Split(new[] { "Start SUT RX Listener !" }, StringSplitOptions.None).Length;
                int before = restarts();
                // A receive timeout of 3 makes the silent desk cause a restart within the
                // 10-second wait, and the key press afterwards shows that the new listener
                // receives.
                d.Controller.m_iSUT_RX_Timeout = 3;
                Assert.True(Plugin.WaitFor(() => restarts() > before, 10000));
                d.Press(B7);
                d.Shows("# 7 unbelegt !");
            }
        }

        [Fact]
        public void PrDataSwitchesTilesAndWindowsAndShowsButtons()
        {
            using (var d = new Desk())
            {
                // prData is called directly with the text commands view+, view-, window+, window-
                // and showN, with or without a trailing carriage return.
                var server = d.Controller.m_pSutServer;
                server.prData("view+");
                d.Printed("SetSelectedViewItemCommand 1");
                d.Mark();
                server.prData("view-\r");
                d.Printed("SetSelectedViewItemCommand 0");
                server.prData("window+");
                d.Shows(" Fenster > > >");
                server.prData("window-");
                d.Shows(" < < < Fenster");
                server.prData("show4");
                Assert.True(Plugin.WaitFor(() => d.Tile(0) == Cam(4)));
                // Button 9 is not in the Buttons list, so the display reports it as unassigned.
                server.prData("show9\r");
                d.Shows("# 9 unbelegt !");
            }
        }

        /// <summary>The plug-in started with the SUT on port 22281 (licence 22282), the desk on 127.0.0.2:7000, stdout captured.</summary>
        sealed class Desk : IDisposable
        {
            /// <summary>
            /// Pad and PadCodes are parallel: the character at index i of Pad is sent as
            /// PadCodes[i], so '*' at index 9 sends 38.
            /// </summary>
            const string Pad = "123456789*0#";
            static readonly byte[] PadCodes = { 17, 18, 19, 22, 23, 24, 33, 34, 35, 38, 39, 40 };
            readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 7000));
            readonly List<string> _shown = new List<string>();
            readonly Host _host;
            bool _stopped;

            public Desk(string sut = "", string matrix = "")
            {
                // The reader starts before the plug-in, so display lines sent during startup are
                // not missed.
                new Thread(Read) { IsBackground = true }.Start();
                try
                {
                    // The client starts the plug-in once per process; a test process starts it again, so the
                    // process-wide listener flag (set by the last Stop) and dark camera are reset first.
                    Global.global.Instance.m_bListeneriszu = false;
                    Global.global.Instance.m_sDarkCamera = "leer";
                    // Every desk has LogicServer disabled and SUT enabled; DemoSecs=3600 is added
                    // unless the test sets its own, so ordinary tests never reach the end of the
                    // demo.
                    _host = Plugin.Start(matrix + "[LogicServer]\r\nEnabled=False\r\n[SUT]\r\nEnabled=True\r\n",
                        "[SUT]\r\nListeningPort=22281\r\nLicensePort=22282\r\n" + (sut.Contains("DemoSecs") ? "" : "DemoSecs=3600\r\n") + sut + "[Buttons]\r\n" + Buttons);
                    Send(129, 0);
                    Assert.True(Plugin.WaitFor(() => Controller.SutIp == "127.0.0.2"));
                    Select(0);
                }
                catch { Dispose(); throw; }
            }

            /// <summary>
            /// Reaches into the running plug-in for its SUT controller, so tests can change its
            /// fields while it runs.
            /// </summary>
            public SutController Controller { get { return _host.Definition.m_pSutController; } }
            /// <summary>
            /// Returns a copy taken under the lock, because the reader thread keeps adding lines.
            /// </summary>
            public List<string> Shown { get { lock (_shown) return _shown.ToList(); } }

            void Read()
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    // The loop ends only when Receive throws, which happens once Dispose has
                    // closed the socket.
                    while (true)
                    {
                        var b = _udp.Receive(ref from);
                        // The first three bytes of each datagram are skipped and the rest is
                        // decoded as UTF-8, trimmed of trailing spaces and bars, and stored as one
                        // display line.
                        lock (_shown) _shown.Add(Encoding.UTF8.GetString(b, 3, b.Length - 3).TrimEnd(' ', '|'));
                    }
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Each packet is followed by a 30 ms pause, which spaces the key presses out.
            /// </summary>
            public void Send(params byte[] bytes) { _udp.Send(bytes, bytes.Length, "127.0.0.1", 22281); Thread.Sleep(30); }
            /// <summary>
            /// A press is the key code followed by a zero code, which acts as the release.
            /// </summary>
            public void Press(byte key) { Send(129, key); Send(129, 0); }
            public void Keys(string keys) { foreach (char c in keys) Press(PadCodes[Pad.IndexOf(c)]); }
            public void Mark() { lock (_shown) _shown.Clear(); Plugin.ClearPrinted(); }
            /// <summary>
            /// The expected text is compared with its trailing spaces trimmed, as Read stores
            /// lines, and a failure reports both the display lines and the printed output.
            /// </summary>
            public void Shows(string text, int ms = 5000)
            {
                Assert.True(Plugin.WaitFor(() => Shown.Contains(text.TrimEnd()), ms), "display lacks '" + text + "': " + string.Join(" | ", Shown) + "\n" + Plugin.Printed);
            }
            public void Printed(string line)
            {
                Assert.True(Plugin.WaitFor(() => Plugin.Printed.Contains(line)), "stdout lacks '" + line + "': " + Plugin.Printed + "\n" + string.Join(" | ", Shown));
            }
            /// <summary>
            /// Reads the state through a new alarm client manager on every call.
            /// </summary>
            public int AlarmState(Guid id) { return new AlarmClientManager().GetAlarmClient(null).Get(id).State; }

            public void Select(int tile)
            {
                // Selects a tile by index with the same command id that appears in the plug-in's
                // printed output.
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SetSelectedViewItemCommand, new SetSelectedViewItemData { LayoutIndex = tile, MoveCommand = "Index" }));
            }

            public string Tile(int i)
            {
                // Reads the camera id of tile i in the first window's first view; an empty tile
                // gives an empty string, as the dark test expects.
                return Configuration.Instance.GetItemsByKind(Kind.Window)[0].GetChildren()[0].GetChildren()[i].Properties["CurrentCameraId"];
            }

            public void Stop()
            {
                // Stop runs at most once, and not at all when startup failed before the host
                // existed, so the goodbye test can stop early without Dispose stopping the host a
                // second time.
                if (_stopped || _host == null) return;
                _stopped = true;
                _host.Stop();
            }

            public void Dispose()
            {
                // The socket is closed even if Stop throws, and closing it also ends the reader
                // thread.
                try { Stop(); }
                finally { _udp.Close(); }
            }
        }

        /// <summary>Standard output, kept for the test.</summary>
    }
}
