using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.ObvaRo4
{
    /// <summary>
    /// Sub-class just to implement the interface, Enhances the generic List class allowing this to represent a set of RR ports to broadcast
    /// </summary>
    public class OutputList : List<OutputPort>, IPortListDescriptor
    {
        private string portListDescriptor;

        /// <summary>
        /// Creates empty OutputList
        /// </summary>
        public OutputList()
        {
        }

        /// <summary>
        /// Create OutputList from given collection
        /// </summary>
        /// <param name="list"></param>
        public OutputList(IEnumerable<OutputPort> list) : base(list)
        {
        }

        /// <summary>
        /// Implementation of IPortListDescriptor interface, allows usage in Sequences using [x] variables
        /// </summary>
        public string PortListDescriptor
        {
            get
            {
                // The descriptor is built on each read, so it follows ports added or removed later.
                var descriptorSB = new StringBuilder("PLD");
                // Ports are sorted so that the same set gives the same descriptor in any order,
                // e.g. ports 3 and 1 give "PLD-1-3".
                foreach (var op in this.OrderBy(o => o.PortNumber)) 
                    descriptorSB.Append($"-{op.PortNumber}");
                portListDescriptor = descriptorSB.ToString();
                return portListDescriptor;
            }
        }

        /// <summary>
        /// CSV representation of the output list, e.g 1 (30), 2 (40)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            var first = true;
            foreach (var op in this)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(", ");
                }

                // Items are joined with ", ", for example "1 (30), 2 (40)".
                sb.Append($"{op.PortNumber} ({op.PowerLevel})");
            }

            return sb.ToString();
        }
    }
}
