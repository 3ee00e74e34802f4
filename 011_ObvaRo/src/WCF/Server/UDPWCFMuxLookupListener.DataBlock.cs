/*
 * Builds a multiplexer's lookup reply. An RRMuxUDPDataBlock header holding the port, name length
 * and type is written into the start of a byte array, followed by the machine name in ASCII.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ObvaRo.WCF.Server
{
    public partial class UDPWCFMuxLookupListener
    {
        /// <summary>
        /// The reply for one mux: the packed RRMuxUDPDataBlock header followed by the machine name.
        /// </summary>
        internal static byte[] CreateUDPDataBlock(IWCFMuxDescriptor mux)
        {
            return CreateUDPDataBlock(mux.LocalPort, mux.MachineName, mux.PhysicalDeviceLocationInfo.RRType);
        }

        internal static unsafe byte[] CreateUDPDataBlock(int port, string machineName, LocationInfo.ObvaRoType rrType)
        {
            byte[] name = Encoding.ASCII.GetBytes(machineName);
            int headerSize = Marshal.SizeOf(typeof(RRMuxUDPDataBlock));
            // For a 3-character machine name, the block is the header size plus 3 bytes; any
            // non-ASCII character becomes '?' in the name bytes.
            byte[] block = new byte[headerSize + name.Length];
            fixed (byte* p = block)
            {
                *(RRMuxUDPDataBlock*)p = new RRMuxUDPDataBlock
                {
                    port = port,
                    machNameLen = name.Length,
                    RRType = (int)rrType
                };
            }
            name.CopyTo(block, headerSize);
            return block;
        }
    }
}
