using System;
using System.Net;
using System.Threading;
using ObvaRo.Util;
using ObvaRo.StreamIO;

namespace ObvaRo.ObvaRo4.StreamIO.XPort
{
	/// <summary>
	/// Used to read a "data block" (i.e. a fixed length byte array) from an irNetBox.
	/// Tries UDP first, but if not possible, TCP.
	/// </summary>
	public partial class UDPTCPDataBlockReader
	{
		static protected byte[] SETUP4_CMD_BLOCK = new byte[]{0x00, 0x00, 0x00, 0xE4};
		protected readonly IPAddress		ipAddress;
		/// <summary>
		/// Replaced on every TCPRead, so one reader instance must not run two TCP reads at the same
		/// time.
		/// </summary>
		protected TcpReadDataBlock		tcpReadData = null;
		protected ManualResetEvent		tcpReadWait = new ManualResetEvent(false);


		public UDPTCPDataBlockReader(IPAddress ipAddress)
		{
			this.ipAddress = ipAddress;
		}


		public LocationInfo.ObvaRoType FindObvaRoType()
		{
			return ProcessSetupRecord4Data(ReadSetupRecord4Data());
		}


		/// <summary>
		/// Get device configuration data.
		/// </summary>
		public byte[] ReadSetupRecord4Data()
		{
			// With ForceTCPOnly set, UDP is never tried. The command goes to port 30718 and
			// exactly 130 bytes are expected back.
			if (ObvaRo4XPort.ForceTCPOnly)
				return TCPRead(SETUP4_CMD_BLOCK, 30718, 130);
			try
			{
				// A UDP timeout is the only failure that falls back to TCP; any other exception
				// reaches the caller.
				return UDPSend.SendUDPPacket(this.ipAddress, SETUP4_CMD_BLOCK, 30718, 130);
			}
			catch (StreamIOTimeoutException)
			{
				return TCPRead(SETUP4_CMD_BLOCK, 30718, 130);
			}
		}


		/// <summary>
		/// Get firmware version of device.
		/// </summary>
		public byte[] ReadFirmwareVersionData()
		{
			// Same UDP-then-TCP order as the setup record, but the firmware reply is 30 bytes.
			if (ObvaRo4XPort.ForceTCPOnly)
				return TCPRead(ObvaRo4XPort.FW_INFO_CMD_BLOCK, 30718, 30);
			try
			{
				return UDPSend.SendUDPPacket(this.ipAddress, ObvaRo4XPort.FW_INFO_CMD_BLOCK, 30718, 30);
			}
			catch (StreamIOTimeoutException)
			{
				return TCPRead(ObvaRo4XPort.FW_INFO_CMD_BLOCK, 30718, 30);
			}
		}


		/// <summary>
		/// Method to read a fixed length data block from the XPort via the Tcp connection.
		/// The data block is sent and the <b>retSize</b> number of bytes returned are sent back.
		/// </summary>
		protected byte[] TCPRead(byte[] msg, int port, int retSize)
		{
			// Setup destination for Tcp read data.
			tcpReadData = new TcpReadDataBlock();
			tcpReadData.returnSize = retSize;
			tcpReadData.buffer = new byte[retSize];

			// Now setup Tcp connection.
			TCPConn tcpConn = new TCPConn(port, this.ipAddress);
			tcpConn.ConnectTimeout = 1000;  // 1 sec
			tcpConn.DataRead += new EventHandler(TCPReceive);
			tcpConn.Open();

			// The event must be reset before the command is sent, otherwise a reply arriving
			// quickly could be lost or an earlier Set could release the wait at once.
			tcpReadWait.Reset();  // Set for blocking

			tcpConn.SendMsg(msg);  // Send command

			// Block waiting to receive all data, bounded so a short or dropped reply cannot hang.
			if (!tcpReadWait.WaitOne(tcpConn.ConnectTimeout, false))
				tcpReadData.exception = new Exception(string.Format("Timed out waiting for {0} bytes from XPort.", tcpReadData.returnSize));

			// Should have all data by now
			tcpConn.Close();

			// A read error or an oversized reply recorded by TCPReceive is only raised here, after
			// the connection has been closed.
			if (tcpReadData.exception != null)
			{
				// Throw new exception with new exception encapsulated for trace.
				throw new ObvaRo4CommException("Error reading data block via TCP from irNetBox.", tcpReadData.exception);
			}

			return tcpReadData.buffer;
		}


		/// <summary>
		/// Called, via an event, when data has been received.
		/// Check it first, and then simply accumilate it in a buffer.
		/// When the number off actual receieved data == number expected, tell
		/// the blocking thread to stop watiting.
		/// </summary>
		protected void TCPReceive(object sender, EventArgs e)
		{
			DataReadEventArgs dre = e as DataReadEventArgs;
			if (dre == null)
				return;

			// Has there been a read error?
			if (dre.ReadException != null)
			{
				this.tcpReadData.exception = dre.ReadException;
				this.tcpReadWait.Set();
				return;
			}

			// Have we reached the end of the expected data bytes?
			if ((dre.ReadData.Length+this.tcpReadData.offset) <= this.tcpReadData.returnSize)
			{
                // Each chunk is appended at the running offset, so the buffer fills in arrival
                // order; the size check above keeps the copy inside the buffer.
                System.Array.Copy(dre.ReadData, 0, this.tcpReadData.buffer, this.tcpReadData.offset, dre.ReadData.Length);
				this.tcpReadData.offset += dre.ReadData.Length;
				// A reply of exactly returnSize bytes releases the waiting thread; fewer bytes
				// leave it blocked until the wait times out.
				if (tcpReadData.offset >= tcpReadData.returnSize)
				{
					// Finished
					this.tcpReadWait.Set();
				}
			}
			else
			{
				// A chunk that would overflow the buffer is not copied at all; the reader is woken
				// and TCPRead rethrows this wrapped in an ObvaRo4CommException.
				this.tcpReadData.exception = new Exception(string.Format("Have received a data block larger than {0} bytes from XPort.", this.tcpReadData.returnSize));
				this.tcpReadWait.Set();
			}
		}


		/// <summary>
		/// Class used internally ti hold expected read data.
		/// </summary>
		protected class TcpReadDataBlock
		{
			public int		returnSize;
			public byte[]	buffer;
			public int		offset;
			public Exception	exception;
		}
	}
}
