/*
 * Event-style delegate that takes a sender and ConnStateChangedEventArgs for connection state
 * changes.
 */
namespace ObvaRo.ObvaRo4.StreamIO
{
    public delegate void ConnectionStateChangedEventHandler(object sender, ConnStateChangedEventArgs connStateChangedEventArgs);
}
