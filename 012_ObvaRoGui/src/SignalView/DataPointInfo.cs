/*
 * Pairs a signal name with an integer toggle bit.
 */
namespace ObvaRo.Gui.SignalView
{
    internal class DataPointInfo
    {
        public string SignalName { get; set; }
        public int ToggleBit { get; set; }
    }
}
