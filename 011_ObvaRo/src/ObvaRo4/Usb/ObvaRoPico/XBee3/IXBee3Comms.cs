/*
 * Exposes an XBee3 radio's controller, availability, reset, sleep state and typed sends.
 */
namespace ObvaRo.ObvaRo4.Usb.ObvaRoPico.XBee3;

public interface IXBee3Comms
{
    XBee3Controller XBee3Controller { get; }
    bool IsXbee3Available { get; }
    void ResetXbee3();
    bool Xbee3Sleep { get; set; }

    void SendToXbee3(ushort messageType, byte[] data);
}
