using ObvaRo.IR;

namespace ObvaRo.AvDeviceDb.Decode
{
    /// <summary>
    /// A decoder's answer: the device and signal a captured signal is, and whether it was the
    /// press or the release of a key; or UNKNOWN.
    /// </summary>
    public class SignalKey
    {
        public enum SigType { PRESS, RELEASE }

        public enum Status { DECODED, UNKNOWN }

        public SignalKey(AVDevice device, ModulatedSignal signal, SigType type)
        {
            Device = device;
            Signal = signal;
            Type = type;
        }

        public SignalKey(Status status)
        {
            KeyStatus = status;
        }

        public AVDevice Device { get; }
        public ModulatedSignal Signal { get; }
        public SigType Type { get; }
        public Status KeyStatus { get; }

        public override string ToString()
        {
            if (KeyStatus == Status.UNKNOWN)
                return "Unknown";
            return Device.Name + ": " + Signal.Name + (Type == SigType.RELEASE ? " (release)" : "");
        }
    }
}
