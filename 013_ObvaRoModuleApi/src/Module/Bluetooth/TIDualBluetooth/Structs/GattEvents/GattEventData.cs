/*
 * Abstract base for the GATT event argument types. It holds the event type and the connection
 * fields that each derived event passes in, and it supplies a hex helper and a default log line.
 */
using System;
using System.Linq;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GattProfile;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public abstract class GattEventData : EventArgs
    {
        protected GattEventData(GattEventType eventType, uint connId, uint transId, int connType, Address address)
        {
            EventType = eventType;
            GattConnId = connId;
            TransId = transId;
            ConnType = connType;
            RemoteAddress = address;
        }

        public GattEventType EventType { get; }

        public int ConnType { get; }

        public uint GattConnId { get; }

        /// <summary>
        /// Unlike the other header fields, TransId can be changed after construction.
        /// </summary>
        public uint TransId { get; set; }

        public  Address RemoteAddress { get; }

        public bool Handled { get; set; }

        /// <summary>
        /// Renders bytes as space-separated uppercase hex pairs, so {0x0A, 0xFF} gives "0A FF".
        /// Null or empty input gives an empty string.
        /// </summary>
        public static string BytesToString(byte[] byteData)
        {
            if (byteData == null || byteData.Length == 0)
            {
                return "";
            }

            return String.Join(" ", byteData.Select(b => b.ToString("X2")));
        }

        public override string ToString()
        {
            return $"{EventType}, ConnId={GattConnId}, address={RemoteAddress}";
        }
    }
}
