/*
 * Describes one hosted multiplexer; the UDP lookup listener sends one reply per descriptor.
 */
using System.ServiceModel;
using ObvaRo.Remoting;

namespace ObvaRo.WCF.Server
{
    public interface IWCFMuxDescriptor
    {
        string MachineName { get; }
        int LocalPort { get; set; }
        LocationInfo PhysicalDeviceLocationInfo { get; set; }
    }
}
