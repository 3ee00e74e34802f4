using System.Runtime.InteropServices;
using System.Text;

namespace ObvaRo.WCF.Server
{
    public partial class UDPWCFMuxLookupListener
    {
        /// <summary>
        /// The reply for one mux: the packed RRMuxUDPDataBlock header followed by the machine name.
        /// </summary>
        internal static unsafe byte[] CreateUDPDataBlock(IWCFMuxDescriptor mux)
        {
            byte[] name = Encoding.ASCII.GetBytes(mux.MachineName);
            int headerSize = Marshal.SizeOf(typeof(RRMuxUDPDataBlock));
            byte[] block = new byte[headerSize + name.Length];
            fixed (byte* p = block)
            {
                *(RRMuxUDPDataBlock*)p = new RRMuxUDPDataBlock
                {
                    port = mux.LocalPort,
                    machNameLen = name.Length,
                    RRType = (int)mux.PhysicalDeviceLocationInfo.RRType
                };
            }
            name.CopyTo(block, headerSize);
            return block;
        }
    }
}
