/*
 * Sets up a BLE remote-control profile on the TIDualBluetooth module and sends key presses as GATT
 * notifications. Init runs under the module lock. It registers LE authentication, makes the device
 * pairable, resets and initialises the GATT stack, adjusts the pairing response, loads advertising
 * and scan data and uploads the configured service table. SendCommand later sends, for a named
 * key, the handle and data from ZenvimexKeyReportInfo to the target id the base controller keeps
 * for the address.
 */
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using System;
using System.Diagnostics;
using Structs = ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs;

namespace ObvaRo.ModuleApi.RcuController
{
    /// <summary>
    /// Implementation for the Zenvimex profile BLE.
    /// </summary>
    public class ZenvimexRcuController : BleRcuController
    {
        /// <summary>
        /// Category string given to every Trace call in this class.
        /// </summary>
        private const string traceCat = "Zenvimex RCU";



        public ZenvimexRcuController(TIDualBluetooth btModule, BluetoothTiDualConfigInfo configInfo) : base(btModule, configInfo)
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
            // Read from the base controller's activeTargetIds before the module lock is taken.
            int targetId = activeTargetIds[targetAddress];
            try
            {
                BtModule.LockModule();

                ZenvimexKeyReportInfo keyReportInfo = new ZenvimexKeyReportInfo(command);
                if (!keyReportInfo.IsKnownKey)
                    throw new Exception($"Command '{command}' is not known.");

                // Each key report carries its own attribute handle, so different keys can notify
                // different attributes.
                ZenvimexKeyReportInfo.KeyInfo kInfo = press ? keyReportInfo.KeyDownReport: keyReportInfo.KeyUpReport;

                // Will return error of 'GAP connection state mismatch ErrorCode=0xd' if not connected.
                BtModule.SendGattNotification(targetId, kInfo.Handle, kInfo.KeyData);
            }
            finally
            {
                BtModule.ReleaseModule();
            }
        }



        /// <summary>
        /// Initialises the Zenvimex profile.
        /// </summary>
        public override void Init()
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "Init()", traceCat);
            BtModule.LockModule();
            GapProfile gapProfile = BtModule.GapProfile;
            try
            {
                // An error here is logged and ignored, and Init continues.
                try
                {
                    gapProfile.LeRegisterRemoteAuthentication();
                }
                catch (Exception)
                {
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "GapCommand.LE_Register_Remote_Authentication returned an error. Probably already registered.", traceCat);
                }
                gapProfile.LeSetPairabilityMode(GapProfile.GapLePairabilityMode.PairableMode);

                // Cleanup is sent before Initialize, so a repeated Init starts from a reset GATT
                // stack; an error from Cleanup is tolerated.
                try
                {
                    BtModule.SendGattCommand(GattProfile.GattCommand.Cleanup, null);
                }
                catch (Exception)
                {
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "GattCommand.Cleanup returned an error. That's OK if the stack has not yet been init'd.", traceCat);
                }
                BtModule.SendGattCommand(GattProfile.GattCommand.Initialize, null);

                // Read-modify-write: the module's current pairing response is decoded and its
                // flags adjusted. Automatic security requests and pairing responses are turned on,
                // out-of-band data and man-in-the-middle protection are turned off, bonding is
                // turned on, and the result is written back.
                Structs.PairingInfo pairingInfo = Structs.PairingInfo.FromBytes(gapProfile.LeGetPairingResponse());
                pairingInfo.AutoSecurityReq = true;
                pairingInfo.AutoPairRsp = true;
                pairingInfo.OobPresent = Structs.PairingInfo.LePairingBool.False;
                pairingInfo.BondingType = Structs.PairingInfo.LePairingBool.True;
                pairingInfo.ManInTheMiddle = Structs.PairingInfo.LePairingBool.False;
                // The key distribution is read out, changed and assigned back, so the change
                // reaches pairingInfo even if SendingKeys hands out a copy.
                Structs.PairingInfo.LeKeyDistribution keysDist = pairingInfo.SendingKeys;
                keysDist.SigningKey = Structs.PairingInfo.LePairingBool.False;
                pairingInfo.SendingKeys = keysDist;
                gapProfile.LeSetPairingResponse(pairingInfo.ToBytes());

                // Advertising data and scan-response data are each sent only when configured.
                if (ConfigInfo.AdvertisingInfo != null)
                {
                    if (ConfigInfo.AdvertisingInfo.AdvertData != null)
                        gapProfile.LeSetAdvertisingData(ConfigInfo.AdvertisingInfo.AdvertData);
                    if (ConfigInfo.AdvertisingInfo.ScanData != null)
                        gapProfile.LeSetScanResponseData(ConfigInfo.AdvertisingInfo.ScanData);
                }

                if (ConfigInfo.ServiceTable?.Services != null && ConfigInfo.ServiceTable.Services.Count > 0)
                {
                    // Include links are resolved before any service is uploaded.
                    ConfigInfo.ServiceTable.LinkIncludeServices();
                    foreach (Module.Bluetooth.TIDualBluetooth.ServiceTable.Service service in ConfigInfo.ServiceTable.Services)
                    {
                        BtModule.GattProfile.UploadService(service);
                        BtModule.GattProfile.UploadGattAttributes(service.Attributes);

                        // The module may place a service at a start handle other than the
                        // configured one. The difference is passed to ShiftServices: for example,
                        // configured 20 and returned 25 gives 5.
                        int retStartHandle = BtModule.GattProfile.RegisterService(service);
                        if (service.StartHandle != retStartHandle)
                        {
                            ConfigInfo.ServiceTable.ShiftServices(retStartHandle - service.StartHandle);
                        }
                    }
                }

                // The advertising dump is built only at verbose trace level.
                if (RRTrace.btTraceSwitch.TraceVerbose && ConfigInfo.AdvertisingInfo != null)
                    Trace.WriteLine("Advertising info:\n" + ConfigInfo.AdvertisingInfo?.ToString(), traceCat);
            }
            finally
            {
                BtModule.ReleaseModule();
            }
        }
    }
}
