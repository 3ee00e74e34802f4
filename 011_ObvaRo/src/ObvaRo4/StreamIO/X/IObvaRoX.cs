/*
 * Extends IObvaRo4_III with LED colour, rainbow and SOS control, port drive modes, naming, IP
 * assignment and MAC and IP queries.
 */
using System.Net;

namespace ObvaRo.ObvaRo4.StreamIO.X;

public interface IObvaRoX : IObvaRo4_III
{
    byte[] GetLedColor();
    /// <summary>
    /// Both overloads default pausePulse to false.
    /// </summary>
    void SetLedColor(byte red, byte greem, byte blue, bool pausePulse = false);
    void SetLedColor(System.Drawing.Color color, bool pausePulse = false);
    void SetLedRainbow();
    void SetLedSos();

    PortDriveMode[] PortDriveModes { get; set; }
    void SetGlobalName(byte[] nameValue);
    void SetIpAssignment(byte ipAssignmentValue);

    string GetMACAddress();

    IPAddress GetIpAddress();
}
