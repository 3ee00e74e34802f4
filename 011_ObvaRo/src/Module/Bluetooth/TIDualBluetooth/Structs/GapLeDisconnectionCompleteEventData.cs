/*
 * Decodes an LE disconnection complete event: address type at byte 0, address at 1 to 6, status at
 * 7 and reason at 8, so the payload needs at least nine bytes.
 */
using System.Linq;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    // ReSharper disable once InconsistentNaming
    public class GapLeDisconnectionCompleteEventData
    {
        public byte Status { get; set; }
        public byte Reason { get; set; }
        public byte GapLeAddressType { get; set; }
        public byte[] Address { get; set; }

        public static GapLeDisconnectionCompleteEventData  FromData(byte[] data)
        {
            return (new GapLeDisconnectionCompleteEventData  {GapLeAddressType = data[0], Address = data.Skip(1).Take(6).ToArray(), Status = data[7], Reason = data[8]});
        }
    }
}
