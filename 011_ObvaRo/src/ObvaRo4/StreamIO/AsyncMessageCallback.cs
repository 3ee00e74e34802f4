/*
 * Callback delegate for asynchronous messages that takes a single AsyncMessageResult.
 */
using ObvaRo.ObvaRo4.StreamIO;

namespace ObvaRo.ObvaRo4.StreamIO
{
    public delegate void AsyncMessageCallback(AsyncMessageResult asyncResult);
}
