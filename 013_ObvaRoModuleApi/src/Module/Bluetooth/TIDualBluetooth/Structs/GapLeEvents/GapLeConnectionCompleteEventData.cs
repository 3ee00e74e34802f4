/*
 * Builds a connection-complete event from a raw byte block and turns it into a log line, which
 * shows the HCI error name when the status byte is nonzero.
 */
using System.Linq;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GapLeEvents
{
    public class GapLeConnectionCompleteEventData : GapLeEventData
    {
        // 1: Master = 0x01, Slave = 0x00
        public bool Master { get; set; }

        public override string ToString()
        {
            if (Status != 0x00)
            {
                return $"GapLeConnectionCompleteEventData: Address={Address}, Status={((TIDualBluetooth.HciErrorCodes)Status)}";
            }
            
            return $"GapLeConnectionCompleteEventData: Address={Address} connected! Master={Master}, Address type={GapLeAddressType}";
        }

        /// <summary>
        /// Fixed layout: byte 0 is the address type, bytes 1-6 the address, byte 7 the status and
        /// byte 8 the role. Any nonzero role byte sets Master. Input shorter than 9 bytes throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static GapLeConnectionCompleteEventData FromData(byte[] data)
        {
            return new GapLeConnectionCompleteEventData
            {
                GapLeAddressType = data[0],
                AddressBytes = data.Skip(1).Take(6).ToArray(),
                Status = data[7],
                Master = data[8] != 0x00
            };
        }
    }
}
