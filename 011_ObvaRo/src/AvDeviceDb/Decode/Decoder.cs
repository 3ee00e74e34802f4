using System;
using ObvaRo.IR;

namespace ObvaRo.AvDeviceDb.Decode
{
    /// <summary>
    /// Tells captured signals of the devices it is given. A subclass needs a public constructor
    /// taking the DecoderLog, as AVDeviceDB.CreateDecoder builds it by name.
    /// </summary>
    public abstract class Decoder
    {
        protected DecoderLog log;

        protected Decoder(DecoderLog log)
        {
            this.log = log;
        }

        public abstract void AddAVDevice(AVDevice avDevice);

        public abstract SignalKey DecodeSignal(ModulatedSignal signal, DateTime timestamp);
    }
}
