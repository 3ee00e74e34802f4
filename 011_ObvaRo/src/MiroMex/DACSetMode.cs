/*
 * Byte-backed mode enum in which Raw is 0x00 and Mapped is 0x01.
 */
using ObvaRo.ObvaRo4.StreamIO;

namespace ObvaRo.MiroMex
{
    #region Enums
    public enum DACSetMode : byte { Raw = 0x00, Mapped = 0x01 };
    #endregion
}
