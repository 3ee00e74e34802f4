using System;

namespace ObvaRo.ObvaRo4 {
    /// <summary>
    /// A failure while exchanging messages with an ObvaRo4.
    /// </summary>
    [Serializable]
    public class ObvaRo4CommException : ObvaRoException {
        public ObvaRo4CommException(string message) : base(message) {
        }

        public ObvaRo4CommException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    /// <summary>
    /// No reply came from the device in time.
    /// </summary>
    [Serializable]
    public class ObvaRo4CommTimeoutException : ObvaRo4CommException {
        public ObvaRo4CommTimeoutException(string message) : base(message) {
        }
    }

    /// <summary>
    /// A message was to be sent before the connection was made.
    /// </summary>
    [Serializable]
    public class ObvaRo4NotConnectedException : ObvaRo4CommException {
        public ObvaRo4NotConnectedException(string message) : base(message) {
        }
    }
}
