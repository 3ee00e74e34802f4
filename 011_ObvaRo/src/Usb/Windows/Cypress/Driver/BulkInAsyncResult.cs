/*
 * Wraps a caller's state object as an IAsyncResult; only AsyncState works, since the wait handle,
 * synchronous-completion and completion properties all throw NotSupportedException, so callers
 * cannot poll or wait through this object.
 */
using System;
using ObvaRo.Util;

namespace ObvaRo.Usb.Windows.Cypress.Driver
{
    public class BulkInAsyncResult : IAsyncResult
    {
        private object stateObject;

        public BulkInAsyncResult(object stateObject)
        {
            this.stateObject = stateObject;
        }

        public object AsyncState
        {
            get { return stateObject; }
        }

        /// <summary>
        /// Throws on every call, so callers must be notified of completion some other way.
        /// </summary>
        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { throw new System.NotSupportedException(); }
        }

        public bool CompletedSynchronously
        {
            get { throw new System.NotSupportedException(); }
        }

        public bool IsCompleted
        {
            get { throw new System.NotSupportedException(); }
        }
    }
}
