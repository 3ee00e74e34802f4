using System.Collections.Generic;
using System.Linq;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.XPort;

namespace ObvaRo.ObvaRo4.StreamIO.XS
{
    /// <summary>
    /// The ObvaRo4 network box (IV) (XS): one instance per unit, a TCP message stream on the XPort port.
    /// </summary>
    public class ObvaRo4XS : ObvaRo4IPStreamIO
    {
        private static readonly Dictionary<string, ObvaRo4XS> instances = new Dictionary<string, ObvaRo4XS>();
        private ObvaRo4IpDeviceInfo devInfo;

        private ObvaRo4XS(ObvaRo4XSLocationInfo locInfo, IMessageRouter retryMessageRouter, IMessageRouter protocolHandler)
            : base(retryMessageRouter, protocolHandler)
        {
            locationInfo = locInfo;
            outputListUtil = new OutputListUtil(locInfo.RRType, NumIROutputs);
        }

        public static ObvaRo4XS GetInstance(ObvaRo4XSLocationInfo locInfo)
        {
            lock (instances)
            {
                if (!instances.TryGetValue(locInfo.GetUniqueKey(), out ObvaRo4XS xs))
                {
                    var protocolHandler = CreateTcpProtocolHandler(locInfo.IPAddress);
                    xs = new ObvaRo4XS(locInfo, new RetryMessageRouter(protocolHandler), protocolHandler);
                    instances.Add(locInfo.GetUniqueKey(), xs);
                }
                return xs;
            }
        }

        public static void DisposeOfAll()
        {
            foreach (ObvaRo4XS xs in instances.Values.ToArray())
                xs.Dispose();
        }

        public override void Dispose()
        {
            lock (instances)
            {
                instances.Remove(locationInfo.GetUniqueKey());
            }
            base.Dispose();
        }

        public override int NumIROutputs => ObvaRo4XPort.DEFAULT_LENGTH_ARRAY_SIZE;

        public override DeviceInfo DeviceInformation
        {
            get
            {
                var ipLocInfo = (ObvaRo4XSLocationInfo)locationInfo;
                devInfo ??= new ObvaRo4IpDeviceInfo(ipLocInfo.MACAddress, ipLocInfo.IPAddress, DeviceInfo.MicroTypeEnum.XS1L16, ipLocInfo.RRType);
                ReadDeviceVersion(devInfo);
                return devInfo;
            }
        }
    }
}
