/*
 * Parses a disconnection-complete event: byte 0 is the address type, bytes 1-6 the address, byte 7
 * the status and byte 8 the reason, so data needs at least nine bytes.
 */
using System.Linq;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GapLeEvents
{
    public class GapLeDisconnectionCompleteEventData : GapLeEventData
    {
        public byte Reason { get; set; }

        public override string ToString()
        {
            // Reason is shown as an HciErrorCodes name, or as its number if no member matches.
            return $"GapLeDisconnectionCompleteEventData: Status={Status:X}, Reason={(TIDualBluetooth.HciErrorCodes)Reason}";
        }

        public static GapLeDisconnectionCompleteEventData FromData(byte[] data)
        {
            var gapDiscCompl = new GapLeDisconnectionCompleteEventData
            {
                GapLeAddressType = data[0],
                AddressBytes = data.Skip(1).Take(6).ToArray(),
                Status = data[7],
                Reason = data[8]
            };
            return gapDiscCompl;
        }
    }
}
