/*
 * Sends one block over a fresh TCP connection, then blocks until one of three things happens: the
 * DataRead handler has gathered the expected number of bytes, it sees a read error, or 500
 * milliseconds pass. TcpRead and the handler share readDataBlock and the wait event, so calls on
 * one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace ObvaRo.StreamIO
{
    /// <summary>
    /// This class is for sending binary data via TCP and receiving a response.
    /// </summary>
    public class TcpDataBlockReader
    {
        protected class TcpReadDataBlock
        {
            public List<byte> data;
            public int returnSize;
            public Exception exception;
        }
        protected TcpReadDataBlock readDataBlock;
        protected ManualResetEvent tcpReadWait = new(false);


        public byte[] TcpRead(IPAddress ipAddress, byte[] data, int port, int expectedSize, int timeout)
        {
            readDataBlock = new TcpReadDataBlock();
            readDataBlock.returnSize = expectedSize;
            readDataBlock.data = new List<byte>();

            TcpConn? tcpc = new(port, ipAddress);
            tcpc.ConnectTimeout = timeout;
            tcpc.DataRead += TcpReceive;
            tcpc.Open();
            // The event is reset just before sending, so a signal left from an earlier read cannot
            // end this wait early.
            tcpReadWait.Reset();
            tcpc.SendMsg(data);
            // If the wait times out, the bytes that arrived so far are returned, which may be
            // fewer than expectedSize or none.
            tcpReadWait.WaitOne(500);
            tcpc.Close();

            if (readDataBlock.exception != null)
            {
                throw new ObvaRo.ObvaRo4.ObvaRo4CommException("Error reading data block via TCP from irNetBox.", readDataBlock.exception);
            }
            return readDataBlock.data.ToArray();
        }
        protected void TcpReceive(Object? sender, DataReadEventArgs drea)
        {
            if (drea == null)
                return;
            if (drea.ReadException != null)
            {
                readDataBlock.exception = drea.ReadException;
                tcpReadWait.Set();
                return;
            }
            readDataBlock.data.AddRange(drea.ReadData);
            // Data can arrive in chunks. With expectedSize 10, chunks of 6 and 4 bytes signal only
            // after the second chunk, and any extra bytes are kept.
            if (readDataBlock.data.Count >= readDataBlock.returnSize)
                tcpReadWait.Set();
        }
    }
}
