using System;

namespace ObvaRo.ObvaRo4
{
    /// <summary>
    /// Class allows asynchronous receipt of information on asynchronously sent IR.
    /// </summary>
    public class IROutputAsyncResult
    {
        /// <summary>
        /// An error (Exception) that indicates problems in sending the IR.
        /// </summary>
        public Exception Error { get; set; }
        
        /// <summary>
        /// List of ports on which to send the IR.
        /// </summary>
        public OutputList OutputList { get; set; }

        /// <summary>
        /// A identifier optionally defined by the caller.
        /// </summary>
        public object State { get; set; }
    }
}
