/*
 * Extends USBDevice with a test vendor request code, transfer kind codes, a holder pairing a
 * transfer type with its bytes, a packed header and pipe numbers. The Pipes values equal the
 * pipeNo that EndPoint assigns: -1 for control, 0 for bulk OUT endpoint 1, and 1 to 3 for bulk IN
 * endpoints 1 to 3.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace ObvaRo.USB.Cypress {
	public class RRCypressFirmwareDevice : USBDevice {

        public const int VR_TEST=	0xB0;        // bRequest value for send to device test data...
        public const int NO_DATA = 0;
        public const int ERROR_MSG_IN = 1;

        public static bool IS_SERVER_PROCESS;

        protected ASCIIEncoding AE = new ASCIIEncoding();

        protected RRCypressFirmwareDevice(string devName)
            : base(devName) {
        }

        static RRCypressFirmwareDevice() {
        }

        protected internal class BulkInData{
            readonly int transferType;
            readonly byte[] data;
            public BulkInData(int initTransferType, byte[] initData) {
                transferType = initTransferType;
                data = initData;
            }
            public int GetTransferType(){
                return(transferType);
            }
            public byte[] GetData(){
                return(data);
            }
        }

        /// <summary>
        /// Pack = 1 keeps the two ushort fields adjacent, giving a fixed four-byte layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BulkTrans {
			public ushort transLen;
			public ushort transType;
		}

		public enum Pipes { CONTROL = -1, EP1_OUT = 0, EP1_IN = 1, EP2_IN = 2, EP3_IN = 3 }

	}// End class RRCypressFirmwareDevice
}
