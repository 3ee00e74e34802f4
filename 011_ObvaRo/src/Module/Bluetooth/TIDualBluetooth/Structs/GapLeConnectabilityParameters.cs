/*
 * Packs LE connectability settings into a payload of mode, own address type and direct address
 * type bytes, followed by the direct address.
 */
using System;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    // ReSharper disable once InconsistentNaming
    public class GapLeConnectabilityParameters
    {
        public TIDualBluetooth.GAP_LE_Connectability_Mode ConnectabilityMode { get; set; }
        public TIDualBluetooth.GAP_LE_Address_Type OwnAddressType { get; set; }
        public TIDualBluetooth.GAP_LE_Address_Type DirectAddressType { get; set; }
        public byte[] DirectAddress { get; set; }

        public byte[] ToData()
        {
            byte[] tempData = new byte[1 + 1 + 1 + BtTargetInfo.NUM_BD_ADDRESS_BYTES];
            tempData[0] = (byte)this.ConnectabilityMode;
            tempData[1] = (byte)this.OwnAddressType;
            tempData[2] = (byte)this.DirectAddressType;
            // With no direct address set, the address bytes stay zero; a set address must hold at
            // least the constant's byte count for Array.Copy to succeed.
            if (this.DirectAddress != null)
            {
                Array.Copy(this.DirectAddress, 0, tempData, 3, BtTargetInfo.NUM_BD_ADDRESS_BYTES);
            }
            return (tempData);
        }
    }
}
