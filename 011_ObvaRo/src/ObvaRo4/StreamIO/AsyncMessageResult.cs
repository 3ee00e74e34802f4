using System;

namespace ObvaRo.ObvaRo4.StreamIO
{
    /// <summary>
    /// Passed to an AsyncMessageCallback: the caller's state, and the error if the message failed.
    /// </summary>
    public class AsyncMessageResult
    {
        public object State { get; set; }
        public Exception Error { get; set; }
    }
}
