/*
 * Module board for the TiBleSoc1 type, registered through the ModuleType attribute. It keeps its
 * host and slot position, and reports fixed device info and firmware text; Init does nothing.
 * LockModule and ReleaseModule wrap a private monitor so that callers can serialise access to the
 * module.
 */
using System;
using System.Threading;

using ObvaRo.Module;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIBLE
{
    [ModuleType(ModuleType.TiBleSoc1)]
    public class TIBLE : IModuleBoard
    {
        public event EventHandler<CommandEventArgs> CommandSentEvent;

        private readonly int positionId;
        private readonly IModuleHost host;
        private readonly TiXsModuleDeviceInfo deviceInfo;
        private readonly object moduleLock = new object();
        
        public TIBLE(IModuleHost host, int positionId, ModuleHostProtocolHandler moduleHostProtocolHandler)
        {
            this.positionId = positionId;
            this.host = host;
            deviceInfo = new TiXsModuleDeviceInfo(new Version(2, 0), "BLE based on TI CC2541");
        }

        public void Init()
        {
        }

        public ModuleType ModuleType
        {
            get { return ModuleType.TiBleSoc1; }
        }

        public DeviceInfo DeviceInformation
        {
            get { return deviceInfo; }
        }

        public string FirmwareVersion
        {
            get { return "fffffff"; }
        }

        public  IModuleHost Host
        {
            get { return host; }
        }

        public int PositionId
        {
            get { return positionId; }
        }

        /// <summary>
        /// Returns while still holding the lock. Each call must be matched by ReleaseModule on the
        /// same thread, because Monitor.Exit throws if that thread does not own the lock. Calls may
        /// nest, since monitors are reentrant.
        /// </summary>
        public void LockModule()
        {
            Monitor.Enter(moduleLock);
        }

        public void ReleaseModule()
        {
            Monitor.Exit(moduleLock);
        }

    }
}
