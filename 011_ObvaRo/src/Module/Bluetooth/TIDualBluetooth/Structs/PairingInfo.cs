/*
 * Holds LE pairing settings and converts them to and from a 12-byte layout. FromBytes and ToBytes
 * use the same field order, so bytes read by one are written back in place by the other, except
 * the unused bits of the flag byte, which are dropped. ToString lists every field by enum name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class PairingInfo
    {
        public bool AutoSecurityReq { get; set; }

        public bool AutoPairReq { get; set; }
        public bool AutoPairRsp { get; set; }

        // ReSharper disable once InconsistentNaming
        public GAP_LE_IO_Capability_t IoCapability { get; set; }

        public LePairingBool OobPresent { get; set; }
        public LePairingBool BondingType { get; set; }
        public LePairingBool ManInTheMiddle { get; set; }
        public byte MaxEncryptKeySize { get; set; }

        public LeKeyDistribution ReceivingKeys { get; set; }
        public LeKeyDistribution SendingKeys { get; set; }


        public static PairingInfo FromBytes(IList<byte> bytes)
        {
            // Needs at least 12 bytes: six settings bytes and three key flags for each direction;
            // any extra bytes are ignored.
            if (bytes.Count < 6 + 3 + 3)
            {
                throw new Exception("Too few bytes");
            }

            PairingInfo result = new PairingInfo();
            int i = 0;
            // Byte 0 is a bit set: bit 0 auto security request, bit 1 auto pair request, bit 2
            // auto pair response; 0x05 sets the first and last.
            result.AutoSecurityReq = (bytes[i] & 1) != 0;
            result.AutoPairReq = (bytes[i] & 2) != 0;
            result.AutoPairRsp = (bytes[i] & 4) != 0;
            i++;
            // The enum casts do no range check, so a value outside the enum is kept as its number
            // and written back unchanged.
            result.IoCapability = (GAP_LE_IO_Capability_t)bytes[i++];
            result.OobPresent = (LePairingBool)bytes[i++];
            result.BondingType = (LePairingBool)bytes[i++];
            result.ManInTheMiddle = (LePairingBool)bytes[i++];
            result.MaxEncryptKeySize = bytes[i++];
            // Bytes 6 to 8 are the receiving key flags and 9 to 11 the sending ones, each in the
            // order encryption, identification, signing.
            result.ReceivingKeys = new LeKeyDistribution
            {
                EncryptionKey = (LePairingBool)bytes[i++],
                IdentificationKey = (LePairingBool)bytes[i++],
                SigningKey = (LePairingBool)bytes[i++]
            };
            result.SendingKeys = new LeKeyDistribution
            {
                EncryptionKey = (LePairingBool)bytes[i++],
                IdentificationKey = (LePairingBool)bytes[i++],
                SigningKey = (LePairingBool)bytes[i++]
            };
            return (result);
        }

        public byte[] ToBytes()
        {
            byte[] result = new byte[6 + 3 + 3];
            int i = 0;
            // Rebuilds the flag byte from the three booleans; bits above bit 2 are always zero on
            // output.
            result[i++] = (byte)((this.AutoSecurityReq ? 1 : 0) | (this.AutoPairReq ? 2 : 0) | (this.AutoPairRsp ? 4 : 0));
            result[i++] = (byte)this.IoCapability;
            result[i++] = (byte)this.OobPresent;
            result[i++] = (byte)this.BondingType;
            result[i++] = (byte)this.ManInTheMiddle;
            result[i++] = this.MaxEncryptKeySize;
            // LeKeyDistribution is a struct, so on an instance whose keys were never set these
            // write zeros (False).
            result[i++] = (byte)this.ReceivingKeys.EncryptionKey;
            result[i++] = (byte)this.ReceivingKeys.IdentificationKey;
            result[i++] = (byte)this.ReceivingKeys.SigningKey;
            result[i++] = (byte)this.SendingKeys.EncryptionKey;
            result[i++] = (byte)this.SendingKeys.IdentificationKey;
            result[i++] = (byte)this.SendingKeys.SigningKey;
            return (result);
        }

        public override string ToString()
        {
            return ("Pairing info; " +
                "IO_Capability:" + this.IoCapability + " OOB Present:" + this.OobPresent + " Bonding Type:" + this.BondingType + " Mitm:" + this.ManInTheMiddle + " Max Encrypt Key Size:" + this.MaxEncryptKeySize + " " +
                "Receiving Keys{ " +
                    "Encryption Key:" + this.ReceivingKeys.EncryptionKey + " Identification Key:" + this.ReceivingKeys.IdentificationKey + " Signing Key:" + this.ReceivingKeys.SigningKey + "} " +
                "Sending Keys{ " +
                    "Encryption Key:" + this.SendingKeys.EncryptionKey + " Identification Key:" + this.SendingKeys.IdentificationKey + " Signing Key:" + this.SendingKeys.SigningKey + "}");
        }

        public enum GAP_LE_IO_Capability_t : byte
        {
            DisplayOnly = 0x00,
            DisplayYesNo = 0x01,
            KeyboardOnly = 0x02,
            NoInputNoOutput = 0x03,
            KeyboardDisplay = 0x04,
            Copy = 0x05
        }

        /// <summary>
        /// A value type: changing one flag means assigning the whole struct back to ReceivingKeys
        /// or SendingKeys.
        /// </summary>
        public struct LeKeyDistribution
        {
            public LePairingBool EncryptionKey;
            public LePairingBool IdentificationKey;
            public LePairingBool SigningKey;
        }

        public enum LePairingBool : byte
        {
            False = 0x00,
            True = 0x01,
            Copy = 0x02
        }
    }
}
