/*
 * Sends GAP commands to one TIDualBluetooth module and turns the asynchronous GAP messages from
 * that module into .NET events. Each command method packs its arguments into a byte payload and
 * calls the module's SendGapCommand with a GapCommand opcode. Where the caller needs the reply
 * (local address, pairing response), the reply bytes are returned. Messages passed to
 * HandleAsyncGapMessage are switched on their opcode, their data is decoded into an event-args
 * object, and the matching event is raised. The only state is the module reference set in the
 * constructor. The nested enums supply the byte values for opcodes, modes, report types and
 * advertising data types used in both directions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GapLeEvents;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth
{
    /// <summary>
    /// GAP operations for one board (classic inquiry, names, modes, LE scan, advertising and
    /// pairing). Asynchronous GAP events arrive through HandleAsyncGapMessage.
    /// </summary>
    public class GapProfile
    {
        /// <summary>
        /// Raised for both standard and extended inquiry entries, so a handler gets the same args
        /// type whichever entry format arrives.
        /// </summary>
        public event EventHandler<GapInquiryEntryResult>                           GapInquiryEntryResultEvent;
        /// <summary>
        /// Raised with empty EventArgs when an Inquiry_Result message arrives; it carries no data.
        /// </summary>
        public event EventHandler                                                  GapInquiryResultEvent;
        public event EventHandler<GapRemoteNameEventData>                          GapRemoteNameResultEvent;
        public event EventHandler<GapLeAdvertisingReportData>                      GapLeAdvertisingReportEvent;
        public event EventHandler<GapLeConnectionCompleteEventData>                GapLeConnectionCompleteEvent;

        /// <summary>
        /// Set once in the constructor; every command in this class goes through it.
        /// </summary>
        private readonly TIDualBluetooth module;

        public GapProfile(TIDualBluetooth module)
        {
            this.module = module;
        }

        /// <summary>
        /// Names of the advertising data types, by type byte.
        /// </summary>
        public static readonly IDictionary<byte, string> GapDescriptions = Enum.GetValues(typeof(ADType)).Cast<ADType>().ToDictionary(t => (byte)t, t => t.ToString());

        /// <summary>
        /// Sends two commands in this order: Set_Inquiry_Mode with Extended, then Perform_Inquiry,
        /// so the mode is set before the inquiry starts.
        /// </summary>
        public void PerformInquiry(int inquiryLength, int maxResponses)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "PerformInquiry()", "BLUETOOTH");
            module.SendGapCommand(GapCommand.Set_Inquiry_Mode, new byte[] { (byte)GapInquiryMode.Extended });
            // The cast keeps only the low 16 bits, so 70000 becomes 4464. BitConverter follows
            // machine byte order, which is little-endian on the usual platforms; 300 gives 0x2C
            // then 0x01.
            byte[] lengthBytes = BitConverter.GetBytes((UInt16)inquiryLength);
            //  5 bytes for General Inquiry.
            byte[] data = new byte[8] { 0, 0, 0, 0, 0, lengthBytes[0], lengthBytes[1], (byte)maxResponses };
            // The payload is positional: five zero bytes, then the length's two bytes, then
            // maxResponses cut to one byte, so 256 becomes 0.
            module.SendGapCommand(GapCommand.Perform_Inquiry, data);
        }

        public void CancelInquiry()
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "CancelInquiry()", "BLUETOOTH");

            // This command takes no arguments, so the payload is null; the other argument-less
            // commands below do the same.
            module.SendGapCommand(GapCommand.Cancel_Inquiry, null);
        }

        public void QueryRemoteDeviceName(byte[] addressBytes)
        {
            // The address bytes are passed through unchanged, so the caller must supply them in
            // the layout the board expects.
            module.SendGapCommand(GapCommand.Query_Remote_Device_Name, addressBytes);
        }

        public Address QueryLocalBdAddr()
        {
            // The reply bytes of the query are wrapped directly in an Address.
            return new Address(module.SendGapCommand(GapCommand.Query_Local_BD_ADDR, null));
        }

        public void SetConnectabilityMode(GapConnectabilityMode mode)
        {
            // The mode is sent as its one enum byte; ConnectableMode gives a payload of 0x01.
            module.SendGapCommand(GapCommand.Set_Connectability_Mode, new[] { (byte)mode });
        }

        public void SetPairabilityMode(GapPairabilityMode mode)
        {
            module.SendGapCommand(GapCommand.Set_Pairability_Mode, new[] { (byte)mode });
        }

        public void SetClassOfDevice(byte[] classOfDevice)
        {
            module.SendGapCommand(GapCommand.Set_Class_Of_Device, classOfDevice);
        }

        public void SetLocalDeviceName(string name)
        {
            // ASCII encoding turns any non-ASCII character into '?', and no length prefix or
            // terminator is added.
            module.SendGapCommand(GapCommand.Set_Local_Device_Name, Encoding.ASCII.GetBytes(name));
        }

        public void LePerformScan()
        {
            module.SendGapCommand(GapCommand.LE_Perform_Scan, null);
        }

        public void LeCancelScan()
        {
            module.SendGapCommand(GapCommand.LE_Cancel_Scan, null);
        }

        public void LeRegisterRemoteAuthentication()
        {
            module.SendGapCommand(GapCommand.LE_Register_Remote_Authentication, null);
        }

        public void LeSetPairabilityMode(GapLePairabilityMode mode)
        {
            module.SendGapCommand(GapCommand.LE_Set_Pairability_Mode, new[] { (byte)mode });
        }

        public byte[] LeGetPairingResponse()
        {
            // The raw reply bytes are returned without decoding.
            return module.SendGapCommand(GapCommand.LE_GetPairingResponse, null);
        }

        public void LeSetPairingResponse(byte[] pairingResponse)
        {
            module.SendGapCommand(GapCommand.LE_SetPairingResponse, pairingResponse);
        }

        public void LeSetAdvertisingData(byte[] advertData)
        {
            module.SendGapCommand(GapCommand.LE_Set_Advertising_Data, advertData);
        }

        public void LeSetScanResponseData(byte[] scanData)
        {
            module.SendGapCommand(GapCommand.LE_Set_Scan_Response_Data, scanData);
        }

        /// <summary>
        /// Builds a single LE_Advertising_Enable payload from fixed advertising parameters and
        /// connectability parameters chosen by target. Interval min and max are both 100 in the
        /// parameter's own units. Channel map 0x07 sets its three low bits. Neither scan nor
        /// connect requests are filtered.
        /// </summary>
        public void LeAdvertise( BtTargetInfo target )
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "LeAdvertise()", "BLUETOOTH");
            //  Defaults.
            GapLeAdvertisingParameters advPars = new GapLeAdvertisingParameters
            {
                    AdvertisingIntervalMin   = 100,
                    AdvertisingIntervalMax   = 100,
                    AdvertisingChannelMap    = 0x07,
                    ScanRequestFilter        = GapLeFilterPolicy.NoFilter,
                    ConnectRequestFilter     = GapLeFilterPolicy.NoFilter,
            };

            GapLeConnectabilityParameters conPars = new GapLeConnectabilityParameters();
            // With no target, advertising is undirected and connectable. With a target, it is
            // directed to that device's address and LE address type. The own address type is
            // Public in both cases.
            if( target == null )
            {
                conPars.ConnectabilityMode   = GapLeConnectabilityMode.Connectable;
                conPars.OwnAddressType        = GapLeAddressType.Public;
            }
            else
            {
                conPars.ConnectabilityMode   = GapLeConnectabilityMode.DirectConnectable;
                conPars.OwnAddressType        = GapLeAddressType.Public;
                conPars.DirectAddressType    = target.LeAddressType;
                conPars.DirectAddress        = target.Address.AddressBytes;
            }
            List<byte> bytes = new List<byte>();
            // A constant 1 byte goes first, followed by the advertising block and then the
            // connectability block. The order is fixed because the payload is positional.
            bytes.Add(1);
            bytes.AddRange(advPars.ToData());
            bytes.AddRange(conPars.ToData());
            module.SendGapCommand(GapCommand.LE_Advertising_Enable, bytes.ToArray());
        }

        /// <summary>
        /// Report layout: report type, address type, six address bytes, RSSI, data length, data.
        /// A scan response fills ScanData, any other report AdvertData.
        /// </summary>
        private static GapLeAdvertisingReportData AdvertisingReportFromData(byte[] data)
        {
            var report = new GapLeAdvertisingReportData
            {
                LeAddressType = (GapLeAddressType)data[1],
                Address = new Address(data.Skip(2).Take(6).ToArray()),
                RSSI = (sbyte)data[8]
            };
            // Byte 9 gives the length of the data that starts at byte 10. If the length is larger
            // than what remains, Take silently returns fewer bytes. Input shorter than 10 bytes
            // throws IndexOutOfRangeException earlier, while the object initializer runs.
            var adData = data.Skip(10).Take(data[9]).ToArray();
            // For example, data [4, 0, six address bytes, 0xC4, 3, x, y, z] has report type 4,
            // which is rtScanResponse. It gives address type Public, RSSI -60 from (sbyte)0xC4,
            // and ScanData [x, y, z]. Report types 0 to 3 fill AdvertData instead.
            if (data[0] == (byte)Advt_Report_Type.rtScanResponse)
            {
                report.AdvertisingInfo.ScanData = adData;
            }
            else
            {
                report.AdvertisingInfo.AdvertData = adData;
            }
            return report;
        }

        public void HandleAsyncGapMessage(TIDualBTProtocolHandler.CommandReturn commandReturn)
        {
            // Casting opCode to GapEvent prints the member name, or the bare number for a value
            // with no member.
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, 
                $"HandleAsyncGapMessage() - GapEvent.{(GapEvent) commandReturn.opCode}", "BLUETOOTH");

            // Each recognised event is raised synchronously on the calling thread, and only if it
            // has subscribers, because of the null-conditional Invoke.
            switch (commandReturn.opCode)
            {
                // Standard and extended entries use different parsers but raise the same event.
                case (byte)GapEvent.Inquiry_Entry_Result:
                {
                    GapInquiryEntryResultEvent?.Invoke(this, GapInquiryEntryResult.StandardEntryFromData(commandReturn.data));
                    break;
                }

                case (byte)GapEvent.Extended_Inquiry_Entry_Result:
                {
                    GapInquiryEntryResultEvent?.Invoke(this, GapInquiryEntryResult.ExtendedEntryFromData(commandReturn.data));
                    break;
                }

                case (byte)GapEvent.Inquiry_Result:
                {
                    GapInquiryResultEvent?.Invoke(this, new EventArgs());
                    break;
                }

                case (byte)GapEvent.Remote_Name_Result:
                {
                    GapRemoteNameResultEvent?.Invoke(this, new GapRemoteNameEventData(commandReturn.data));
                    break;
                }

                case (byte)GapEvent.LE_Advertising_Report:
                {
                    GapLeAdvertisingReportEvent?.Invoke(this, AdvertisingReportFromData(commandReturn.data));
                    break;
                }

                case (byte)GapEvent.LE_Connection_Complete:
                {
                    GapLeConnectionCompleteEvent?.Invoke(this, GapLeConnectionCompleteEventData.FromData(commandReturn.data));
                    break;
                }

                // These five known events are only traced at verbose level, and no event is raised
                // for them.
                case (byte)GapEvent.LE_Disconnection_Complete:
                case (byte)GapEvent.Authentication:
                case (byte)GapEvent.LE_Encryption_Change:
                case (byte)GapEvent.LE_Authentication:
                case (byte)GapEvent.LE_Connection_Parameter_Updated:
                {
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceVerbose, $"No action on GAP event '{ (GapEvent) commandReturn.opCode }'.", "BLUETOOTH");
                    break;
                }

                // Any other opcode is traced at error level. This includes values that GapEvent
                // defines but no case lists, such as Encryption_Change_Result or
                // Inquiry_With_RSSI_Entry_Result.
                default:
                {
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, $"Unable to handle GAP event '{ (GapEvent) commandReturn.opCode }'.", "BLUETOOTH");
                    break;
                }
            }
        }

        /// <summary>
        /// Opcode bytes passed to SendGapCommand; the methods in this class use only a subset of
        /// them.
        /// </summary>
        public enum GapCommand : byte
        {
            Set_Discoverability_Mode         = 0x01,
            Query_Discoverability_Mode       = 0x02,
            Set_Connectability_Mode          = 0x03,
            Query_Connectability_Mode        = 0x04,
            Set_Pairability_Mode             = 0x05,
            Query_Pairability_Mode           = 0x06,
            Set_Authentication_Mode          = 0x07,
            Query_Authentication_Mode        = 0x08,
            Set_Encryption_Mode              = 0x09,
            Cancel_Set_Encryption_Mode       = 0x0a,
            Query_Encryption_Mode            = 0x0b,
            Authenticate_Remote_Device       = 0x0c,
            Cancel_Authenticate_Remote_Device= 0x0d,
            Register_Remote_Authentication   = 0x0e,
            Un_Register_Remote_Authentication= 0x0f,
            Authentication_Response          = 0x10,
            Perform_Inquiry                  = 0x11,
            Cancel_Inquiry                   = 0x12,
            Set_Inquiry_Mode                 = 0x13,
            Query_Inquiry_Mode               = 0x14,
            Query_Remote_Device_Name         = 0x15,
            Cancel_Query_Remote_Device_Name  = 0x16,
            Query_Remote_Features            = 0x17,
            Query_Remote_Version_Information = 0x18,
            Initiate_Bonding                 = 0x19,
            Cancel_Bonding                   = 0x1a,
            End_Bonding                      = 0x1b,
            Query_Local_BD_ADDR              = 0x1c,
            Set_Class_Of_Device              = 0x1d,
            Query_Class_Of_Device            = 0x1e,
            Set_Local_Device_Name            = 0x1f,
            Query_Local_Device_Name          = 0x20,
            Disconnect_Link                  = 0x21,
            Query_Connection_Handle          = 0x22,
            Query_Local_Out_Of_Band_Data     = 0x23,
            Refresh_Encryption_Key           = 0x24,
            Read_Extended_Inquiry_Information= 0x25,
            Write_Extended_Inquiry_Information=0x26,
            Convert_Extended_Inquiry_Response_Data=0x27,
            Parse_Extended_Inquiry_Response_Data=0x28,
            LE_Create_Connection             = 0x29,
            LE_Cancel_Create_Connection      = 0x2a,
            LE_Disconnect                    = 0x2b,
            LE_Read_Remote_Features          = 0x2c,
            LE_Perform_Scan                  = 0x2d,
            LE_Cancel_Scan                   = 0x2e,
            LE_Set_Advertising_Data          = 0x2f,
            LE_Convert_Advertising_Data      = 0x30,
            LE_Parse_Advertising_Data        = 0x31,
            LE_Set_Scan_Response_Data        = 0x32,
            LE_Convert_Scan_Response_Data    = 0x33,
            LE_Parse_Scan_Response_Data      = 0x34,
            LE_Advertising_Enable            = 0x35,
            LE_Advertising_Disable           = 0x36,
            LE_Generate_Non_Resolvable_Address=0x37,
            LE_Generate_Static_Address       = 0x38,
            LE_Generate_Resolvable_Address   = 0x39,
            LE_Resolve_Address               = 0x3a,
            LE_Set_Random_Address            = 0x3b,
            LE_Add_Device_To_White_List      = 0x3c,
            LE_Remove_Device_From_White_List = 0x3d,
            LE_Read_White_List_Size          = 0x3e,
            LE_Set_Pairability_Mode          = 0x3f,
            LE_Register_Remote_Authentication= 0x40,
            LE_Un_Register_Remote_Authentication=0x41,
            LE_Pair_Remote_Device            = 0x42,
            LE_Authentication_Response       = 0x43,
            LE_Reestablish_Security          = 0x44,
            LE_Request_Security              = 0x45,
            LE_Set_Fixed_Passkey             = 0x46,
            LE_Query_Encryption_Mode         = 0x47,
            LE_Query_Connection_Handle       = 0x48,
            LE_Query_Connection_Parameters   = 0x49,
            LE_Generate_Long_Term_Key        = 0x4a,
            LE_Regenerate_Long_Term_Key      = 0x4b,
            LE_Diversify_Function            = 0x4c,
            LE_Connection_Parameter_Update_Request=0x4d,
            LE_Connection_Parameter_Update_Response=0x4e,
            LE_Update_Connection_Parameters  = 0x4f,
            LE_GetPairingResponse            = 0x50,
            LE_SetPairingResponse            = 0x51,
        };

        /// <summary>
        /// A mode byte for Set_Discoverability_Mode; no method in this class sends it.
        /// </summary>
        public enum GapDiscoverabilityMode : byte
        {
            NonDiscoverableMode                        = 0,
            LimitedDiscoverableMode                    = 1,
            GeneralDiscoverableMode                    = 2,
        }

        public enum GapConnectabilityMode : byte
        {
            NonConnectableMode                          = 0,
            ConnectableMode                             = 1,
        }

        /// <summary>
        /// The value is sent as the single payload byte of Set_Pairability_Mode; the LE variant
        /// below has no secure simple pairing option.
        /// </summary>
        public enum GapPairabilityMode : byte
        {
            NonPairableMode                             = 0,
            PairableMode                                = 1,
            PairableMode_EnableSecureSimplePairing      = 2,
        }

        public enum GapLePairabilityMode : byte
        {
            NonPairableMode                             = 0,
            PairableMode                                = 1,
        }

        public enum GapInquiryMode : byte
        {
            Standard                               = 0,
            RSSI                                   = 1,
            Extended                               = 2,
        }

        public enum GapEnquiryType
        {
            GeneralInquiry                         = 0,
            LimitedInquiry                         = 1,
        }

        /// <summary>
        /// Opcodes matched by HandleAsyncGapMessage; the values not listed in its cases end up in
        /// its default branch.
        /// </summary>
        public enum GapEvent : byte
        {
            Inquiry_Result             = 0x00,
            Encryption_Change_Result   = 0x01,
            Authentication             = 0x02,
            Remote_Name_Result         = 0x03,
            Inquiry_Entry_Result       = 0x04,
            Inquiry_With_RSSI_Entry_Result = 0x05,
            Extended_Inquiry_Entry_Result = 0x06,
            Encryption_Refresh_Complete   = 0x07,
            Remote_Features_Result        = 0x08,
            Remote_Version_Information_Result= 0x09,
            LE_Remote_Features_Result        = 0x0A,
            LE_Advertising_Report            = 0x0B,
            LE_Connection_Complete           = 0x0C,
            LE_Disconnection_Complete        = 0x0D,
            LE_Encryption_Change             = 0x0E,
            LE_Encryption_Refresh_Complete   = 0x0F,
            LE_Authentication                = 0x10,
            LE_Connection_Parameter_Update_Request = 0x11,
            LE_Connection_Parameter_Update_Response = 0x12,
            LE_Connection_Parameter_Updated  = 0x13,
        }

        /// <summary>
        /// These LE enums are int-based, unlike the byte-based ones above, and are used as property
        /// values of the LE parameter objects built in LeAdvertise.
        /// </summary>
        public enum GapLeConnectabilityMode : int
        {
            NonConnectable          = 0,
            Connectable             = 1,
            DirectConnectable       = 2,
        }

        public enum GapLeAddressType : int
        {
            Public                  = 0,
            Random                  = 1
        }

        public enum GapLeFilterPolicy : int
        {
            NoFilter                = 0,
            WhiteList               = 1
        }

        /// <summary>
        /// Source of GapDescriptions, which maps each type byte to its member name; 0x09 maps to
        /// "CompleteLocalName". Type bytes without a member, such as 0x0B, have no entry.
        /// </summary>
        public enum ADType : byte
        {
            Flags = 0x01,
            IncompleteList16UUIDs = 0x02,
            CompleteList16UUIDs = 0x03,
            IncompleteList32UUIDs = 0x04,
            CompleteList32UUIDs = 0x05,
            IncompleteList128UUIDs = 0x06,
            CompleteList128UUIDs = 0x07,
            ShortenedLocalName = 0x08,
            CompleteLocalName = 0x09,
            TxPowerLevel = 0x0A,
            ClassOfDevice = 0x0D
        }

        /// <summary>
        /// Members take implicit values 0 to 4 in order. rtScanResponse is 4, the value compared
        /// against report byte 0 in AdvertisingReportFromData.
        /// </summary>
        public enum Advt_Report_Type
        {
            rtConnectableUndirected = 0,
            rtConnectableDirected,
            rtScannableUndirected,
            rtNonConnectableUndirected,
            rtScanResponse
        }

        /// <summary>
        /// The bits can be combined; LeGeneralDiscoverable with BrEdrNotSupported gives 0x06.
        /// </summary>
        [Flags]
        public enum GapAdvertisingFlags : byte
        {
            LeLimitedDiscoverable = 0x01,
            LeGeneralDiscoverable = 0x02,
            BrEdrNotSupported = 0x04,
            LeBrEdrController = 0x08,
            LeBrEdrHost = 0x10
        }
    }
}
