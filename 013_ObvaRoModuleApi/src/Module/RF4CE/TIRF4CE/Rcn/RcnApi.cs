/*
 * Builds RCN network-layer payloads for a TIRF4CE module, sends them through the protocol handler,
 * and turns the module's notifications into NlmeDiscoveryEvent, NlmePairEvent and NlmeDataEvent.
 * Each request method calls CheckApi for the RCN API and takes the module lock. It then calls
 * SendCommand with a request type, subsystem, command id, payload and the confirm id it expects.
 * When ret.isAck is false, the first reply byte is a status that RcnStatusReturn.CheckReturnStatus
 * turns into an exception unless it is success. Discovery and pairing results come back later
 * through the internal Notify methods. The reset, pair and unpair paths call InvalidateNIB.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using ObvaRo.Module;
using ObvaRo.Util;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn
{
    public class RcnApi
    {
        /// <summary>
        /// Command ids sent as the one-byte command to SendCommand. Each request also passes the
        /// RcnNlmConfirmIds value it expects back.
        /// </summary>
        public enum RcnNlmCommandIds
        {
            RCN_NLDE_DATA_REQ=0x01,
            RCN_NLME_DISCOVERY_REQ=0x02,
            RCN_NLME_DISCOVERY_RSP=0x03,
            RCN_NLME_GET_REQ=0x04,
            RCN_NLME_PAIR_REQ=0x05,
            RCN_NLME_PAIR_RSP=0x06,
            RCN_NLME_RESET_REQ=0x07,
            RCN_NLME_RX_ENABLE_REQ=0x08,
            RCN_NLME_SET_REQ=0x09,
            RCN_NLME_START_REQ=0x0a,
            RCN_NLME_UNPAIR_REQ=0x0b,
            RCN_NLME_UNPAIR_RSP=0x0c,
            RCN_NLME_AUTO_DISCOVERY_REQ=0x0d,
            RCN_NLME_AUTO_DISCOVERY_ABORT_REQ=0x0e,
            RCN_NLME_DISCOVERY_ABORT_REQ=0x0f,
        };

        /// <summary>
        /// Notification ids. They count from 0x01 independently of the command ids, so the same
        /// byte means different things in the two enums.
        /// </summary>
        public enum RcnNlmConfirmIds
        {
            RCN_NLDE_DATA_IND=0x01,
            RCN_NLDE_DATA_CNF=0x02,
            RCN_NLME_COMM_STATUS_IND=0x03,
            RCN_NLME_DISCOVERY_IND=0x04,
            RCN_NLME_DISCOVERED_EVENT=0x05,
            RCN_NLME_DISCOVERY_CNF=0x06,
            RCN_NLME_GET_CNF=0x07,
            RCN_NLME_PAIR_IND=0x08,
            RCN_NLME_PAIR_CNF=0x09,
            RCN_NLME_RESET_CNF=0x0a,
            RCN_NLME_RX_ENABLE_CNF=0x0b,
            RCN_NLME_SET_CNF=0x0c,
            RCN_NLME_START_CNF=0x0d,
            RCN_NLME_UNPAIR_CNF=0x0e,
            RCN_NLME_UNPAIR_IND=0x0f,
            RCN_NLME_AUTO_DISCOVERY_CNF=0x10,
            RCN_NLME_DISCOVERY_ABORT_CNF=0x11,
            RCN_NLME_EVENTID_RESERVED_0=0x12,
        };

        public const string traceCat = "RCN API";
        /// <summary>
        /// Caps the device-type lists copied into discovery and pair requests: with four configured
        /// device types, only the first three are sent.
        /// </summary>
        public const int RCN_MAX_NUM_DEV_TYPES = 3;
        public const int RCN_SEC_KEY_LENGTH = 16;
        public const int RCN_MAX_ATTRIB_SIZE_EXCEPT_PAIR_TBL = 8;
        /// <summary>
        /// Caps the profile-id lists: with nine configured ids, discProfileIdListSize becomes
        /// Math.Min(9, 7) = 7 and only the first seven are copied.
        /// </summary>
        public const int RCN_MAX_NUM_PROFILE_IDS = 7;
        public const int RCN_VENDOR_STRING_LENGTH = 7;
        public const int RCN_USER_STRING_LENGTH = 15;
        public const int RCN_SEC_KEY_SEED_LENGTH = 80;
        public const int RCN_PROFILE_DISCS_SIZE = 1;

        private readonly TIRF4CE rf4ceModule;
        private readonly TIRF4CEProtocolHandler protocolHandler;

        public event EventHandler<NlmeDiscoveryEventArgs> NlmeDiscoveryEvent;
        public event EventHandler<NlmePairConfirmEventArgs> NlmePairEvent;
        public event EventHandler<NlmeDataEventArgs> NlmeDataEvent;

        public RcnApi(TIRF4CE rf4ceModule, TIRF4CEProtocolHandler protocolHandler)
        {
            this.rf4ceModule = rf4ceModule;
            this.protocolHandler = protocolHandler;
        }
        public void RcnNlmeReset(bool resetNib)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeReset()", traceCat);
            rf4ceModule.CheckApi(TIRF4CE.ApiEnum.RCN);
            rf4ceModule.LockModule();
            try
            {
                byte[] cmdData = new byte[] { (byte)(resetNib ? 0x01 : 0x00) };

                var ret = 
                    this.protocolHandler.SendCommand(TIRF4CE.RpcCommandFieldType.RPC_CMD_AREQ, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (byte) RcnNlmCommandIds.RCN_NLME_RESET_REQ, cmdData, (byte) RcnNlmConfirmIds.RCN_NLME_RESET_CNF);

                // InvalidateNIB runs once SendCommand returns, whether the reply is an ack or
                // carries a status. An exception from SendCommand skips it.
                rf4ceModule.InvalidateNIB();

                // On isAck the method returns without a status check. Otherwise data[0] is the
                // status, and anything but RCN_SUCCESS throws.
                if (ret.isAck)
                {
                    return;
                }
                RcnStatusReturn.CheckReturnStatus((RcnStatusReturn.RcnStatusCode) ret.data[0], "RcnNlmeReset()");
            }
            finally
            {
                rf4ceModule.ReleaseModule();
            }
        }
        public void RcnNlmeStart()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeStart()", traceCat);
            rf4ceModule.CheckApi(TIRF4CE.ApiEnum.RCN);
            rf4ceModule.LockModule();
            try
            {
                var ret = protocolHandler.SendCommand(TIRF4CE.RpcCommandFieldType.RPC_CMD_AREQ, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (byte) RcnNlmCommandIds.RCN_NLME_START_REQ, new byte[]{}, (byte) RcnNlmConfirmIds.RCN_NLME_START_CNF);

                if (ret.isAck)
                {
                    return;
                }
                RcnStatusReturn.CheckReturnStatus((RcnStatusReturn.RcnStatusCode) ret.data[0], "RcnNlmeStart()");

            }
            finally
            {
                rf4ceModule.ReleaseModule();
            }
        }


        /// <summary>
        /// C# allows duplicate enum values. RCN_NIB_NWK_START equals RCN_NIB_NWK_ACTIVE_PERIOD
        /// (0x60), and RCN_NIB_CUSTOM_START equals RCN_NIB_NWK_NODE_CAPABILITIES (0x80), so
        /// ToString of either value may print either name.
        /// </summary>
        public enum RcnNetworkInformationBase: byte
        {
            RCN_NIB_NWK_START=0x60,
            RCN_NIB_NWK_ACTIVE_PERIOD=0x60,
            RCN_NIB_NWK_BASE_CHANNEL=0x61,
            RCN_NIB_NWK_DISCOVERY_LQI_THRESHOLD=0x62,
            RCN_NIB_NWK_DISCOVERY_REPETITION_INTERVAL=0x63,
            RCN_NIB_NWK_DUTY_CYCLE=0x64,
            RCN_NIB_NWK_FRAME_COUNTER=0x65,
            RCN_NIB_NWK_INDICATE_DISCOVERY_REQUESTS=0x66,
            RCN_NIB_NWK_IN_POWER_SAVE=0x67,
            RCN_NIB_NWK_PAIRING_TABLE=0x68,
            RCN_NIB_NWK_MAX_DISCOVERY_REPETITIONS=0x69,
            RCN_NIB_NWK_MAX_FIRST_ATTEMPT_CSMA_BACKOFFS=0x6a,
            RCN_NIB_NWK_MAX_FIRST_ATTEMPT_FRAME_RETRIES=0x6b,
            RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS=0x6c,
            RCN_NIB_NWK_RESPONSE_WAIT_TIME=0x6D,
            RCN_NIB_NWK_SCAN_DURATION=0x6e,
            RCN_NIB_NWK_USER_STRING=0x6f,
            RCN_NIB_NWK_RESERVED_0=0x70,
            RCN_NIB_CUSTOM_START=0x80,
            RCN_NIB_NWK_NODE_CAPABILITIES=0x80,
            RCN_NIB_NWK_VENDOR_IDENTIFIER=0x81,
            RCN_NIB_NWK_VENDOR_STRING=0x82,
            RCN_NIB_STARTED=0x83,
            RCN_NIB_IEEE_ADDRESS=0x84,
            RCN_NIB_PAN_ID=0x85,
            RCN_NIB_SHORT_ADDRESS=0x86,
            RCN_NIB_AGILITY_ENABLE=0x87,
            RCN_NIB_TRANSMIT_POWER=0x88,
            RCN_NIB_TRANSMIT_LATENCY=0x89,
            RCN_NIB_ENERGY_SAMPLE=0x8a,
            RCN_NIB_CUSTOM_RESERVED_0=0x8b,
            RCN_NIB_NWK_RANGE_END=0x8f,
        };
        /// <summary>
        /// Sent as RPC_CMD_SREQ with a two-byte payload of attribute id and index. It returns null
        /// when ret.isAck, so callers must allow for that. Otherwise it throws on a failure status
        /// or parses the whole reply, status byte included, with NlmeGetConfirm.FromData.
        /// </summary>
        public NlmeGetConfirm RcnNlmeGetRequest(RcnNetworkInformationBase item, byte index = 0)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeGetRequest()", traceCat);
            rf4ceModule.CheckApi(TIRF4CE.ApiEnum.RCN);
            byte[] nlmeGetReqData =
            {
                (byte) item, // RCN_NetInfoBase_t
                index, // Index
            };
            rf4ceModule.LockModule();
            try
            {
                var ret = protocolHandler.SendCommand(TIRF4CE.RpcCommandFieldType.RPC_CMD_SREQ, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (byte) RcnNlmCommandIds.RCN_NLME_GET_REQ, nlmeGetReqData, (byte) RcnNlmConfirmIds.RCN_NLME_GET_CNF);

                if (ret.isAck)
                {
                    return null;
                }

                RcnStatusReturn.CheckReturnStatus((RcnStatusReturn.RcnStatusCode) ret.data[0], "RcnNlmeGetRequest()");

                return NlmeGetConfirm.FromData(ret.data);

            }
            finally
            {
                rf4ceModule.ReleaseModule();
            }
        }

        public void RcnNlmeSetRequest(RcnNetworkInformationBase nibAttribute, byte nibAttributeIndex, byte[] data)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeSetRequest()", traceCat);
            rf4ceModule.CheckApi(TIRF4CE.ApiEnum.RCN);
            int  argLength = data.Length;
            rf4ceModule.LockModule();
            try
            {
                // The payload is attribute, index, data length, then the data. Two data bytes d0
                // and d1 give the five-byte payload {attribute, index, 2, d0, d1}. The length is
                // cast to a single byte.
                byte[] nlmeSetReqData = new byte[3+argLength];
                nlmeSetReqData[0] = (byte) nibAttribute;
                nlmeSetReqData[1] = nibAttributeIndex;
                nlmeSetReqData[2] = (byte) data.Length;
                Array.Copy(data, 0, nlmeSetReqData, 3, data.Length);

                var ret = protocolHandler.SendCommand(TIRF4CE.RpcCommandFieldType.RPC_CMD_SREQ, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (byte) RcnNlmCommandIds.RCN_NLME_SET_REQ, nlmeSetReqData, (byte) RcnNlmConfirmIds.RCN_NLME_SET_CNF);

                RcnStatusReturn.CheckReturnStatus((RcnStatusReturn.RcnStatusCode) ret.data[0], "RcnNlmeSetRequest()");

            }
            finally
            {
                rf4ceModule.ReleaseModule();
            }
        }

        /// <summary>
        /// Sends an application payload to a paired node. Unlike the other requests here, the
        /// subsystem is supplied by the caller rather than fixed to RPC_SYS_RCN.
        /// </summary>
        public void RcnNlmeSendData(int pairingRef, TIRF4CE.RtiProfileId profileId, TIRF4CE.RpcCommandSubsystem subsystem, ushort vendorId, TIRF4CE.RtiTxOptions txOpts, byte[] payload)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"RcnNlmeSendData() to dest {pairingRef}", traceCat);
            rf4ceModule.CheckApi(TIRF4CE.ApiEnum.RCN);

            // Six-byte header: pairing reference, profile id, the vendor id through
            // FormatConversion.LoByte then HiByte, payload length and transmit options, each as
            // one byte. The payload follows, so a 4-byte payload makes a 10-byte frame.
            byte[] nldeDataReqData =
            {
                (byte) pairingRef,
                (byte) profileId,
                FormatConversion.LoByte(vendorId),
                FormatConversion.HiByte(vendorId),
                (byte) payload.Length,
                (byte) txOpts
            };

            byte[] tx = new byte[nldeDataReqData.Length+payload.Length];
            Array.Copy(nldeDataReqData, 0, tx, 0, nldeDataReqData.Length);
            int start = nldeDataReqData.Length;
            Array.Copy(payload, 0, tx, start, payload.Length);

            rf4ceModule.LockModule();
            try
            {
                var ret = protocolHandler.SendCommand(TIRF4CE.RpcCommandFieldType.RPC_CMD_AREQ, subsystem, (byte) RcnNlmCommandIds.RCN_NLDE_DATA_REQ, tx, (byte) RcnNlmConfirmIds.RCN_NLDE_DATA_CNF);

                // On an ack reply the method returns early, so neither the CommandSent event nor
                // the post-command delay happens.
                if (ret.isAck)
                {
                    return;
                }


                RcnStatusReturn.CheckReturnStatus((RcnStatusReturn.RcnStatusCode) ret.data[0], "RcnNlmeSendData()");
                // After a success status, CommandSent is raised with the module's PositionId. The
                // thread then sleeps PostCommandDelay milliseconds while still holding the module
                // lock.
                rf4ceModule.RaiseCommandSentEvent(this, new CommandEventArgs() { ModuleId = rf4ceModule.PositionId });
                if (TIRF4CE.PostCommandDelay > 0)
                {
                    System.Threading.Thread.Sleep(TIRF4CE.PostCommandDelay);
                }
            }
            finally
            {
                rf4ceModule.ReleaseModule();
            }
        }

        /// <summary>
        /// Asks for a discovery on every PAN; the discovered nodes and the end of the discovery
        /// arrive as notifications.
        /// </summary>
        public unsafe void RcnNlmeDiscoveryRequest(byte appCapabilities, byte[] deviceTypes, byte[] profileList, byte searchDeviceType, ushort discDuration)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeDiscoveryRequest()", traceCat);
            rf4ceModule.CheckApi(TIRF4CE.ApiEnum.RCN);
            // The request is built in an unmanaged struct and sent byte for byte, so the wire
            // layout is the struct's field order and packing. The profile count is capped before
            // the copy loop uses it as its bound, and each id is written to both profile lists.
            var req = new NlmeDiscoveryRequest.NlmeDiscoveryRequestStruct
            {
                destPanId = 0xFFFF,
                destNetworkAddress = 0xFFFF,
                appCapabilities = appCapabilities,
                searchDeviceType = searchDeviceType,
                discProfileIdListSize = (byte) Math.Min(profileList.Length, RCN_MAX_NUM_PROFILE_IDS),
                discDuration = discDuration
            };
            for (int i = 0; i < deviceTypes.Length && i < RCN_MAX_NUM_DEV_TYPES; i++)
                req.deviceTypeList[i] = deviceTypes[i];
            for (int i = 0; i < req.discProfileIdListSize; i++)
                req.profileIdList[i] = req.discProfileIdList[i] = profileList[i];
            var data = new byte[sizeof(NlmeDiscoveryRequest.NlmeDiscoveryRequestStruct)];
            // Copies sizeof(struct) bytes starting at the local struct's address. Taking &req
            // needs no fixed statement because req is a local value variable.
            Marshal.Copy((IntPtr) (&req), data, 0, data.Length);
            SendAsyncRequest(RcnNlmCommandIds.RCN_NLME_DISCOVERY_REQ, data, RcnNlmConfirmIds.RCN_NLME_DISCOVERY_CNF, "RcnNlmeDiscoveryRequest()");
        }

        /// <summary>
        /// Pairs with a discovered node, offering the capabilities, device types and profiles of
        /// the module's configuration; the result arrives as a pair confirm notification.
        /// </summary>
        public unsafe void RcnNlmePairRequest(NlmeDiscoveredEvent target)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmePairRequest()", traceCat);
            rf4ceModule.CheckApi(TIRF4CE.ApiEnum.RCN);
            // Capabilities, device types and profiles come from the module's current
            // RtiConfigTable. Only the channel, PAN id and IEEE address come from the discovered
            // target.
            var table = rf4ceModule.GetConfigInfo().RtiConfigTable;
            var req = new NlmePairRequest.NlmePairRequestStruct
            {
                logicalChannel = (byte) target.LogicalChannel,
                destPanId = (ushort) target.PanId,
                appCapabilities = table.ApplicationCapabilities.ByteValue,
                keyExTransferCount = 3
            };
            // At most eight IEEE address bytes are copied into destNetworkAddress. With a shorter
            // address, the remaining bytes keep the zeros from the struct's default
            // initialisation.
            for (int i = 0; i < target.IeeeAddress.AddressBytes.Length && i < 8; i++)
                req.destNetworkAddress[i] = target.IeeeAddress.AddressBytes[i];
            for (int i = 0; i < table.DeviceTypes.Count && i < RCN_MAX_NUM_DEV_TYPES; i++)
                req.deviceTypeList[i] = (byte) table.DeviceTypes[i];
            for (int i = 0; i < table.ProfileList.Count && i < RCN_MAX_NUM_PROFILE_IDS; i++)
                req.profileIdList[i] = (byte) table.ProfileList[i];
            var data = new byte[sizeof(NlmePairRequest.NlmePairRequestStruct)];
            Marshal.Copy((IntPtr) (&req), data, 0, data.Length);
            // Invalidated before sending, so this happens even if the request then fails.
            // RcnNlmeNotifyPairConfirm invalidates again when the result arrives.
            rf4ceModule.InvalidateNIB();
            SendAsyncRequest(RcnNlmCommandIds.RCN_NLME_PAIR_REQ, data, RcnNlmConfirmIds.RCN_NLME_PAIR_CNF, "RcnNlmePairRequest()");
        }

        /// <summary>
        /// Common send for the RPC_CMD_AREQ requests, always on RPC_SYS_RCN. An ack reply passes
        /// unchecked. The caller name goes into the exception message: status 0xb3 from a pair
        /// request gives "RcnNlmePairRequest() failed: RCN_ERROR_NO_RESPONSE".
        /// </summary>
        private void SendAsyncRequest(RcnNlmCommandIds command, byte[] data, RcnNlmConfirmIds confirm, string caller)
        {
            rf4ceModule.LockModule();
            try
            {
                var ret = protocolHandler.SendCommand(TIRF4CE.RpcCommandFieldType.RPC_CMD_AREQ, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (byte) command, data, (byte) confirm);
                if (!ret.isAck)
                {
                    RcnStatusReturn.CheckReturnStatus((RcnStatusReturn.RcnStatusCode) ret.data[0], caller);
                }
            }
            finally
            {
                rf4ceModule.ReleaseModule();
            }
        }

        public void RcnNlmeDiscoveryAbort()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeDiscoveryAbort()", traceCat);
            rf4ceModule.CheckApi(TIRF4CE.ApiEnum.RCN);
            rf4ceModule.LockModule();
            try
            {
                // The reply is not examined, so an abort raises no status exception.
                // RF4CEProfile.AbortDiscovery follows this with RcnNlmeNotifyDiscoveryAbort to
                // release a waiting Discover.
                protocolHandler.SendCommand(TIRF4CE.RpcCommandFieldType.RPC_CMD_AREQ, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (byte) RcnNlmCommandIds.RCN_NLME_DISCOVERY_ABORT_REQ, new byte[]{}, (byte) RcnNlmConfirmIds.RCN_NLME_DISCOVERY_ABORT_CNF);
            }
            finally
            {
                rf4ceModule.ReleaseModule();
            }
        }

        internal void RcnNlmeNotifyData(byte[] data)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeNotifyData()", traceCat);

            // The whole notification buffer is parsed by NlmeDataInd.FromData, and subscribers run
            // on the thread that called this method.
            NlmeDataInd ndi = NlmeDataInd.FromData(data);

            NlmeDataEvent?.Invoke(this, new NlmeDataEventArgs { NlmeData = ndi });
        }

        internal unsafe void RcnNlmeNlmeNotifyDiscoveryEvent(byte[] data)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeNlmeNotifyDiscoveryEvent()", traceCat);
            if (data.Length < sizeof(NlmeDiscoveredEvent.NlmeDiscoveredEventStruct))
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, "Insufficient discovery event data returned from RF4CE controller.", traceCat);
            }
            // data[0] is the status. Only RCN_SUCCESS gets the buffer, status byte included,
            // parsed into an NlmeDiscoveredEvent. Otherwise the event carries a null
            // DiscoveryEvent with DiscoveryComplete false and the failing status, which ends the
            // wait in RF4CEProfile's handler.
            RcnStatusReturn.RcnStatusCode returnStatus = (RcnStatusReturn.RcnStatusCode) data[0];
            NlmeDiscoveredEvent ev = null;
            if (returnStatus == RcnStatusReturn.RcnStatusCode.RCN_SUCCESS)
            {
                ev = NlmeDiscoveredEvent.FromData(data);
            } else {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, $"Error in returned discovery event. Status=0x{(byte)returnStatus:X} - {returnStatus}", traceCat);
            }

            NlmeDiscoveryEvent?.Invoke(this, new NlmeDiscoveryEventArgs { DiscoveryEvent = ev, Status = returnStatus });
        }

        internal void RcnNlmeNotifyDiscoveryConfirm(byte[] data)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeNotifyDiscoveryConfirm()", traceCat);
            RcnStatusReturn.RcnStatusCode returnStatus = (RcnStatusReturn.RcnStatusCode) data[0];
            if (returnStatus == RcnStatusReturn.RcnStatusCode.RCN_SUCCESS)
            {
                // On success, data[1] holds the number of discovered nodes; it is used only for
                // the trace.
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Number of discovered nodes = {data[1]}", traceCat);
            } else {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, $"Error in returned discovery confirm event. Status=0x{(byte)returnStatus:X} - {returnStatus}", traceCat);
            }

            // Raised as complete with either success or the failure status, so a waiting Discover
            // is released in both cases.
            NlmeDiscoveryEvent?.Invoke(this, new NlmeDiscoveryEventArgs { DiscoveryComplete = true, Status = returnStatus});
        }

        internal void RcnNlmeNotifyDiscoveryAbort()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeNotifyDiscoveryAbort()", traceCat);
            // Raised locally without any module data: DiscoveryComplete is true and the status is
            // RCN_DISCOVERY_ABORT, so handlers see a non-success completion.
            NlmeDiscoveryEvent?.Invoke(this, new NlmeDiscoveryEventArgs { DiscoveryComplete = true, Status = RcnStatusReturn.RcnStatusCode.RCN_DISCOVERY_ABORT});
        }

        internal void RcnNlmeNotifyPairConfirm(byte[] data)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeNotifyPairConfirm()", traceCat);

            rf4ceModule.InvalidateNIB();

            NlmePairConfirm pairConf = null;
            RcnStatusReturn.RcnStatusCode returnStatus = (RcnStatusReturn.RcnStatusCode) data[0];
            if (returnStatus == RcnStatusReturn.RcnStatusCode.RCN_SUCCESS)
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Pair succeeded", traceCat);
                // How the reply is parsed depends on whether ModuleOperationalMode is
                // RTI_PROFILE_MSO. On failure, pairConf stays null and subscribers get only the
                // status.
                pairConf = NlmePairConfirm.FromData(data, rf4ceModule.ModuleOperationalMode==TIRF4CE.RtiProfileId.RTI_PROFILE_MSO);
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, pairConf, traceCat);
            } else {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, $"Error in returned network pair confirm. Status=0x{returnStatus:X} - {returnStatus}", traceCat);
            }

            NlmePairEvent?.Invoke(this, new NlmePairConfirmEventArgs {PairConfirm = pairConf, Status = returnStatus });
        }

        public void RcnNlmeUnpairRequest(byte pairingRef)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeUnpairRequest()", traceCat);
            rf4ceModule.CheckApi(TIRF4CE.ApiEnum.RCN);

            // InvalidateNIB runs before the lock is taken and before sending, so it happens even
            // when the request fails.
            rf4ceModule.InvalidateNIB();
            rf4ceModule.LockModule();
            try
            {
                byte[] nlmeUnpairReqData =
                {
                    pairingRef,
                };

                var ret = protocolHandler.SendCommand(TIRF4CE.RpcCommandFieldType.RPC_CMD_AREQ, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (byte) RcnNlmCommandIds.RCN_NLME_UNPAIR_REQ, nlmeUnpairReqData, (byte) RcnNlmConfirmIds.RCN_NLME_UNPAIR_CNF);

                if (ret.isAck)
                {
                    return;
                }

                RcnStatusReturn.CheckReturnStatus((RcnStatusReturn.RcnStatusCode) ret.data[0], "RcnNlmeUnpairRequest()");

                // On a success confirm, data[1] is the pairing reference reported back; it is only
                // traced.
                var targetRefId = ret.data[1];
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Unpair succeeded. Target={targetRefId}", traceCat);
            }
            finally
            {
                rf4ceModule.ReleaseModule();
            }
        }
    }
}
