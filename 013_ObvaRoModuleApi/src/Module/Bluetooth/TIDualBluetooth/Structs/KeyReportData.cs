/*
 * Holds a key's down and up HID reports. When no up report is set, the first read creates and
 * keeps a zero-filled array as long as KeyDownReport, which must be set first.
 */
namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class KeyReportData
    {
        private byte[] keyUpReport = null;

        public string KeyName { get; set; }

        public ushort Handle { get; set; }

        public byte[] KeyDownReport { get; set; }

        public byte[] KeyUpReport
        {
            get { return keyUpReport ?? (keyUpReport = new byte[KeyDownReport.Length]); }
            set { keyUpReport = value; }
        }
    }
}
