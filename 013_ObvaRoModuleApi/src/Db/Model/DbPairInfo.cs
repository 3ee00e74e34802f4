/*
 * Stored link between a module slot and a target: slot index, config name, Bluetooth pair state
 * and RF4CE paired flag. ToString indents by three tabs and embeds the target's text. A null
 * Target prints as nothing, because string.Format renders a null argument as empty.
 */
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;

namespace ObvaRo.ModuleApi.Db.Model
{
    public class DbPairInfo
    {
        public DbTargetInfo Target { get; set; }
        public int Index { get; set; }
        public string ConfigName { get; set; }
        public BtTargetInfo.PairStateEnum BtPairState { get; set; }
        public bool Rf4ceIsPaired { get; set; }

        public override string ToString()
        {
            return "\t\tPairInfo:\n" +
                   string.Format("\t\t\tIndex={0}\n", Index) +
                   "\t\t\tConfig=" + ConfigName + "\n" +
                   string.Format("\t\t\tBT Pair State={0}\n", BtPairState) +
                   string.Format("\t\t\tRF4CE Is Paired={0}\n", Rf4ceIsPaired) +
                   string.Format("\t\t\t{0}", Target);
        }
    }
}
