/*
 * Describes a dual Bluetooth module on a TM4C123 microcontroller, with a product descriptor built
 * from the Dual_BT_Module product id and the given version; IsPopulated starts false.
 */
using ObvaRo.Device;
using ObvaRo.ProductDescriptor;
using System;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth
{
    public class TIDualBluetoothDeviceInfo : DeviceInfo
    {        
        public TIDualBluetoothDeviceInfo(Version moduleVersion, string productName) : base(DeviceInfo.MicroTypeEnum.TM4C123)
        {            
            this.ProductDescriptor = new ProductDescriptor.ProductDescriptor {Pid = ProductId.Dual_BT_Module, Version = moduleVersion};
            ProductName = productName;
            IsPopulated = false;
        }

        internal bool IsPopulated { get; set; } 
    }
}
