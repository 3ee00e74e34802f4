/*
 * Describes where a remote multiplexer can be reached; unlike the WCF variant, its URI is
 * writable.
 */
using System.Net;
using System.Runtime.InteropServices;

namespace ObvaRo.Remoting
{
    [ComVisible(false)]
    public interface ObvaRoMuxLocationInfo
    {
        string RemoteName { get; }
        int Port { get; }
        string URI { get; set; }
        IPAddress IPAddress { get; }
    }
}
