/*
 * Abstract base for an RF configuration; the XmlInclude attributes let an XmlSerializer built for
 * this base type read the TI RF4CE and Bluetooth subclasses.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;

namespace ObvaRo.ModuleApi.Module {

	[XmlInclude(typeof(TIRF4CEConfigInfo))]
	[XmlInclude(typeof(BluetoothTiDualConfigInfo))]
	public abstract class RfConfigInfo {

		public string Name { get; set; }

		public string Description { get; set; }

		public List<string> TargetModels { get; set; }

		public List<string> ControllerModels { get; set; }

		public string VirtualRcuClass { get; set; }

		/// <summary>
		/// Runs after XML deserialization, before the config is stored; it does nothing here unless
		/// a subclass overrides it.
		/// </summary>
		public virtual void PostProcess() {
		}
	}
}
