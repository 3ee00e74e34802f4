using System.Net;
using ObvaRo.ObvaRo4.StreamIO.IP;

namespace ObvaRo.StreamIO
{
    /// <summary>
    /// Reads a fixed size data block from a network device: by UDP first and, if UDP gets no answer (or
    /// ObvaRo4IPStreamIO.ForceTCPOnly is set), by TCP on the same port.
    /// </summary>
    public static class UdpTcpDataBlockReader
    {
        public const int ReadTimeout = 1000;

        public static byte[] UdpTcpRead(IPAddress ipAddress, byte[] cmd, int port, int expectedSize)
        {
            if (!ObvaRo4IPStreamIO.ForceTCPOnly)
            {
                try
                {
                    return UdpDataBlockReader.UdpRead(ipAddress, cmd, port, expectedSize, ReadTimeout);
                }
                catch (StreamIOTimeoutException)
                {
                }
            }
            return new TcpDataBlockReader().TcpRead(ipAddress, cmd, port, expectedSize, ReadTimeout);
        }
    }
}
