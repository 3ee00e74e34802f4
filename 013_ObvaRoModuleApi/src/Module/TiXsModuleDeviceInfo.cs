/*
 * Device info for a TI RF4CE module on an XS1L4 micro: the constructor fills in the product
 * descriptor and name and marks the info as not yet populated.
 */
using System;

namespace ObvaRo.ModuleApi.Module {
	public class TiXsModuleDeviceInfo : DeviceInfo {
		private readonly Func<int> getSerialNumber;

		public TiXsModuleDeviceInfo(Version moduleVersion, string productName) : base(MicroTypeEnum.XS1L4) {
			ProductDescriptor = new ProductDescriptor {
				Pid = ProductDescriptor.ProductId.RF4CE_Module,
				Version = moduleVersion
			};
			ProductName = productName;

			IsPopulated = false;
		}

		public bool IsPopulated { get; set; }

		/// <summary>
		/// Can be set only from inside this assembly.
		/// </summary>
		public string TiFirmwareVersion { get; internal set; }
	}
}
