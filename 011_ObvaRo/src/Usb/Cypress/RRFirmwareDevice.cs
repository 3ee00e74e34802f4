/*
 * Base class for USB firmware devices. It passes the device name to USBDevice, and holds an ASCII
 * encoder, transfer-type constants, a pipe numbering and a holder that pairs a transfer type with
 * its bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ObvaRo.ObvaRo3.USB;

namespace ObvaRo.USB.Cypress
{

    public class RRFirmwareDevice : USBDevice
    {

        public const int VR_TEST = 0xB0;
        public const int NO_DATA = 0;
        public const int ERROR_MSG_IN = 1;

        public static bool IS_SERVER_PROCESS;

        protected RRFirmwareDevice(string devName) : base(devName)
        {
        }

        protected ASCIIEncoding AE = new ASCIIEncoding();



        protected internal class BulkInData
        {
            readonly int transferType;
            readonly byte[] data;

            public BulkInData(int initTransferType, byte[] initData)
            {
                transferType = initTransferType;
                data = initData;
            }

            public int GetTransferType()
            {
                return transferType;
            }

            /// <summary>
            /// Returns the array passed to the constructor, not a copy.
            /// </summary>
            public byte[] GetData()
            {
                return data;
            }
        }


        //In/Out relative to the PC
        public enum Pipes 
        {
            CONTROL = -1, //This isn't an actual pipe, but we use it to represent the control pipe
            EP1_OUT = 0, 
            EP1_IN = 1,
            EP2_IN = 2,
            EP3_IN = 3,
        }


        /// <summary>
        /// With Pack = 1 and two UInt16 fields, the struct is four bytes long, with transLen first
        /// and transType second.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BulkTrans
        {
            public UInt16 transLen;
            public UInt16 transType;
        }
    }
}
