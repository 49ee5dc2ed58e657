using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SmartClient;

namespace DALTEDOR.Tests
{
    /// <summary>Starts the plug-in as the host example does, beside the test assembly, with the given ini files.</summary>
    public static class Plugin
    {
        public static readonly string Dir = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);

        public static string Path_(string name) { return Path.Combine(Dir, name); }

        static readonly StringWriter printed = new StringWriter();

        /// <summary>What the client stand-in printed since the last start.</summary>
        public static string Printed { get { lock (printed) return printed.ToString(); } }

        public static void ClearPrinted() { lock (printed) printed.GetStringBuilder().Clear(); }

        public static Host Start(string daltedorIni, string sutIni = null)
        {
            ClearPrinted();
            Console.SetOut(TextWriter.Synchronized(printed));
            foreach (var f in new[] { "daltedor.ini", "sut.ini", "cameras.ini", "presets.ini" })
                File.Delete(Path_(f));
            File.WriteAllText(Path_("daltedor.ini"), daltedorIni);
            if (sutIni != null) File.WriteAllText(Path_("sut.ini"), sutIni);
            Global.global.b_init_ok = false;
            var host = new Host(Path_("site.xml"));
            host.Start();
            return host;
        }

        /// <summary>Reads a file the plug-in still holds open for writing (its logs).</summary>
        public static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>Waits until the condition holds, at most a few seconds.</summary>
        public static bool WaitFor(Func<bool> condition, int ms = 5000)
        {
            for (int i = 0; i < ms / 50; i++)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }

    /// <summary>A gateway on this machine: sends lines ended by \r and collects the replies.</summary>
    public class Gateway : IDisposable
    {
        readonly TcpClient _client;
        readonly StringBuilder _received = new StringBuilder();
        readonly Thread _reader;

        public Gateway(int port)
        {
            for (int i = 0; _client == null; i++)
            {
                try { _client = new TcpClient("127.0.0.1", port); }
                catch (SocketException) { if (i == 40) throw; Thread.Sleep(50); }
            }
            _reader = new Thread(() =>
            {
                var buffer = new byte[4096];
                try
                {
                    int n;
                    while ((n = _client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                        lock (_received) _received.Append(Encoding.ASCII.GetString(buffer, 0, n));
                }
                catch (Exception) { }
            }) { IsBackground = true };
            _reader.Start();
        }

        public string Received { get { lock (_received) return _received.ToString(); } }

        public void Send(string line)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\r");
            _client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>Sends the line and waits for a reply that contains the expected text.</summary>
        public bool Ask(string line, string expected)
        {
            Send(line);
            return Plugin.WaitFor(() => Received.Contains(expected));
        }

        public void Dispose() { _client.Close(); }
    }
}
