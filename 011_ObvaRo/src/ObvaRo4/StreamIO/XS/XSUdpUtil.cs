using System;
using System.Linq;
using System.Net;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.StreamIO;

namespace ObvaRo.ObvaRo4.StreamIO.XS
{
    /// <summary>
    /// The UDP side (port 30718) of the XS based units, ObvaRo-X and ObvaRo4 network box (IV).
    /// Their discovery block (reply to 00 00 00 F6) is at least 67 bytes:
    /// 0-2 zero, 3 0xF7, 4-9 MAC address, 10 product id (ProductDescriptor.ProductId),
    /// 11-14 serial number (big-endian); a network box (IV) then gives at 15 the number of boards in its module slots and
    /// from 16 one ModuleFactory registration byte for each; the rest reserved.
    /// </summary>
    public static class XSUdpUtil
    {
        /// <summary>
        /// Reset command: 00 00 00 F8 and the MAC address of the unit to reset.
        /// </summary>
        internal static readonly byte[] RESET_CMD_BLOCK = { 0x00, 0x00, 0x00, 0xF8 };

        public static LocationInfo DiscoveryBlockToLocationInfo(byte[] block, IPAddress ipAddress)
        {
            byte[] mac = block.Skip(4).Take(6).ToArray();
            int serialNumber = (block[11] << 24) | (block[12] << 16) | (block[13] << 8) | block[14];
            switch ((ProductDescriptor.ProductId)block[10])
            {
                case ProductDescriptor.ProductId.ObvaRo_X:
                    return new ObvaRoXIpLocationInfo(mac, serialNumber, ipAddress, LocationInfo.ObvaRoType.ObvaRoX_IP);
                case ProductDescriptor.ProductId.ObvaRo4_IV:
                    return new ObvaRo4XSLocationInfo(mac, ipAddress, LocationInfo.ObvaRoType.ObvaRo4_IV_IP)
                    {
                        ModuleInformation = block.Skip(16).Take(block[15]).ToArray()
                    };
                default:
                    // Another product on the same XS module: the search skips it, as it skips an unknown XPort unit.
                    return null;
            }
        }

        public static void UdpReset(byte[] mac, IPAddress ipAddress)
        {
            new UdpSend(ipAddress, ObvaRo4IPStreamIO.UDP_LISTENER_PORT).Send(RESET_CMD_BLOCK.Concat(mac).ToArray());
        }
    }
}
