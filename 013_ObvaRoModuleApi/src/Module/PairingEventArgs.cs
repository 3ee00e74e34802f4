/*
 * Carries the details of a pairing notification: the new pair state, the RF4CE target info and the
 * serial number of the module involved.
 */
using System;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles;

namespace ObvaRo.ModuleApi.Module {
	public class PairingEventArgs : EventArgs {
		
		public RF4CEProfile.PairStateEnum ParingChange { get; set; }
		public RF4CE.TIRF4CE.RF4CETargetInfo TargetInfo { get; set; }
		
		public int ModuleSerialNumber { get; set; }

	}
}
