/*
 * Carries a binding state and a text message as event data for handlers of MSO binding changes.
 */
using System;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Profiles.MSO {
    public class MSOBindingStateChangeEventArgs : EventArgs {
        public MSOProfile.BindingStateEnum BindingState { get; set; }
        public string Message {         get; set;        }
    }
}
