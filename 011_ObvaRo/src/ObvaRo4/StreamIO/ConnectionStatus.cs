/*
 * Three connection states with implicit values, so CONNECTED is 0 and also the enum's default.
 */
namespace ObvaRo.ObvaRo4.StreamIO
{
    public enum ConnectionStatus { CONNECTED, ATTEMPTING_RECONNECT, DISCONNECTED}
}
