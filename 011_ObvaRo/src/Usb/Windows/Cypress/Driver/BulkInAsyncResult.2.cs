/*
 * Holds a caller-supplied object and exposes it through IAsyncResult, where AsyncState returns the
 * same reference that was passed to the constructor.
 */
using System;
using System.Threading;

namespace ObvaRo.USB.Windows.Cypress.Driver
{
    public class BulkInAsyncResult : IAsyncResult
    {
        /// <summary>
        /// Set once by the constructor and never reassigned; it may be null, in which case
        /// AsyncState returns null.
        /// </summary>
        private object stateObject;

        public BulkInAsyncResult(Object stateObject)
        {
            this.stateObject = stateObject;
        }

        public object AsyncState
        {
            get
            {
                return stateObject;
            }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public bool CompletedSynchronously
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public bool IsCompleted
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
    }
}
