/*
 * Implements the framed bulk protocol for the firmware device. Each message starts with a 4-byte
 * header whose byte-swapped length and type fields precede the payload in the first 64-byte USB
 * packet only. BulkOut builds that header, then sends the payload in chunks so that no packet
 * exceeds 64 bytes. BulkIn reads the first packet, decodes the header, strips it, and keeps
 * reading until the declared payload length has arrived. Each call holds the mutex for its
 * endpoint for the whole multi-packet transfer and releases it in a finally block, so transfers on
 * the same pipe cannot interleave.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using ObvaRo.Util;

namespace ObvaRo.USB.Windows.Cypress
{
    /// <summary>
    /// Defines the firmware side of the USB connection.
    /// </summary>
    public class RrCypressFirmwareDevice : USBDevice
    {
        protected RrCypressFirmwareDevice(string devName) : base(devName) { }

        //------------------------
        // Driver calls
        //------------------------
        public const int VR_TEST = 0xb0;

        //--------------------------------------
        //	Transfer type
        //--------------------------------------
        public const int NO_DATA = 0;
        /// <summary>
        /// These values travel in the header's transType field and come back through
        /// BulkInData.GetTransferType.
        /// </summary>
        public const int ERROR_MSG_IN = 1;

        //-----------------------------------
        //	Endpoints
        //-----------------------------------
        public enum Pipes
        {
            CONTROL = -1,
            EP1_OUT = 0,
            EP1_IN = 1,
            EP2_IN = 2,
            EP3_IN = 3
        };

        //----------------------------------------------------------------
        // Misc
        //----------------------------------------------------------------
        public static bool IS_SERVER_PROCESS = false;

        
        //---------------------------
        // *** Transfer functions ***
        //---------------------------
        protected ASCIIEncoding AE = new ASCIIEncoding();

        /// <summary>
        /// Wraps up the received data with the transfer type.
        /// </summary>
        protected internal class BulkInData
        {
            private readonly int transferType;
            private readonly byte[] data;

            public BulkInData(int initTransferType, byte[] initData) 
            {
                this.transferType = initTransferType;
                this.data = initData;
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

        /// <summary>
        /// Only EP1_IN, EP2_IN and EP3_IN take a mutex; any other pipe value reads without one, and
        /// the finally block then releases nothing.
        /// </summary>
        protected unsafe BulkInData BulkIn(Pipes pipe)
        {
            if(pipe == Pipes.EP1_IN)
                MutexWaitOneHandleError(endPoint1In);
            else if(pipe == Pipes.EP2_IN)
                MutexWaitOneHandleError(endPoint2In);
            else if(pipe == Pipes.EP3_IN)
                MutexWaitOneHandleError(endPoint3In);

            BulkInData returnData;
            try 
            {
                byte[] firstTransfer = driver.BulkIn((int)pipe);
                // First bit is length excluding header, second is type (0 nothing, 1 error msg)
                int transLen;
                int transType;
                var noBytesRead = firstTransfer.Length;
                fixed(void* ptr_byte = &firstTransfer[0])
                {
                    BulkTrans* ptr = (BulkTrans*)ptr_byte;
                    // transLen counts payload bytes only, excluding this 4-byte header.
                    transLen = EndianConversion.SwapBytes(ptr->transLen);
                    transType = EndianConversion.SwapBytes(ptr->transType);
                }

                // Example: a 64-byte first packet leaves 60 payload bytes; with transLen 100, one
                // more 40-byte read brings the total to 100 and ends the loop.
                var usbPacketSize = noBytesRead-Marshal.SizeOf(typeof(BulkTrans));
                byte[] data = new byte[usbPacketSize];
                Array.Copy(firstTransfer, Marshal.SizeOf(typeof(BulkTrans)), data, 0, usbPacketSize);

                int noBytesReadTotal = usbPacketSize;
                // The result is not trimmed to transLen, so a final packet that overshoots leaves
                // the extra bytes in the returned data.
                while(noBytesReadTotal < transLen)
                {
                    byte[] moreData = driver.BulkIn((int)pipe);
                    noBytesReadTotal += moreData.Length;
                    // Each extra packet reallocates the buffer and copies everything received so
                    // far.
                    byte[] temp = new byte[noBytesReadTotal];
                    
                    // Get all the old data in the first part...
                    Array.Copy(data, 0, temp, 0, data.Length);
                    // Copy in more data.
                    Array.Copy(moreData, 0, temp, data.Length, moreData.Length);
                    data = temp;
                }
                returnData = new BulkInData(transType, data);
            }
            finally 
            {
                if(pipe == Pipes.EP1_IN)
                    endPoint1In.ReleaseMutex();
                else if(pipe == Pipes.EP2_IN)
                    endPoint2In.ReleaseMutex();
                else if(pipe == Pipes.EP3_IN)
                    endPoint3In.ReleaseMutex();
            }
            return returnData;
        }

        protected unsafe void BulkOut(byte[] data, int transferType)
        {
            // Holds the EP1 OUT mutex for every packet of the message, so two messages cannot
            // interleave.
            MutexWaitOneHandleError(endPoint1Out);
            try {
                byte[] tempBuf;
                // When the whole message fits beside the header in one packet (under 60 bytes),
                // the buffer is exactly header plus data, for example 14 bytes for 10 bytes of
                // data; otherwise a 64-byte buffer is reused for each packet.
                if (data.Length < (64 - Marshal.SizeOf(typeof(BulkTrans))) )
                    tempBuf = new byte[data.Length + Marshal.SizeOf(typeof(BulkTrans))];
                else
                    tempBuf = new byte[64];

                // First bit is length excluding header, second is type (0 nothing, 1 error msg)
                fixed(void* ptr_byte = &tempBuf[0]) {
                    BulkTrans * ptr = (BulkTrans*)ptr_byte;
                    ptr->transLen = EndianConversion.SwapBytes((ushort)data.Length);
                    ptr->transType = EndianConversion.SwapBytes((ushort)transferType);
                }

                // Include header when counting
                int totalTransfer = Marshal.SizeOf(typeof(BulkTrans));
                int totalBytesRead = 0;

                // With empty data the loop body never runs, so not even the header is sent.
                while(totalBytesRead < data.Length) 
                {
                    int noBytesThisTime = data.Length - totalBytesRead;
                    // Ensure bulk transfer not greater than max usb transfer size including header at start.
                    if(noBytesThisTime > (64 - totalTransfer)) {
                        noBytesThisTime = 64 - totalTransfer;
                    }
                    // Copy the next chunk to send.
                    for(int i=0;i<noBytesThisTime;i++) {
                        tempBuf[totalTransfer++] = data[totalBytesRead++];
                    }

                    driver.BulkOut(tempBuf, totalTransfer, 0);
                    // Later packets carry no header and are written from offset 0; stale bytes
                    // beyond totalTransfer are not sent because only that count is passed.
                    totalTransfer = 0;
                }
            }
            finally 
            {
                endPoint1Out.ReleaseMutex();
            }
        }

        /// <summary>
        /// A 4-byte header overlaid on the start of the first packet in each direction.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        struct BulkTrans 
        {
            public ushort transLen;
            public ushort transType;
        }
    }
}
