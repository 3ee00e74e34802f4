/*
 * Wraps an irNetBox-III connection so callers can read a port's ADC and DAC levels and set DAC
 * levels. Each request is sent synchronously through the device's message router inside Task.Run,
 * so awaiting these methods does not block the calling thread.
 */
using System;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.Util;
using ObvaRo.StreamIO;
using System.Threading.Tasks;

namespace ObvaRo.MiroMex
{
    /// <summary>
    /// This class encapsulates the interface to an irNetBox-III device.
    /// </summary>
    internal class ObvaRo4IIISystem : ISystem
    {
        private readonly ObvaRo4StreamIOImpl rrDevice;

        public ObvaRo4IIISystem(ObvaRo4StreamIOImpl rrDevice)
        {
            // Any device that is not a Mark III is rejected before the reference is stored, so the
            // messages below only reach a III.
            if (!LocationInfo.IsMKIII(rrDevice.LocationInformation.RRType))
            {
                throw new Exception("Must be an irNetBox-III.");
            }
            this.rrDevice = rrDevice;
        }
        /// <summary>
        /// Reads the ADC and DAC levels of a port from the irNetBox-III.
        /// </summary>
        /// <param name="port">The port to read the level from</param>
        /// <returns>An ADCPortResult object</returns>
        internal async Task<ADCPortResult> ReadADCPort(int port)
        {
            if (port < 1 || port > rrDevice.NumIROutputs)
            {
                throw new ObvaRoException("Port value must be between 1 and " + rrDevice.NumIROutputs);
            }
            // Ports are 1-based for callers but sent as a zero-based byte: port 1 goes out as 0
            // and port 16 as 15.
            ObvaRo4ProtocolHandler.ReturnMsg rm = await Task.Run(() => rrDevice.MessageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.ADC_PORT_READ, new byte[] { (byte)(port - 1) }, true, true));
            return new ADCPortResult() { IRLedCathodeLevel = rm.data[0], DACLevel = rm.data[1] };
        }
        internal async Task SetDACLevels(byte[] levels, DACSetMode mode)
        {
            // The payload is the mode byte followed by 16 level bytes. With 4 levels, bytes 5 to
            // 16 stay zero, and more than 16 levels make Array.Copy throw.
            byte[] data = new byte[1 + 16];
            data[0] = (byte)mode;
            Array.Copy(levels, 0, data, 1, levels.Length);
            await Task.Run(() => rrDevice.MessageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.SET_DAC_LEVELS, data, true, true));
        }



        public struct ADCPortResult
        {
            public int DACLevel { get; set; }
            public int IRLedCathodeLevel { get; set; }
        }
    }
}
