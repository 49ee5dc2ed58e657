using System.IO;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALTEDOR.Tests
{
    public class StartTests
    {
        [Fact]
        public void InitOnTheSampleSiteWritesTheIniFilesLogsAndListensUntilClose()
        {
            var host = Plugin.Start("[LogicServer]\r\nEnabled=True\r\nListeningPort=22181\r\n");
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
                Assert.True(Plugin.WaitFor(() => Plugin.ReadShared(Plugin.Path_("logs/sdcplugin.log")).Contains("# STARTUP #")));
                using (var gateway = new Gateway(22181))
                    Assert.True(gateway.Ask("?ALIVE", "!alive"));
            }
            finally
            {
                host.Stop();
            }
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 22181));
        }
    }
}
