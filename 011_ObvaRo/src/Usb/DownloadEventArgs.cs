using System;

namespace ObvaRo.USB
{
    /// <summary>
    /// This attribute sits above the XML doc comment, so the summary may not be attached to the
    /// class.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    /// <summary>
    /// The event arguments passed during a USB download
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        /// <summary>The progress of the download</summary>
        protected int progress;
        /// <summary>Whether the download has completed</summary>
        protected bool complete;
        /// <summary>Any exception encountered during the download</summary>
        protected Exception ex;

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="initProgress">The initial progress</param>
        /// <param name="initComplete">Whether the download has completed</param>
        /// <param name="initEx">Any exception handed to the event</param>
        public DownloadEventArgs(int initProgress, bool initComplete, Exception initEx)
        {
            // No range is enforced on progress. Complete and Exception are set independently, so a
            // completed download may still carry an exception.
            this.progress = initProgress;
            this.complete = initComplete;
            this.ex = initEx;
        }
        /// <summary>The progress of the download</summary>
        public int Progress { get { return this.progress; } set { this.progress = value; } }
        /// <summary>Whether the download has completed</summary>
        public bool Complete { get { return this.complete; }  set { this.complete = value; } }
        /// <summary>Any exception encountered during the download</summary>
        public Exception Exception { get { return this.ex; } set { this.ex = value; } }

    }// end of class
}// end of namespace
