using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ObvaRo.ObvaRo3;

namespace ObvaRo.IR
{
    /// <summary>
    /// The device data of signals, made by the device's signal data marshaller. A DoubleSignal, and
    /// a signal with toggle bits, has two forms that are handed out in turn, one per output. An
    /// entry lives as long as its signal object.
    /// </summary>
    public class SignalDataCache : ISignalDataCache
    {
        private class Entry
        {
            public byte[][] Forms;
            public int Next;
        }

        private readonly IObvaRo3 obvaRo;
        private readonly ConditionalWeakTable<IRPacket, Entry> cache = new ConditionalWeakTable<IRPacket, Entry>();

        protected SignalDataCache(IObvaRo3 obvaRo)
        {
            this.obvaRo = obvaRo;
        }

        public static SignalDataCache CreateInstance(IObvaRo3 obvaRo)
        {
            return new SignalDataCache(obvaRo);
        }

        public byte[] GetSignalData(IRPacket inSig, bool doCaching)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(inSig, out Entry entry))
                {
                    entry = new Entry { Forms = Forms(inSig).Select(obvaRo.SignalDataMarshaller.ToData).ToArray() };
                    if (doCaching) cache.Add(inSig, entry);
                }
                return entry.Forms[entry.Next++ % entry.Forms.Length];
            }
        }

        /// <summary>
        /// The toggled form takes len2 at each toggle bit; the signal itself holds len1.
        /// </summary>
        private static IEnumerable<IRPacket> Forms(IRPacket sig)
        {
            if (sig is DoubleSignal dblSig) return new[] { dblSig.Signal1, dblSig.Signal2 };
            if (!(sig is ModulatedSignal modSig) || modSig.ToggleData == null || modSig.ToggleData.Length == 0) return new[] { sig };

            ModulatedSignal toggled = (ModulatedSignal)modSig.Clone();
            foreach (ToggleBit bit in modSig.ToggleData)
            {
                toggled.SigData[bit.bitNo] = (byte)bit.len2;
            }
            return new IRPacket[] { modSig, toggled };
        }
    }
}
