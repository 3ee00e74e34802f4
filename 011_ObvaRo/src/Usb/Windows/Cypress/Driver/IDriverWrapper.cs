/*
 * Declares the calls to a Cypress USB driver: bulk and vendor-request transfers, pipe abort and
 * reset, port cycling, descriptor and name queries, 8051 reset and firmware download.
 */
using System;

// ReSharper disable InconsistentNaming

#pragma warning disable 1591


namespace ObvaRo.Usb.Windows.Cypress.Driver
{
#pragma warning disable 1591
    //-------------------------------------------------------------------------------

    public interface IDriverWrapper
    {
        event EventHandler AsyncDataIn;


        void ContainerManagedOpen();  //used when no local version is created, done by container
        void ContainerManagedClose();  //used when no local version is created, done by container

        void AbortPipe(int pipeNo);

        void CyclePort();

        /// <summary>
        /// The synchronous BulkIn returns its bytes, while BulkInAsync returns nothing and
        /// AsyncDataIn is the only event here.
        /// </summary>
        byte[] BulkIn(int pipeNo);
        void BulkInAsync(int pipeNo);

        /// <summary>
        /// The byte count is passed apart from the array, as it is for VendorRequestOut and
        /// FirmwareDownload.
        /// </summary>
        void BulkOut(byte[] data, int dataSize, int pipeNo);

        void CloseDriver();

        /// <summary>
        /// Offset is 16-bit while dataSize is 32-bit.
        /// </summary>
        void FirmwareDownload(byte[] data, ushort offset, uint dataSize);

        byte[] GetConfigDescriptor();

        byte[] GetDeviceDescriptor();

        string GetDeviceName();

        string[] GetStringDescriptors(byte noDesc);

        void Reset8051(byte reset);

        void ResetPipe(int pipeNo);

        /// <summary>
        /// In the incoming direction the data size is passed and the bytes come back as the result.
        /// </summary>
        byte[] VendorRequestIn(
            byte request, ushort value, ushort index, uint dataSize);

        void VendorRequestOut(byte request, ushort value,
                              byte[] data, uint dataSize);
    }

    //-------------------------------------------------------------------------------
}
