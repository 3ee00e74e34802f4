/*
 * Holds one complete message assembled by the bulk read task: its type, firmware status and
 * payload; ToString formats them for traces, showing 0 bytes when Data is null.
 */
namespace ObvaRo.Usb.Rp2040 {
    public class BulkDataIn {
        public ushort                         TransferType { get; set; }
        public Rp2040UsbDevice.FirmwareStatusCodes Status       { get; set; }
        public byte[]                         Data         { get; set; }
        public override string ToString() {
            return string.Format ("msgType=0x{0:X4}, {1} bytes, status={2}", TransferType, Data?.Length ?? 0, Status);
        }
    }
}
