/*
 * Drives a remote-control target over Bluetooth HID through a TIDualBluetooth module. Init
 * registers the HID device server and its GAP settings. A target is then reached either by
 * MakeDiscoverable, where the peer opens the link, or by Connect, where the module opens it, and
 * SendCommand sends configured key reports to the resulting HID id. The activeHidIds dictionary
 * links these paths: each successful open, discovery or device query adds the address with its HID
 * id and arms the inherited disconnect timer, while Disconnect, HID close indications and a module
 * stall remove entries. Most module calls sit between LockModule and a ReleaseModule in a finally
 * block, so the lock is released even when a step throws.
 */
using ObvaRo.ModuleApi.Model;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.BtTargetInfo;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GapProfile;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.HidProfile;

namespace ObvaRo.ModuleApi.RcuController
{
    /// <summary>
    /// Implementation for the Galrotro profile BLE.
    /// </summary>
    public class GalrotroRcuController : AutoDisconnectRcuController
    {
        /// <summary>
        /// Category string given to every Trace call in this class.
        /// </summary>
        private const string traceCat = "Galrotro RCU";

        /// <summary>
        /// Raised after each HID open confirmation that Connect receives, with PairState Connected
        /// on success or Paired on failure; it is invoked on a thread-pool task, not on the thread
        /// that delivers the confirmation.
        /// </summary>
        public override event EventHandler<BtConnectionEvent> TargetConnectEvent;
        /// <summary>
        /// Raised by Disconnect and by each HID close indication from the module, including closes
        /// for HID ids this controller is not tracking.
        /// </summary>
        public override event EventHandler<BtConnectionEvent> TargetDisconnectEvent;

        /// <summary>
        /// Maps each connected target address to the HID id the module assigned. An address present
        /// here counts as connected, so Connect, Disconnect and SendCommand all branch on
        /// ContainsKey.
        /// </summary>
        protected readonly IDictionary<Address, int> activeHidIds = new Dictionary<Address, int>();
        /// <summary>
        /// Target of the most recent Connect call; the close-indication handler checks its Index to
        /// report a close for an attempt that never reached activeHidIds.
        /// </summary>
        private BtTargetInfo connectingTarget;
        /// <summary>
        /// Open status from the last HID open confirmation; ConnectWithRetries reads it to decide
        /// whether a failed attempt may be retried.
        /// </summary>
        private HidProfile.HidOpenStatus connectOpenStatus;




        /// <summary>
        /// Subscribes to the module's HID close, set-report and stall events; Dispose removes the
        /// same three handlers.
        /// </summary>
        public GalrotroRcuController(TIDualBluetooth btModule, BluetoothTiDualConfigInfo configInfo) : base(btModule, configInfo)
        {
            btModule.HidProfile.HidCloseIndicationEvent += BtModuleOnHidCloseIndicationEventHandler;
            btModule.HidProfile.HidSetReportIndicationEvent += BTModuleOnHidSetReportIndicationEvent;
            btModule.ModuleStalledEvent += BtModuleModuleStalledEvent;
        }

        public override void Dispose()
        {
            BtModule.HidProfile.HidCloseIndicationEvent -= BtModuleOnHidCloseIndicationEventHandler;
            BtModule.HidProfile.HidSetReportIndicationEvent -= BTModuleOnHidSetReportIndicationEvent;
            BtModule.ModuleStalledEvent -= BtModuleModuleStalledEvent;
        }

        private void BtModuleOnHidCloseIndicationEventHandler(object sender, HidInfo hidInfo)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}(). HID ID = {hidInfo.hidId}", traceCat);
            BtTargetInfo targetInfo = new BtTargetInfo() { Index = hidInfo.hidId };
            // Reverse lookup by HID id. When no entry matches, FirstOrDefault yields a default
            // pair whose Key is null, which selects the else branch.
            Address a = activeHidIds.FirstOrDefault(c => c.Value == hidInfo.hidId).Key;
            if (a != null)
            {
                targetInfo.Address = a;
                RemoveFromConnectedList(a);
                RemoveDisconnectTimer(a);
            }
            else
            { // check if was on a failed connect attempt
                // Compared as a nullable, so before any Connect call the index is null and never
                // equals the HID id.
                int? index = connectingTarget?.Index;
                if (index == hidInfo.hidId)
                {
                    // The index is cleared before reporting, so the reported target carries 0, as
                    // in the target Disconnect reports.
                    connectingTarget.Index = 0;
                    targetInfo = connectingTarget;
                }
            }

            // Raised in every case; when neither lookup matched, the event carries only the HID id
            // as Index and no address.
            TargetDisconnectEvent?.Invoke(this, new BtConnectionEvent() { TargetInfo = targetInfo });
        }

        private void BTModuleOnHidSetReportIndicationEvent(object sender, HidSetReportIndicationData hidReportData)
        {
        }

        private void BtModuleModuleStalledEvent(object sender, EventArgs e)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{System.Reflection.MethodBase.GetCurrentMethod().Name}(). Clearing current connected HID target list.", traceCat);
            // ToList copies the entries first, so the loop does not enumerate activeHidIds while
            // RemoveFromConnectedList is deleting from it.
            foreach (KeyValuePair<Address, int> entry in activeHidIds.ToList())
            {
                Address a = entry.Key;
                RemoveFromConnectedList(a);
                RemoveDisconnectTimer(a);
            }
        }

        public override void Init()
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, System.Reflection.MethodBase.GetCurrentMethod().Name, traceCat);
            // The lock is held for the whole registration sequence, so no other module command can
            // run between its steps.
            BtModule.LockModule();
            GapProfile gapProfile = BtModule.GapProfile;
            try
            {
                gapProfile.SetConnectabilityMode(GapConnectabilityMode.ConnectableMode);
                gapProfile.SetPairabilityMode(GapPairabilityMode.PairableMode_EnableSecureSimplePairing);
                BtModule.SendHidCommand(HidCommand.Register_Device_Server, null);
                BtModule.SendHidCommand(HidCommand.Set_Descriptors, ConfigInfo.Descriptor);
                // The service name is encoded as ASCII; the encoder replaces any non-ASCII
                // character with '?'.
                BtModule.SendHidCommand(HidCommand.Set_Service_Name, System.Text.Encoding.ASCII.GetBytes(ConfigInfo.ServiceName));
                BtModule.SendHidCommand(HidCommand.Register_Device_SDP_Record, ConfigInfo.SdpRecord);
                gapProfile.SetClassOfDevice(new byte[] { 0x0c, 0x25, 0x20 });
                gapProfile.SetLocalDeviceName(ConfigInfo.DeviceName);
            }
            finally
            {
                BtModule.ReleaseModule();
            }
        }

        public override IList<BtTargetInfo> GetConnectedDevices()
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, System.Reflection.MethodBase.GetCurrentMethod().Name, traceCat);
            // The reply is a packed run of 10-byte records: 4 bytes of HID id followed by a 6-byte
            // device address.
            byte[] retBytes = BtModule.SendHidCommand(HidCommand.Get_Hid_Devices, null);
            List<BtTargetInfo> retData = new List<BtTargetInfo>();
            // Consumes one record per pass. For example, a 25-byte reply yields two targets and
            // its 5 trailing bytes are ignored, and an empty reply yields an empty list.
            while (retBytes.Length >= 10)
            {
                BtTargetInfo surrogate = new BtTargetInfo
                {
                    Index = HidIdBytesToInt(retBytes.Take(4).ToArray()),
                    Address = new Address(retBytes.Skip(4).Take(6).ToArray()),
                    PairState = BtTargetInfo.PairStateEnum.Connected
                };
                retBytes = retBytes.Skip(10).ToArray();
                retData.Add(surrogate);
                // Every listed device is added or updated in activeHidIds and has its timer armed;
                // entries the module does not list are left in place.
                AddOrUpdateConnectedList(surrogate.Address, surrogate.Index);
                SetDisconnectTimer(surrogate.Address);
            }
            return retData;
        }

        public override DiscoverResult Advertise(Address targetAddress)
        {
            // Always throws; the message points callers to MakeDiscoverable.
            throw new NotImplementedException("Use MakeDiscoverable() instead.");
        }

        public override DiscoverResult MakeDiscoverable()
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, System.Reflection.MethodBase.GetCurrentMethod().Name, traceCat);
            if (BtModule == null)
            {
                return null;
            }
            BtModule.LockModule();
            // Signalled by the open-indication handler below, which fills retInfo from the HID
            // open indication of a peer.
            ManualResetEvent discoverWait = new ManualResetEvent(false);
            HidDiscoverResult retInfo = new HidDiscoverResult();
            EventHandler<HidInfo> discoverReceived = (s, info) =>
            {
                retInfo.HidInfo = info;
                retInfo.Address = info.bdAddress;
                retInfo.TargetId = info.hidId;
                retInfo.Success = true;
                discoverWait.Set();
            };

            // Actual discover
            try
            {
                BtModule.HidProfile.HidOpenIndicationEvent += discoverReceived;
                BtModule.MakeDiscoverable(BtApi.btDiscoverTime);
                // btDiscoverTime is in seconds and WaitOne takes milliseconds, so 30 becomes a
                // 30000 ms wait. A timeout is not an error: retInfo is still returned, and Success
                // is only set if the handler ran.
                discoverWait.WaitOne(BtApi.btDiscoverTime * 1000);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, $"MakeDiscoverable failed. {ex.Message}", traceCat);
                throw;
            }
            finally
            {
                // The handler is removed before the lock is released, so an indication arriving
                // after this point can no longer change retInfo.
                BtModule.HidProfile.HidOpenIndicationEvent -= discoverReceived;
                BtModule.ReleaseModule();
            }

            // The target is registered as connected only once a peer has actually opened the link.
            if (retInfo.Success)
            {
                Address a = new Address(retInfo.Address);
                SetDisconnectTimer(a);
                AddOrUpdateConnectedList(a, retInfo.TargetId);
            }
            return retInfo;
        }

        public override bool Connect(Address targetAddress)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}() -> {targetAddress}", traceCat);
            if (BtModule == null)
            {
                return false;
            }
            // An address already in activeHidIds counts as connected and returns true without
            // contacting the module; the call is still logged at error level.
            if (activeHidIds.ContainsKey(targetAddress))
            { //Already connected.
                int hidTargetId = activeHidIds[targetAddress];
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, $"Connect called even though there is a Hid id ({hidTargetId}) for target '{targetAddress}'.", traceCat);
                return true;
            }
            try
            { //Try to connect.
                BtModule.LockModule();

                // Kept in a field rather than a local, so the close-indication handler can match
                // the HID id of an attempt that failed.
                connectingTarget = new BtTargetInfo { Address = targetAddress };

                //Create the receive event
                AutoResetEvent responseWait = new AutoResetEvent(false);
                // Runs on the module's open confirmation. It records the outcome in
                // connectingTarget and activeHidIds, raises TargetConnectEvent asynchronously,
                // stores the status and then releases the wait.
                EventHandler<HidInfo> confirmInfoReceived = (object sender, HidInfo info) =>
                {
                    if (info.openStatus == HidProfile.HidOpenStatus.HID_OPEN_PORT_STATUS_SUCCESS)
                    {
                        connectingTarget.PairState = BtTargetInfo.PairStateEnum.Connected;
                        connectingTarget.Index = info.hidId;
                        AddOrUpdateConnectedList(targetAddress, info.hidId);
                        SetDisconnectTimer(targetAddress);
                        Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"Connect to '{targetAddress}' succeeded. Hid id = {connectingTarget.Index}", traceCat);
                    }
                    else
                    {
                        connectingTarget.PairState = BtTargetInfo.PairStateEnum.Paired;
                        Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"Connect to '{targetAddress}' failed. Status = {info.openStatus}", traceCat);
                    }
                    // The task reads the connectingTarget field when it runs, not when it is
                    // queued.
                    _ = Task.Run(() =>
                    {
                        TargetConnectEvent?.Invoke(this, new BtConnectionEvent() { TargetInfo = connectingTarget });
                    });
                    // Written before Set, so the status is in place by the time WaitOne returns in
                    // the caller.
                    connectOpenStatus = info.openStatus;
                    responseWait.Set();
                };
                GapInquiryEntryResult entry = new GapInquiryEntryResult { Address = targetAddress };

                //Register the 'try connect' response handler.
                BtModule.HidProfile.HidOpenConfirmationEvent += confirmInfoReceived;

                //Send the connect command.
                responseWait.Reset();
                byte[] responseData;
                // Only the send is guarded here: if it throws, the handler is detached before the
                // exception propagates, and the outer finally still releases the lock.
                try
                {
                    responseData = BtModule.SendHidCommand(HidCommand.Connect_Remote_Host, entry.StandardEntryToData());
                }
                catch
                {
                    BtModule.HidProfile.HidOpenConfirmationEvent -= confirmInfoReceived;
                    throw;
                }
                // The first four bytes of the synchronous reply are taken as the HID id, in the
                // platform byte order used by BitConverter. This lets a close indication for that
                // id be matched even if no success confirmation follows.
                if (responseData.Length >= 4)
                {
                    connectingTarget.Index = BitConverter.ToInt32(responseData, 0);
                }
                // Waits at most 10 s. On a timeout nothing sets PairState to Connected, so the
                // method returns false.
                responseWait.WaitOne(10000); //Wait for the response.
                // Detached even after a timeout, so a late confirmation cannot update the
                // connectingTarget of a later attempt.
                BtModule.HidProfile.HidOpenConfirmationEvent -= confirmInfoReceived;
                Thread.Sleep(250);

                return connectingTarget.PairState == BtTargetInfo.PairStateEnum.Connected;
            }
            finally
            {
                BtModule.ReleaseModule();
            }
        }

        public override void Disconnect(Address targetAddress)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{System.Reflection.MethodBase.GetCurrentMethod().Name}() from {targetAddress}", traceCat);
            if (BtModule == null)
            {
                return;
            }
            // An unknown address is logged and ignored; nothing is sent to the module.
            if (!activeHidIds.ContainsKey(targetAddress))
            {
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, $"Disconnect called even though there is no Hid id for target '{targetAddress}'.", traceCat);
                return;
            }
            int hidTargetId = activeHidIds[targetAddress];

            BtModule.LockModule();
            try
            {
                // Local state is cleared only after the close command returns without throwing.
                BtModule.SendHidCommand(HidCommand.Close_Connection, BtTargetInfo.HidIdIntToBytes(hidTargetId));
                RemoveDisconnectTimer(targetAddress);
                RemoveFromConnectedList(targetAddress);
                // The event reports the target as Paired with Index 0.
                BtTargetInfo disconnectingTarget = new BtTargetInfo { Address = targetAddress, PairState = BtTargetInfo.PairStateEnum.Paired, Index = 0 };
                BtConnectionEvent bArgs = new BtConnectionEvent() { TargetInfo = disconnectingTarget };
                TargetDisconnectEvent?.Invoke(this, bArgs);
            }
            finally
            {
                BtModule.ReleaseModule();
            }
        }

        /// <summary>
        /// Makes up to three Connect attempts, but retries only when the last confirmation reported
        /// a connection timeout; any other failure status throws at once.
        /// </summary>
        private void ConnectWithRetries(Address targetAddress)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}() -> {targetAddress}", traceCat);
            uint tries = 0;
            // With post-increment the test sees 0, 1 and 2, so the body runs at most three times.
            while (tries++ < 3)
            {
                if (Connect(targetAddress))
                {
                    return;
                }
                else if (connectOpenStatus != HidProfile.HidOpenStatus.HID_OPEN_PORT_STATUS_CONNECTION_TIMEOUT)
                {
                    throw new Exception($"Connected to target {targetAddress} failed.");
                }
            }
            throw new Exception($"Connection to {targetAddress} failed after 3 attempts.");
        }

        public override void SendCommand(Address targetAddress, string command, bool press)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{System.Reflection.MethodBase.GetCurrentMethod().Name}() {command} -> {targetAddress}", traceCat);
            try
            {
                // The lock covers the whole connect-and-send sequence; when ConnectWithRetries
                // runs here, Connect takes the lock again.
                BtModule.LockModule();
                if (!activeHidIds.ContainsKey(targetAddress))
                {
                    // A target that is not yet connected is connected on demand; if that fails,
                    // the exception propagates and no report is sent.
                    ConnectWithRetries(targetAddress);
                }
                // The timer is armed again after the report is sent, so the countdown starts from
                // the last report.
                SetDisconnectTimer(targetAddress);
                // Checked again after the on-demand connect, before the dictionary is indexed.
                if (!activeHidIds.ContainsKey(targetAddress))
                {
                    throw new Exception("Not connected to target - please connect first.");
                }
                int hidTargetId = activeHidIds[targetAddress];
                // Key names match case-insensitively under the current culture; if two reports
                // share a name, the first one configured wins.
                KeyReportData keyData = ConfigInfo.KeyReports.FirstOrDefault(r => r.KeyName.Equals(command, StringComparison.CurrentCultureIgnoreCase));
                if (keyData == null)
                {
                    throw new Exception($"Command '{command}' is not known.");
                }
                byte[] keyReport = press ? keyData.KeyDownReport: keyData.KeyUpReport;
                BtModule.HidProfile.SendHidReport(keyReport, hidTargetId);
                SetDisconnectTimer(targetAddress);
            }
            finally
            {
                BtModule.ReleaseModule();
            }
        }



        private void AddOrUpdateConnectedList(Address address, int hidId)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{System.Reflection.MethodBase.GetCurrentMethod().Name}() {address} -> {hidId}", traceCat);
            // Adds the address or overwrites its HID id, so a reconnect under a new id replaces
            // the old one.
            if (!activeHidIds.ContainsKey(address))
            {
                activeHidIds.Add(address, hidId);
            }
            else
            {
                activeHidIds[address] = hidId;
            }
        }

        private void RemoveFromConnectedList(Address address)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{System.Reflection.MethodBase.GetCurrentMethod().Name}() {address}", traceCat);
            // Removing an address that is not present does nothing.
            if (activeHidIds.ContainsKey(address))
            {
                activeHidIds.Remove(address);
            }
        }
    }
}
