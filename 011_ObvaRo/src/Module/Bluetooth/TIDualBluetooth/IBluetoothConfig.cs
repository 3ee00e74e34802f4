/*
 * Lists the descriptor, the SDP record and the names that a Bluetooth configuration supplies.
 */
namespace ObvaRo.Module.Bluetooth.TIDualBluetooth {
    public interface IBluetoothConfig
    {
        byte[] Descriptor { get; }
        string ServiceName { get; }
        string DeviceName { get; }
        byte[] SdpRecord { get; }
    }
}
