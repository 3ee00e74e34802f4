/*
 * Maps LE pairing settings to and from a fixed 12-byte record. FromBytes and ToBytes use the same
 * field order, so ToBytes on a parsed object returns the first 12 input bytes except for unused
 * bits of the flag byte. ToString prints the fields for tracing.
 */
using System;
using System.Collections.Generic;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs
{ 
    public class PairingInfo
    {
        public bool AutoSecurityReq { get; set; }
        public bool AutoPairReq { get; set; }
        public bool AutoPairRsp { get; set; }

        public enum GAP_LE_IO_Capability_t : byte
        {
            DisplayOnly =     0,
            DisplayYesNo =    1,
            KeyboardOnly =    2,
            NoInputNoOutput = 3,
            KeyboardDisplay = 4,
            Copy =            5
        }
        public GAP_LE_IO_Capability_t IoCapability { get; set; }
        /// <summary>
        /// Three-way byte value used for each pairing choice: 0, 1, or 2 for Copy.
        /// </summary>
        public enum LePairingBool : byte { False, True, Copy}
        public LePairingBool OobPresent { get; set; }
        public LePairingBool BondingType { get; set; }
        public LePairingBool ManInTheMiddle { get; set; }
        public byte MaxEncryptKeySize { get; set; }

        /// <summary>
        /// Key choices for one direction of key distribution, stored as three consecutive bytes in
        /// encryption, identification, signing order.
        /// </summary>
        public struct LeKeyDistribution
        {
            public LePairingBool EncryptionKey;
            public LePairingBool IdentificationKey;
            public LePairingBool SigningKey;
        }
        
        public LeKeyDistribution ReceivingKeys { get; set; }
        public LeKeyDistribution SendingKeys { get; set; }

        /// <summary>
        /// Layout: byte 0 holds flag bits; bytes 1-5 hold IO capability, OOB, bonding, MITM and
        /// maximum key size; bytes 6-8 hold the receiving keys and 9-11 the sending keys. Throws
        /// when fewer than 12 bytes are given and ignores any beyond them.
        /// </summary>
        public static PairingInfo FromBytes(IList<byte> bytes)
        {
            if(bytes.Count < 12)
            {
                throw new Exception("Too few bytes");
            }

            var p = new PairingInfo();
            var i = 0;
            // Only bits 0-2 are read; for example, 0x05 sets AutoSecurityReq and AutoPairRsp and
            // leaves AutoPairReq false.
            p.AutoSecurityReq = (bytes[i] & 0x01) != 0;
            p.AutoPairReq =     (bytes[i] & 0x02) != 0;
            p.AutoPairRsp =     (bytes[i] & 0x04) != 0;
            ++i;
            // Enum casts do no range check, so an out-of-range byte is kept as an unnamed value
            // and written back unchanged by ToBytes.
            p.IoCapability = (GAP_LE_IO_Capability_t)bytes[i++];
            p.OobPresent = (LePairingBool)bytes[i++];
            p.BondingType = (LePairingBool)bytes[i++];
            p.ManInTheMiddle = (LePairingBool)bytes[i++];
            p.MaxEncryptKeySize = bytes[i++];

            p.ReceivingKeys = new LeKeyDistribution
            {
                EncryptionKey = (LePairingBool)bytes[i++],
                IdentificationKey = (LePairingBool)bytes[i++],
                SigningKey = (LePairingBool)bytes[i++]
            };
            p.SendingKeys = new LeKeyDistribution
            {
                EncryptionKey = (LePairingBool)bytes[i++],
                IdentificationKey = (LePairingBool)bytes[i++],
                SigningKey = (LePairingBool)bytes[i++]
            };
            return p;
        }

        public byte[] ToBytes()
        {
            var bytes = new byte[12];
            var i = 0;
            // Rebuilds the flag byte from the same bits FromBytes reads; for example,
            // AutoSecurityReq and AutoPairReq both true give 0x03.
            bytes[i++] = (byte)((AutoSecurityReq ? 1 : 0) | (AutoPairReq ? 2 : 0) | (AutoPairRsp ? 4 : 0));
            bytes[i++] = (byte)IoCapability;
            bytes[i++] = (byte)OobPresent;
            bytes[i++] = (byte)BondingType;
            bytes[i++] = (byte)ManInTheMiddle;
            bytes[i++] = MaxEncryptKeySize;
            bytes[i++] = (byte)ReceivingKeys.EncryptionKey;
            bytes[i++] = (byte)ReceivingKeys.IdentificationKey;
            bytes[i++] = (byte)ReceivingKeys.SigningKey;
            bytes[i++] = (byte)SendingKeys.EncryptionKey;
            bytes[i++] = (byte)SendingKeys.IdentificationKey;
            bytes[i++] = (byte)SendingKeys.SigningKey;
            return bytes;
        }

        public override string ToString()
        {
            return string.Concat("Pairing info; IO_Capability:", IoCapability, " OOB Present:", OobPresent, " Bonding Type:", BondingType,
                " Mitm:", ManInTheMiddle, " Max Encrypt Key Size:", MaxEncryptKeySize,
                " Receiving Keys{ Encryption Key:", ReceivingKeys.EncryptionKey, " Identification Key:", ReceivingKeys.IdentificationKey, " Signing Key:", ReceivingKeys.SigningKey,
                "} Sending Keys{ Encryption Key:", SendingKeys.EncryptionKey, " Identification Key:", SendingKeys.IdentificationKey, " Signing Key:", SendingKeys.SigningKey, "}");
        }
    }
}
