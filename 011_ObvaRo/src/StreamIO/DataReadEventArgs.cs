using System;

namespace ObvaRo.StreamIO
{
    /// <summary>
    /// Data read from a connection, or the exception the read ended in.
    /// </summary>
    public class DataReadEventArgs : EventArgs
    {
        public DataReadEventArgs(byte[] readData)
        {
            ReadData = readData;
        }

        public DataReadEventArgs(Exception readException)
        {
            ReadException = readException;
        }

        public byte[] ReadData { get; }

        public Exception ReadException { get; }
    }
}
