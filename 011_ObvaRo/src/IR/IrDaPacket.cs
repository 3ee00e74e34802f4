using System;

namespace ObvaRo.IR
{
    /// <summary>
    /// Only passed through to the device output calls; it holds no signal data of its own here.
    /// </summary>
    [Serializable]
    public class IrDaPacket : IRPacket
    {
    }
}
