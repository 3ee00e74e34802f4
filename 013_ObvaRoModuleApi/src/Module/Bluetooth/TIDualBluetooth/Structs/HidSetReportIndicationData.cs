/*
 * Carries the HID identifier of a set-report indication.
 */
namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class HidSetReportIndicationData
    {
        public int HidId { get; set; }
    }
}
