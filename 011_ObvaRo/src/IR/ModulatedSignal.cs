using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ObvaRo.IR
{
    /// <summary>
    /// A carrier-modulated signal. Lengths holds the pulse and gap durations in ms, and SigData
    /// indexes into it, alternating pulse, gap, pulse... Each part of SigData ends with a marker:
    /// main signal, 0x7F, repeat signal, 0x7F (keyboard signals end their hold part with 0x7E).
    /// ModulationFreq is in Hz, the pauses are in ms.
    /// </summary>
    [Serializable]
    public class ModulatedSignal : IRPacket
    {
        public enum PauseRepeatType
        {
            ConstantGap,
            ConstantStart
        }

        public const byte PART_END = 0x7F;
        public const byte KEY_HOLD_END = 0x7E;

        // Two presses of one button may differ this much in carrier or in one duration.
        private const double FREQ_TOLERANCE = 0.1;
        private const double LENGTH_TOLERANCE = 0.2;
        private const int MAX_TOGGLE_BITS = 4;

        protected double modFreq;
        protected int noRepeats;

        public double ModulationFreq
        {
            get { return modFreq; }
            set { modFreq = value; }
        }

        public int NoRepeats
        {
            get { return noRepeats; }
            set { noRepeats = value; }
        }

        public double IntraSigPause { get; set; }

        public double RepeatPause { get; set; }

        public PauseRepeatType PauseRepeatMode { get; set; }

        public double[] Lengths { get; set; }

        public byte[] SigData { get; set; }

        public int[] PulseCycleCounts { get; set; }

        public ToggleBit[] ToggleData { get; set; } = new ToggleBit[0];

        [XmlIgnore]
        public byte[] MainSignal
        {
            get { return Part(0); }
            set { SigData = value.Concat(new[] { PART_END }).Concat(RepeatSignal).Concat(new[] { PART_END }).ToArray(); }
        }

        [XmlIgnore]
        public byte[] RepeatSignal
        {
            get { return Part(1); }
            set { SigData = MainSignal.Concat(new[] { PART_END }).Concat(value).Concat(new[] { PART_END }).ToArray(); }
        }

        /// <summary>
        /// The part of SigData before marker number partNo; empty when there is no such part.
        /// </summary>
        protected byte[] Part(int partNo)
        {
            if (SigData == null) return new byte[0];
            int start = 0;
            for (int i = 0; i <= SigData.Length; i++)
            {
                if (i < SigData.Length && SigData[i] < KEY_HOLD_END) continue;
                if (partNo-- == 0) return SigData.Skip(start).Take(i - start).ToArray();
                start = i + 1;
            }
            return new byte[0];
        }

        protected double PacketLength(byte[] packet)
        {
            return packet.Sum(b => Lengths[b]);
        }

        public override double SignalLength()
        {
            return PacketLength(MainSignal) + NoRepeats * (IntraSigPause + PacketLength(RepeatSignal));
        }

        public virtual double MaxPacketLength()
        {
            return Math.Max(PacketLength(MainSignal), PacketLength(RepeatSignal));
        }

        public override bool HasData()
        {
            return SigData != null && SigData.Length > 0;
        }

        public override IRPacket Clone()
        {
            ModulatedSignal copy = (ModulatedSignal)base.Clone();
            copy.Lengths = (double[])Lengths?.Clone();
            copy.SigData = (byte[])SigData?.Clone();
            copy.PulseCycleCounts = (int[])PulseCycleCounts?.Clone();
            copy.ToggleData = (ToggleBit[])ToggleData?.Clone();
            return copy;
        }

        public override string ToString()
        {
            return $"{Name}: {ModulationFreq:F0} Hz, {Lengths?.Length ?? 0} lengths, {SigData?.Length ?? 0} bytes, {NoRepeats} repeats";
        }

        /// <summary>
        /// Joins two presses of one button into one signal. The entries where the second press
        /// has another duration become toggle bits; a duration the first press lacks is added to
        /// Lengths.
        /// </summary>
        /// <exception cref="DifferentSignalsException">The presses are not of one signal.</exception>
        /// <exception cref="NoRepeatException">Only one of the presses has repeats.</exception>
        public static IRPacket CreateToggleSignal(ModulatedSignal sig1, ModulatedSignal sig2)
        {
            if (Math.Abs(sig1.ModulationFreq - sig2.ModulationFreq) > sig1.ModulationFreq * FREQ_TOLERANCE)
                throw new DifferentSignalsException($"The carrier frequencies differ ({sig1.ModulationFreq:F0} Hz and {sig2.ModulationFreq:F0} Hz).");
            if ((sig1.NoRepeats > 0) != (sig2.NoRepeats > 0))
                throw new NoRepeatException("Only one of the two signals has repeats. Please hold the button down a little longer for each press.");
            if (sig1.SigData.Length != sig2.SigData.Length)
                throw new DifferentSignalsException($"The signals have different lengths ({sig1.SigData.Length} and {sig2.SigData.Length} entries).");

            ModulatedSignal toggleSig = (ModulatedSignal)sig1.Clone();
            List<ToggleBit> toggleBits = new List<ToggleBit>();
            for (int i = 0; i < sig1.SigData.Length; i++)
            {
                byte b1 = sig1.SigData[i], b2 = sig2.SigData[i];
                if (b1 >= KEY_HOLD_END || b2 >= KEY_HOLD_END)
                {
                    if (b1 != b2) throw new DifferentSignalsException("The signals are made of different parts.");
                    continue;
                }
                double len2 = sig2.Lengths[b2];
                if (SameLength(sig1.Lengths[b1], len2)) continue;

                int index = Array.FindIndex(toggleSig.Lengths, l => SameLength(l, len2));
                if (index < 0)
                {
                    toggleSig.Lengths = toggleSig.Lengths.Concat(new[] { len2 }).ToArray();
                    index = toggleSig.Lengths.Length - 1;
                }
                toggleBits.Add(new ToggleBit(i, b1, index));
            }
            if (toggleBits.Count > MAX_TOGGLE_BITS)
                throw new DifferentSignalsException($"The signals differ in {toggleBits.Count} places.");
            toggleSig.ToggleData = toggleBits.ToArray();
            return toggleSig;
        }

        private static bool SameLength(double len1, double len2)
        {
            return Math.Abs(len1 - len2) <= Math.Max(len1, len2) * LENGTH_TOLERANCE;
        }

        /// <summary>
        /// A copy of the signal (each half of a DoubleSignal) sent with repeatCount repeats.
        /// </summary>
        public static IRPacket CreateSignalOfRepeatCount(IRPacket signal, int repeatCount)
        {
            IRPacket copy = signal.Clone();
            IRPacket[] parts = copy is DoubleSignal dblSig ? new[] { dblSig.Signal1, dblSig.Signal2 } : new[] { copy };
            foreach (ModulatedSignal modSig in parts.OfType<ModulatedSignal>())
            {
                modSig.NoRepeats = repeatCount;
            }
            return copy;
        }
    }
}
