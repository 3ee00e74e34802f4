using System;
using System.Linq;
using System.Net;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.StreamIO;

namespace ObvaRo.ObvaRo4.StreamIO.XPort
{
    /// <summary>
    /// The network setup of an XPort, held in its setup record 4 (see ObvaRo4XPort.SetupRecord4): bytes 12-15 the
    /// IP address (0.0.0.0 = DHCP), 16 the number of host bits of the subnet mask, 17-20 the gateway.
    /// Written with 00 00 00 E5 and those 9 bytes, answered by the 4 byte block 00 00 00 E6;
    /// the node is restarted by 00 00 00 EC.
    /// </summary>
    public class NodeSetup
    {
        internal const byte SetNetworkCmd = 0xE5, ResetCmd = 0xEC;
        private readonly IPAddress nodeAddress;

        public NodeSetup(IPAddress ipAddress)
        {
            nodeAddress = ipAddress;
        }

        public NodeSetup(ObvaRo4XPortLocationInfo locInfo) : this(locInfo.IPAddress)
        {
            ObvaRo4LocInfo = locInfo;
        }

        public IPAddress IPAddress { get; private set; }
        public IPAddress GatewayAddress { get; private set; }
        public int SubnetMask { get; private set; }
        public ObvaRo4XPortLocationInfo ObvaRo4LocInfo { get; private set; }

        public void GetSetupData()
        {
            byte[] record = UdpTcpDataBlockReader.UdpTcpRead(nodeAddress, ObvaRo4XPort.SETUP4_CMD_BLOCK,
                ObvaRo4IPStreamIO.UDP_LISTENER_PORT, ObvaRo4XPort.SetupRecord4Size);
            IPAddress = new IPAddress(record.Skip(12).Take(4).ToArray());
            SubnetMask = record[16];
            GatewayAddress = new IPAddress(record.Skip(17).Take(4).ToArray());
            ObvaRo4LocInfo ??= new ObvaRo4XPortLocationInfo(record.Skip(4).Take(6).ToArray(), nodeAddress, null,
                ObvaRo4XPort.ProcessSetupRecord4Data(record));
        }

        public void SetNetworkProps(byte[] ip, byte subnet, byte[] gateway)
        {
            byte[] cmd = new byte[] { 0, 0, 0, SetNetworkCmd }.Concat(ip).Concat(new[] { subnet }).Concat(gateway).ToArray();
            UdpTcpDataBlockReader.UdpTcpRead(nodeAddress, cmd, ObvaRo4IPStreamIO.UDP_LISTENER_PORT, 4);
        }

        public void ResetNode()
        {
            new UdpSend(nodeAddress, ObvaRo4IPStreamIO.UDP_LISTENER_PORT).Send(new byte[] { 0, 0, 0, ResetCmd });
        }
    }
}
