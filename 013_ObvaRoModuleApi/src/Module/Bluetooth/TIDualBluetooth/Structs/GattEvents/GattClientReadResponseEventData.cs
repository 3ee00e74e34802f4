/*
 * Decodes a GATT client read response into the raw attribute value and its length. Create reads
 * the shared 15-byte header and treats every byte after it as the value. IsLongRead is never set
 * here and stays false.
 */
using System;
using System.Linq;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GattProfile;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattClientReadResponseEventData : GattEventData
    {
        public GattClientReadResponseEventData(uint connId, uint transId, int connType, Address address) : base(GattProfile.GattEventType.Client_Read_Response, connId, transId, connType, address)
        {
        }

        public int AttributeValueLength { get; set; }

        public byte[] AttributeValue { get; set; }

        public bool IsLongRead { get; set; }
        
        public static GattClientReadResponseEventData Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data.ToArray(), 0);
            var transId = BitConverter.ToUInt32(data.ToArray(), 4);
            var connType = data[8];
            var remoteAddress = new Address(data.Skip(9).Take(6).ToArray());

            // A 15-byte input gives an empty value and length 0, while a 20-byte input gives a
            // 5-byte value.
            var readData = data.ToArray().Skip(15).ToArray();
            var count = readData.Length;

            return new GattClientReadResponseEventData(gattConnId, transId, connType,
                remoteAddress)
            {
                AttributeValueLength = count, 
                AttributeValue = readData
            };
        }
    }
}
