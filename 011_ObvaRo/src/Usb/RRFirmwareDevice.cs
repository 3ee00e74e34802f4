using System.Runtime.InteropServices;
using System.Text;
using ObvaRo.USB.Driver;

namespace ObvaRo.USB {
/// <summary>
/// Class to communicate with a ObvaRo device, using a common assumed protocol supported
/// by the ObvaRo FW and the drivers. It also stops myself from writing the same stuff twice!!
/// Should not use these methods with subclasses that do not support these vendor requests!!
/// </summary>
    public class RRFirmwareDevice : USBDevice {
    
        /// <summary>
        /// Pipe numbers passed to the driver; CONTROL is -1 because endpoint 0 is not a numbered
        /// bulk pipe.
        /// </summary>
        public enum Pipes {
            CONTROL         = -1,
            EP1_OUT         = 0,
            EP1_IN          = 1,
            EP2_IN          = 2,
            EP3_IN          = 3
        }; 	

        /// <summary>
        /// Vendor Request Test.
        /// </summary>
        public const int VR_TEST = 0xB0;

        /// <summary>A no data transfer in and error message in. Don't even know if this is used(?).</summary>
        public const int NO_DATA    = 0;
        /// <summary>
        /// Transfer type value marking a bulk in transfer that carries an error message rather than
        /// data.
        /// </summary>
        public const int ERROR_MSG_IN    = 1;

        /// <summary>To identify if running in a server process...ie stick around longer than normal.</summary> 
        public static bool IS_SERVER_PROCESS = false;
        
        
        /// <summary>
        /// Simple structure to hold data read from a bulk in transfer. Makes life easier.
        /// </summary>
        protected internal class BulkInData {            
            /// <summary>The transfer type of the data.</summary>
            readonly int transferType;
            /// <summary>The data read.</summary>
            readonly byte[] data;

            /// <summary>Create an instance.</summary>
            public BulkInData(int initTransferType, byte[] initData) {
                // Both fields are readonly, so a BulkInData never changes after construction,
                // though the array contents can still be altered through GetData.
                transferType = initTransferType;
                data = initData; 
            }

            /// <summary>Accessor for the transfer type.</summary>
            public int GetTransferType() {
                return transferType;
            }
            
            /// <summary>Accessor for the data.</summary>
            public byte[] GetData() {
                return data;
            }

        }

        /// <summary>
        /// A structure describing a bulk transfer.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        struct BulkTrans {
	        /// <summary>
	        /// Packed with no padding so the two 16-bit fields occupy exactly 4 bytes in this
	        /// order, matching a raw transfer header.
	        /// </summary>
	        public ushort transLen;
	        public ushort transType;
        };

        /// <summary>
        /// Shared ASCII encoder for converting between strings and the bytes sent to or read from
        /// the device.
        /// </summary>
        protected System.Text.ASCIIEncoding AE = new System.Text.ASCIIEncoding();
	

        /// <summary>
        /// Protected constructor...use static GetInstance or Find Device methods to
        /// create instances.
        /// </summary>
        /// <param name="devName">The device name to use</param>
        protected RRFirmwareDevice(string devName) : base(devName) {
        }

	   

    }
}
