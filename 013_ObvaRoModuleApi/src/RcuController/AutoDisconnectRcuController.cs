/*
 * Keeps one one-shot timer per target address that calls the subclass's Disconnect once
 * ConfigInfo.AutoDisconnect milliseconds pass without a restart. Subclasses call
 * SetDisconnectTimer to start the deadline or push it back, and RemoveDisconnectTimer to stop and
 * drop it. The timer dictionary is shared between callers and timer callbacks, so every access
 * locks it. Each callback runs on a thread-pool thread, so Disconnect can run alongside other
 * calls.
 */
using ObvaRo.ModuleApi.Model;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ObvaRo.ModuleApi.RcuController
{
    /// <summary>
    /// Base of the controllers whose targets are disconnected after ConfigInfo.AutoDisconnect ms
    /// without a command. A value of 0 or less turns the timers off.
    /// </summary>
    public abstract class AutoDisconnectRcuController : IRcuController
    {
        /// <summary>
        /// An entry stays after its timer fires, until RemoveDisconnectTimer removes it. A later
        /// SetDisconnectTimer then rearms the same timer.
        /// </summary>
        private readonly IDictionary<Address, Timer> disconnectTimers = new Dictionary<Address, Timer>();

        protected AutoDisconnectRcuController(TIDualBluetooth btModule, BluetoothTiDualConfigInfo configInfo)
        {
            BtModule = btModule;
            ConfigInfo = configInfo;
        }

        public abstract event EventHandler<BtConnectionEvent> TargetDisconnectEvent;
        public abstract event EventHandler<BtConnectionEvent> TargetConnectEvent;

        public BluetoothTiDualConfigInfo ConfigInfo { get; }
        public TIDualBluetooth BtModule { get; }

        public abstract void Init();
        public abstract IList<BtTargetInfo> GetConnectedDevices();
        public abstract DiscoverResult Advertise(Address targetAddress);
        public abstract DiscoverResult MakeDiscoverable();
        public abstract bool Connect(Address targetAddress);
        public abstract void Disconnect(Address targetAddress);
        public abstract void SendCommand(Address targetAddress, string command, bool press);

        public abstract void Dispose();

        /// <summary>
        /// Starts the target's timer, or restarts it when it is already running.
        /// </summary>
        protected void SetDisconnectTimer(Address targetAddress)
        {
            if (ConfigInfo.AutoDisconnect <= 0)
            {
                return;
            }
            lock (disconnectTimers)
            {
                if (disconnectTimers.TryGetValue(targetAddress, out var timer))
                {
                    // A period of Timeout.Infinite keeps the timer one-shot. For example, with
                    // AutoDisconnect 5000 the deadline moves to 5 s from now.
                    timer.Change(ConfigInfo.AutoDisconnect, Timeout.Infinite);
                }
                else
                {
                    // The lambda captures targetAddress, so each timer disconnects only its own
                    // target.
                    disconnectTimers[targetAddress] = new Timer(_ => Disconnect(targetAddress), null, ConfigInfo.AutoDisconnect, Timeout.Infinite);
                }
            }
        }

        protected void RemoveDisconnectTimer(Address targetAddress)
        {
            lock (disconnectTimers)
            {
                if (disconnectTimers.TryGetValue(targetAddress, out var timer))
                {
                    // Disposing the timer cancels a pending Disconnect but does not stop a
                    // callback that is already running.
                    timer.Dispose();
                    disconnectTimers.Remove(targetAddress);
                }
            }
        }
    }
}
