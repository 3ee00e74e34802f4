using System;
using System.Linq;

namespace ObvaRo.ObvaRo4 {
    /// <summary>
    /// Event fired when the enabled IR Outputs on the ObvaRo 4 unit changes.
    /// </summary>
    [Serializable]
    public class IROutputChangedEventArgs : EventArgs {

        /// <summary>
        /// Non-MKIII form: the MKIII list stays null and IsMKIII is false.
        /// </summary>
        public IROutputChangedEventArgs(OutputPower[] outputState) {
            EnabledIROutputs = outputState;
            IsMKIII = false;
        }

        /// <summary>
        /// The MKIII form, built from the ports of an output list.
        /// </summary>
        public IROutputChangedEventArgs(OutputList outputList)
            : this(new MKIIIOutputList()) {
            MKIIIOutputList.AddRange(outputList.Select(op => new MKIIIOutputPort(op.PortNumber, op.PowerLevel)));
        }

        /// <summary>
        /// Create a instance of the class with the MKIII output list parameter. 
        /// </summary>
        /// <param name="mkIIIOutputList"></param>
        public IROutputChangedEventArgs(MKIIIOutputList mkIIIOutputList) {
            // MKIII form: EnabledIROutputs stays null, so readers must check IsMKIII before using
            // either list.
            MKIIIOutputList = mkIIIOutputList;
            IsMKIII = true;
        }

        public OutputPower[] EnabledIROutputs { 
            get; 
            private set; 
        }
        
        /// <summary>If True, is a MKIII unit, so EnabledIROutputs wil be null, but MKIIIOutputList will not be null.</summary>
        public bool IsMKIII { 
            get; 
            private set; 
        }

        public MKIIIOutputList MKIIIOutputList {
            get;
            private set;
        }
    }
}
