using System;
using System.Threading.Tasks;
using ObvaRo.IR;

namespace ObvaRo.ObvaRo4.Usb.Rp2040
{
    public partial class ObvaRoPico
    {
        /// <summary>
        /// The XBee3 bulk transfer types, device to host, as Xbee3Controller names them.
        /// </summary>
        public static class PicoBulkInEnum
        {
            public const ushort BIP_XBEE3_ENTERED_CMD_MODE = (ushort)RrPicoBulkCommandsEnum.BC_XBEE3_CMD_MODE_ENTERED;
            public const ushort BIP_XBEE3_EXITED_CMD_MODE = (ushort)RrPicoBulkCommandsEnum.BC_XBEE3_CMD_MODE_EXITED;
            public const ushort BIP_XBEE3_CMD_MODE_RETURN = (ushort)RrPicoBulkCommandsEnum.BC_XBEE3_CMD_DATA_RTN;
            public const ushort BIP_XBEE3_API_MODE_RETURN = (ushort)RrPicoBulkCommandsEnum.BC_XBEE3_API_AT_RTN;
            public const ushort BIP_XBEE3_SEND_MSG_ERROR = 0x0309;
            public const ushort BIP_XBEE3_SEND_MSG_OK = 0x030A;
            public const ushort BIP_XBEE3_SEND_MSG_FAILED = 0x030B;
        }

        /// <summary>
        /// The XBee3 bulk transfer types, host to device.
        /// </summary>
        public static class PicoBulkOutEnum
        {
            public const ushort BO_XBEE3_SEND_CMD_MODE_CMD = (ushort)RrPicoBulkCommandsEnum.BC_XBEE3_SEND_CMD;
            public const ushort BO_XBEE3_SEND_API_MODE_CMD = (ushort)RrPicoBulkCommandsEnum.BC_XBEE3_API_AT_SEND;
        }

        /// <summary>
        /// The Pico has no asynchronous output: the outputs are set and the signal sent on a pool thread, and the
        /// callback gets the outcome.
        /// </summary>
        public void OutputIRPacketAsync(IRPacket irPacket, OutputList outputs, object state, IROutputAsyncCallback asyncCallback)
        {
            OutputIRPacketAsync(irPacket, outputs, 0, state, asyncCallback);
        }

        public void OutputIRPacketAsync(IRPacket irPacket, OutputList outputs, int postSignalDelay, object state, IROutputAsyncCallback asyncCallback)
        {
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    // Only the listed ports send, as in StartContinuousIrOutput.
                    SetAllIROutputsEnabled(false);
                    EnabledIROutputs = outputs;
                    OutputModulatedSignal(irPacket);
                    Task.Delay(postSignalDelay).Wait();
                }
                catch (Exception e)
                {
                    error = e;
                }
                asyncCallback?.Invoke(new IROutputAsyncResult { Error = error, State = state, OutputList = outputs });
            });
        }

        /// <summary>
        /// RC detector signals are raised as they come in, so there is no queue to clear.
        /// </summary>
        public void ClearRCSignalInQueue()
        {
        }

        public void StartTestSignal(double carrierFreq, double dutyCycle)
        {
            throw new NotSupportedException("The ObvaRo Pico firmware has no test signal.");
        }

        public void StopTestSignal()
        {
            throw new NotSupportedException("The ObvaRo Pico firmware has no test signal.");
        }
    }
}
