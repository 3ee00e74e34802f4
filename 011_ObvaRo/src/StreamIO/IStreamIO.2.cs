/*
 * Contract for a byte-stream connection to a device: it opens and closes the connection, sends raw
 * messages, raises DataRead for incoming data and reports its state through ConnState.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvaRo.StreamIO
{
    [ComVisible(false)]
    public enum ConnectionState
    {
        OPEN,
        CLOSING,
        CLOSED
    }

    [ComVisible(false)]
    public interface IStreamIO
    {
        event EventHandler DataRead;
        void Open();
        void Close();
        void SendMsg(byte[] msg);
        string IOPortName{ get; }
        ConnectionState ConnState { get; }
        void OnDataRead(DataReadEventArgs drea);
        string ConnectionDescription { get; }
    }
}
