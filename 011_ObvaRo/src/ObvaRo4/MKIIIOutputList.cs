/*
 * Holds output ports as pairs of port number and power level, and renders them as text. The list
 * joins its ports as "number (level)" with commas, and a single port reads "Port n at level".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.ObvaRo4
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MKIIIOutputList : List<MKIIIOutputPort>
    {
        /// <summary>
        /// An empty list gives an empty string. The flag puts the separator before every entry
        /// except the first, so ports 3 at 50 and 5 at 0 give "3 (50), 5 (0)".
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            bool firstTime = true;
            foreach (MKIIIOutputPort port in this)
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    str.Append(", ");
                }
                str.Append(String.Format("{0} ({1})", port.PortNumber, port.PowerLevel));
            }
            return str.ToString();
        }
    }

    public class MKIIIOutputPort
    {
        public MKIIIOutputPort(int portNumber, int powerLevel)
        {
            this.PortNumber = portNumber;
            this.PowerLevel = powerLevel;
        }
        /// <summary>
        /// Leaves both values at 0 until the setters assign them.
        /// </summary>
        public MKIIIOutputPort() { }
        public int PortNumber { get; set; }
        public int PowerLevel { get; set; }
        public override string ToString()
        {
            return String.Format("Port {0} at {1}", PortNumber, PowerLevel);
        }
    }
}
