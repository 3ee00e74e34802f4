using System;

namespace ObvaRo.StreamIO
{
    /**
        The abstract class StreamIO implements the basic functionality needed to implement a protocol
        that communicates over a TCP/IP socket or COM port (serial). In StreamIO, a protocol is a
        collection of messages that may either be synchronous, i.e. they force the client to wait until a
        response message is received, or they may be asynchronous.
    */

    //-------------------------------------------------------------------------------


    public enum StreamIoConnState
    {
        /// <summary>
        /// CLOSING sits between OPEN and CLOSED, so a close in progress can be told apart from a
        /// finished one.
        /// </summary>
        OPEN,
        CLOSING,
        CLOSED
    }

    //-------------------------------------------------------------------------------

    public interface IStreamIo
    {
        event EventHandler<DataReadEventArgs> DataRead;
        event EventHandler ConnectionClosed;

        void Open();
        void Close();
        void SendMsg(byte[] msg);

        string IoPortName { get; } // readonly (const) after obj contruction

        StreamIoConnState ConnState { get; }

        /// <summary>
        /// Takes the same DataReadEventArgs type that the DataRead event carries.
        /// </summary>
        void OnDataRead(DataReadEventArgs drea);

        string ConnectionDescription { get; }
    }
}
