/*
 * Parses a pairing-status event: byte 0 is not read, bytes 1-6 are the address, byte 7 equal to 1
 * marks a remote-initiated pairing, byte 8 is the status and byte 9 the key size. Data needs at
 * least ten bytes, and GapLeAddressType stays 0.
 */
using System.Linq;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GapLeEvents
{
    public class GapLePairingStatusEventData : GapLeEventData
    {
        public bool RemoteInitiated { get; set; }

        public int KeySize { get; set; }

        public override string ToString()
        {
            return
                $"GapLePairingStatusEventData: Address={Address}, RemoteInitiated={RemoteInitiated}, Status={Status}, Key size={KeySize}";
        }

        public static GapLePairingStatusEventData FromData(byte[] data)
        {
            var gapPairStatus = new GapLePairingStatusEventData
            {
                AddressBytes = data.Skip(1).Take(6).ToArray(),
                RemoteInitiated = data[7] == 1,
                Status = data[8],
                KeySize = data[9]
            };
            return gapPairStatus;
        }
    }
}
