/*
 * Contract for a Bluetooth remote-control controller built on a TIDualBluetooth module. It
 * advertises to an address or becomes discoverable, connects and disconnects targets by address,
 * sends commands with a press flag, and raises events when targets connect or disconnect.
 */
using System;
using System.Collections.Generic;
using ObvaRo.ModuleApi.Model;
using ObvaRo.ModuleApi.Module.Bluetooth;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;

namespace ObvaRo.ModuleApi.RcuController
{
    public interface IRcuController : IDisposable
    {
        event EventHandler<BtConnectionEvent> TargetDisconnectEvent;
        event EventHandler<BtConnectionEvent> TargetConnectEvent;
        BluetoothTiDualConfigInfo ConfigInfo { get; }
        TIDualBluetooth BtModule { get; }
        void Init();
        IList<BtTargetInfo> GetConnectedDevices();
        /// <summary>
        /// Adv or disv with whiteliste
        /// </summary>
        DiscoverResult Advertise(Module.Address targetAddress);

        DiscoverResult MakeDiscoverable();

        /// <summary>
        /// Reports success as a bool, whereas the advertising calls return a DiscoverResult.
        /// </summary>
        bool Connect(Module.Address targetAddress);

        void Disconnect(Module.Address targetAddress);
        void SendCommand(Module.Address targetAddress, string command, bool press);
    }
}
