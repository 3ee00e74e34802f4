/*
 * Turns an IRPacket into bytes and builds modulated, keyboard or Gewa signals from data, using
 * parameterless methods.
 */
using ObvaRo.IR;

namespace ObvaRo.ObvaRo3
{
    public interface ISignalDataMarshaller
    {
        ModulatedSignal GetModulatedSignalFromData();
        KeyboardModulatedSignal GetKeyboardModulatedSignalFromData();
        GewaModulatedSignal GetGewaModulatedSignalFromData();
        byte[] ToData(IRPacket signal);
    }
}
