/*
 * Frames messages for the device's bulk endpoints and runs a background reader that reassembles
 * and routes incoming ones. BulkOut holds the endpoint-1 OUT mutex, sends the payload in packets
 * behind a 4-byte length/type header, then blocks until the reader signals a reply or
 * BulkCommTimeout ms pass. The reader parses a 6-byte length/type/status header, collects data up
 * to the announced length, then raises one of three events or hands the message to BulkOut through
 * bulkReply and bulkReadWait. Stop clears the reading flag and aborts pipe 0x81.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ObvaRo.ObvaRo4.Usb.Rp2040;
using ObvaRo.Usb.LibUsb;
using TTrace = ObvaRo.RRTrace;

namespace ObvaRo.Usb.Rp2040 {
    public class BulkTransferProtocolHandler:IDisposable {
        /// <summary>
        /// Outgoing header, 4 bytes with Pack=1: payload length then message type, in host byte
        /// order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BulkTransOut {
            public ushort transLen;
            public ushort transType;
        }
        /// <summary>
        /// Incoming header, 6 bytes with Pack=1: payload length, message type and firmware status.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BulkTransIn {
            public ushort transLen;
            public ushort transType;
            public ushort status;
        }

        /// <summary>
        /// Raised on the reader task's thread, so a slow handler delays reading further packets;
        /// the same holds for the other two events.
        /// </summary>
        public event EventHandler<BulkDataIn> SignalInputEventHandler;
        public event EventHandler<BulkDataIn> XBee3EventHandler;
        public event EventHandler<BulkDataIn> DeviceLogMessageHandler;

        private readonly AutoResetEvent bulkReadWait    = new AutoResetEvent(false);
        private          BulkDataIn     bulkDataIn;
        private          BulkDataIn     bulkReply;
        private readonly int            defaultBulkCommTimeout = 5000;
        private readonly IUsbDriverWrapper usb;
        private readonly Mutex endPoint1OutMutex;

        private bool reading;

        public BulkTransferProtocolHandler(IUsbDriverWrapper usb, Mutex endPoint1OutMutex) {
            this.usb = usb;
            this.endPoint1OutMutex = endPoint1OutMutex;
            BulkCommTimeout = defaultBulkCommTimeout;
        }

        public void Dispose() {
            Stop();
            bulkReadWait?.Dispose();
            usb?.Dispose();
        }

        public void Start() {
            // Aborting pipe 0x81 first cancels a read still pending from an earlier reader; the
            // new task itself sets reading to true.
            usb.AbortPipe(0x81);
            Task.Run(() => { BulkDataReadTask(); });
        }

        public void Stop() {
            reading = false;
            // Clearing the flag before the abort makes the reader leave its loop when the aborted
            // read returns, instead of treating the result as data.
            usb.AbortPipe(0x81);
        }

        public int BulkCommTimeout { get; set; }

        public BulkDataIn BulkOut(ushort messageType, byte[] data) {
            Rp2040UsbDevice.MutexWaitOneHandleError(endPoint1OutMutex);
            try {
                Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceInfo, $"Bulk Out: msgType=0x{messageType:X4}, {data.Length} bytes", "LIBUSB");
                // Reset before sending, so a signal left by an earlier unsolicited reply cannot
                // satisfy this wait.
                bulkReadWait.Reset();
                TransmitBulkData(messageType, data, usb.BulkTransferOut);
                bool success = bulkReadWait.WaitOne(BulkCommTimeout);
                if (!success) {
                    string msg = $"Timeout when sending bulk out data. Message type = 0x{messageType:X4}";
                    Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceError, msg, "LIBUSB");
                    throw new LibUsbException(msg);
                }
                if (bulkReply.Status != Rp2040UsbDevice.FirmwareStatusCodes.RET_OK) {
                    string msg = $"Error from device. Message type = 0x{messageType:X4}, error code = {bulkReply.Status}";
                    Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceError, msg, "LIBUSB");
                    throw new ObvaRoPicoException(bulkReply.Status);
                }
                return bulkReply;
            }
            finally {
                endPoint1OutMutex.ReleaseMutex();
            }
        }

        public void TransmitBulkData(ushort messageType, byte[] data, Action<byte[]> bulkTransferOut) {
            byte[] transData = new byte[Math.Min(data.Length + Marshal.SizeOf(typeof(BulkTransOut)), Rp2040UsbDevice.USB_BUFSIZE)];
            unsafe {
                fixed (byte* ptr = &transData[0]) {
                    BulkTransOut* bulkTransOut = (BulkTransOut*) ptr;
                    bulkTransOut->transLen  = (ushort) data.Length;
                    bulkTransOut->transType = messageType;
                }
            }
            // An empty payload still sends the 4-byte header alone, announcing length zero.
            if (data.Length == 0) {
                bulkTransferOut(transData);
                return;
            }
            int dataPos = Marshal.SizeOf(typeof(BulkTransOut));
            int count   = 0;
            // The first packet carries up to USB_BUFSIZE-4 data bytes after the header, later ones
            // up to USB_BUFSIZE from offset 0; with 64 and a 100-byte payload it sends 64 bytes
            // (header plus 60), then 40.
            while (count < data.Length) {
                int chunk = data.Length - count;
                if (chunk > Rp2040UsbDevice.USB_BUFSIZE - dataPos) {
                    chunk = Rp2040UsbDevice.USB_BUFSIZE - dataPos;
                }
                for (int i = 0; i < chunk; i++) {
                    transData[dataPos++]     = data[count++];
                }
                // Only the filled prefix is sent, so bytes left from a longer previous packet are
                // not resent.
                bulkTransferOut(transData.Take(dataPos).ToArray());
                if (count < data.Length) {
                    dataPos = 0;
                }
            }
        }

        private void BulkDataReadTask() {
            reading                = true;
            bool bulkDataInLastBuf = true;
            var  inData            = new List<byte>();
            int  transLen          = 0;
            while (reading) {
                try {
                    byte[] buf = usb.BulkTransferIn();
                    // Checked after the blocking read, so data from a read aborted by Stop is
                    // discarded.
                    if (reading == false) {
                        break;
                    }
                    if (bulkDataInLastBuf && buf.Length != 0) {
                        bulkDataIn = new BulkDataIn();
                        inData     = new List<byte>();
                        unsafe {
                            fixed (byte* ptr = &buf[0]) {
                                BulkTransIn* bulkTransIn = (BulkTransIn*) ptr;
                                transLen = bulkTransIn->transLen;
                                bulkDataIn.TransferType = bulkTransIn->transType;
                                bulkDataIn.Status    = (Rp2040UsbDevice.FirmwareStatusCodes) bulkTransIn->status;
                            }
                        }
                        Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceVerbose, $"Bulk in started. Data length = {transLen}", "LIBUSB");
                        inData.AddRange(buf.Skip(Marshal.SizeOf(typeof(BulkTransIn))));
                        bulkDataInLastBuf = false;
                    } 
                    else {
                        inData.AddRange(buf);
                    }
                    // Complete once at least transLen bytes are collected: transLen 100 in 64-byte
                    // packets completes on the second packet (58 + 64 = 122 bytes); a header-only
                    // packet with transLen 0 completes at once.
                    if (!bulkDataInLastBuf && inData.Count >= transLen) {
                        bulkDataIn.Data = inData.ToArray();
                        HandleBulkInData();
                        bulkDataInLastBuf = true;
                    }
                }
                catch(Exception ex) {
                    Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceError, "Error reading bulk in data: " + ex.Message, "LIBUSB");
                    LibUsbException libUsbException = ex as LibUsbException;
                    // Other errors are traced and reading continues; only a missing device or an
                    // I/O error from libusb ends the task.
                    if (libUsbException != null &&
                        (libUsbException.ErrorCode == LibUsbImports.LibUsbError.LIBUSB_ERROR_NO_DEVICE || libUsbException.ErrorCode ==LibUsbImports.LibUsbError.LIBUSB_ERROR_IO)
                       ) {
                        break;
                    }
                }
            }
        }

        private void HandleBulkInData() {
            Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceInfo, $"Bulk In: {bulkDataIn}", "LIBUSB");
            // The listed types are unsolicited and go to events; any other type is taken as the
            // reply to the pending BulkOut.
            switch (bulkDataIn.TransferType) {
                case 0x0100:
                case 0x0101:
                case 0x0102:
                case 0x0180:
                    SignalInputEventHandler?.Invoke(this, bulkDataIn);
                    break;
                case 0x0302:
                case 0x0303:
                case 0x0305:
                case 0x0307:
                    XBee3EventHandler?.Invoke(this, bulkDataIn);
                    break;
                case (ushort) Rp2040UsbDevice.Rp2040BulkCommandsEnum.BC_LOG_MESSAGE:
                    DeviceLogMessageHandler?.Invoke(this, bulkDataIn);
                    break;
                default:
                    // Overwrites any earlier reply; if no BulkOut is waiting, the signal stays set
                    // until the next BulkOut resets it.
                    bulkReply = bulkDataIn;
                    bulkReadWait.Set();
                    break;
            }
        }
    }
}
