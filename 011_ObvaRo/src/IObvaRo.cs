using System;
namespace ObvaRo
{
    /// <summary>
    /// A common interface for all ObvaRo types
    /// </summary>
    public interface IObvaRo : IDisposable
    {
        void Connect();
        void Disconnect();
        /// <summary>
        /// Connect and Disconnect change this flag; check it before calls that need the device.
        /// </summary>
        bool IsConnected { get; }
        DeviceInfo DeviceInformation { get; }
        LocationInfo LocationInformation { get; set; }
        string FirmwareVersion { get; }
        void Blink();
    }
}
