/*
 * Parses a raw module reply. Byte 0 is the module id, the low nibble of byte 1 is the status, a
 * non-zero high nibble marks it async, and the remaining bytes are data. A non-success status sets
 * Error instead of throwing; only input shorter than two bytes throws.
 */
namespace ObvaRo.Module
{
    using System;
    using System.Linq;

    public class ModuleResponse
    {
        public static ModuleResponse CreateResponse(byte[] message)
        {
            if (message.Length < 2)
            {
                throw new Exception("Insufficient data in message - must have at least 2 bytes.");
            }

            // For example, {0x05, 0x13, 0x7F} gives ModuleId 5, Status Stalled, IsAsync true and
            // Data {0x7F}.
            var response = new ModuleResponse
            {
                ModuleId = message[0],
                Status = (StatusEnum)(message[1] & 0xF),
                IsAsync = (message[1] & 0xF0) != 0,
                Data = message.Skip(2).ToArray()
            };

            if (response.Status == StatusEnum.Stalled)
            {
                response.Error = new ModuleStalledException();
            }
            else if (response.Status != StatusEnum.Success)
            {
                // Low-nibble values 5 to 15 match no named status, so the message shows the bare
                // number.
                response.Error = new Exception($"Error status returned - {response.Status}");
            }

            return response;
        }

        public int ModuleId { get; private set; }

        public StatusEnum Status { get; private set; }

        public bool IsAsync { get; private set; }

        public byte[] Data { get; set; }

        public Exception Error { get; set; }

        /// <summary>
        /// Values run from 0 for Success to 4 for InvalidPositionId, matching the status nibble.
        /// </summary>
        public enum StatusEnum : byte
        {
            Success,
            NoModule,
            PayLoadError,
            Stalled,
            InvalidPositionId
        }
    }
}
