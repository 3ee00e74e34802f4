using System;

namespace ObvaRo.StreamIO {
    /// <summary>
    /// A failure on a device connection stream.
    /// </summary>
    [Serializable]
    public class StreamIOException : ObvaRoException {
        public StreamIOException(string message) : base(message) {
        }

        public StreamIOException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    /// <summary>
    /// Nothing arrived on the stream in time.
    /// </summary>
    [Serializable]
    public class StreamIOTimeoutException : StreamIOException {
        public StreamIOTimeoutException(string message) : base(message) {
        }
    }
}
