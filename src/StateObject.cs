using System.Text;
using System.Net.Sockets;

namespace DALTEDOR
{
    /// <summary>
    /// Holds a socket, its receive buffer of BufferSize bytes and the text gathered so far across
    /// reads.
    /// </summary>
    public class StateObject
    {
        // Client Server
        public Socket workSocket = null;
        // Receive buffer.
        public const int BufferSize = 1024;
        public byte[] buffer = new byte[BufferSize];
        // Received data string.
        public StringBuilder sb = new StringBuilder();
    }
}
