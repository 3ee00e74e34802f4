/*
 * Outcome of a port reservation request: an overall Success flag plus a per-port status map keyed
 * by port number, which the constructor creates empty.
 */
using System.Collections.Generic;

namespace ObvaRo.WCF
{
    public class PortReservationResult
    {
        public PortReservationResult()
        {
            this.PortResults = new Dictionary<int, PortReservationResultEnum>();
        }

        public bool Success { get; set; }
        public enum PortReservationResultEnum
        {
            AVAILABLE,
            NOT_AVAILABLE,
            RESERVED,
            INVALID_PORT_NUMBER
        }
        public Dictionary<int, PortReservationResultEnum> PortResults { get; set; }
    }
}
