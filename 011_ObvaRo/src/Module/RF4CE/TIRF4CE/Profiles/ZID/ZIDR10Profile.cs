/*
 * Provides a ZID profile variant that differs from ZIDProfile only in the keyboard report it
 * builds. Everything else, including forwarding and press/repeat/release handling, is inherited.
 */
using System.Diagnostics;
using ObvaRo.Module.RF4CE.TIRF4CE.Profiles.ZRC;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Profiles.ZID {
    public class ZIDR10Profile : ZIDProfile {
        private const string traceCat = "ZIDR10Profile";
        
        public ZIDR10Profile(IRF4CEProfile baseController) : base(baseController)
        {
            
        }

        /// <summary>
        /// Keeps the base sequence of lock, acknowledged and secured send, and unlock in finally.
        /// Only the report builder changes.
        /// </summary>
        protected override void ZIDSendCommand(int targetIndex, ZidUtil.ZidHidCode zidHidCode, ZRCProfile.ZrcCommandCodeEnum pressHoldRelease)
        {
            this.Module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("ZIDR10SendCommand(): '{0}' - {1}", zidHidCode, pressHoldRelease), traceCat);
                TIRF4CE.RtiTxOptions options = TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED | TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY;
                // This is the only functional difference from the base class: the payload comes
                // from the R10 report builder.
                byte[] pldu = ZidUtil.BuildR10ZidKeyboardReportData(zidHidCode);

                this.Module.RcnNlmeSendData(targetIndex, TIRF4CE.RtiProfileId.RTI_PROFILE_ZID, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort)this.Module.GetConfigTable().VendorId, options, pldu);
            }
            finally
            {
                this.Module.ReleaseModule();
            }
        }

        public override string ToString() {
            return string.Format("ZID R10 + {0}", baseController);
        }
    }
}
