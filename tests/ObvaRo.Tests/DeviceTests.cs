/*
 * Tests the device protocol layer and the device classes. The first three tests drive
 * ObvaRo4ProtocolHandler over FakeStream, an in-memory IStreamIo. FakeStream's SendMsg records
 * each message and raises the frames of its Reply function as DataRead events inside the same
 * call, so a reply is already there when the handler starts waiting for it. The discovery test
 * builds raw discovery blocks by hand and parses them. The last tests run against the
 * DeviceStandIn process on the loopback address. Tests that create location objects delete the
 * registry keys those objects store their settings under.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using ObvaRo.Config;
using ObvaRo.IR;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.ObvaRo4.StreamIO.XS;
using ObvaRo.StreamIO;
using ObvaRo.Util;
using Xunit;
using static ObvaRo.ObvaRo4.StreamIO.ObvaRo4StreamIOImpl;

namespace ObvaRo.Tests {
  public class DeviceTests {
    /// <summary>
    /// A stream that records what is sent and answers each message with the frames Reply gives.
    /// </summary>
    private class FakeStream : IStreamIo {
      /// <summary>
      /// Every message passed to SendMsg, in order; the tests read the last one to check its
      /// framing.
      /// </summary>
      public readonly List<byte[]> Sent = new List<byte[]>();
      /// <summary>
      /// Each test sets this; the default answers nothing, which the timeout test depends on.
      /// </summary>
      public Func<byte[], byte[][]> Reply = msg => new byte[0][];
      public event EventHandler<DataReadEventArgs> DataRead;
      public event EventHandler ConnectionClosed;
      public void Open() => ConnState = StreamIoConnState.OPEN;
      public void Close() => ConnState = StreamIoConnState.CLOSED;
      public void SendMsg(byte[] msg) {
        Sent.Add(msg);
        // Replies are delivered synchronously, before SendMsg returns; several chunks stand for a
        // reply split across reads.
        foreach (byte[] chunk in Reply(msg)) OnDataRead(new DataReadEventArgs(chunk));
      }
      public string IoPortName => "fake";
      public StreamIoConnState ConnState { get; private set; } = StreamIoConnState.CLOSED;
      /// <summary>
      /// Public so a test can inject unsolicited frames, such as the ACK and complete messages of
      /// the async test.
      /// </summary>
      public void OnDataRead(DataReadEventArgs drea) => DataRead?.Invoke(this, drea);
      public string ConnectionDescription => "fake";
    }

    /// <summary>
    /// A device to host legacy frame: data length big-endian, type, data.
    /// </summary>
    private static byte[] Frame(MsgType type, params byte[] data) =>
      new[] { (byte)(data.Length >> 8), (byte)data.Length, (byte)type }.Concat(data).ToArray();

    /// <summary>
    /// Returns a FakeStream and a handler that has already run Connect over it.
    /// </summary>
    private static (FakeStream, ObvaRo4ProtocolHandler) Connected() {
      var conn = new FakeStream();
      var handler = new ObvaRo4ProtocolHandler(conn);
      handler.Connect();
      return (conn, handler);
    }

    [Fact]
    public void MessagesAreFramedBothWaysInLegacyAndNativeForm() {
      var (conn, handler) = Connected();

      conn.Reply = msg => new[] { Frame(MsgType.DEVICE_VERSION, 0xAA, 0xBB) };
      var reply = handler.SendMessage(MsgType.DEVICE_VERSION, new byte[] { 1, 2, 3 }, true);
      // The legacy outgoing form is '#', the big-endian length 0, 3 for the three data bytes, the
      // type, then the data.
      Assert.Equal(new byte[] { (byte)'#', 0, 3, (byte)MsgType.DEVICE_VERSION, 1, 2, 3 }, conn.Sent.Last());
      Assert.Equal(new byte[] { 0xAA, 0xBB }, reply.data);

      // A native reply: length little-endian counting the native type, escape, native type, data; here split over
      // two reads.
      conn.Reply = msg => new[] { new byte[] { 3, 0, 0xFF, (byte)NativeMessageType.INFO }, new byte[] { 0x11, 0x22 } };
      reply = handler.SendNativeMessage(NativeMessageType.INFO, new byte[] { 9 }, true);
      // The native outgoing form starts with '%'; its little-endian length of 2 counts the type
      // byte plus the one data byte.
      Assert.Equal(new byte[] { (byte)'%', 2, 0, (byte)NativeMessageType.INFO, 9 }, conn.Sent.Last());
      Assert.Equal((byte)NativeMessageType.INFO, reply.nativeMsgType);
      Assert.Equal(new byte[] { 0x11, 0x22 }, reply.data);

      conn.Reply = msg => new[] { Frame(MsgType.SIO_ERROR, 3) };
      // An SIO_ERROR reply becomes an ObvaRo4SIORemoteException that carries the error code from
      // its data byte, here 3.
      Assert.Equal(3, Assert.Throws<ObvaRo4SIORemoteException>(() => handler.SendMessage(MsgType.SERIAL_NO, null, true))
        .ObvaRo4SIOError.ErrorCode);
    }

    [Fact]
    public void AsyncIROutputCompletesOnlyAfterAckAndCompleteAndFailsOnNack() {
      var (conn, handler) = Connected();
      using var asyncHandler = new AsyncProtocolHandler(handler, LocationInfo.ObvaRoType.ObvaRoX_IP);
      var results = new List<AsyncMessageResult>();
      ushort seq = 0;
      // The output message: '#', length, type, u16 sequence and u16 delay (little-endian), then the data.
      conn.Reply = msg => {
        // Offset 4 comes after the '#', the two length bytes and the type byte; the last sequence
        // seen is the one Ack and the complete frame echo back.
        seq = BitConverter.ToUInt16(msg, 4);
        return new byte[0][];
      };
      // The ACK carries the sequence big-endian, an error code and 1 (0 = NACK); the complete message carries it
      // little-endian.
      void Ack(bool ok) => conn.OnDataRead(new DataReadEventArgs(
        Frame(MsgType.ASYNC_IR_OUTPUT_ACK, (byte)(seq >> 8), (byte)seq, 5, (byte)(ok ? 1 : 0))));

      asyncHandler.OutputAsyncMessage(MsgType.ASYNC_IR_OUTPUT, new byte[] { 1 }, 0, "first", results.Add, TimeSpan.Zero);
      Ack(true);
      // An ACK alone does not finish the request; the callback waits for the complete message with
      // the same sequence.
      Assert.Empty(results);
      conn.OnDataRead(new DataReadEventArgs(Frame(MsgType.ASYNC_IR_COMPLETE, (byte)seq, (byte)(seq >> 8))));
      Assert.Equal("first", results.Single().State);
      Assert.Null(results.Single().Error);

      asyncHandler.OutputAsyncMessage(MsgType.ASYNC_IR_OUTPUT, new byte[] { 1 }, 0, "second", results.Add, TimeSpan.Zero);
      // A NACK ends the request at once, with no complete message, and reports an
      // ObvaRo4SIOException that holds the ACK's error code 5.
      Ack(false);
      Assert.Equal("second", results.Last().State);
      Assert.Equal(5, Assert.IsType<ObvaRo4SIOException>(results.Last().Error).ObvaRo4SIOError.ErrorCode);
    }

    [Fact]
    public void RequestWithNoAnswerEndsInTimeout() {
      var (conn, handler) = Connected();
      // FakeStream answers nothing by default, so the request can only end by waiting out this
      // timeout.
      handler.CommTimeout = 100;
      Assert.Throws<ObvaRo4CommTimeoutException>(() => handler.SendMessage(MsgType.SERIAL_NO, null, true));
    }

    [Fact]
    public void DiscoveryBlocksGiveTheirLocations() {
      byte[] mac = { 0x00, 0x23, 0x2D, 0x7E, 0x51, 0x01 };
      // The layout built here puts 0xF7 in byte 3, the MAC in bytes 4 to 9, the product id in byte
      // 10 and the serial big-endian in bytes 11 to 14, so the bytes 1, 2, 3, 4 read as
      // 0x01020304.
      byte[] xs = new byte[67];
      xs[3] = 0xF7;
      mac.CopyTo(xs, 4);
      xs[10] = (byte)ProductDescriptor.ProductId.ObvaRo_X;
      new byte[] { 0x01, 0x02, 0x03, 0x04 }.CopyTo(xs, 11);
      // The XPort block sets byte 3 the same way, holds the firmware name "X2" in ASCII from byte
      // 4 and the MAC from byte 24.
      byte[] xport = new byte[30];
      xport[3] = 0xF7;
      Encoding.ASCII.GetBytes("X2").CopyTo(xport, 4);
      mac.CopyTo(xport, 24);
      try {
        var x = Assert.IsType<ObvaRoXIpLocationInfo>(XSUdpUtil.DiscoveryBlockToLocationInfo(xs, IPAddress.Loopback));
        Assert.Equal(LocationInfo.ObvaRoType.ObvaRoX_IP, x.RRType);
        Assert.Equal(0x01020304, x.SerialNumber);
        Assert.Equal(mac, x.MACAddress);
        Assert.Equal(IPAddress.Loopback, x.IPAddress);

        var box = Assert.IsType<ObvaRo4XPortLocationInfo>(ObvaRo4XPort.DiscoveryBlockToLocationInfo(xport, IPAddress.Loopback, false));
        Assert.Equal(ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.X2, box.XPortFirmwareVersion);
        // The unique key is the MAC written as upper-case hex pairs joined by hyphens.
        Assert.Equal("00-23-2D-7E-51-01", box.GetUniqueKey());
      } finally {
        // 0x01020304 is 16909060 in decimal, the serial-number key the ObvaRo-X location uses; the
        // network box uses its MAC string as its key.
        Registry.CurrentUser.DeleteSubKeyTree(Configuration.RootKey + "\\ObvaRoX\\16909060", false);
        Registry.CurrentUser.DeleteSubKeyTree(Configuration.RootKey + "\\ObvaRo4\\00-23-2D-7E-51-01", false);
      }
    }

    [Fact]
    public void NetworkBoxIvTakesANewNameFoundByItsAddress() {
      using var standIn = new DeviceStandIn("--mk4");
      Assert.True(OutputUtil.Instance.ChangeObvaRoName("127.0.0.1", "Lounge"));
      Assert.Equal("Name set: Lounge", standIn.Line("Name set"));
    }

    [Fact]
    public void LocationFromIpAddressConnectsSendsOneSignalAndIsFoundByItsStoredAddress() {
      using var standIn = new DeviceStandIn();
      var signal = new ModulatedSignal {
        ModulationFreq = 40000, Lengths = new[] { 0.5, 1.5 }, SigData = new byte[] { 0, 1, 0, 0x7F }, IntraSigPause = 20
      };
      LocationInfo li = ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(IPAddress.Loopback);
      var rrx = Assert.IsType<ObvaRoX>(li.GetObvaRo());
      rrx.Connect();
      try {
        rrx.EnableIROutput(2, 60);
        rrx.OutputModulatedSignal(signal);
        Assert.Equal(0x12345, rrx.DeviceInformation.SerialNumber);
      } finally {
        rrx.Dispose();
      }
      // The device reads the output port and power, the carrier and the lengths back out of what it was sent.
      Assert.StartsWith("IR output on 2@60%: carrier 40000 Hz, lengths 0.5 1.5 ms", standIn.Line("IR output on"));

      // Once its address is stored, the search as 017 runs it finds the device again by that address.
      ((ObvaRo4IpLocationInfo)li).ResolveMethod = ObvaRo4IpLocationInfo.RESOLVE.IP_ADDRESS;
      // Assert.Contains compares by equality, so the search result only has to equal li.
      Assert.Contains(li, RRUtil.FindRedRats());
    }
  }
}
