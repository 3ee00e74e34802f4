/*
 * Tests USB device discovery. One test uses the real factory finder, which chooses the LibUsb
 * driver and finds no Pico device. Another swaps the driver for a subclass whose list of plugged
 * devices the test edits, checking how device numbers are given out. A third checks how a product
 * id and a raw version word become a `Version`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using ObvaRo.Config;
using ObvaRo.ObvaRo4.Usb.ObvaRoPico;
using ObvaRo.Usb;
using ObvaRo.Usb.LibUsb;
using Xunit;

namespace ObvaRo.Tests {
  public class UsbTests {
    [Fact]
    public void FactorySearchReachesTheLibUsbDriverAndFindsNoDevice() {
      using (UsbDeviceFactory finder = UsbDeviceFactory.Finder()) {
        Assert.IsType<LibUsbDeviceFactory>(finder);
        Assert.Empty(finder.FindDevices<ObvaRoPicoLocationInfo>(ProductDescriptor.ProductId.ObvaRoPico));
      }
    }

    /// <summary>A factory whose plugged devices the test sets.</summary>
    private class PluggedDevices : UsbDeviceFactory {
      public readonly List<UsbDeviceInfo> Plugged = new List<UsbDeviceInfo>();
      public override UsbDeviceFactory Init() => this;
      public override IList<UsbDeviceInfo> FindUsbDevices() => Plugged;
      public override UsbDriverWrapper CreateUsbDevice(UsbLocationInfo locationInfo) => throw new NotSupportedException();
      protected override UsbHotPlugHandler GetUsbHotplugHandler() => null;

      /// <summary>
      /// Filters the plugged list by the Pico product id and returns each match's number, in
      /// plug-list order.
      /// </summary>
      public int[] Numbers() => FindDevices<ObvaRoPicoLocationInfo>(ProductDescriptor.ProductId.ObvaRoPico)
        .Cast<ObvaRoPicoLocationInfo>().Select(l => l.DeviceNumber).ToArray();
    }

    private static UsbDeviceInfo Device(int serial, ProductDescriptor.ProductId pid = ProductDescriptor.ProductId.ObvaRoPico) =>
      new UsbDeviceInfo("-", "-", serial, (ushort)UsbDeviceInfo.OBVARO_VID, pid, "", new Version(1, 0)) { GlobalName = "" };

    [Fact]
    public void DeviceNumbersStayWithTheirSerialAcrossUnplugAndANewSerialGetsTheNext() {
      var factory = new PluggedDevices();
      try {
        // 9074 is a ModAdaptor, so the Pico search skips it and only two numbers appear.
        factory.Plugged.AddRange(new[] { Device(9071), Device(9072), Device(9074, ProductDescriptor.ProductId.ModAdaptor) });
        Assert.Equal(new[] { 1, 2 }, factory.Numbers());

        factory.Plugged.RemoveAt(0);
        factory.Plugged.Add(Device(9073));
        // 9072 keeps number 2, and the new serial 9073 gets 3 rather than the freed 1.
        Assert.Equal(new[] { 2, 3 }, factory.Numbers());

        factory.Plugged.Add(Device(9071));
        // Plugged back in, 9071 gets its old number 1 again.
        Assert.Equal(new[] { 2, 3, 1 }, factory.Numbers());
      } finally {
        // The search remembers each device it sees in the settings.
        string picoKey = Configuration.RootKey + "\\" + LocationInfo.GetBaseType(LocationInfo.ObvaRoType.ObvaRoPico) + "\\";
        // The `false` argument keeps deletion from throwing when a key is absent.
        foreach (int serial in new[] { 9071, 9072, 9073 })
          Registry.CurrentUser.DeleteSubKeyTree(picoKey + serial, false);
      }
    }

    [Theory]
    [InlineData(ProductDescriptor.ProductId.ObvaRoPico, "1.2")]
    [InlineData(ProductDescriptor.ProductId.ObvaRo3_II, "2.1")]
    public void DeviceVersionTakesTheMajorFromTheHighByteOnlyAfterObvaRo3II(ProductDescriptor.ProductId pid, string version) {
      // For Pico, 0x0102 gives 1.2, with major 0x01 from the high byte. For ObvaRo3_II it gives
      // 2.1, with the bytes read the other way round.
      Assert.Equal(Version.Parse(version), UsbDeviceFactory.GetDeviceVersion(pid, 0x0102));
    }
  }
}
