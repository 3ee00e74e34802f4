/*
 * Wraps a USB driver behind interface claiming, control and bulk transfers, pipe abort and reset,
 * and device reset; it is IDisposable.
 */
using System;
namespace ObvaRo.Usb {
    public interface IUsbDriverWrapper : IDisposable {
        void ClaimInterface(int index);

        void ReleaseInterface(int index);

        int ControlTransferOut(int command, byte[] data);

        int ControlTransferOut(int command, int value, byte[] data);

        /// <summary>
        /// Value and index default to zero when omitted.
        /// </summary>
        byte[] ControlTransferIn(int command, int value = 0, int index = 0 );

        void BulkTransferOut(byte[] data);

        byte[] BulkTransferIn();

        void AbortPipe(int pipeNumber);

        void ResetPipe(int pipeNumber);

        void ResetDevice();

    }
}
