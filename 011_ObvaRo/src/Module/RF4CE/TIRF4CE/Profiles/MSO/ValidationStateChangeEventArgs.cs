/*
 * Event data for MSOProfile validation changes; MSOProfile sets only ValidationState.
 */
namespace ObvaRo.Module.RF4CE.TIRF4CE.Profiles.MSO
{
    public class ValidationStateChangeEventArgs
    {   
        public MSOProfile.ValidationStateEnum ValidationState { get; set; }

        public string TargetAddress { get; set; }
    }
}
