/*
 * Sends UDP datagrams to one fixed IPv4 endpoint without reading anything back. The socket is
 * created once in the constructor and reused for every Send.
 */
using System.Net;
using System.Net.Sockets;

namespace ObvaRo.StreamIO
{
    /// <summary>
    /// This class is for sending data packets via UDP.
    /// </summary>
    public class UdpSend
    {
        private readonly EndPoint endPoint;
        private readonly Socket socket;

        public UdpSend(IPAddress ipAddress, int port)
        {
            this.endPoint = new IPEndPoint(ipAddress, port);
            this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        }

        public void Send(byte[] data)
        {
            socket.SendTo(data, endPoint);
        }
    }
}
