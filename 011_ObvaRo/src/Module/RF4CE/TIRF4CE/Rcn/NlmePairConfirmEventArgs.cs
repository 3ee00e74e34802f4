/*
 * Event data pairing a decoded pair confirmation with a separate RcnStatusCode for the event.
 */
using System;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Rcn
{
    public class NlmePairConfirmEventArgs : EventArgs
    {
        public NlmePairConfirm PairConfirm { get; set; }
        
        public RcnStatusReturn.RcnStatusCode Status { get; set; }
    }
}
