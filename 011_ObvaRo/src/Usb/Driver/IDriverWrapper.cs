/*
 * Contract for a low-level USB driver wrapper. It covers bulk transfers addressed by pipe number,
 * both blocking BulkIn and BulkInAsync alongside the AsyncDataIn event, vendor control requests in
 * and out, and reads of descriptors and the device name. It also covers firmware download with
 * Reset8051, and pipe or port recovery through AbortPipe, ResetPipe and CyclePort.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvaRo.USB.Driver
{
    [ComVisible(false)]
    public interface IDriverWrapper
    {
        event EventHandler AsyncDataIn;

        void ContainerManagedOpen();
        void ContainerManagedClose();

        void AbortPipe(int pipeNo);
        void CyclePort();
        byte[] BulkIn(int pipeNo);
        void BulkInAsync(int pipeNo);
        void BulkOut(byte[] data, int dataSize, int pipeNo);
        void CloseDriver();
        void FirmwareDownload(byte[] data, ushort offset, uint dataSize);
        byte[] GetConfigDescriptor();
        byte[] GetDeviceDescriptor();
        string GetDeviceName();
        string[] GetStringDescriptors(byte noDesc);
        void Reset8051(byte reset);
        void ResetPipe(int pipeNo);
        byte[] VendorRequestIn(byte request, ushort value, ushort index, uint dataSize);
        void VendorRequestOut(byte request, ushort value, byte[] data, uint dataSize);
    }
}
