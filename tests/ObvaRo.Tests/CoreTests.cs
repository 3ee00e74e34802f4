/*
 * Checks the settings store and the device error records. The first test writes values through
 * Configuration.Provider under a random key below the current user's registry root, reads them
 * back through a fresh read, and removes the whole key tree afterwards. The second turns raw error
 * bytes into codes and messages for both device generations and checks which capture event action
 * each error leads to.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using ObvaRo.Config;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO;
using Xunit;

namespace ObvaRo.Tests {
  public class CoreTests {
    [Fact]
    public void SettingWrittenThroughProviderIsReadBackByNewRead() {
      string key = "Tests\\" + Guid.NewGuid().ToString("N");
      try {
        // Setting Value writes it, so the next GetOrCreateValue finds true and ignores its default
        // of false.
        Configuration.Provider.GetOrCreateValue(key, "LoadLastFile", false).Value = true;
        Configuration.Provider.GetOrCreateValue(key + "\\Sub", "LastFile", "a.xml");

        Assert.True(Configuration.Provider.GetOrCreateValue(key, "LoadLastFile", false).BooleanValue);
        ConfigKey configKey = Configuration.Provider.GetOrCreateKey(key);
        Assert.Equal("LoadLastFile", configKey.Values.Single().Name);
        ConfigKey sub = configKey.SubKeys.Single();
        Assert.Equal("Sub", sub.Name, ignoreCase: true); // Mono keeps key names in lower case
        Assert.Equal("a.xml", sub.Values.Single().StringValue);

        sub.Values.Single().Delete();
        Assert.Empty(Configuration.Provider.GetOrCreateKey(key + "\\Sub").Values);
      } finally {
        // With false, DeleteSubKeyTree does not throw when the key is already missing.
        Registry.CurrentUser.DeleteSubKeyTree(Configuration.RootKey + "\\" + key, false);
      }
    }

    [Fact]
    public void DeviceErrorRecordGivesCodeAndMessage() {
      ObvaRo3Error error = new ObvaRo3Error(new byte[] { 0x00, 0x40, 0x99 });
      // The code comes from the second byte: 0x40 is 64.
      Assert.Equal(64, error.ErrorCode);
      Assert.Equal("Signal input was cancelled.", error.ErrorMessage);
      Assert.Equal("Unknown Error", new ObvaRo3Error(7).ErrorMessage);

      // The network error list shares the ObvaRo3 one, which is already built above.
      ObvaRo4SIOError sioError = new ObvaRo4SIOError(new byte[] { 0x00, 0x31 });
      Assert.Equal(ObvaRo4SIOError.ERR_IR_PORT_BUSY, sioError.ErrorCode);
      Assert.Equal(ObvaRo4SIOError.ERR_IR_PORT_BUSY_MSG, sioError.ErrorMessage);
      Assert.Equal("Signal input was cancelled.", new ObvaRo4SIOError(64).ErrorMessage);

      // A capture ended by the device's cancel code is reported as cancelled, any other device
      // error as an exception.
      Assert.Equal(SignalEventAction.INPUT_CANCELLED, new SignalEventArgs(null,
        new ObvaRo3Exception(error), SignalEventAction.SELF_DETERMINE).Action);
      Assert.Equal(SignalEventAction.EXCEPTION, new SignalEventArgs(null,
        new ObvaRo3Exception(new ObvaRo3Error(7)), SignalEventAction.SELF_DETERMINE).Action);
    }
  }
}
