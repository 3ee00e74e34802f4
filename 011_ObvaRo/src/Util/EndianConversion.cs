/*
 * Reverses the byte order of floats, 32-bit unsigned integers and 16-bit unsigned integers, as
 * extension methods. Each one copies the input's bytes through pointers into the mirrored
 * positions of a local value.
 */
namespace ObvaRo.Util {

  public static class EndianConversion {
    /// <summary>
    /// Only the float's bit pattern is reordered, not its numeric value, so the result can be a
    /// different or non-finite number.
    /// </summary>
    public static unsafe float SwapBytes(this float floatNum) {
      float fOut;

      byte* pByteIn;
      byte* pByteOut;

      pByteIn = (byte*)&floatNum;
      pByteOut = (byte*)&fOut;
      pByteOut[0] = pByteIn[3];
      pByteOut[1] = pByteIn[2];
      pByteOut[2] = pByteIn[1];
      pByteOut[3] = pByteIn[0];

      return fOut;
    }

    public static unsafe uint SwapBytes(this uint uiNum) {
      uint uiOut;

      byte* pByteIn;
      byte* pByteOut;

      pByteIn = (byte*)&uiNum;
      pByteOut = (byte*)&uiOut;
      pByteOut[0] = pByteIn[3];
      pByteOut[1] = pByteIn[2];
      pByteOut[2] = pByteIn[1];
      pByteOut[3] = pByteIn[0];

      return uiOut;
    }

    public static unsafe ushort SwapBytes(this ushort sNum)   {
      ushort sOut;

      byte* pByteIn;
      byte* pByteOut;

      pByteIn = (byte*)&sNum;
      pByteOut = (byte*)&sOut;
      // The ushort swap mirrors two bytes, so 0x1234 becomes 0x3412.
      pByteOut[0] = pByteIn[1];
      pByteOut[1] = pByteIn[0];

      return sOut;
    }
  }
}
