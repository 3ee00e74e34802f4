/*
 * Carries the new validation state raised by MSOProfile.ValidationStateChangeEvent, plus a target
 * address.
 */
namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.MSO
{
    public class ValidationStateChangeEventArgs
    {
        public MSOProfile.ValidationStateEnum ValidationState { get; set; }
        public string TargetAddress { get; set; }
    }
}
