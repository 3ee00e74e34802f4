/*
 * Device information for the dual Bluetooth board: fixes its microcontroller type and product id,
 * and adds the board's Bluetooth address.
 */
using System;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth {
    public class TIDualBluetoothDeviceInfo : DeviceInfo {
        public TIDualBluetoothDeviceInfo(Version moduleVersion, string productName) : base(MicroTypeEnum.TM4C123) {
            ProductDescriptor = new ProductDescriptor { Pid = ProductDescriptor.ProductId.Dual_BT_Module, Version = moduleVersion };
            ProductName = productName;
            IsPopulated = false;
        }

        /// <summary>
        /// Set by TIDualBluetooth after its first successful query.
        /// </summary>
        internal bool IsPopulated { get; set; }
        public Address BtAddress { get; set; }
    }
}
