using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ObvaRo.ObvaRo3 {
    /// <summary>
    /// An error code returned by an ObvaRo3, with its message.
    /// </summary>
    [Serializable]
    public class ObvaRo3Error {
        public const int ERR_SIG_INPUT_CANCELLED = 64;
        public const string ERR_SIG_INPUT_CANCELLED_MSG = "Signal input was cancelled.";


        /// <summary>
        /// The error record the device sends: the code is a big-endian u16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ErrMessage {
            public ushort errorCode;
        }

        protected int errorCode;
        protected static Hashtable errList;

        public ObvaRo3Error() {
        }

        public ObvaRo3Error(int code) {
            errorCode = code;
        }

        public ObvaRo3Error(byte code) : this((int)code) {
        }

        /// <summary>
        /// Takes a bare one-byte code or an ErrMessage record.
        /// </summary>
        public ObvaRo3Error(byte[] data) : this(data.Length == 1 ? data[0] : (data[0] << 8) | data[1]) {
        }

        public int ErrorCode {
            get { return errorCode; }
        }

        public string ErrorMessage {
            get {
                SetupErrorList();
                string str = (string)errList[errorCode];
                if (str == null)
                    str = "Unknown Error";
                return str;
            }
        }

        /// <summary>
        /// Fills the shared list once; derived error classes add their codes to it.
        /// </summary>
        protected static void SetupErrorList() {
            if (errList != null)
                return;
            errList = new Hashtable();
            errList.Add(ERR_SIG_INPUT_CANCELLED, ERR_SIG_INPUT_CANCELLED_MSG);
        }

        public override string ToString() {
            return "(Code = " + errorCode + ") " + ErrorMessage;
        }
    }
}
