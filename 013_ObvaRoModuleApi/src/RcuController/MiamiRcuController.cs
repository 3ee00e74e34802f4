/*
 * Sends remote-control key presses to a BLE target as GATT notifications. MiamiKeyReportInfo turns
 * a command name into a two-byte key-down report and an all-zero key-up report.
 * MiamiRcuController.SendCommand then sends the chosen report, under the module lock, to the
 * target id that the base controller keeps for the address.
 */
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using System;
using System.Collections.Generic;

namespace ObvaRo.ModuleApi.RcuController
{
    public class MiamiKeyReportInfo
    {
        /// <summary>
        /// https://www.usb.org/sites/default/files/documents/hut1_12v2.pdf
        /// </summary>
        private static readonly Dictionary<string, byte[]> keyboardLookup = new Dictionary<string, byte[]>()
        {
            { "UP", new byte[] { 0x42, 0x00 } },
            { "DOWN", new byte[] { 0x43, 0x00 } },
            { "LEFT", new byte[] { 0x44, 0x00 } },
            { "RIGHT", new byte[] { 0x45, 0x00 } },
            { "OK", new byte[] { 0x41, 0x00 } },
            { "HOME", new byte[] { 0x23, 0x02 } },
            { "MENU", new byte[] { 0x8D, 0x00 } },
            { "BACK", new byte[] { 0x24, 0x02 } },
            { "PLAY", new byte[] { 0xCD, 0x00 } },
            { "PAUSE", new byte[] { 0xCD, 0x00 } },
        };



        public MiamiKeyReportInfo(string keyName)
        {
            // ToUpper uses the current culture; for an unknown name both reports stay null and
            // only IsKnownKey tells the caller.
            string k = keyName.ToUpper();
            if (keyboardLookup.ContainsKey(k))
            {
                // The down report is the table's own array instance, so writing into it would
                // change the table for every later lookup.
                KeyDownReport = keyboardLookup[k];
                KeyUpReport = new byte[] { 0x00, 0x00 };
                IsKnownKey = true;
            }
            else
                IsKnownKey = false;
        }



        public bool IsKnownKey { get; set; }
        public byte[] KeyDownReport{ get; set; }
        public byte[] KeyUpReport { get; set; }
    }



    /// <summary>
    /// Implementation for the Miami profile BLE.
    /// </summary>
    public class MiamiRcuController : BleRcuController
    {
        public MiamiRcuController(TIDualBluetooth btModule, BluetoothTiDualConfigInfo configInfo) : base(btModule, configInfo)
        {
        }



        /// <summary>
        /// Sends a key command.
        /// </summary>
        /// <param name="targetAddress">The target to send the keys to.</param>
        /// <param name="command">The command name (case-insensitive).</param>
        /// <param name="press">True for key press, false for key release.</param>
        public override void SendCommand(Address targetAddress, string command, bool press)
        {
            // The target id comes from the base controller's activeTargetIds and is read before
            // the lock is taken.
            int targetId = activeTargetIds[targetAddress];
            try
            {
                BtModule.LockModule();

                MiamiKeyReportInfo keyReportInfo = new MiamiKeyReportInfo(command);
                // An unknown command throws inside the try block, so the finally block still
                // releases the lock.
                if (!keyReportInfo.IsKnownKey)
                    throw new Exception($"Command '{command}' is not known.");

                byte[] b = press ? keyReportInfo.KeyDownReport: keyReportInfo.KeyUpReport;

                // Will return error of 'GAP connection state mismatch ErrorCode=0xd' if not connected.
                BtModule.SendGattNotification(targetId, 93, b);
            }
            finally
            {
                BtModule.ReleaseModule();
            }
        }
    }
}
