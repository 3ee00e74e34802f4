/*
 * Holds a snapshot of the RTI state: paired entry count, IEEE address, transmit power and the pair
 * table. It renders these as indented text, formatting the address through
 * TIRF4CE.Eui64AddressAsString.
 */
using System.Collections.Generic;
using System.Text;
using ObvaRo.Module.RF4CE.TIRF4CE.Structs;

namespace ObvaRo.Module.RF4CE.TIRF4CE {
  public class StateTable {
    public int NumberOfActiveParTableEntries { get; set; }

    public byte[] IeeeAddress { get; set; }

    public IList<PairTableEntry> PairTable { get; set; }

    public int TransmitPower { get; set; }

    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      sb.Append(string.Format("RTI STATE TABLE: \n\tNum paired devices: {0}\n\tIEEE Address: {1}\n\tTransmit Power: {2}dBm\n", NumberOfActiveParTableEntries, TIRF4CE.Eui64AddressAsString(IeeeAddress), TransmitPower));
      sb.Append("PAIR TABLE:\n");
      // PairTable must be non-null here or the foreach throws. Entries are appended with no
      // separator, so each entry's own ToString output supplies the line layout.
      foreach (PairTableEntry pr in PairTable) {
        sb.Append(pr);
      }
      return sb.ToString();
    }
  }
}
