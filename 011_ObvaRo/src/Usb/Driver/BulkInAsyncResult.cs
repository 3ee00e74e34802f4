using System;

namespace ObvaRo.USB.Driver
{
    /// <summary>
    /// An async result class to enable BeginXXX/EndXXX invokes to be handled by the event processing mechanism
    /// </summary>
    public class BulkInAsyncResult : IAsyncResult
    {
        /// <summary>The async state object</summary>
        private object stateObject;

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="stateObject">The state object</param>
        public BulkInAsyncResult(object stateObject)
        {
            // Only the state object is held. IsCompleted, CompletedSynchronously and
            // AsyncWaitHandle throw, so completion must be signalled by the event mechanism, not
            // by polling or waiting on this object.
            this.stateObject = stateObject;
        }

        /// <summary>
        /// Accessor method
        /// </summary>
        public object AsyncState
        {
            get { return this.stateObject; }
        }

        /// <summary>
        /// Accessor method - not implemented (throws NotImplementedException)
        /// </summary>
        public System.Threading.WaitHandle AsyncWaitHandle
        {
            // Code that waits on the handle, as generic APM helpers do, gets
            // NotImplementedException.
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Accessor method - not implemented (throws NotImplementedException)
        /// </summary>
        public bool CompletedSynchronously
        {
            get { throw new NotImplementedException(); }
        }
        
        /// <summary>
        /// Accessor method - not implemented (throws NotImplementedException)
        /// </summary>
        public bool IsCompleted
        {
            // Callers must not poll this property to check for completion.
            get { throw new NotImplementedException(); }
        }

    }// end of class
}// end of namespace
