/*
 * These tests drive the plug-in's LogicServer gateway. Each test starts a host whose INI text
 * enables the server on Port, connects a Gateway client to it and sends caret-separated commands.
 * The tests then check the reply lines, the cameras that the stubbed item tree shows in each
 * window's tiles, and the command log in Plugin.Printed. Effects that run asynchronously are
 * awaited with Plugin.WaitFor, while Ask both sends a command and waits for an expected line.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SmartClient;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;

namespace DALTEDOR.Tests
{
    /// <summary>The LogicServer's gateway commands, through a TCP client on this machine.</summary>
    public class LsTests : IDisposable
    {
        /// <summary>
        /// The host's INI and the Gateway client both use this port, so the two must stay equal.
        /// </summary>
        const int Port = 22182;
        const string Entrance = "c0000000-0000-0000-0000-000000000001", Parking = "c0000000-0000-0000-0000-000000000002", Yard = "c0000000-0000-0000-0000-000000000004";
        const string Overview = "70000000-0000-0000-0000-000000000001", Definition = "d0000000-0000-0000-0000-000000000001";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own host and
        /// connection. Field initialisers run in order, so the server is listening before the
        /// gateway below connects.
        /// </summary>
        readonly Host host = Plugin.Start("[LogicServer]\r\nEnabled=True\r\nListeningPort=" + Port + "\r\n");
        readonly Gateway gateway = new Gateway(Port);

        public void Dispose()
        {
            // The client connection is closed before the host stops, which is the reverse of the
            // order in which they were created.
            gateway.Dispose();
            host.Stop();
        }

        static Item Window(string viewName)
        {
            // Returns null until such a window exists. This lets tests poll for a window that a
            // command opens, and LastOrDefault takes the latest-listed window when several hold
            // the view.
            return Configuration.Instance.GetItemsByKind(Kind.Window).LastOrDefault(w => w.GetChildren().Any(v => v.Name == viewName));
        }

        static string[] Cameras(Item window)
        {
            // Reads the first view of the window and yields each tile's CurrentCameraId in tile
            // order, so index 3 is field 4. It throws if the window has no view or a tile lacks
            // that property.
            return window.GetChildren()[0].GetChildren().Select(t => t.Properties["CurrentCameraId"]).ToArray();
        }

        [Fact]
        public void AliveAnswersAndSetsTheDarkCameraThatShowZeroPuts()
        {
            // A bare ?ALIVE only answers. With an id, it sets the dark camera, which
            // "?SHOW^0^Overview^4" then puts into field 4, that is, tile index 3.
            Assert.True(gateway.Ask("?ALIVE", "!alive"));
            gateway.Send("?ALIVE^" + Yard);
            Assert.True(gateway.Ask("?SHOW^0^Overview^4", "*S^" + Yard));
            Assert.Equal(Yard, Cameras(Window("Overview"))[3]);
            gateway.Send("?SHOW^nomatch^Overview^1");
            // A camera name that matches nothing is expected to show the dark camera as well, here
            // in field 1. WaitFor is used because no reply is awaited.
            Assert.True(Plugin.WaitFor(() => Cameras(Window("Overview"))[0] == Yard));
        }

        [Fact]
        public void ListingsNameCamerasScreensWindowsAndViewGroups()
        {
            Assert.True(gateway.Ask("?CAMERAS", "Yard (" + Yard + ")"));
            Assert.Contains("Entrance (" + Entrance + ")", gateway.Received);
            Assert.True(gateway.Ask("?SCREENS", "Screen 1((50000000-0000-0000-0000-000000000001))"));
            Assert.True(gateway.Ask("?WINDOWS", "Overview(" + Overview + ")  4"));
            Assert.Contains("Main Window(f0000000-0000-0000-0000-000000000001) : ", gateway.Received);
            Assert.True(gateway.Ask("?VIEWS", "Shared^Operators(60000000-0000-0000-0000-000000000002) 1"));
        }

        [Fact]
        public void ShowPutsTheCameraByNamePrefixIntoTheClampedFieldAndSelectsIt()
        {
            // The prefixes "yar" and "overv" pick Yard and Overview. Field 9 is clamped to the
            // last of the view's four tiles, so the reply reports index 3.
            Assert.True(gateway.Ask("?SHOW^yar^overv^9", "*M^Main Window^Overview^3^" + Overview + "^" + Yard));
            Assert.Contains("*S^" + Yard, gateway.Received);
            Assert.Equal(new[] { Entrance, Parking, "c0000000-0000-0000-0000-000000000003", Yard }, Cameras(Window("Overview")));
            // The selection commands already logged are counted before an identical SHOW is
            // repeated. The ?ALIVE round trip then lets that SHOW be handled before counting
            // again, and the count must not grow.
            int selections = Regex.Matches(Plugin.Printed, "SetSelectedViewItemCommand 3").Count;
            gateway.Send("?SHOW^yar^overv^9");
            Assert.True(gateway.Ask("?ALIVE", "!alive"));
            Assert.Equal(selections, Regex.Matches(Plugin.Printed, "SetSelectedViewItemCommand 3").Count);
        }

        [Fact]
        public void SetOpensAFloatingWindowWithItsLayoutAndChangesTheLayoutLater()
        {
            // The reply is expected right away, before the window exists, so the test then polls
            // until Search appears.
            Assert.True(gateway.Ask("?SET^Search;2x2;1;10;20;800;600", "M^^Search^0^0^0^0"));
            Item window = null;
            Assert.True(Plugin.WaitFor(() => (window = Window("Search")) != null));
            Assert.Equal(new[] { "10", "20", "800", "600" }, new[] { "Location.X", "Location.Y", "Size.Width", "Size.Height" }.Select(k => window.Properties[k]));
            Assert.Equal(4, Cameras(window).Length);
            gateway.Send("?SET^Search;3x3");
            Assert.True(Plugin.WaitFor(() => Cameras(window).Length == 9));
            // The same 3x3 layout is sent again before the sizes are requested. The reported
            // geometry must still be the one from the first SET.
            gateway.Send("?SET^Search;3x3");
            host.Definition.m_pLsTcpServer.sendOpenWindowsSize();
            Assert.True(Plugin.WaitFor(() => gateway.Received.Contains("M^" + window.Name + "^Search^10^20^800^600")));
        }

        static string Local(int day, int hour, int minute, int second)
        {
            // Formats a UTC time on the given day of a fixed month in local time. This matches the
            // way playback commands are printed on any machine.
            return new DateTime(2026, 12, day, hour, minute, second, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }

        [Fact]
        public void ShowAlertOpensTheFourQuadrantsInPlaybackAndCloseAlertMinimizesThem()
        {
            int windows = Configuration.Instance.GetItemsByKind(Kind.Window).Count;
            // A SET with the recherche layout is only echoed, and the window count must not
            // change.
            Assert.True(gateway.Ask("?SET^Rech;recherche;1;0;0;1920;1080", "ECHO: ?SET^Rech"));
            Assert.Equal(windows, Configuration.Instance.GetItemsByKind(Kind.Window).Count);
            gateway.Send("?SHOWALERT^b0000000-0000-0000-0000-000000000001^" + Definition + "^2");
            Item live = null;
            Assert.True(Plugin.WaitFor(() => (live = Window("Livebild")) != null && Cameras(live)[0] == Parking));
            // The 1920x1080 area from the SET is split into quadrants, so the Livebild window sits
            // at 960,540 with a size of 960x540.
            Assert.Equal("960,540,960,540", string.Join(",", new[] { "Location.X", "Location.Y", "Size.Width", "Size.Height" }.Select(k => live.Properties[k])));
            Assert.Equal(Parking, Cameras(Window("Voralarm"))[0]);
            string printed = Plugin.Printed;
            // Playback is expected to jump to 20 s before 10:00:00 and to stop at 10:00:00.
            Assert.Contains("PlaybackCommand Goto " + Local(1, 9, 59, 40) + " to Floating Window", printed);
            Assert.Contains("PlaybackCommand PlayStop " + Local(1, 10, 0, 0) + " to Floating Window", printed);
            Assert.True(Plugin.WaitFor(() => Regex.Matches(Plugin.Printed, "ChangeModeCommand ClientPlayback").Count == 3));
            gateway.Send("?CLOSEALERT^");
            Assert.True(Plugin.WaitFor(() => new[] { "Voralarm", "Alarmbild", "Nachalarm", "Livebild" }.All(v => Window(v).Properties["Minimized"] == "True")));
        }

        [Fact]
        public void AlertCamsWaitForTheirAreaThenFillOneWindowAndCloseAlertHidesIt()
        {
            // The alert cameras are sent before any alarm area exists. The window must appear only
            // once the SET for Alm defines one, with two cameras in a 2x2 grid and two empty
            // tiles.
            gateway.Send("?SHOWALERTCAMS^b0000000-0000-0000-0000-000000000002^" + Definition);
            Assert.True(gateway.Ask("?SET^Alm;alarm;1;0;0;1000;1000", "ECHO: ?SET^Alm"));
            Item window = null;
            Assert.True(Plugin.WaitFor(() => (window = Window("[2x2] Alm")) != null));
            Assert.Equal(new[] { Entrance, Parking, "", "" }, Cameras(window));
            gateway.Send("?CLOSEALERT^");
            Assert.True(Plugin.WaitFor(() => window.Properties.ContainsKey("Minimized") && window.Properties["Minimized"] == "True"));
            // Closing the alert leaves the window minimised and reduced to a single empty tile.
            Assert.Equal(new[] { "" }, Cameras(window));
            var kept = new[] { Parking };
            // Building, closing and rebuilding with the same array must leave the array unchanged.
            // One camera then gives a 1x1 window.
            windowAndViewManager.Instance.buildAlarmCamsWindows(kept);
            windowAndViewManager.Instance.closeAlarmCamsWindows();
            windowAndViewManager.Instance.buildAlarmCamsWindows(kept);
            Assert.Equal(new[] { Parking }, kept);
            Assert.Equal(new[] { Parking }, Cameras(Window("[1x1] Alm")));
        }

        [Fact]
        public void SelectingAnEmptyTileReportsCameraZero()
        {
            Item main = Configuration.Instance.GetItemsByKind(Kind.Window)[0];
            // The main window is selected and its tile 3 is chosen through messages, as a user
            // click would. Because that tile holds no camera, the plug-in must report camera 0 and
            // a *M line ending in an empty camera.
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.MultiWindowCommand, new MultiWindowCommandData { MultiWindowCommand = "SelectWindow", Window = main.FQID }));
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SetSelectedViewItemCommand, new SetSelectedViewItemData { LayoutIndex = 3, MoveCommand = "Index" }));
            Assert.True(Plugin.WaitFor(() => gateway.Received.Contains("*S^0")));
            Assert.Contains("*M^Main Window^Overview^3^" + Overview + "^", gateway.Received);
        }

        [Fact]
        public void FunktionenDecodeHexAndPadNumbers()
        {
            var f = new Funktionen();
            // Per this test, the odd trailing digit of "41425" is dropped, and a non-hex digit
            // throws FormatException.
            Assert.Equal("AB", f.HexStringToString("41425"));
            Assert.Equal("007", f.Dreistellig(7));
            // Numbers wider than three digits are not cut.
            Assert.Equal("1234", f.Dreistellig(1234));
            Assert.Equal("0042", f.Vierstellig(42));
            Assert.Throws<FormatException>(() => f.HexStringToString("4G"));
        }
    }
}
