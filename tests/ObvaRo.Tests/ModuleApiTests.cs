using ObvaRo.ModuleApi.Module.RF4CE;
using Xunit;

namespace ObvaRo.Tests {
  public class ModuleApiTests {
    // Rf4ceApi.SendZidCommand turns a character into a ZID (or R10) keyboard report this way.
    [Theory]
    [InlineData('a', 0x04)]
    [InlineData('Z', 0x1D)]
    [InlineData('1', 0x1E)]
    [InlineData('0', 0x27)]
    [InlineData(' ', 0x2C)]
    [InlineData('#', 0xFF)]
    public void ZidKeyboardReportsCarryTheKeysHidCode(char key, byte hidCode) {
      ZidUtil.ZidHidCode code = ZidUtil.AsciiCharToZidHidCode(key);
      Assert.Equal(new byte[] { 2, 10, 1, 2, 0, 0, hidCode, 0, 0, 0, 0, 0 }, ZidUtil.BuildZidKeyboardReportData(code));
      Assert.Equal(new byte[] { 5, 1, 2, 0, hidCode, 0, 0, 0, 0, 0 }, ZidUtil.BuildR10ZidKeyboardReportData(code));
    }
  }
}
