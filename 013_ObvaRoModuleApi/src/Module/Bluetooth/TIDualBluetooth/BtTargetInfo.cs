/*
 * Extends TargetInfo with a Bluetooth target's pairing state, auto-disconnect flag, LE address
 * type and signal strength, and provides helpers that pack a HID id into four bytes and read it
 * back.
 */
using System;
using System.Text;
using ObvaRo.ModuleApi.Module.Target;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth
{
    //Class defining an identified Bluetooth target
    public class BtTargetInfo : TargetInfo
    {
        public enum PairStateEnum {NotPaired = 0, Paired = 1, Connected = 2}

        public PairStateEnum PairState { get; set; }
        public bool AutoDisconnect { get; set; }
        public GapProfile.GapLeAddressType LeAddressType { get; set; }
        public int RSSI { get; set; }
        private byte[] addressBytes = null;

        //Constructor
        public BtTargetInfo()
        {
            // A new target starts unpaired with a public LE address type.
            PairState = PairStateEnum.NotPaired;
            LeAddressType = GapProfile.GapLeAddressType.Public;
        }

        //Overrides
        public override string ToString()
        {
            var sb = new StringBuilder($"BTTargetInfo: Address={Address}, Name={Name}");
            if (PairState == PairStateEnum.Paired) sb.Append($", Paired");
            else if (PairState == PairStateEnum.Connected) sb.Append($", Connected, Index={Index}");
            return sb.ToString();
        }
        
        //Utility methods
        public static int HidIdBytesToInt(byte[] data)
        {
            // Needs at least four bytes, and any bytes past the fourth are ignored.
            if (data == null || data.Length < 4) throw new Exception("Null or insufficient data for conversion to int.");
            // BitConverter follows the machine's byte order, and on little-endian hosts this
            // reverses HidIdIntToBytes.
            return BitConverter.ToInt32(data, 0);
        }
        
        public static byte[] HidIdIntToBytes(int hidId)
        {
            // Stores the least significant byte first, so 0x12345678 gives {0x78, 0x56, 0x34,
            // 0x12}.
            var bytes = new byte[] { 0, 0, 0, 0 };
            bytes[3] = (byte) (( hidId >> 24) & 0xFF);
            bytes[2] = (byte) (( hidId >> 16) & 0xFF);
            bytes[1] = (byte) (( hidId >>  8) & 0xFF);
            bytes[0] = (byte) (( hidId >>  0) & 0xFF);
            return bytes;
        }
    }
}
