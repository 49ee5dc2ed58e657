/*
 * Starts the plug-in through Plugin.Start with small ini texts and checks what it leaves behind:
 * the default sections of daltedor.ini, the cameras and presets written to cameras.ini and
 * presets.ini, the startup marker in the log, and a gateway listener that answers ?ALIVE and
 * closes again on Stop. Each test stops its host in a finally block. The assembly-wide attribute
 * runs the tests one at a time, since they share fixed ports, files in the working directory and
 * process-wide plug-in state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DALTEDOR.Global;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALTEDOR.Tests
{
    public class StartTests
    {
        [Fact]
        public void InitOnTheSampleSiteWritesTheIniFilesLogsAndListensUntilClose()
        {
            // Only the LogicServer section is given, so the asserts below show that the rest of
            // daltedor.ini and the other two ini files were filled in by the plug-in.
            var host = Plugin.Start("[LogicServer]\r\nEnabled=True\r\nListeningPort=42181\r\n");
            try
            {
                var daltedor = new IniFile("daltedor.ini");
                Assert.Equal("True", daltedor.Read("Enabled", "Logging"));
                Assert.Equal("99", daltedor.Read("SizeMB", "Logging"));
                Assert.Equal("9", daltedor.Read("FileCount", "Logging"));
                Assert.Equal("False", daltedor.Read("Enabled", "SUT"));
                var cameras = new IniFile("cameras.ini");
                Assert.Equal("c0000000-0000-0000-0000-000000000001_Entrance", cameras.Read("1", "Cameras"));
                Assert.Equal("c0000000-0000-0000-0000-000000000004_Yard", cameras.Read("4", "Cameras"));
                var presets = new IniFile("presets.ini");
                Assert.Equal("Gate_c0000000-0000-0000-0000-000000000002_1", presets.Read("1", "Kamera2"));
                Assert.Equal("Barrier_c0000000-0000-0000-0000-000000000002_2", presets.Read("2", "Kamera2"));
                // The log is written while the plug-in runs, so the check polls until the startup
                // marker appears instead of reading once.
                Assert.True(Plugin.WaitFor(() => Plugin.ReadShared(Plugin.Path_("logs/sdcplugin.log")).Contains("# STARTUP #")));
                // ListeningAddress was not given, so the value read back is the one the plug-in
                // wrote itself.
                Assert.Equal("127.0.0.1", daltedor.Read("ListeningAddress", "LogicServer"));
                using (var gateway = new Gateway(42181))
                    Assert.True(gateway.Ask("?ALIVE", "!alive"));
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.2", 42181));
            }
            finally
            {
                host.Stop();
            }
            // Once Stop returns, the port no longer accepts connections, which shows that the
            // listener closes together with the host.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 42181));
        }

        [Fact]
        public void ALogicServerPortInUseLeavesTheServerIdle()
        {
            // Occupying the port first makes the plug-in's own bind on it fail.
            var taken = new TcpListener(IPAddress.Loopback, 22184);
            taken.Start();
            var host = Plugin.Start("[LogicServer]\r\nEnabled=True\r\nListeningPort=22184\r\n");
            try
            {
                Thread.Sleep(500);
                // After a settling pause, processor time is measured over two seconds; less than
                // one second of CPU shows that the server does not keep spinning on the busy port.
                TimeSpan before = Process.GetCurrentProcess().TotalProcessorTime;
                Thread.Sleep(2000);
                Assert.True(Process.GetCurrentProcess().TotalProcessorTime - before < TimeSpan.FromSeconds(1));
            }
            finally
            {
                host.Stop();
                taken.Stop();
            }
        }

        [Fact]
        public void ALogWhoseWriterIsClosedKeepsTakingLinesAndAShortNameShutsDown()
        {
            // Opens a log, closes its writer and then checks that further addToLog calls neither
            // throw nor block for longer than two seconds.
            var log = new LogFile("closed.log");
            Thread.Sleep(200);
            log.closeLog();
            log.addToLog("lost");
            Thread.Sleep(200);
            Assert.True(Task.Run(() => log.addToLog("next")).Wait(2000));
            log.shutdown();
            // A log with a name this short can still be created and shut down.
            new LogFile("x.l").shutdown();
        }
    }
}
