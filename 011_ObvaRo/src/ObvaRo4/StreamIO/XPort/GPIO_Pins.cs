using System.Linq;
using System.Net;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.StreamIO;

namespace ObvaRo.ObvaRo4.StreamIO.XPort
{
    /// <summary>
    /// The three GPIO pins of an XPort, read and set over UDP on the lookup port.
    /// Read: 00 00 00 E6, reply 00 00 00 E7 and per pin [function, direction, active type, state].
    /// Set configurations: 00 00 00 E8 and the same per pin bytes; set states: 00 00 00 EA and one state per pin;
    /// both are answered by the 4 byte command block with its last byte plus one.
    /// </summary>
    public class GPIO_Pins
    {
        public enum Function : byte { GPIO_FN, SPECIAL_FN }
        public enum PinDirection : byte { INPUT, OUTPUT }
        public enum ActiveType : byte { LOW, HIGH }
        public enum CurrentState : byte { INACTIVE, ACTIVE }

        public struct GPIOPin
        {
            public Function function;
            public int pinNo;
            public PinDirection direction;
            public ActiveType activeType;
            public CurrentState state;
        }

        public const int NumPins = 3;
        internal const byte GetConfigCmd = 0xE6, SetConfigCmd = 0xE8, SetStatesCmd = 0xEA;
        private readonly IPAddress ipAddress;

        public GPIO_Pins(IPAddress ipAddress)
        {
            this.ipAddress = ipAddress;
        }

        public GPIOPin[] GetPinConfigurations()
        {
            byte[] reply = Send(GetConfigCmd, new byte[0], 4 + 4 * NumPins);
            return Enumerable.Range(0, NumPins).Select(i => new GPIOPin
            {
                pinNo = i + 1,
                function = (Function)reply[4 + 4 * i],
                direction = (PinDirection)reply[5 + 4 * i],
                activeType = (ActiveType)reply[6 + 4 * i],
                state = (CurrentState)reply[7 + 4 * i]
            }).ToArray();
        }

        public void SetPinConfigurations(GPIOPin[] pins)
        {
            Send(SetConfigCmd, pins.SelectMany(p => new[] { (byte)p.function, (byte)p.direction, (byte)p.activeType, (byte)p.state }).ToArray(), 4);
        }

        public void SetPinSates(GPIOPin[] pins)
        {
            Send(SetStatesCmd, pins.Select(p => (byte)p.state).ToArray(), 4);
        }

        private byte[] Send(byte cmd, byte[] data, int replySize)
        {
            return UdpTcpDataBlockReader.UdpTcpRead(ipAddress, new byte[] { 0, 0, 0, cmd }.Concat(data).ToArray(),
                ObvaRo4IPStreamIO.UDP_LISTENER_PORT, replySize);
        }
    }
}
