/*
 * Event data pairing an MSOProfile binding state with a free-text message.
 */
using System;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.MSO
{
    public class MSOBindingStateChangeEventArgs : EventArgs
    {
        public MSOProfile.BindingStateEnum BindingState { get; set; }
        public string Message { get; set; }
    }
}
