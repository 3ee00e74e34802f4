/*
 * Delegate for message acknowledgements that receives the message bytes plus sendCallback and
 * outOfBandError flags.
 */
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;

namespace ObvaRo.ObvaRo4.StreamIO
{
    public delegate void AsyncMessageAckHandler(byte[] messageData, bool sendCallback, bool outOfBandError);
}
