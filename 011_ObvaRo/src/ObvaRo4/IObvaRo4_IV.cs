/*
 * Defines output power levels from OFF as 0x00 to HIGH as 0x03, and port drive modes. It also
 * combines IObvaRo4_III with IModuleHost, adding per-port drive modes, text display in two forms,
 * a byte-array clock, global naming and board power readings.
 */
using ObvaRo.Module;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO;

namespace ObvaRo.ObvaRo4
{
    public enum OutputPower : byte { OFF = 0x00, LOW = 0x01, MEDIUM = 0x02, HIGH = 0x03 };

    public enum PortDriveMode { Voltage, Current };

    public interface IObvaRo4_IV : IObvaRo4_III, IModuleHost
    {
        PortDriveMode[] PortDriveModes { get; set; }

        void DisplayText(string text);
        void DisplayText(byte characterSet, byte[] text);
        void ClearDisplayText();
        byte IrDisplayMode { get; set; }
        byte[] Clock { get; set; }
        void SetGlobalName(byte[] nameValue);
        double[] GetBoardPowerLevels();
        byte GetDisplayType();
    }
}
