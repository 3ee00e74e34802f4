/*
 * Carries a single integer, HidId, as data for a set-report indication.
 */
namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class HidSetReportIndicationData
    {
        public int HidId { get; set; }
    }
}
