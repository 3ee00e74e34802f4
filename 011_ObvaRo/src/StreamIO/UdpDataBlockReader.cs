/*
 * Sends one UDP datagram to a device and waits for a single reply. It polls the socket every 10
 * milliseconds until data is available or the timeout in milliseconds runs out, then returns only
 * the bytes received.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObvaRo.Util;

namespace ObvaRo.StreamIO
{
    /// <summary>
    /// This class is for sending binary data via UDP and receiving a response.
    /// </summary>
    public class UdpDataBlockReader
    {
        public static byte[] UdpRead(IPAddress ipAddress, byte[] data, int port, int maxSize, int timeout)
        {
            IPEndPoint sendEndPoint = new IPEndPoint(ipAddress, port);
            using (Socket udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceVerbose, FormatConversion.ByteArrayToHexCharacterString("OUT", data), "NETWORK " + GetConnectionDescription(ipAddress, port));
                udpSocket.SendTo(data, sendEndPoint);

                EndPoint receiveEndPoint = new IPEndPoint(IPAddress.Any, 0);
                byte[] rxData = new byte[maxSize];

                int time = 0;
                // The polling limit is timeout / 10 sleeps. With timeout 1000 the loop throws on
                // its 101st sleep, after about 1010 ms, and a timeout below 10 throws after the
                // first sleep.
                while (udpSocket.Available == 0)
                {
                    Thread.Sleep(10);
                    time++;
                    if (time > timeout / 10)
                    {
                        throw new StreamIOTimeoutException("Timeout waiting for UDP data from IP address " + ipAddress);
                    }
                }
                // The reply comes from whichever sender answered first, because receiveEndPoint is
                // not compared with ipAddress.
                int byteCount = udpSocket.ReceiveFrom(rxData, ref receiveEndPoint);

                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceVerbose, FormatConversion.ByteArrayToHexCharacterString("IN", rxData, byteCount), "NETWORK " + GetConnectionDescription(ipAddress, port));

                // rxData is maxSize long, so only the first byteCount bytes are returned.
                return rxData.Take(byteCount).ToArray();
            }
        }

        protected static string GetConnectionDescription(IPAddress destAddress, int port)
        {
            return string.Format("[UDP-{0}:{1}]", destAddress, port);
        }
    }
}
