using System;
using ObvaRo.USB.Defined;
using ObvaRo.USB.Windows.Cypress;

namespace ObvaRo.USB.Windows.Cypress.Driver

{
    /// <summary>
    /// Low-level operations on an EZ-USB device. Pipe numbers are driver pipe indexes, not endpoint
    /// addresses, so check the per-method tables before passing a value.
    /// </summary>
    public interface IDriverWrapper
    {
        /// <summary>
        /// Raised when data requested through BulkInAsync arrives.
        /// </summary>
        event EventHandler AsyncDataIn;

        /// <summary>
        /// Open and close are paired and are for an owning container to call. CloseDriver is a
        /// separate operation.
        /// </summary>
        void ContainerManagedOpen();
        void ContainerManagedClose();

        /// <summary>
        /// Aborts all outstanding requests on the specified pipe.
        /// </summary>
        /// <param name="pipeNo"> 0  = EP0 Out
        ///                         1  = EP0 In
        ///                         2  = EP2 Out
        ///                         6  = EP2 In
        ///                         4  = EP4 Out
        ///                         8  = EP4 In
        ///                         9  = EP8 In
        /// </param>
        void AbortPipe(int pipeNo);

        /// <summary>
        /// The CyclePort function requests that the device be cycled once the process that owns this device
        /// handle exits. When CyclePort is called, the handle becomes invalid and all outstanding I/O to
        /// the device is aborted. The device exits unconfigured state and re-enumerates on the bus.
        /// </summary>
        void CyclePort();

        /// <summary>
        /// The BulkIn routine sends a bulk request to an endpoint.
        /// </summary>
        /// <param name="pipeNo">4 = EP2 In
        ///                           8 = EP4 In
        ///                           9 = EP8 In</param>
        /// <returns>Read data.</returns>
        byte[] BulkIn(int pipeNo);

        /// <summary>
        /// The BulkInAsync routine sends a bulk request to an endpoint but does not wait for it to return.
        /// It uses the asynchronous method of transferring data; an event will fire once data is received.
        /// </summary>
        /// <param name="pipeNo">4 = EP2 In
        ///                           8 = EP4 In
        ///                           9 = EP8 In</param>
        void BulkInAsync(int pipeNo);

        /// <summary>
        /// The BulkOut function sends a bulk OUT request to the corresponding end point. 
        /// </summary>
        /// <param name="data">Data to be written.</param>
        /// <param name="dataSize">Size in bytes of the data being sent.</param>
        /// <param name="pipeNo">Endpoint to write to.
        ///           4 = EP2 Out
        ///           6 = EP4 Out</param>
        void BulkOut(byte[] data, int dataSize, int pipeNo);

        /// <summary>
        /// After this call, the other operations should be treated as unavailable until the driver
        /// is opened again.
        /// </summary>
        void CloseDriver();

        /// <summary>
        /// The FirmwareDownload function is used to download a block of code (in the form
        /// of an MDAC array) to internal RAM of the EZ-USB device. The 8051 is held in reset
        /// during the time the firmware is being downloaded.
        /// To load the code and have it executed, call FirmwareDownload followed by a Reset8051.
        /// </summary>
        /// <param name="data">The MDAC array. This would contain the firmware that is being downloaded.</param>
        /// <param name="offset">Download to this address in EZ-USB RAM.</param>
        /// <param name="dataSize">Length of firmware in bytes.</param>
        void FirmwareDownload(byte[] data, UInt16 offset, UInt32 dataSize);

        /// <summary>
        /// The GetConfigDescriptor function retrieves the configuration descriptor for the
        /// active configuration of a device. The descriptor is read from the USBD's
        /// internal cache and consequently, does not generate USB bus traffic.
        /// </summary>
        /// <returns>Array containing the descriptor.</returns>
        byte[] GetConfigDescriptor();

        /// <summary>
        /// The GetDeviceDescriptor function retrieves the descriptor for the active configuration
        /// of a device. The descriptor is read from the USBD's internal cache and consequently,
        ///does not generate USB bus traffic. 
        /// </summary>
        /// <returns>Array containing the descriptor.</returns>
        byte[] GetDeviceDescriptor();

        /// <summary>
        /// The GetDeviceName routine is used to return the driver's name for the device
        /// that's currently opened.
        /// </summary>
        /// <returns>Name of driver.</returns>
        string GetDeviceName();

        /// <summary>
        /// The GetStringDescriptors function returns a device's string descriptors.
        /// </summary>
        /// <param name="noDesc">Bumber of descriptors to return.</param>
        /// <returns>Array of string descriptors.</returns>
        string[] GetStringDescriptors(byte noDesc);

        /// <summary>
        /// The ResetDevice8051 function puts the EZ-USB microcontroller in and out of reset.
        /// Used to reset the 8051 in preparation for firmware download using the FirmwareDownload function.
        /// </summary>
        /// <param name="reset">0x00 to release the 8051 from reset, 0x01 to put it into reset.</param>
        void Reset8051(byte reset);

        /// <summary>
        /// The ResetPipes function clears an endpoint's halt condition and reinitializes the endpoint.
        /// </summary>
        /// <param name="pipeNo">Endpoint.
        /// 0  = EP0 Out
        ///                         1  = EP0 In
        ///                         2  = EP2 Out
        ///                         6  = EP2 In
        ///                         4  = EP4 Out
        ///                         8  = EP4 In
        ///                         9  = EP8 In</param>
        void ResetPipe(int pipeNo);

        /// <summary>
        /// Vendor Requests are used to read the HW device at very low data rates. Even though
        /// transfers are limited to about 1kByte max, the commands aare executed with strictly
        /// deterministic timing (they are guaranteed to occupy a USB bandwidth of 64bytes per frame, 
        /// what makes the well-suited for use in data acquisition)
        /// </summary>
        /// <param name="request">Bits 3..0 = Application request code
        ///  Bits 4...6 = Suggested to encode request recipient
        ///  Bit 7 = Transfer direction in ObvaRo
        ///  0..Host to Device 1..Device to Host</param>
        /// <param name="value">Request value, depends on application.</param>
        /// <param name="index">Request code, depends on application.</param>
        /// <param name="dataSize">Amount of bytes being received.</param>
        /// <returns>Data returned.</returns>
        byte[] VendorRequestIn(byte request, UInt16 value, UInt16 index, UInt32 dataSize);

        /// <summary>
        /// Vendor Requests are used to read the HW device at very low data rates. Even though
        /// transfers are limited to about 1kByte max, the commands aare executed with strictly
        /// deterministic timing (they are guaranteed to occupy a USB bandwidth of 64bytes per frame, 
        /// what makes the well-suited for use in data acquisition)
        /// </summary>
        /// <param name="request">Bits 3..0 = Application request code
        ///  Bits 4...6 = Suggested to encode request recipient
        ///  Bit 7 = Transfer direction in ObvaRo
        ///  0..Host to Device 1..Device to Host</param>
        /// <param name="value">Request value, depends on application.</param>
        /// <param name="data">Data to be written.</param>
        /// <param name="dataSize">Amount of bytes being written.</param>
        void VendorRequestOut(byte request, UInt16 value, byte[] data, UInt32 dataSize);
    }
}
