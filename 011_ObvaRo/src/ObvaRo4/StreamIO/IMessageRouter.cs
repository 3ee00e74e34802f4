/*
 * Declares what every link to the device exposes: connect and disconnect, connection state and
 * timing, sending by either of two message-type families, and events for incoming module messages,
 * wide and narrow band IR data and asynchronous acknowledgements and completions.
 */
using System;
using ObvaRo.Module;
namespace ObvaRo.ObvaRo4.StreamIO;

//Basic interface expose by all the supported comm paradigms

public interface IMessageRouter
{
    //-------------------------------------------------------------------------------

    event ConnectionStateChangedEventHandler ConnectionStateChanged;

    event EventHandler<ModuleMessageEventArgs> IncomingModuleMessageEvent;

    event EventHandler<ObvaRo4ProtocolHandler.ReturnMsg> WideBandIrDataEvent;

    event EventHandler<ObvaRo4ProtocolHandler.ReturnMsg> NarrowBandIrDataEvent;

    event AsyncMessageAckHandler HandleAsyncMessageAck;
    event AsyncMessageCompleteHandler HandleAsyncIROutputComplete;


    void Connect();

    void Disconnect();


    /// <summary>
    /// Each send returns a ReturnMsg; the response flag and monitor, which defaults to true, are
    /// left for implementations to interpret.
    /// </summary>
    ObvaRo4ProtocolHandler.ReturnMsg SendMessage(ObvaRo4StreamIOImpl.MsgType msgType, byte[] data, bool response, bool monitor = true);
    ObvaRo4ProtocolHandler.ReturnMsg SendNativeMessage(ObvaRo.MiroMex.FlashLib.NativeMessageType msgType, byte[] data, bool expectResponse);

    ConnectionStatus ConnectionState { get; }

    string ConnectionDescription { get; }

    /// <summary>
    /// Settable, unlike the other properties, which are read-only.
    /// </summary>
    int CommTimeout { get; set; }

    DateTime LastCommOperation { get; }
}
