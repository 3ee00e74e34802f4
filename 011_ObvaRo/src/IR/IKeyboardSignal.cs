/*
 * Declares a contract giving separate byte payloads for key down, hold and up.
 */
namespace ObvaRo.IR
{
    public interface IKeyboardSignal
    {
        byte[] KeyDownSignal { get; }
        byte[] KeyHoldSignal { get; }
        byte[] KeyUpSignal { get; }
    }
}
