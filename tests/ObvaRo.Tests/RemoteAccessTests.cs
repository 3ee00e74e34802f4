using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ObvaRo.IR;
using ObvaRo.ObvaRo2;
using ObvaRo.ObvaRo2.StreamIO;
using ObvaRo.StreamIO;
using Xunit;

namespace ObvaRo.Tests {
  /// <summary>
  /// The remote-access and older device layers of 011, each over 127.0.0.1.
  /// </summary>
  public class RemoteAccessTests {
    static ModulatedSignal TestSignal() {
      return new ModulatedSignal {
        Name = "Power", ModulationFreq = 36000, Lengths = new[] { 0.5, 1.5 },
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
        var device = ObvaRo2Device(listener, ObvaRo2StreamIOImpl.FormatData(""));
        var rr2 = new ObvaRo2StreamIOImpl(new TcpConn(port, IPAddress.Loopback));
        Assert.True(rr2.IsConnected);
        rr2.OutputModulatedSignal(TestSignal());
        rr2.Disconnect();
        string sent = await device;
        Assert.StartsWith("[PF", sent);
        Assert.Equal(ObvaRo2StreamIOImpl.FormatData(sent.Substring(1, sent.IndexOf('#') - 1)), sent);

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
  }
}
