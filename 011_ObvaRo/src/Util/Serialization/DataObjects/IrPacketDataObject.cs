/*
 * Serialisable mirror of an IR packet: FromIrPacket copies a packet into plain properties and
 * lists and records its runtime type name, and ToIrPacket reads that name back to build the
 * matching packet class. The modulated signal types share one set of timing fields, the XMP1 type
 * adds four protocol fields, and a double signal nests two child objects that convert recursively.
 * Arrays on the packet side become lists here and turn back into arrays on the way back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.IR;
using ObvaRo.IR.Protocols;


namespace ObvaRo.Util.Serialization.DataObjects
{
    public class IrPacketDataObject
    {
        /// <summary>
        /// Full type name written by FromIrPacket; ToIrPacket accepts only the names in its switch.
        /// </summary>
        public string IrPacketType { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public List<byte> Uid { get; set; }

        public double ModulationFreq { get; set; }

        /// <summary>
        /// Holds the integer value of ModulatedSignal.PauseRepeatType.
        /// </summary>
        public int PauseRepeatMode { get; set; }

        public int RepeatPause { get; set; }

        public List<double> Lengths { get; set; }

        public List<byte> SigData { get; set; }

        public int NumRepeats { get; set; }

        public double IntraSigPause { get; set; }

        public List<int> PulseCycleCounts { get; set; }

        public List<ToggleBitDataObject> ToggleData { get; set; }

        /// <summary>
        /// Filled only for double signals, together with Signal2; null otherwise.
        /// </summary>
        public IrPacketDataObject Signal1 { get; set; }
        
        public IrPacketDataObject Signal2 { get; set; }
        
        public int RegCode { get; set; }

        public byte KeyData { get; set; }

        public byte Tag { get; set; }

        public byte Owner { get; set; }

        public IRPacket ToIrPacket()
        {
            IRPacket ret;
            // The ObvaRo3 modulated type name is read back as a plain ModulatedSignal.
            switch (IrPacketType)
            {
                case "ObvaRo.IR.ModulatedSignal":
                case "ObvaRo.ObvaRo3.ObvaRo3ModulatedSignal":
                    ret = new ModulatedSignal();
                    PopulateModSig((ModulatedSignal)ret);
                    break;

                case "ObvaRo.IR.Protocols.XMP1Signal":
                    // The XMP1 fields are set first and the shared modulated fields after them.
                    ret = new XMP1Signal()
                    {
                        RegCode = RegCode,
                        KeyData = KeyData,
                        Tag = Tag,
                        Owner = Owner,
                    };
                    PopulateModSig((ModulatedSignal)ret);
                    break;

                case "ObvaRo.IR.DoubleSignal":
                    // Both children must be present; each one is converted by a recursive call.
                    ret = new DoubleSignal()
                    {
                        Signal1 = Signal1.ToIrPacket(),
                        Signal2 = Signal2.ToIrPacket(),
                    };
                    break;

                case "ObvaRo.IR.KeyboardModulatedSignal":
                    ret = new KeyboardModulatedSignal();
                    PopulateModSig((KeyboardModulatedSignal)ret);
                    break;

                case "ObvaRo.IR.GewaModulatedSignal":
                    ret = new GewaModulatedSignal();
                    PopulateModSig((GewaModulatedSignal)ret);
                    break;

                case "ObvaRo.IR.ProntoModulatedSignal":
                    ret = new ProntoModulatedSignal();
                    PopulateModSig((ProntoModulatedSignal)ret);
                    break;

                // Any other type name throws.
                default:
                    throw new Exception("Don't know how to handle IR signal type '" + IrPacketType + "'");
            }
            ret.Name = Name;
            ret.Description = Description;
            // A null Uid leaves UID null.
            ret.UID = Uid?.ToArray();
            return ret;
        }


        /// <summary>
        /// Null lists stay null on the packet, and toggle bits are converted one by one through
        /// ToggleBitDataObject.
        /// </summary>
        private void PopulateModSig(ModulatedSignal ret)
        {
            ret.ModulationFreq = ModulationFreq;
            ret.PauseRepeatMode = (ModulatedSignal.PauseRepeatType)PauseRepeatMode;
            ret.RepeatPause = RepeatPause;
            ret.Lengths = Lengths?.ToArray();
            ret.SigData = SigData?.ToArray();
            ret.NoRepeats = NumRepeats;
            ret.IntraSigPause = IntraSigPause;
            ret.PulseCycleCounts = PulseCycleCounts?.ToArray();
            ret.ToggleData = ToggleData?.Select(bit => bit.ToToggleBit()).ToArray();
        }


        /// <summary>
        /// UID is copied with ToList, which throws on null, while the modulated arrays below are
        /// copied only when present.
        /// </summary>
        public static IrPacketDataObject FromIrPacket(IRPacket irPacket)
        {
            var irPacketDataObject = new IrPacketDataObject()
            {
                Name = irPacket.Name,
                Description = irPacket.Description,
                Uid = irPacket.UID.ToList(),
                IrPacketType = irPacket.GetType().ToString(),
            };
            // XMP1 protocol fields; the shared timing fields come from the next check when the
            // packet is also a ModulatedSignal.
            if (irPacket is XMP1Signal xmpSig)
            {
                irPacketDataObject.RegCode = xmpSig.RegCode;
                irPacketDataObject.KeyData = xmpSig.KeyData;
                irPacketDataObject.Tag = xmpSig.Tag;
                irPacketDataObject.Owner = xmpSig.Owner;
            }

            if (irPacket is ModulatedSignal modSig)
            {
                irPacketDataObject.ModulationFreq = modSig.ModulationFreq;
                irPacketDataObject.PauseRepeatMode = (int)modSig.PauseRepeatMode;
                irPacketDataObject.RepeatPause = (int)modSig.RepeatPause;
                irPacketDataObject.Lengths = modSig.Lengths?.ToList();
                irPacketDataObject.SigData = modSig.SigData?.ToList();
                irPacketDataObject.NumRepeats = modSig.NoRepeats;
                irPacketDataObject.IntraSigPause = modSig.IntraSigPause;
                irPacketDataObject.PulseCycleCounts = modSig.PulseCycleCounts?.ToList();
                irPacketDataObject.ToggleData = modSig.ToggleData?.Select(ToggleBitDataObject.FromToggleBit).ToList();
            } 
            else if (irPacket is DoubleSignal doubleSig)
            {
                irPacketDataObject.Signal1 = FromIrPacket(doubleSig.Signal1);
                irPacketDataObject.Signal2 = FromIrPacket(doubleSig.Signal2);
            }

            return irPacketDataObject;
        }
    }
}
