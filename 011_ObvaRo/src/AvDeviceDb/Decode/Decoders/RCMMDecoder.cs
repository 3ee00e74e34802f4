/*
 * Decodes modulated IR signals by turning each burst-plus-space pair into a two-bit symbol and
 * packing those symbols into one integer key. AddAVDevice builds the same key for each modulated
 * signal of a device and stores it in a dictionary. DecodeSignal then computes the key for an
 * incoming signal and looks it up, so devices must be added before decoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.IR;

namespace ObvaRo.AvDeviceDb.Decode.Decoders
{
    public class RCMMDecoder : Decoder
    {
        public const int LOOKUP_DELTA = 60;

        /// <summary>
        /// Nominal pair durations in microseconds mapped to two-bit symbols, e.g. a 600 us pair
        /// lies within 60 of 611 and gives 1.
        /// </summary>
        protected Dictionary<int, int> values = new Dictionary<int, int>
        { { 445, 0 }, { 611, 1 }, { 778, 2 }, { 945, 3 } };

        protected Dictionary<int, SignalKey> signalLookup = new Dictionary<int, SignalKey>();


        public RCMMDecoder(DecoderLog log) : base(log)
        {
        }

        public override void AddAVDevice(AVDevice avDevice)
        {
            foreach (ModulatedSignal s1 in avDevice.Signals.OfType<ModulatedSignal>())
            {
                // Dictionary.Add throws on a duplicate code, so two signals that encode alike stop
                // the device from being added.
                signalLookup.Add(CreateCode(s1), new SignalKey(avDevice, s1, SignalKey.SigType.PRESS));

                if (s1 is IKeyboardSignal kSig)
                {
                    ModulatedSignal s2 = s1.Clone() as ModulatedSignal;
                    s2.MainSignal = kSig.KeyUpSignal;

                    signalLookup.Add(CreateCode(s2), new SignalKey(avDevice, s1, SignalKey.SigType.RELEASE));
                }
            }
        }

        public override SignalKey DecodeSignal(ModulatedSignal signal, DateTime timestamp)
        {
            try
            {
                int key = CreateCode(signal);

                if (signalLookup.ContainsKey(key))
                {
                    return signalLookup[key];
                }

                return new SignalKey(SignalKey.Status.UNKNOWN);
            }
            catch 
            {
                // Any failure, such as an unrecognised length, yields UNKNOWN instead of
                // propagating.
                return new SignalKey(SignalKey.Status.UNKNOWN);
            }
        }

        protected int CreateCode(ModulatedSignal signal)
        {
            byte[] buf = signal.MainSignal;

            int value = 0;
            int i = 2; // start after header
            while (i < (buf.Length - 1)) // stop before footer
            {
                double gap = signal.Lengths[buf[i++]] + signal.Lengths[buf[i++]]; // get sum of burst and space lengths (ignore non alt bursts)
                int num = FindNearestValue((int) (gap*1000), signal.Name); // look up code for the gap

                // Symbols 1 then 3 give (1<<2)+3 = 7; past 16 pairs the earliest symbols are
                // shifted out of the int.
                value <<= 2;
                value += num;
            }

            return value;
        }

        protected int FindNearestValue(int gap, string name)
        {
            foreach (var pair in values)
            {
                // Bounds are strict, so a gap of exactly 505 matches neither 445 nor 611 and
                // throws.
                if ((gap > pair.Key - LOOKUP_DELTA) && (gap < pair.Key + LOOKUP_DELTA))
                {
                    return pair.Value;
                }
            }

            throw new Exception($"Unrecognised length in IR signal '{name}': {gap} us");
        }
    }
}
