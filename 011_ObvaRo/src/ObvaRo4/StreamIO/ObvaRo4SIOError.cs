/*
 * Extends the ObvaRo3 error set with device and stream-transport codes, each paired with a message
 * string. Every constructor first sets errorCode (from a raw reply buffer or an integer, or not at
 * all), then calls SetupErrorList. SetupErrorList adds these pairs into the static errList shared
 * with the base class, so codes and messages from both levels are looked up in one table.
 * Registration happens once per process, on whichever instance is built first.
 */
using System;
using ObvaRo.ObvaRo3;
using ObvaRo.Util;

namespace ObvaRo.ObvaRo4.StreamIO {
    /// <summary>
    /// Device error codes on top of the ObvaRo3 set; building any instance registers their
    /// messages in the shared list.
    /// </summary>
    [Serializable]
    public class ObvaRo4SIOError : ObvaRo3.ObvaRo3Error {
        /// <summary>
        /// Each code is paired with the _MSG string that follows it, and SetupErrorList adds that
        /// pair to errList.
        /// </summary>
        public const int  NO_MOD_SIGNAL_DATA                   = 42;
        public const string NO_MOD_SIGNAL_DATA_MSG             = "No signal data has been downloaded or captured.";

        public const int  NO_MOD_SIGNAL_MEMORY_ALLOCED         = 43;
        public const string NO_MOD_SIGNAL_MEMORY_ALLOCED_MSG   = "Memory for the modulated signal has not been allocated.";

        public const int  NO_IRDA_PKT_MEMORY_ALLOCED           = 44;
        public const string NO_IRDA_PKT_MEMORY_ALLOCED_MSG     = "Memory for the IrDa data has not been allocated.";

        public const int  NO_IRDA_PKT_DATA                     = 45;
        public const string NO_IRDA_PKT_DATA_MSG               = "No IrDa data has been downloaded or captured.";

        public const int  ERR_IR_PORT_BUSY                     = 49;
        public const string ERR_IR_PORT_BUSY_MSG               = "The irNetBox is currently busy on one or more of the requested output ports.";

        public const int  ERR_IR_QUEUE_FULL                    = 50;
        public const string ERR_IR_QUEUE_FULL_MSG              = "The irNetBox processor message queue is full.";

        public const int  ERR_SIGNAL_MODULATION_FREQUENCY_TOO_LOW = 51;
        public const string ERR_SIGNAL_MODULATION_FREQUENCY_TOO_LOW_MSG = "IR signal modulation frequency is too low (< 5KHz)."; 

        public const int  ERR_SIGNAL_MODULATION_FREQUENCY_TOO_HIGH = 52;
        public const string ERR_SIGNAL_MODULATION_FREQUENCY_TOO_HIGH_MSG = "IR signal modulation frequency is too high (> 490KHz)."; 

        public const int  ERR_SIGNAL_TOO_MANY_ENTRIES          = 53;
        public const string ERR_SIGNAL_TOO_MANY_ENTRIES_MSG    = "IR signal packet size too large (max 1024).";

        public const int  ERR_SIGNAL_TOO_MANY_SECTIONS         = 54;
        public const string ERR_SIGNAL_TOO_MANY_SECTIONS_MSG   = "Too many sections in the IR signal data (EOS or EOR markers).";

        public const int  ERR_SIGNAL_TOO_MANY_LENGTHS          = 55;
        public const string ERR_SIGNAL_TOO_MANY_LENGTHS_MSG    = "Too many length values in the IR signal data.";

        public const int  ERR_INVALID_PORTS                    = 56;
        public const string ERR_INVALID_PORTS_MSG              = "An invalid port number has been used.";

        public const int  ERR_IR_LEARNING_IN_PROGRESS          = 57;
        public const string ERR_IR_LEARNING_IN_PROGRESS_MSG    = "IR signal learning is in progress.";
        
        public const int  ERR_NO_PORTS_SELECTED = 80;
        public const string ERR_NO_PORTS_SELECTED_MSG = "No IR output ports have been selected.";

        /// <summary>
        /// Codes 1 to 4 describe transport failures (receive buffer, message type, size,
        /// connection) rather than the IR signal or port state of codes 42 to 80.
        /// </summary>
        public const int NO_BUFFER_AVAILABLE = 1;
        public const string NO_BUFFER_AVAILABLE_MSG = "No receive buffer available to handle the message.";

        public const int UNKOWN_MESSAGE_TYPE = 2;
        public const string UNKOWN_MESSAGE_TYPE_MSG = "Unknown message type.";

        public const int MESSAGE_TOO_LARGE = 3;
        public const string MESSAGE_TOO_LARGE_MSG = "Message too large.";

        public const int NO_CONN_AVAILABLE = 4;
        public const string NO_CONN_AVAILABLE_MSG = "No connection available. Maybe in use by another application.";
        
        /// <summary>
        /// A one-byte buffer is taken as the code itself, so {0x2D} gives 45, NO_IRDA_PKT_DATA. A
        /// longer buffer must hold at least a whole ErrMessage; it is pinned and read as that
        /// struct, and SwapBytes reverses the byte order of its errorCode field. An empty buffer,
        /// or one from two bytes up to one byte short of the struct, throws ArgumentException. A
        /// null buffer fails at data.Length.
        /// </summary>
        public unsafe ObvaRo4SIOError( byte[] data ) {
            if ( data.Length == 1 )
                errorCode = (int)data[0];
            else if ( data.Length < sizeof( ObvaRo3Error.ErrMessage ) )
                throw new ArgumentException( "Error message data is too short.", "data" );
            else fixed( byte* rec = &data[0] ) {
                // The cast reads the struct in place over the pinned bytes, and the pointer is
                // only valid inside the fixed block.
                ObvaRo3Error.ErrMessage* errMsg = (ObvaRo3Error.ErrMessage*)rec;
                errorCode = EndianConversion.SwapBytes( errMsg->errorCode );
            }          
            // Registration runs after errorCode is set, on every path that does not throw.
            SetupErrorList();

        }
       
        /// <summary>
        /// The code is stored as given and is not checked against errList.
        /// </summary>
        public ObvaRo4SIOError( int initErrorCode ) {
            errorCode = initErrorCode;
            SetupErrorList();
        }

        /// <summary>
        /// Only registers the messages; errorCode is not assigned here.
        /// </summary>
        public ObvaRo4SIOError() {
            SetupErrorList();
        }

		/// <summary>
		/// errList is static and shared with the base class, which may have built it first. Once
		/// these codes are in it, later calls return at once. The base list is built first because
		/// the adds below need errList to exist.
		/// </summary>
		protected static void SetupErrorList () {
            // NO_MOD_SIGNAL_DATA is the marker that this class's codes are already present, and a
            // null errList means no list has been built yet.
            if ( errList != null && errList.ContainsKey( NO_MOD_SIGNAL_DATA ) )
                return;
            ObvaRo3.ObvaRo3Error.SetupErrorList();
            // The guard checks only the marker key, so the order of these adds does not affect it.
            errList.Add( NO_MOD_SIGNAL_MEMORY_ALLOCED, NO_MOD_SIGNAL_MEMORY_ALLOCED_MSG );
            errList.Add( NO_MOD_SIGNAL_DATA, NO_MOD_SIGNAL_DATA_MSG );
            errList.Add( NO_IRDA_PKT_MEMORY_ALLOCED, NO_IRDA_PKT_MEMORY_ALLOCED_MSG );
            errList.Add( NO_IRDA_PKT_DATA, NO_IRDA_PKT_DATA_MSG );
            errList.Add( ERR_IR_PORT_BUSY, ERR_IR_PORT_BUSY_MSG );
            errList.Add( ERR_IR_QUEUE_FULL, ERR_IR_QUEUE_FULL_MSG );
            errList.Add( ERR_SIGNAL_MODULATION_FREQUENCY_TOO_LOW, ERR_SIGNAL_MODULATION_FREQUENCY_TOO_LOW_MSG );
            errList.Add( ERR_SIGNAL_MODULATION_FREQUENCY_TOO_HIGH, ERR_SIGNAL_MODULATION_FREQUENCY_TOO_HIGH_MSG );
            errList.Add( ERR_SIGNAL_TOO_MANY_ENTRIES, ERR_SIGNAL_TOO_MANY_ENTRIES_MSG );
            errList.Add( ERR_SIGNAL_TOO_MANY_SECTIONS, ERR_SIGNAL_TOO_MANY_SECTIONS_MSG );
            errList.Add( ERR_SIGNAL_TOO_MANY_LENGTHS, ERR_SIGNAL_TOO_MANY_LENGTHS_MSG );
            errList.Add( ERR_INVALID_PORTS, ERR_INVALID_PORTS_MSG );
            errList.Add( ERR_IR_LEARNING_IN_PROGRESS, ERR_IR_LEARNING_IN_PROGRESS_MSG );
            errList.Add( ERR_NO_PORTS_SELECTED, ERR_NO_PORTS_SELECTED_MSG );
            errList.Add( NO_BUFFER_AVAILABLE, NO_BUFFER_AVAILABLE_MSG );
            errList.Add( UNKOWN_MESSAGE_TYPE, UNKOWN_MESSAGE_TYPE_MSG );
            errList.Add( MESSAGE_TOO_LARGE, MESSAGE_TOO_LARGE_MSG );
            errList.Add( NO_CONN_AVAILABLE, NO_CONN_AVAILABLE_MSG );
        }
    }
}
