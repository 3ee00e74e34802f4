/*
 * Raised for pairing failures, built on ObvaRoException, with a message and optionally the
 * exception that caused it.
 */
using System;

namespace ObvaRo.ModuleApi.Module {
	public class PairingException : ObvaRoException {

		public PairingException(string initMessage)
			: base(initMessage) {
		}

		public PairingException(string initMessage, Exception origEx)
			: base(initMessage, origEx) {
		}
	}
}
