/*
 * Decodes an LE connection complete event: address type at byte 0, address at 1 to 6, status at 7
 * and a master flag at 8 that is true for any nonzero value.
 */
using System.Linq;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class GapLeConnectionCompleteEventData
    {
        public byte Status { get; set; }
        public bool Master { get; set; }
        public byte GapLeAddressType { get; set; }
        public byte[] Address { get; set; }

        public static GapLeConnectionCompleteEventData FromData(byte[] data)
        {
            return (new GapLeConnectionCompleteEventData
            {
                GapLeAddressType = data[0],
                Address = data.Skip(1).Take(6).ToArray(),
                Status = data[7],
                Master = (data[8] != 0)
            });
        }
    }
}
