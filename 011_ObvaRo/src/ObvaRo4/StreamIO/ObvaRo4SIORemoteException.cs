/*
 * Wraps an optional ObvaRo4SIOError in an exception and builds the exception text from that
 * error's message.
 */
using System;
using System.Runtime.Serialization;
using ObvaRo.ObvaRo3;

namespace ObvaRo.ObvaRo4.StreamIO {

   [Serializable]
    public class ObvaRo4SIORemoteException : Exception {
        protected ObvaRo4SIOError rr4Error;
        public ObvaRo4SIORemoteException () {}
        protected ObvaRo4SIORemoteException ( SerializationInfo info, StreamingContext ctxt) : base ( info, ctxt ) {}
        public ObvaRo4SIORemoteException ( ObvaRo4SIOError initObvaRo4Error ) {
			rr4Error = initObvaRo4Error;
        }
		public ObvaRo4SIORemoteException (string message, Exception exception) : base ( message, exception ) {}

		public ObvaRo4SIOError ObvaRo4SIOError {
			get {
				return rr4Error;
			}
		}

		/// <summary>
		/// With an error attached, the text is the fixed prefix plus ErrorMessage. Without one, as
		/// after the parameterless, message or serialization constructors, Exception's own Message
		/// is returned.
		/// </summary>
		public override string Message {
			get {		
                if ( rr4Error == null )
                    return base.Message;
                return "Error returned from ObvaRo: "+rr4Error.ErrorMessage;
			}
		}
    }
}
