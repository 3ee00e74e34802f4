/*
 * Wraps one float array in a sequential struct for COM marshalling.
 */
using System.Runtime.InteropServices;

namespace ObvaRo.CCW {
    [StructLayout(LayoutKind.Sequential)]
    public struct CCWSubPacket {
        public float[] data;
    }
}
