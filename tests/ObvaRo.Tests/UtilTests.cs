/*
 * Checks that hex text and byte arrays round-trip, and that the byte swaps reverse 16- and 32-bit
 * values.
 */
using ObvaRo.Util;
using Xunit;

namespace ObvaRo.Tests {
  public class UtilTests {
    [Fact]
    public void HexTextRoundTripsThroughBytes() {
      byte[] data = FormatConversion.ASCIIHexStringToByteArray("0AFF10");
      Assert.Equal(new byte[] { 0x0A, 0xFF, 0x10 }, data);
      Assert.Equal("0AFF10", FormatConversion.ByteArrayToASCIIHex(data));
    }

    [Fact]
    public void SwapBytesReversesByteOrder() {
      Assert.Equal((ushort)0x3412, EndianConversion.SwapBytes((ushort)0x1234));
      // Each byte of 0x12345678 moves to the mirrored position, giving 0x78563412.
      Assert.Equal(0x78563412u, EndianConversion.SwapBytes(0x12345678u));
    }
  }
}
