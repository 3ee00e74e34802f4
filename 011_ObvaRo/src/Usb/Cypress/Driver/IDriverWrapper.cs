/*
 * Abstracts a Cypress USB driver behind one contract: opening and closing the device, bulk
 * transfers on numbered pipes, vendor requests, descriptor reads, firmware download and 8051 reset
 * control, with an event for asynchronous input.
 */
using System;

namespace ObvaRo.USB.Cypress.Driver
{
    public interface IDriverWrapper
    {
        event EventHandler AsyncDataIn;
        void ContainerManagedOpen();
        void ContainerManagedClose();
        void AbortPipe(Int32 pipeNo);
        void CyclePort();
        byte[] BulkIn(Int32 pipeNo);
        void BulkInAsync(Int32 pipeNo);
        /// <summary>
        /// The byte count is passed apart from the array, so it need not match the array length.
        /// </summary>
        void BulkOut(byte[] data, Int32 dataSize, Int32 pipeNo);
        void CloseDriver();
        void FirmwareDownload(byte[] data, UInt16 offset, UInt32 dataSize);
        byte[] GetConfigDescriptor();
        byte[] GetDeviceDescriptor();
        String GetDeviceName();
        String[] GetStringDescriptors(byte noDesc);
        void Reset8051(Byte reset);
        void ResetPipe(Int32 pipeNo);
        byte[] VendorRequestIn(Byte request, UInt16 value, UInt16 index, UInt32 dataSize);
        void VendorRequestOut(Byte request, UInt16 value, byte[] data, uint dataSize);
    }
}
