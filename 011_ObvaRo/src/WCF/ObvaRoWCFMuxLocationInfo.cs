/*
 * Read-only address of a WCF multiplexer; GetRRMuxClientInstance builds its endpoint from URI.
 */
using System.Net;
using ObvaRo.Remoting;

namespace ObvaRo.WCF
{
    public interface ObvaRoWCFMuxLocationInfo
    {
        string RemoteName { get; }
        int Port { get; }
        string URI { get; }
        IPAddress IPAddress { get; }
    }
}
