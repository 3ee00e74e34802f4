/*
 * Wraps a caller's state object as an IAsyncResult, and AsyncState is the only member that returns
 * a value. The wait handle, CompletedSynchronously and IsCompleted throw NotSupportedException, so
 * callers can read the state back but cannot poll or wait on it.
 */
using System;
using System.Threading;


namespace ObvaRo.USB.Cypress.Driver {

    public class BulkInAsyncResult : IAsyncResult {
        private object stateObject;

        public BulkInAsyncResult(object stateObject) {
            this.stateObject = stateObject;
        }

        public object AsyncState {
            get { return stateObject; }
        }

        public WaitHandle AsyncWaitHandle {
            get {
                throw new NotSupportedException();
            }
        }

        public bool CompletedSynchronously {
            get {
                throw new NotSupportedException();
            }
        }

        public bool IsCompleted {
            get {
                throw new NotSupportedException();
            }
        }
    } // End class BulkInAsyncResult
}
