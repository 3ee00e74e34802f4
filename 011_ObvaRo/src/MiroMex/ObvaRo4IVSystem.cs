using System;
using System.Threading.Tasks;
using static ObvaRo.ObvaRo4.LocationInfo;
using static ObvaRo.ObvaRo4.StreamIO.ObvaRo4CommandConstants;
using static ObvaRo.ObvaRo4.StreamIO.ObvaRo4StreamIOImpl;

namespace ObvaRo.MiroMex
{
    /// <summary>
    /// Wraps an IR device of the MK-IV or ObvaRo-X type for ADC port reads and DAC level settings;
    /// the constructor throws for any other type.
    /// </summary>
    class ObvaRo4IVSystem : ISystem
    {
        private readonly ObvaRo4.StreamIO.ObvaRo4StreamIOImpl rrDevice;
        private readonly ObvaRoType rrType;


        public ObvaRo4IVSystem(ObvaRo4.StreamIO.ObvaRo4StreamIOImpl rrDevice)
        {
            rrType = rrDevice.LocationInformation.RRType;

            if (IsMKIV(rrType) || IsObvaRoX(rrType))
            {
                    this.rrDevice = rrDevice;
            }
            else 
                throw new Exception("Must be a irNetBox-IV or ObvaRo-X.");
        }


        internal async Task <int> ReadAdcPortAsync(int port)
        {
            if (port < 1 || port > rrDevice.NumIROutputs)
                throw new ObvaRo4.ObvaRoException($"Port value must be between 1 and {rrDevice.NumIROutputs}");
            return await Task.Run( () => {
                // Ports are 1-based to callers but 0-based on the wire, so port 3 is sent as byte
                // 2.
                var result = rrDevice.MessageRouter.SendMessage(MsgType.ADC_PORT_READ, new byte[] { (byte)(port - 1) }, withMsgTag: true, responseExpected: true);

                // ObvaRo-X replies with a 16-bit value read from the first two bytes; other types
                // reply with a single byte.
                return IsObvaRoX(rrType) ? BitConverter.ToInt16(result.data, 0) : result.data[0];
            });
        }


        internal async Task SetDacLevelsAsync(byte[] levels, DACSetMode mode)
        {
            // The first byte holds the mode and one byte follows for each output, so 16 outputs
            // give a 17-byte payload. A levels array longer than the output count makes Array.Copy
            // throw.
            var payload = new byte[rrDevice.NumIROutputs + 1];
            payload[0] = (byte)mode;
            Array.Copy(levels, 0, payload, 1, levels.Length);

            await Task.Run(() => rrDevice.MessageRouter.SendMessage(MsgType.SET_DAC_LEVELS, payload, true, true));
        }
    }
}
