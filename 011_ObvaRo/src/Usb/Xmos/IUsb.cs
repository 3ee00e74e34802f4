using System;

namespace ObvaRo.USB.Xmos {
    /// <summary>
    /// Wrapper around native USB interface.
    /// </summary>
    public interface IUsb : IDisposable {
        /// <summary>
        /// Handle the event of an unplug event occurring.
        /// </summary>
        event EventHandler<HotPlugHandler.HotPlugEventArgs> PlugEvent;

        /// <summary>
        /// Claim USB interface.
        /// </summary>
        /// <param name="index">Index of interface to claim.</param>
        void ClaimInterface(int index);

        /// <summary>
        /// Release USB interface.
        /// </summary>
        /// <param name="index">Index of interface to release.</param>
        void ReleaseInterface(int index);

        /// <summary>
        /// Returns the id used to match hot-plug events for this device.
        /// </summary>
        string GetDeviceId();

        /// <summary>
        /// Get device descriptor.
        /// </summary>
        /// <returns>The descriptor for the USB device.</returns>
        libusbK.USB_DEVICE_DESCRIPTOR GetDeviceDescriptor();

        /// <summary>
        /// Get string descriptor.
        /// </summary>
        /// <param name="index">String descriptor index.</param>
        /// <returns>The string descriptor's value.</returns>
        string GetStringDescriptor(byte index);

        /// <summary>
        /// Vendor control transfer.
        /// </summary>
        /// <param name="command">Command id.</param>
        /// <param name="data">Data to write.</param>
        /// <returns>True if no error.</returns>
        bool ControlTransferOut(int command, byte[] data);

        /// <summary>
        /// Vendor control transfer.
        /// </summary>
        /// <param name="command">Command id.</param>
        /// <returns>Data read (possibly empty), if no error.</returns>
        byte[] ControlTransferIn(int command);

        /// <summary>
        /// Reset USB pipe.
        /// </summary>
        /// <param name="pipeNumber">Pipe number.</param>
        void ResetPipe(int pipeNumber);

        /// <summary>
        /// Reset USB device.
        /// </summary>
        void ResetDevice();
    }
}
