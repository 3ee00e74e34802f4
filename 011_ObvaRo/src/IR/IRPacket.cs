using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ObvaRo.IR.Protocols;

namespace ObvaRo.IR
{
    /// <summary>
    /// Base of every IR signal kind. The XmlInclude and KnownType lists name the kinds that a
    /// signal file, a database or a WCF message may hold; SignalLength is in milliseconds.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ModulatedSignal))]
    [XmlInclude(typeof(DoubleSignal))]
    [XmlInclude(typeof(KeyboardModulatedSignal))]
    [XmlInclude(typeof(GewaModulatedSignal))]
    [XmlInclude(typeof(ProntoModulatedSignal))]
    [XmlInclude(typeof(XMP1Signal))]
    [XmlInclude(typeof(FlashCodeSignal))]
    [XmlInclude(typeof(IrDaPacket))]
    [XmlInclude(typeof(ObvaRo2.ObvaRo2ModulatedSignal))]
    [KnownType(typeof(ModulatedSignal))]
    [KnownType(typeof(DoubleSignal))]
    [KnownType(typeof(KeyboardModulatedSignal))]
    [KnownType(typeof(GewaModulatedSignal))]
    [KnownType(typeof(ProntoModulatedSignal))]
    [KnownType(typeof(XMP1Signal))]
    [KnownType(typeof(FlashCodeSignal))]
    [KnownType(typeof(IrDaPacket))]
    [KnownType(typeof(ObvaRo2.ObvaRo2ModulatedSignal))]
    public abstract class IRPacket
    {
        protected string name;
        protected byte[] uid;

        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description { get; set; }

        public byte[] UID
        {
            get { return uid; }
            set { uid = value; }
        }

        public virtual double SignalLength()
        {
            return 0;
        }

        public virtual bool HasData()
        {
            return false;
        }

        /// <summary>
        /// A copy that shares no arrays with this packet, so edits to it never reach the original.
        /// </summary>
        public virtual IRPacket Clone()
        {
            IRPacket copy = (IRPacket)MemberwiseClone();
            copy.uid = (byte[])uid?.Clone();
            return copy;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
