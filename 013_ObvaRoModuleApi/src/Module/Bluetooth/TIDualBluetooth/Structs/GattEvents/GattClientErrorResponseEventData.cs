/*
 * Decodes a GATT client error response, which reports which request failed and why, into typed
 * fields and a log line.
 */
using System;
using System.Linq;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GattProfile;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattClientErrorResponseEventData : GattEventData
    {
        public GattClientErrorResponseEventData(uint connId, uint transId, int connType, Address address) : base(GattProfile.GattEventType.Client_Error_Response, connId, transId, connType, address)
        {
        }

        public GattReqErrorType ErrorType { get; set; }

        public GattProfile.AttOpCode RequestOp { get; set; }

        public ushort RequestHandle { get; set; }

        public GattProfile.AttError ErrorCode { get; set; }
        
        /// <summary>
        /// After the shared 15-byte header come byte 15 for the error type, byte 16 for the request
        /// opcode, bytes 17-18 for the request handle and byte 19 for the ATT error code, so at
        /// least 20 bytes are needed. Each byte is cast straight to its enum, so a value with no
        /// named member keeps its number.
        /// </summary>
        public static GattClientErrorResponseEventData Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data, 0);
            var transId = BitConverter.ToUInt32(data, 4);
            var connType = data[8];
            var remoteAddress = new Address(data.Skip(9).Take(6).ToArray());
            var errorType = (GattReqErrorType) data[15];
            var requestOp = (GattProfile.AttOpCode) data[16];
            var requestHandle = BitConverter.ToUInt16(data.ToArray(), 17);
            var errorCode = (GattProfile.AttError) data[19];

            return new GattClientErrorResponseEventData(gattConnId, transId, connType, remoteAddress)
            {
                TransId = transId,
                ErrorType = errorType,
                RequestOp = requestOp,
                RequestHandle = requestHandle,
                ErrorCode = errorCode
            };
        }

        public override string ToString()
        {
            // ToString leaves out the base header, so neither the connection id nor the address
            // appears here.
            return
                $"Client_Error_Response: Type={ErrorType}, RequestOp={RequestOp}, Request handle=0x{RequestHandle:X4}, Error code={ErrorCode}";

        }
    }
}
