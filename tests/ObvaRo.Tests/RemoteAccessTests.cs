using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ObvaRo.IR;
using ObvaRo.ObvaRo2;
using ObvaRo.ObvaRo2.StreamIO;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.Remoting;
using ObvaRo.StreamIO;
using ObvaRo.Util;
using ObvaRo.Util.Serialization;
using ObvaRo.WCF.Server;
using Xunit;

namespace ObvaRo.Tests {
  /// <summary>
  /// The remote-access and older device layers of 011, each over 127.0.0.1.
  /// </summary>
  public class RemoteAccessTests {
    static ModulatedSignal TestSignal() {
      return new ModulatedSignal {
        Name = "Power", ModulationFreq = 40000, Lengths = new[] { 0.5, 1.5 },
        SigData = new byte[] { 0, 1, 0, 0, 1 }, NoRepeats = 1, IntraSigPause = 40
      };
    }

    /// <summary>
    /// Plays an ObvaRo2 on a TCP port: reads one "[...]" frame and answers it with reply.
    /// </summary>
    static Task<string> ObvaRo2Device(TcpListener listener, string reply) {
      return Task.Run(() => {
        using (var client = listener.AcceptTcpClient()) {
          var stream = client.GetStream();
          var msg = new StringBuilder();
          int b;
          while ((b = stream.ReadByte()) >= 0 && b != ']') msg.Append((char)b);
          byte[] answer = Encoding.ASCII.GetBytes(reply);
          stream.Write(answer, 0, answer.Length);
          stream.ReadByte();
          return msg + "]";
        }
      });
    }

    [Fact]
    public async Task ObvaRo2OutputsOneSignalAndRaisesItsErrors() {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      try {
        // An answer without data: "[", "#", the checksum 00 (the character sum modulo 256), "]".
        var device = ObvaRo2Device(listener, "[#00]");
        var rr2 = new ObvaRo2StreamIOImpl(new TcpConn(port, IPAddress.Loopback));
        Assert.True(rr2.IsConnected);
        rr2.OutputModulatedSignal(TestSignal());
        rr2.Disconnect();
        string sent = await device;
        // P, then the carrier as 4 MHz / 40 kHz = 0x64, the lengths 0.5 and 1.5 ms in 4 MHz ticks, the coded data, the
        // pause of 40 ms in 2 us units, one repeat, and the checksum.
        Assert.Equal("[PF64L07D01770X411060P4E20R01#58]", sent);

        device = ObvaRo2Device(listener, "[!05]");
        rr2 = new ObvaRo2StreamIOImpl(new TcpConn(port, IPAddress.Loopback));
        Assert.Throws<ObvaRo2Exception>(() => rr2.OutputModulatedSignal(TestSignal()));
        rr2.Disconnect();
        await device;
      }
      finally {
        listener.Stop();
      }
    }

    class Mux : IWCFMuxDescriptor {
      public string MachineName => "muxhost";
      public int LocalPort { get; set; }
      public LocationInfo PhysicalDeviceLocationInfo { get; set; }
    }

    /// <summary>
    /// The WCF multiplexer's lookup (UDP 30720): a request gets one reply per multiplexer with its port, the
    /// type of the device it shares and its machine name; anything else gets no reply. (The multiplexer itself
    /// can't start under Mono, whose WCF has no NetTcpContextBinding; README.)
    /// </summary>
    [Fact]
    public void MuxLookupAnswersEachMultiplexerWithItsPortDeviceTypeAndMachine() {
      var device = new ObvaRoXIpLocationInfo(new byte[6], 7, IPAddress.Loopback, LocationInfo.ObvaRoType.ObvaRoX_IP);
      var muxes = new List<IWCFMuxDescriptor> {
        new Mux { LocalPort = 40001, PhysicalDeviceLocationInfo = device },
        new Mux { LocalPort = 40002, PhysicalDeviceLocationInfo = device }
      };
      UDPWCFMuxLookupListener.Startup(muxes);
      try {
        using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) {
          client.Client.ReceiveTimeout = 2000;
          var server = new IPEndPoint(IPAddress.Loopback, UDPWCFMuxLookupListener.UDP_LISTENER_PORT);
          client.Send(new byte[] { 0, 0, 1, 0 }, 4, server);
          client.Send(new byte[] { 0, 0, 0, 1, 9 }, 5, server);
          IPEndPoint from = null;
          foreach (int port in new[] { 40001, 40002 }) {
            byte[] reply = client.Receive(ref from);
            Assert.Equal(port, BitConverter.ToInt32(reply, 0));
            Assert.Equal(7, BitConverter.ToInt32(reply, 4));
            Assert.Equal((int)LocationInfo.ObvaRoType.ObvaRoX_IP, BitConverter.ToInt32(reply, 8));
            Assert.Equal("muxhost", Encoding.ASCII.GetString(reply, 12, reply.Length - 12));
          }
          Assert.Equal(0, client.Available);
        }
      }
      finally {
        UDPWCFMuxLookupListener.Stop();
      }
    }

    /// <summary>
    /// The .NET Remoting multiplexer shares the device stand-in (an XPort network box): a client finds it by the
    /// lookup, connects by the port and type it answers, one signal passes through to the device, and a signal the
    /// device learns comes back to the client's event.
    /// </summary>
    [Fact]
    public void RemotingMultiplexerIsFoundByTheLookupPassesOneSignalToTheDeviceAndOneLearnedBack() {
      string standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStandIn.exe");
      string signalFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
      var learnSignal = TestSignal();
      learnSignal.Lengths = new[] { 0.6, 2.4 };
      Serializer.IrPacketToXmlFile(learnSignal, signalFile);
      var device = Process.Start(new ProcessStartInfo("mono", "\"" + standIn + "\" --xport --signal \"" + signalFile + "\"") {
        UseShellExecute = false, RedirectStandardOutput = true
      });
      var free = new TcpListener(IPAddress.Loopback, 0);
      free.Start();
      int muxPort = ((IPEndPoint)free.LocalEndpoint).Port;
      free.Stop();
      try {
        device.StandardOutput.ReadLine();
        LocationInfo physical = ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(IPAddress.Loopback);
        ObvaRoMultiplexer.GetRRMuxServerInstance(physical, muxPort);

        byte[] reply;
        using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) {
          client.Client.ReceiveTimeout = 2000;
          client.Send(new byte[] { 0, 0, 0, 1 }, 4, new IPEndPoint(IPAddress.Loopback, ObvaRoMultiplexer.UDP_LISTENER_PORT));
          IPEndPoint from = null;
          reply = client.Receive(ref from);
        }
        Assert.Equal(muxPort, BitConverter.ToInt32(reply, 0));
        var remote = (IObvaRo4)ObvaRoMultiplexer.GetRRMuxClientInstance(IPAddress.Loopback, muxPort,
          (LocationInfo.ObvaRoType)BitConverter.ToInt32(reply, 8));
        // Under Mono the HTTP remoting channel keeps its connections to the multiplexer open: with the default limit of
        // two connections per server the third call would time out (README).
        ServicePointManager.DefaultConnectionLimit = 20;
        remote.EnableIROutput(2, 100);
        remote.OutputModulatedSignal(TestSignal());
        string line;
        while ((line = device.StandardOutput.ReadLine()) != null && !line.StartsWith("IR output on")) {
        }
        Assert.StartsWith("IR output on 2", line);
        Assert.Contains("carrier 40000 Hz", line);

        ModulatedSignal learned = null;
        var learnedIn = new System.Threading.ManualResetEvent(false);
        remote.LearningSignalIn += (sender, e) => {
          learned = e.ModulatedSignal;
          learnedIn.Set();
        };
        remote.GetModulatedSignal(5000);
        Assert.True(learnedIn.WaitOne(5000));
        Assert.Equal(learnSignal.Lengths.Length, learned.Lengths.Length);
        Assert.Equal(2.4, learned.Lengths[1], 1);
      }
      finally {
        File.Delete(signalFile);
        ObvaRoMultiplexer.DisposeOfAll();
        RRUtil.DisposeOfAllRedRats();
        if (!device.HasExited) device.Kill();
      }
    }
  }
}
