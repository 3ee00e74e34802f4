/*
 * Runs framed bulk transfers over the device's USB endpoints. Each transfer starts with a 4-byte
 * header holding the payload length and a transfer type, with the bytes of each field swapped
 * through EndianConversion. BulkIn decodes the header from the first packet, strips it, and keeps
 * reading headerless packets until the declared length is reached. BulkOut writes the header and
 * payload split into chunks of at most USB_BUFSIZE. Each call holds the endpoint's mutex for the
 * whole transfer, so packets from concurrent callers are not interleaved.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ObvaRo.Util;

namespace ObvaRo.Usb.Windows.Cypress
{
    public class RrCypressFirmwareDevice : CypressUsbDevice
    {
        protected ASCIIEncoding AE = new ASCIIEncoding();

        // vendor requests
        public const int VR_TEST = 0xB0;

        // debug codes
        public const int NO_DATA = 0x00;
        public const int ERROR_MSG_IN = 0x01;

        public static bool IS_SERVER_PROCESS = false;

        /// <summary>
        /// Pack = 1 with sequential layout keeps the header at exactly 4 bytes, length first, so
        /// sizeof(BulkTrans) serves as the header size in every offset below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BulkTrans
        {
            public ushort transLen;  // Transfer length
            public ushort transType; // Type of transfer
        }

        /// <summary>
        /// Pairs the decoded transfer type with the reassembled payload, which has the header
        /// removed.
        /// </summary>
        protected internal class BulkInData
        {
            private readonly int transferType;
            private readonly byte[] data;

            public BulkInData(int initTransferType, byte[] initData)
            {
                transferType = initTransferType;
                data = initData;
            }

            public int GetTransferType()
            {
                return transferType;
            }

            public byte[] GetData()
            {
                return data;
            }
        }

        protected RrCypressFirmwareDevice(string devName) : base(devName)
        {
        }

        /// <summary>
        /// Only EP1_IN, EP2_IN and EP3_IN take a lock here; the finally block releases the same
        /// one, and other pipes take and release none.
        /// </summary>
        protected unsafe BulkInData BulkIn(Pipes pipe)
        {
            if (pipe == Pipes.EP1_IN)
            {
                MutexWaitOneHandleError(endPoint1In);
            }
            else if (pipe == Pipes.EP2_IN)
            {
                MutexWaitOneHandleError(endPoint2In);
            }
            else if (pipe == Pipes.EP3_IN)
            {
                MutexWaitOneHandleError(endPoint3In);
            }
            try
            {
                byte[] rxData = driver.BulkIn((int) pipe);
                int totalBytes;
                int transType;
                unsafe
                {
                    // The first packet must be non-empty, because its first bytes are read
                    // directly as the header.
                    fixed (byte* rxDataPtr = &rxData[0])
                    {
                        BulkTrans* bulkTrans = (BulkTrans*) rxDataPtr;
                        totalBytes = EndianConversion.SwapBytes(bulkTrans->transLen);
                        transType = EndianConversion.SwapBytes(bulkTrans->transType);
                    }
                }
                // The first packet's payload is everything after the header, so a 64-byte packet
                // yields 60 bytes.
                int rxByteCnt = rxData.Length - sizeof(BulkTrans);
                byte[] data = new byte[rxByteCnt];
                Array.Copy(rxData, sizeof(BulkTrans), data, 0, rxByteCnt);
                int bytesRxed = rxByteCnt;
                // For example, transLen 100 with a 60-byte first payload leads to one more read; a
                // 40-byte packet brings the count to 100 and the loop ends.
                while (bytesRxed < totalBytes)
                {
                    byte[] tempRxData = driver.BulkIn((int) pipe);
                    bytesRxed += tempRxData.Length;
                    // Each extra packet reallocates the buffer and copies everything received so
                    // far.
                    byte[] joinedData = new byte[bytesRxed];
                    Array.Copy(data, 0, joinedData, 0, data.Length);
                    Array.Copy(tempRxData, 0, joinedData, data.Length, tempRxData.Length);
                    data = joinedData;
                }
                return new BulkInData(transType, data);
            }
            finally
            {
                if (pipe == Pipes.EP1_IN)
                {
                    endPoint1In.ReleaseMutex();
                }
                else if (pipe == Pipes.EP2_IN)
                {
                    endPoint2In.ReleaseMutex();
                }
                else if (pipe == Pipes.EP3_IN)
                {
                    endPoint3In.ReleaseMutex();
                }
            }
        }
        /// <summary>
        /// Always sends on EP1_OUT, whatever the transfer type.
        /// </summary>
        protected unsafe void BulkOut(byte[] data, int transferType)
        {
            MutexWaitOneHandleError(endPoint1Out);
            try
            {
                byte[] outBuf;
                // The buffer is sized to header plus data when that fits in one USB buffer;
                // otherwise it is a full USB_BUFSIZE buffer that is reused for every chunk.
                if (data.Length < USB_BUFSIZE - sizeof(BulkTrans))
                {
                    outBuf = new byte[data.Length + sizeof(BulkTrans)];
                }
                else
                {
                    outBuf = new byte[USB_BUFSIZE];
                }

                unsafe
                {
                    fixed (byte* outBufPtr = &outBuf[0])
                    {
                        BulkTrans* bulkTrans = (BulkTrans*) outBufPtr;
                        // The length is cast to ushort, so payloads over 65535 bytes wrap in the
                        // header.
                        bulkTrans->transLen = EndianConversion.SwapBytes((ushort) data.Length);
                        bulkTrans->transType = EndianConversion.SwapBytes((ushort) transferType);
                    }
                }
                int offset = sizeof(BulkTrans);
                int i = 0;
                // With empty data this loop never runs, so nothing is sent, not even the header.
                // With a 64-byte buffer, 100 bytes would go out as header plus 60, then 40.
                while (i < data.Length)
                {
                    int k = data.Length - i;
                    if (k > USB_BUFSIZE - offset)
                    {
                        k = USB_BUFSIZE - offset;
                    }
                    for (int jj = 0; jj < k; jj++)
                    {
                        outBuf[offset++] = data[i++];
                    }
                    // Passing offset as the length sends only the bytes filled in this chunk, so
                    // stale bytes from an earlier chunk are not sent.
                    driver.BulkOut(outBuf, offset, 0);
                    // Resetting to zero means only the first chunk carries the header.
                    offset = 0;
                }
            }
            finally
            {
                endPoint1Out.ReleaseMutex();
            }
        }

        /// <summary>
        /// The value is cast to int and passed to the driver as the pipe index.
        /// </summary>
        public enum Pipes
        {
            CONTROL = -1,
            EP1_OUT = 0,
            EP1_IN = 1,
            EP2_IN = 2,
            EP3_IN = 3
        }

    }

}
