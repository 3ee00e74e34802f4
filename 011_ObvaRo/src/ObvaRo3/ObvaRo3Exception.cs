using System;
using System.Runtime.Serialization;

namespace ObvaRo.ObvaRo3 {
    /// <summary>
    /// An error from an ObvaRo3; built from a device error it carries that error.
    /// </summary>
    [Serializable]
    public class ObvaRo3Exception : ObvaRoException {
        public ObvaRo3Exception(string message) : base(message) {
        }

        public ObvaRo3Exception(string message, Exception innerException) : base(message, innerException) {
        }

        public ObvaRo3Exception(ObvaRo3Error error) : base(error.ToString()) {
            ObvaRo3Error = error;
        }

        protected ObvaRo3Exception(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        /// <summary>
        /// Null unless the exception was built from a device error.
        /// </summary>
        public ObvaRo3Error ObvaRo3Error { get; }
    }
}
