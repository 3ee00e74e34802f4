/*
 * Encodes LE connectability settings as 9 bytes: mode, own address type and direct address type in
 * bytes 0-2, then six direct-address bytes at 3-8. Those six bytes stay zero when DirectAddress is
 * null, and a non-null DirectAddress needs at least six bytes for Array.Copy.
 */
using System;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class GapLeConnectabilityParameters
    {
        public GapProfile.GapLeConnectabilityMode ConnectabilityMode { get; set; }

        public GapProfile.GapLeAddressType OwnAddressType { get; set; }
        public GapProfile.GapLeAddressType DirectAddressType { get; set; }

        public Byte[] DirectAddress { get; set; }

        public byte[] ToData()
        {
            var data = new byte[9];
            data[0] = (byte)ConnectabilityMode;
            data[1] = (byte)OwnAddressType;
            data[2] = (byte)DirectAddressType;
            if (DirectAddress != null)
            {
                Array.Copy(DirectAddress, 0, data, 3, 6);
            }
            return data;
        }
    }
}
