/*
 * Enumerates byte command codes for native messages, split by the inline comments into flash lib
 * codes and others starting at 0x20. Because the enum is byte-backed, a cast from any byte
 * compiles even when no member has that value.
 */
namespace ObvaRo.MiroMex.FlashLib
{
    public enum NativeMessageType : byte
    {
        // flash lib
        INFO_OLD = (byte)0x01,
        READ = (byte)0x02,
        WRITE = (byte)0x03,
        ERASE = (byte)0x04,
        READ_CONFIG = (byte)0x05,
        WRITE_CONFIG = (byte)0x06,
        INFO = (byte)0x07,
        READ_CONFIG_FORMATTED = (byte)0x08,
        ECHO = (byte)0x09,
        WRITE_CONFIG_FORMATTED = (byte)0x0A,
        READ_CURRENT_CONFIG = (byte)0x0B,
        READ_FIRMWARE_VERSION = (byte)0x0C,
        READ_SERIAL_NUMBER = (byte)0x0D,
        /// <summary>
        /// No member has 0x0E, so the codes jump from 0x0D to 0x0F.
        /// </summary>
        RESET = (byte)0x0F,
        WRITE_HEX = (byte)0x13,
        // not flash lib
        HEX_VER = (byte)0x20,
        NARROW_BAND_UPLOAD = (byte)0x24,
        WIDE_BAND_UPLOAD = (byte)0x25,
        STORE_NARROW_BAND_UPLOAD = (byte)0x26
    }
}
