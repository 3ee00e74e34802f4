/*
 * Holds a key's name, handle and its press and release reports.
 */
namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class KeyReportData
    {
        private byte[] keyUpReport;

        public string KeyName { get; set; }
        public byte Handle { get; set; }

        public byte[] KeyDownReport { get; set; }

        public byte[] KeyUpReport
        {
            // When unset, creates and keeps a zeroed array as long as KeyDownReport, which must be
            // set first.
            get => this.keyUpReport ?? (this.keyUpReport = new byte[this.KeyDownReport.Length]);
            set => this.keyUpReport = value;
        }
    }
}
