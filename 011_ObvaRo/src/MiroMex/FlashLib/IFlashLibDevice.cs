/*
 * Declares a device contract that sends a NativeMessageType command with data and may wait for a
 * ReturnMsg.
 */
using ObvaRo.ObvaRo4.StreamIO;

namespace ObvaRo.MiroMex.FlashLib
{
    public interface IFlashLibDevice
    {
        ObvaRo4ProtocolHandler.ReturnMsg SendNativeCommand(NativeMessageType command,
            byte[] data, bool expectResponse);
    }
}
