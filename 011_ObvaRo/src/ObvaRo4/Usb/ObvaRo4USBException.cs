using System;
using ObvaRo.ObvaRo3;

namespace ObvaRo.ObvaRo4.USB {
    /// <summary>
    /// An error from a USB ObvaRo4; device errors use the ObvaRo3 error codes.
    /// </summary>
    [Serializable]
    public class ObvaRo4USBException : ObvaRoException {
        public ObvaRo4USBException(string message) : base(message) {
        }

        public ObvaRo4USBException(string message, Exception innerException) : base(message, innerException) {
        }

        public ObvaRo4USBException(ObvaRo3Error error) : base(error.ToString()) {
        }
    }
}
