/*
 * Delegate that receives only the raw message bytes, with no sender argument.
 */
namespace ObvaRo.ObvaRo4.StreamIO
{
    public delegate void AsyncMessageCompleteHandler(byte[] messageData);
}
