/*
 * Drives an XBee3 radio attached to the Pico by sending commands through IXbee3Comms. Replies come
 * back through XBee3EventHandler, which has to be fed the device's bulk-in events. Command-mode
 * replies pile up in a list that SendAtCommandAsync reads after a fixed delay. API-mode replies
 * are handed over through a semaphore with a timeout, and SendApiAtCommandAsync checks the reply
 * frame before returning its payload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObvaRo.Usb.Rp2040;

namespace ObvaRo.ObvaRo4.Usb.Rp2040.XBee3
{
    public class Xbee3Controller
    {        
        /// <summary>
        /// Milliseconds to wait for an API-mode reply.
        /// </summary>
        private readonly int apiMessageCommTimeout = 5000;
        private readonly List<string> cmdModeReturn = new List<string>();
        /// <summary>
        /// Starts at zero and is released once for each API-mode reply.
        /// </summary>
        private readonly SemaphoreSlim apiMessageWait = new SemaphoreSlim(0);
        private IXbee3Comms xbee3Comms;
        private byte[] apiMessageRtnData;
        

        public Xbee3Controller(IXbee3Comms xbee3Comms)
        {
            this.xbee3Comms = xbee3Comms;
        }
        
        /// <summary>
        /// Runs on whatever thread raises the event and writes the fields read by the async
        /// methods. Send-message results are accepted but ignored.
        /// </summary>
        public void XBee3EventHandler(object sender, BulkDataIn bulkDataIn)
        {
            switch (bulkDataIn.TransferType)
            {
                case ObvaRoPico.PicoBulkInEnum.BIP_XBEE3_ENTERED_CMD_MODE:
                    IsInCommandMode = true;
                    break;
                case ObvaRoPico.PicoBulkInEnum.BIP_XBEE3_EXITED_CMD_MODE:
                    IsInCommandMode = false;
                    break;
                case ObvaRoPico.PicoBulkInEnum.BIP_XBEE3_CMD_MODE_RETURN:
                    string rtn = Encoding.UTF8.GetString(bulkDataIn.Data).Trim();
                    cmdModeReturn.Add(rtn);
                    break;
                case ObvaRoPico.PicoBulkInEnum.BIP_XBEE3_API_MODE_RETURN:
                    apiMessageRtnData = bulkDataIn.Data;
                    apiMessageWait.Release();
                    break;
                case ObvaRoPico.PicoBulkInEnum.BIP_XBEE3_SEND_MSG_ERROR:
                case ObvaRoPico.PicoBulkInEnum.BIP_XBEE3_SEND_MSG_OK:
                case ObvaRoPico.PicoBulkInEnum.BIP_XBEE3_SEND_MSG_FAILED:
                    break;
            }
        }

        public bool IsXbee3Available => xbee3Comms.IsXbee3Available;
        
        /// <summary>
        /// No reply is awaited, so the fixed one-second delay is the only thing giving the radio
        /// time to restart.
        /// </summary>
        public async Task ResetAsync()
        {
            xbee3Comms.SendToXbee3((ushort)ObvaRoPico.RrPicoBulkCommandsEnum.BC_XBEE3_RESET, Array.Empty<byte>());
            await Task.Delay(1000);
        }

        /// <summary>
        /// Entering waits 2.5 s and leaves IsInCommandMode to be set by the ENTERED event. Exiting
        /// clears the flag at once and then waits 250 ms.
        /// </summary>
        public async Task SetCommandModeAsync(bool cmdMode)
        {
            ObvaRoPico.RrPicoBulkCommandsEnum cmd = cmdMode
                                                        ? ObvaRoPico.RrPicoBulkCommandsEnum.BC_XBEE3_ENTER_CMD_MODE
                                                        : ObvaRoPico.RrPicoBulkCommandsEnum.BC_XBEE3_EXIT_CMD_MODE;
            xbee3Comms.SendToXbee3((ushort)cmd, Array.Empty<byte>());
            if (cmdMode)
            {
                await Task.Delay(2500);
            }
            else
            {
                IsInCommandMode = false;
                await Task.Delay(250);
            }
        }

        public bool IsInCommandMode { get; private set; }

        /// <summary>
        /// A leading "AT" is stripped, so "ATID" is sent as "ID". Whatever replies arrive within
        /// one second are returned, and later ones are dropped when the next call clears the list.
        /// </summary>
        public async Task<string[]> SendAtCommandAsync(string cmd)
        {
            cmdModeReturn.Clear();
            cmd = cmd.Trim();
            if (cmd.StartsWith("AT"))
            {
                cmd = cmd.Substring(2);
            }
            byte[] cmdBytes= Encoding.UTF8.GetBytes(cmd);
            xbee3Comms.SendToXbee3((ushort)ObvaRoPico.PicoBulkOutEnum.BO_XBEE3_SEND_CMD_MODE_CMD, cmdBytes);
            await Task.Delay(1000);
            return cmdModeReturn.ToArray();
        }

        public async Task<byte[]> SendApiAtCommandAsync(string cmd, byte[] data)
        {
            // The previous reply is cleared before the request so that stale data is never
            // returned.
            apiMessageRtnData = Array.Empty<byte>();
            // Any signal left by a reply that arrived after an earlier timeout is discarded.
            while (apiMessageWait.Wait(0))
            {
            }
            if (cmd.Length != 2)
            {
                throw new ObvaRoPicoException("AT command must be two characters.");
            }
            List<byte> dataToSend = new List<byte>();
            // The payload is the two command bytes followed by the caller's data.
            dataToSend.AddRange(Encoding.UTF8.GetBytes(cmd));
            dataToSend.AddRange(data);
            xbee3Comms.SendToXbee3((ushort)ObvaRoPico.PicoBulkOutEnum.BO_XBEE3_SEND_API_MODE_CMD, dataToSend.ToArray());
            if (!await apiMessageWait.WaitAsync(apiMessageCommTimeout))
            {
                string errorMessage = "Timeout when XBee3 API message " + cmd + ".";
                Trace.WriteLineIf(RRTrace.picoTraceSwitch.TraceError, errorMessage, "RR-PICO");
                throw new ObvaRoPicoException(errorMessage);
            }
            // Byte 0 must be 0x88, bytes 2 and 3 must echo the command, and the payload starts at
            // byte 4. Byte 1 is not checked.
            if (apiMessageRtnData == null || apiMessageRtnData.Length < 4)
            {
                throw new ObvaRoPicoException("Insufficient data return from XBee3 API AT call.");
            }
            if (apiMessageRtnData[0] != 0x88)
            {
                throw new ObvaRoPicoException($"Incorrect message type from XBee3 API AT call. Expecting '0x88' but received '{apiMessageRtnData[0]}'");
            }
            string rtndCmd = Encoding.UTF8.GetString(apiMessageRtnData.Skip(2).Take(2).ToArray());
            if (!cmd.Equals(rtndCmd))
            {
                throw new ObvaRoPicoException($"Incorrect command return from XBee3 API AT call. Expecting '{cmd}' but received '{rtndCmd}'");
            }
            // For example, a reply {0x88, x, 'N', 'I', a, b} to "NI" returns {a, b}.
            return apiMessageRtnData.Skip(4).ToArray();
        }
    }

    /// <summary>
    /// The transport the controller sends through, reporting whether a radio is present.
    /// </summary>
    public interface IXbee3Comms
    {
        Xbee3Controller Xbee3Controller { get; }

        bool IsXbee3Available { get; }

        void SendToXbee3(ushort messageType, byte[] data);
    }
}
