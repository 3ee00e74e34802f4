/*
 * Tracks connected BLE targets from the board's GATT connection and disconnection events, and
 * builds advertising, connecting and disconnecting on TIDualBluetooth's GAP and GATT profiles.
 * OnGattEvent is subscribed in the constructor and removed in Dispose. It alone changes
 * activeTargetIds and raises the connect and disconnect events. Connect advertises only for an
 * address with no entry. Advertise blocks until a GATT connection event or the discover time ends.
 * Disconnect sends a GATT Disconnect and leaves removing the entry to the disconnection event that
 * follows.
 */
using ObvaRo.ModuleApi.Model;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GapLeEvents;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObvaRo.ModuleApi.RcuController
{
    /// <summary>
    /// Base of the BLE controllers. The board advertises and the target connects; the GATT
    /// connection id of each connected target is kept in activeTargetIds.
    /// </summary>
    public abstract class BleRcuController : IRcuController
    {
        /// <summary>
        /// Subclasses can reach this too; every access in this class locks it.
        /// </summary>
        protected readonly IDictionary<Address, int> activeTargetIds = new Dictionary<Address, int>();

        public event EventHandler<BtConnectionEvent> TargetDisconnectEvent;
        public event EventHandler<BtConnectionEvent> TargetConnectEvent;

        protected BleRcuController(TIDualBluetooth btModule, BluetoothTiDualConfigInfo configInfo)
        {
            BtModule = btModule;
            ConfigInfo = configInfo;
            // Subscribing here means connections are tracked from construction on, even before
            // Init.
            btModule.GattProfile.GattEvent += OnGattEvent;
        }

        public BluetoothTiDualConfigInfo ConfigInfo { get; }
        public TIDualBluetooth BtModule { get; }

        public virtual void Dispose()
        {
            BtModule.GattProfile.GattEvent -= OnGattEvent;
        }

        public virtual void Init()
        {
            // The finally releases the module even when a step throws.
            BtModule.LockModule();
            try
            {
                BtModule.GattProfile.Initialize();
                // Each block is written only when it is configured; a null AdvertisingInfo skips
                // both.
                if (ConfigInfo.AdvertisingInfo?.AdvertData != null)
                    BtModule.GapProfile.LeSetAdvertisingData(ConfigInfo.AdvertisingInfo.AdvertData);
                if (ConfigInfo.AdvertisingInfo?.ScanData != null)
                    BtModule.GapProfile.LeSetScanResponseData(ConfigInfo.AdvertisingInfo.ScanData);
            }
            finally
            {
                BtModule.ReleaseModule();
            }
        }

        public IList<BtTargetInfo> GetConnectedDevices()
        {
            lock (activeTargetIds)
            {
                // Returns a copy made under the lock, so callers can enumerate it while events
                // change the dictionary. Index holds the GATT connection id.
                return activeTargetIds.Select(t => new BtTargetInfo { Address = t.Key, Index = t.Value, PairState = BtTargetInfo.PairStateEnum.Connected }).ToList();
            }
        }

        /// <summary>
        /// Advertises (directed when a target is given) and waits up to BtApi.btDiscoverTime
        /// seconds for a target to connect.
        /// </summary>
        public DiscoverResult Advertise(Address targetAddress)
        {
            var result = new GapDiscoverResult();
            var connected = new ManualResetEvent(false);
            // Only records details of the LE link; success is decided by the GATT handler below.
            EventHandler<GapLeConnectionCompleteEventData> gapHandler = (s, e) =>
            {
                result.Status = e.Status;
                result.IsMaster = e.Master;
                result.GapLeAddressType = e.GapLeAddressType;
            };
            // Only a device connection sets Success and releases the wait; other GATT events are
            // ignored. OnGattEvent records the same connection in activeTargetIds.
            EventHandler<GattEventData> gattHandler = (s, e) =>
            {
                if (e is GattConnectionDeviceEventData c && c.EventType == GattProfile.GattEventType.Connection_Device_Connection)
                {
                    result.Address = c.RemoteAddress.AddressBytes;
                    result.TargetId = (int)c.GattConnId;
                    result.ConnType = (byte)c.ConnType;
                    result.MTU = c.MTU;
                    result.Success = true;
                    connected.Set();
                }
            };
            // The handlers are attached before advertising starts, so a connection that comes at
            // once is still seen. The finally detaches them after a timeout or an exception.
            BtModule.GapProfile.GapLeConnectionCompleteEvent += gapHandler;
            BtModule.GattProfile.GattEvent += gattHandler;
            try
            {
                // A null address advertises to all; otherwise only the Address of the target info
                // is filled in.
                BtModule.GapProfile.LeAdvertise(targetAddress == null ? null : new BtTargetInfo { Address = targetAddress });
                // The wait result is ignored: after a timeout Success stays false. A discover time
                // of 30 waits 30000 ms.
                connected.WaitOne(BtApi.btDiscoverTime * 1000);
            }
            finally
            {
                BtModule.GapProfile.GapLeConnectionCompleteEvent -= gapHandler;
                BtModule.GattProfile.GattEvent -= gattHandler;
            }
            return result;
        }

        public DiscoverResult MakeDiscoverable()
        {
            return Advertise(null);
        }

        public bool Connect(Address targetAddress)
        {
            lock (activeTargetIds)
            {
                // An address already connected returns true with no radio traffic.
                if (activeTargetIds.ContainsKey(targetAddress))
                    return true;
            }
            return Advertise(targetAddress).Success;
        }

        public void Disconnect(Address targetAddress)
        {
            int connId;
            lock (activeTargetIds)
            {
                // The id is read under the lock and sent after the lock is released. An unknown
                // address sends nothing.
                if (!activeTargetIds.TryGetValue(targetAddress, out connId))
                    return;
            }
            // The id goes as the 4 bytes BitConverter gives for an int.
            BtModule.SendGattCommand(GattProfile.GattCommand.Disconnect, BitConverter.GetBytes(connId));
        }

        public abstract void SendCommand(Address targetAddress, string command, bool press);

        private void OnGattEvent(object sender, GattEventData e)
        {
            // Every GATT event builds this target, but only device connection and disconnection
            // change state or raise events.
            var target = new BtTargetInfo { Address = e.RemoteAddress, Index = (int)e.GattConnId };
            if (e.EventType == GattProfile.GattEventType.Connection_Device_Connection)
            {
                lock (activeTargetIds)
                    activeTargetIds[e.RemoteAddress] = (int)e.GattConnId;
                target.PairState = BtTargetInfo.PairStateEnum.Connected;
                // Events are raised outside the lock, so handlers may call back into this
                // controller.
                TargetConnectEvent?.Invoke(this, new BtConnectionEvent { TargetInfo = target });
            }
            else if (e.EventType == GattProfile.GattEventType.Connection_Device_Disconnection)
            {
                lock (activeTargetIds)
                    activeTargetIds.Remove(e.RemoteAddress);
                // A disconnected target is reported as Paired, not as gone. Removing an address
                // with no entry changes nothing.
                target.PairState = BtTargetInfo.PairStateEnum.Paired;
                TargetDisconnectEvent?.Invoke(this, new BtConnectionEvent { TargetInfo = target });
            }
        }
    }
}
