using System;
using System.Windows.Forms;
using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;
using ObvaRo.Module.Target;

namespace ObvaRo.Module
{
  /// <summary>
  /// Class to hold information about a connected module.
  /// </summary>
  public class TiXsModuleDeviceInfo : DeviceInfo
  {
    /// <summary>
    /// Not set by the constructor shown here, so it is null unless assigned elsewhere in the class.
    /// </summary>
    private readonly Func<int> getSerialNumber;

    /// <summary>
    /// Builds an entry that has not yet been read from the device: the PID is always RF4CE_Module,
    /// the version is the one passed in, and IsPopulated starts false.
    /// </summary>
    public TiXsModuleDeviceInfo(Version moduleVersion, string productName)
                                                                 : base(MicroTypeEnum.XS1L4)
    {
      this.ProductDescriptor = new ProductDescriptor
                       {Pid = ObvaRo.ProductDescriptor.ProductId.RF4CE_Module,
                        Version = moduleVersion};
      this.ProductName = productName;
      this.IsPopulated = false;
    }

    /// <summary>
    /// Gets or sets the flag indicating if module has been populated with info from the device.
    /// </summary>
    public bool IsPopulated { get; set; }

    /// <summary>
    /// Gets the Texas Instruments firmware version on the module.
    /// </summary>
    /// <value>Version as a string.</value>
    public string TiFirmwareVersion { get; internal set; }
  }
}
