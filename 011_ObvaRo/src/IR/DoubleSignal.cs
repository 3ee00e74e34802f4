using System;

namespace ObvaRo.IR
{
    /// <summary>
    /// Two signals sent alternately for one button, one per press.
    /// </summary>
    [Serializable]
    public class DoubleSignal : IRPacket
    {
        public DoubleSignal()
        {
        }

        public DoubleSignal(ModulatedSignal signal1, ModulatedSignal signal2)
        {
            Signal1 = signal1;
            Signal2 = signal2;
            UID = Guid.NewGuid().ToByteArray();
        }

        public IRPacket Signal1 { get; set; }

        public IRPacket Signal2 { get; set; }

        /// <summary>
        /// One press sends only one of the two, so this is the longer of them.
        /// </summary>
        public override double SignalLength()
        {
            return Math.Max(Signal1.SignalLength(), Signal2.SignalLength());
        }

        public override bool HasData()
        {
            return Signal1 != null && Signal1.HasData() && Signal2 != null && Signal2.HasData();
        }

        public override IRPacket Clone()
        {
            DoubleSignal copy = (DoubleSignal)base.Clone();
            copy.Signal1 = Signal1?.Clone();
            copy.Signal2 = Signal2?.Clone();
            return copy;
        }
    }
}
