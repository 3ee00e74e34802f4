using System;

namespace ObvaRo.IR
{
    /// <summary>
    /// Sent as key-down three times IntraSigPause apart, RepeatPause, NoRepeats key-holds each
    /// followed by RepeatPause, then key-up three times IntraSigPause apart.
    /// </summary>
    [Serializable]
    public class GewaModulatedSignal : KeyboardModulatedSignal
    {
        public override double SignalLength()
        {
            return 3 * PacketLength(KeyDownSignal) + 4 * IntraSigPause + RepeatPause
                + NoRepeats * (PacketLength(KeyHoldSignal) + RepeatPause) + 3 * PacketLength(KeyUpSignal);
        }
    }
}
