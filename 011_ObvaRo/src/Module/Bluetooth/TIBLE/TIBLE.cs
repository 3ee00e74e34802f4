/*
 * Represents a module board at a fixed position in its host, reporting a fixed module type, device
 * description and firmware string, while Init does no work with the device.
 */
using System;

namespace ObvaRo.Module.Bluetooth.TIBLE
{
    public class TIBLE : IModuleBoard
    {
        private readonly int positionId;
        private readonly IModuleHost host;
        private readonly TiXsModuleDeviceInfo deviceInfo;

        #region Events
        public event EventHandler<CommandEventArgs> CommandSentEvent;
        #endregion

        public TIBLE(IModuleHost host, int positionId, ModuleHostProtocolHandler moduleHostProtocolHandler)
        {
            this.positionId = positionId;
            this.host = host;
            // Built once with version 2.0 and a fixed description; DeviceInformation returns this
            // same instance on every read.
            this.deviceInfo = new TiXsModuleDeviceInfo(new Version(2, 0), "BLE based on TI CC2541");
        }

        #region Implement Abstract Class Module
        /// <summary>
        /// Initialize the dialogue with the device.
        /// </summary>
        public void Init()
        {
        }

        public ModuleFactory.ModuleType ModuleType
        {
            get { return ModuleFactory.ModuleType.BLE_TI; }
        }

        public DeviceInfo DeviceInformation => this.deviceInfo;

        public string FirmwareVersion => "fffffff";

        public IModuleHost Host => this.host;

        public int PositionId => this.positionId;
        #endregion
    }
}
