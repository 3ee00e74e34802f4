using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.IR;

namespace ObvaRo.AvDeviceDb.Decode.Decoders
{
    /// <summary>
    /// The decoder of devices that name none: a captured signal is the stored signal whose main
    /// part has as many bursts and spaces, each off the stored length by no more than the
    /// device's RC correction (the shift an RC detector may give) plus TOLERANCE of the length.
    /// The key-up part of a keyboard signal gives a release, and either half of a double signal a press.
    /// </summary>
    public class DefaultDecoder : Decoder
    {
        public const double TOLERANCE = 0.1;

        protected List<(SignalKey key, byte[] data)> entries = new List<(SignalKey, byte[])>();

        public DefaultDecoder(DecoderLog log) : base(log)
        {
        }

        public override void AddAVDevice(AVDevice avDevice)
        {
            foreach (IRPacket packet in avDevice.Signals)
            {
                if (packet is DoubleSignal dSig)
                {
                    // Either half is a press of the double signal; the key holds a copy under its name.
                    foreach (ModulatedSignal half in new[] { dSig.Signal1, dSig.Signal2 }.OfType<ModulatedSignal>())
                    {
                        var copy = (ModulatedSignal) half.Clone();
                        copy.Name = dSig.Name;
                        AddSignal(avDevice, copy);
                    }
                }
                else if (packet is ModulatedSignal sig)
                    AddSignal(avDevice, sig);
            }
        }

        protected void AddSignal(AVDevice avDevice, ModulatedSignal sig)
        {
            entries.Add((new SignalKey(avDevice, sig, SignalKey.SigType.PRESS), sig.MainSignal));
            if (sig is IKeyboardSignal kSig)
                entries.Add((new SignalKey(avDevice, sig, SignalKey.SigType.RELEASE), kSig.KeyUpSignal));
        }

        public override SignalKey DecodeSignal(ModulatedSignal signal, DateTime timestamp)
        {
            foreach (var (key, data) in entries)
            {
                if (Matches(signal, key.Signal.Lengths, data, key.Device.RCCorrection.Value))
                    return key;
            }
            return new SignalKey(SignalKey.Status.UNKNOWN);
        }

        protected static bool Matches(ModulatedSignal captured, double[] lengths, byte[] data, double rcCorr)
        {
            byte[] inData = captured.MainSignal;
            if (data == null || inData == null || data.Length == 0 || data.Length != inData.Length)
                return false;
            for (int i = 0; i < data.Length; i++)
            {
                double len = lengths[data[i]];
                if (Math.Abs(captured.Lengths[inData[i]] - len) > Math.Abs(rcCorr) + len * TOLERANCE)
                    return false;
            }
            return true;
        }
    }
}
