/*
 * Sends HID reports through the owning TIDualBluetooth module and turns asynchronous HID subsystem
 * messages into events. SendHidReport builds a framed Data_Write message and sends it. It then
 * blocks until HandleAsyncHidMessage receives the RR_DataWrite_Indication, which passes the reply
 * back through a shared field and a ManualResetEvent. Other handled async HID events are decoded
 * into HidInfo or HidSetReportIndicationData and raised to subscribers.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ObvaRo.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth {

    public class HidProfile {
        private const string traceCat = "HidProfile";

        /// <summary>
        /// Written by HandleAsyncHidMessage just before it sets hidDataWriteManualResetEvent, and
        /// read by SendHidReport only after its wait succeeds.
        /// </summary>
        private TIDualBTProtocolHandler.CommandReturn hidDataWriteResponse;
        private readonly TIDualBluetooth module;
        private readonly ManualResetEvent hidDataWriteManualResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Serialises SendHidReport callers so only one Data_Write waits on the single reset event
        /// and response field at a time.
        /// </summary>
        private readonly object hidCommandLock = new object();

        public event EventHandler<HidInfo> HidOpenIndicationEvent;
        public event EventHandler<HidInfo> HidOpenConfirmationEvent;
        public event EventHandler<HidInfo> HidCloseIndicationEvent;
        public event EventHandler<HidSetReportIndicationData> HidSetReportIndicationEvent;

        public HidProfile(TIDualBluetooth module) {
            this.module = module;
            // PostHidCommandDelay is static, so constructing any HidProfile resets the delay to
            // 100 ms for every instance and overwrites any value set earlier.
            PostHidCommandDelay = 100;
        }

        /// <summary>
        /// Milliseconds SendHidReport sleeps after a successful report; zero or negative skips the
        /// sleep.
        /// </summary>
        public static int PostHidCommandDelay { get; set; }

        public void SendHidReport(byte[] reportData, int hidId) {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"SendHidReport() Hid id = {hidId}", traceCat);
            lock (hidCommandLock) {
                // Header: HID id (4 bytes), report type, report length (big endian)
                byte[] header = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x01, (byte)(reportData.Length >> 8), (byte)reportData.Length };
                // Overwrites the four zero placeholders with the HID id bytes, and CopyTo throws
                // if the converter returns more than seven bytes. Only the low 16 bits of the
                // report length are kept, so a 300-byte report gives length bytes 0x01, 0x2C.
                BtTargetInfo.HidIdIntToBytes(hidId).CopyTo(header, 0);

                byte[] message = new byte[header.Length + reportData.Length];
                header.CopyTo(message, 0);
                reportData.CopyTo(message, header.Length);

                // Reset before sending, so a Set left over from an earlier or stray
                // RR_DataWrite_Indication cannot satisfy the wait below for this report.
                hidDataWriteManualResetEvent.Reset();
                // The synchronous reply of SendHidCommand is ignored; success is judged only from
                // the asynchronous acknowledgement that follows.
                module.SendHidCommand(HidCommand.Data_Write, message);
                module.IndicateCommandSend();

                // Waits up to 5000 ms for HandleAsyncHidMessage to set the event; a timeout throws
                // from inside the lock, which releases it for the next caller.
                if (!hidDataWriteManualResetEvent.WaitOne(5000)) {
                    const string timeoutMessage = "Timeout when waiting for async ACK from HidCommand.Data_Write.";
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, timeoutMessage, traceCat);
                    throw new Exception(timeoutMessage);
                }

                if (hidDataWriteResponse.data.Length < 4) {
                    string lengthMessage = $"Should have at least 4 bytes returned. Have {hidDataWriteResponse.data.Length}.";
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, lengthMessage, traceCat);
                    throw new Exception(lengthMessage);
                }

                // The first four reply bytes are read with the HID id converter but act as a
                // status code here; any nonzero value raises BluetoothProtocolException carrying
                // that code.
                int result = BtTargetInfo.HidIdBytesToInt(hidDataWriteResponse.data);
                if (result != 0) {
                    var exception = new BluetoothProtocolException("Error sending HID report", result);
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, exception.Message, traceCat);
                    throw exception;
                }
            }

            // Sleeps after the lock is released, so only this caller is delayed and another report
            // may start during the pause.
            if (PostHidCommandDelay > 0) {
                Thread.Sleep(PostHidCommandDelay);
            }
        }

        public void HandleAsyncHidMessage(TIDualBTProtocolHandler.CommandReturn commandReturn) {
            HidEvent hidEvent = (HidEvent)commandReturn.opCode;
            int hidId = 0;
            string message = $"HandleAsyncHidMessage() - HidEvent.{hidEvent}";
            // Every event except RR_DataWrite_Indication starts its payload with the HID id; the
            // data-write acknowledgement carries the status that SendHidReport checks instead.
            if (hidEvent != HidEvent.RR_DataWrite_Indication) {
                hidId = BtTargetInfo.HidIdBytesToInt(commandReturn.data);
                message = $"{message}. Hid id = {hidId}";
            }
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, message, traceCat);

            switch (hidEvent) {
                case HidEvent.Open_Indication:
                    // The device address is every byte after the four-byte HID id. openStatus
                    // keeps its default, which equals HID_OPEN_PORT_STATUS_SUCCESS.
                    HidOpenIndicationEvent?.Invoke(this, new HidInfo {
                        hidId = hidId,
                        bdAddress = commandReturn.data.Skip(4).ToArray()
                    });
                    break;
                case HidEvent.Open_Confirmation:
                    // Byte 4, right after the HID id, is the open status; a payload shorter than
                    // five bytes throws IndexOutOfRangeException here.
                    HidOpenConfirmationEvent?.Invoke(this, new HidInfo {
                        hidId = hidId,
                        openStatus = (HidOpenStatus)commandReturn.data[4]
                    });
                    break;
                case HidEvent.Close_Indication:
                case HidEvent.RR_Close_Indication:
                    HidCloseIndicationEvent?.Invoke(this, new HidInfo { hidId = hidId });
                    break;
                case HidEvent.RR_DataWrite_Indication:
                    // Stores the reply before Set so the waiting SendHidReport sees it. An
                    // acknowledgement arriving with no report pending stays in the field until the
                    // next one replaces it.
                    hidDataWriteResponse = commandReturn;
                    hidDataWriteManualResetEvent.Set();
                    break;
                case HidEvent.Set_Report_Indication:
                    HidSetReportIndicationEvent?.Invoke(this, new HidSetReportIndicationData { HidId = hidId });
                    break;
                // Events without a case, such as Data_Indication or the Get_Report messages, are
                // only traced and raise nothing.
                default:
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, $"Unable to handle HID event '{(HidEvent)commandReturn.opCode}'.", traceCat);
                    break;
            }
        }

        /// <summary>
        /// Opcodes sent as the command byte under the HID subsystem; values 28 to 31 have no
        /// member.
        /// </summary>
        public enum HidCommand : byte {
            Register_Host_Server = 1,
            Register_Device_Server = 2,
            Open_Request_Response = 3,
            Un_Register_Server = 4,
            Register_Device_SDP_Record = 5,
            Register_Device_SDP_Record_Version = 6,
            Connect_Remote_Device = 7,
            Connect_Remote_Host = 8,
            Close_Connection = 9,
            Control_Request = 10,
            Get_Report_Request = 11,
            Get_Report_Response = 12,
            Set_Report_Request = 13,
            Set_Report_Response = 14,
            Get_Protocol_Request = 15,
            Get_Protocol_Response = 16,
            Set_Protocol_Request = 17,
            Set_Protocol_Response = 18,
            Get_Idle_Request = 19,
            Get_Idle_Response = 20,
            Set_Idle_Request = 21,
            Set_Idle_Response = 22,
            Data_Write = 23,
            Get_Server_Connection_Mode = 24,
            Set_Server_Connection_Mode = 25,
            Get_Data_Queueing_Parameters = 26,
            Set_Data_Queueing_Parameters = 27,
            Set_Service_Name = 32,
            Set_Descriptors = 33,
            Get_Server_State = 34,
            Get_Hid_Devices = 35
        }

        public enum HidEvent : byte {
            Open_Indication = 0,
            Open_Confirmation = 1,
            Close_Indication = 2,
            Control_Indication = 3,
            Get_Report_Indication = 4,
            Get_Report_Confirmation = 5,
            Set_Report_Indication = 6,
            Set_Report_Confirmation = 7,
            Get_Protocol_Indication = 8,
            Get_Protocol_Confirmation = 9,
            Set_Protocol_Indication = 10,
            Set_Protocol_Confirmation = 11,
            Get_Idle_Indication = 12,
            Get_Idle_Confirmation = 13,
            Set_Idle_Indication = 14,
            Set_Idle_Confirmation = 15,
            Data_Indication = 16,
            Open_Request_Indication = 17,
            Data_Buffer_Empty_Indication = 18,
            RR_DataWrite_Indication = 55,
            RR_Close_Indication = 56
        }

        /// <summary>
        /// Only fields relevant to the raised event are filled and the rest keep their defaults, so
        /// bdAddress is null outside open indications.
        /// </summary>
        public struct HidInfo {
            public int hidId;
            public byte[] bdAddress;
            public HidOpenStatus openStatus;
        }

        public enum HidOpenStatus : byte {
            HID_OPEN_PORT_STATUS_SUCCESS = 0,
            HID_OPEN_PORT_STATUS_CONNECTION_TIMEOUT = 1,
            HID_OPEN_PORT_STATUS_CONNECTION_REFUSED = 2,
            HID_OPEN_PORT_STATUS_UNKNOWN_ERROR = 3
        }

        public enum HidServerState : byte {
            Unregistered = 0,
            RegisteredAsDevice = 1,
            RegisteredAsHost = 2
        }
    }
}
