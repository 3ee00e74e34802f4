using System;
using System.Runtime.Serialization;

namespace ObvaRo {
    /// <summary>
    /// Base of the errors raised by the ObvaRo library.
    /// </summary>
    [Serializable]
    public class ObvaRoException : Exception {
        public ObvaRoException() {
        }

        public ObvaRoException(string message) : base(message) {
        }

        public ObvaRoException(string message, Exception innerException) : base(message, innerException) {
        }

        protected ObvaRoException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
