using System.Net.NetworkInformation;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo3;
using System.Diagnostics;

namespace ObvaRo.Remoting
{
    /// <summary>
    /// Adds IObvaRo4_II per-output power control on top of the RemoteObvaRo4 forwarding; each
    /// call resolves the current device afresh.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class RemoteObvaRo4II : RemoteObvaRo4, IObvaRo4_II
    {
        public RemoteObvaRo4II(ObvaRoMultiplexer initRRMux)
            : base(initRRMux)
        { 
        }
        
        public void SetIROutput(int output, OutputPower pwr)
        {
            // A device that implements only IObvaRo4 casts to null here, so the call below throws
            // NullReferenceException.
            IObvaRo4_II irObvaRo4 = rrMux.ActualRR as IObvaRo4_II;

			rrMux.SetBusy();

            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                Trace.WriteLine(rrMux.GetCallCxt() + ": SetIROutput()", "RR_MUX");
            
			irObvaRo4.SetIROutput(output, pwr);
        }

        /// <summary>
        /// Power states go straight to and from the device with no length or range check in this
        /// proxy.
        /// </summary>
        public OutputPower[] IROutputState
        {
            get
            {
                IObvaRo4_II irObvaRo4 = rrMux.ActualRR as IObvaRo4_II;

				rrMux.SetBusy();

                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine(rrMux.GetCallCxt() + ": IROutputState_get", "RR_MUX");
                
                return irObvaRo4.IROutputState;
            }
            set
            {
                IObvaRo4_II irObvaRo4 = rrMux.ActualRR as IObvaRo4_II;

				rrMux.SetBusy();

                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine(rrMux.GetCallCxt() + ": IROutputState_set", "RR_MUX");

                irObvaRo4.IROutputState = value;
            }
        }        
    }
}
