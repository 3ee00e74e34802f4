using System;
using System.Xml.Serialization;

namespace ObvaRo.IR
{
    /// <summary>
    /// A keyboard key: SigData is key-down, 0x7F, key-hold (sent NoRepeats times), 0x7E, key-up,
    /// 0x7F. Main and repeat signal are the key-down and key-hold parts.
    /// </summary>
    [Serializable]
    public class KeyboardModulatedSignal : ModulatedSignal, IKeyboardSignal
    {
        [XmlIgnore]
        public byte[] KeyDownSignal => Part(0);

        [XmlIgnore]
        public byte[] KeyHoldSignal => Part(1);

        [XmlIgnore]
        public byte[] KeyUpSignal => Part(2);

        public override double SignalLength()
        {
            return base.SignalLength() + (KeyUpSignal.Length > 0 ? IntraSigPause + PacketLength(KeyUpSignal) : 0);
        }

        public override double MaxPacketLength()
        {
            return Math.Max(base.MaxPacketLength(), PacketLength(KeyUpSignal));
        }
    }
}
