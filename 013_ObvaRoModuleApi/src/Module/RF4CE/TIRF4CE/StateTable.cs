/*
 * Holds a snapshot of the RTI state (the count of active pair-table entries, the node's IEEE
 * address, the transmit power and the pair table itself) and prints it as one block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Structs;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE
{
    public class StateTable
    {
        public int NumberOfActiveParTableEntries { get; set; }
        public Address IeeeAddress { get; set; }
        public IList<PairTableEntry> PairTable { get; set; }
        public int TransmitPower { get; set; }

        public override string ToString()
        {
            var res = new StringBuilder();
            res.Append($"RTI STATE TABLE: \n\tNum paired devices: {NumberOfActiveParTableEntries}\n" +
                       $"\tIEEE Address: {IeeeAddress}\n" +
                       $"\tTransmit Power: {TransmitPower}dBm\n");
            res.Append("PAIR TABLE:\n");
            // PairTable must be set before ToString is called, since the loop reads it without a
            // null check; an empty list prints just the heading.
            foreach (var p in PairTable)
            {
                res.Append(p);
            }

            return res.ToString();
        }
    }
}
