/*
 * Variant of the ZID profile that keeps all forwarding and key-state mapping from ZIDProfile and
 * replaces only how a key report is built and sent.
 */
using System.Diagnostics;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZRC;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZID
{
    public class ZIDR10Profile : ZIDProfile
    {
        private const string traceCat = "ZIDR10Profile";

        public ZIDR10Profile(IRF4CEProfile baseController) : base(baseController)
        {
        }

        /// <summary>
        /// Follows the same lock, send and release pattern as the base method. It differs only in
        /// building the payload with BuildR10ZidKeyboardReportData and in reading the vendor id
        /// from GetConfigTable() instead of GetConfigInfo().RtiConfigTable.
        /// </summary>
        protected override void ZIDSendCommand(int targetIndex, ZidUtil.ZidHidCode zidHidCode,
            ZRCProfile.ZrcCommandCodeEnum pressHoldRelease)
        {
            Module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                    $"ZIDR10SendCommand(): '{zidHidCode}' - {pressHoldRelease}", traceCat);
                var options = TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED | TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY;
                byte[] pressHoldReleaseCommandArguments = ZidUtil.BuildR10ZidKeyboardReportData(zidHidCode);
                Module.Rcn.RcnNlmeSendData(targetIndex, TIRF4CE.RtiProfileId.RTI_PROFILE_ZID,
                                           TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort)Module.GetConfigTable().VendorId, options,
                                           pressHoldReleaseCommandArguments);
            }
            finally
            {
                Module.ReleaseModule();
            }
        }

        public override string ToString()
        {
            return $"ZID R10 + {baseController}";
        }
    }
}
