/*
 * Tracks ports numbered 1 to NumberOfPorts, with AvailablePorts[n - 1] true while port n is free.
 * ReservePorts works all-or-nothing under a lock: it checks every requested port through
 * CheckPort, and only if each one is free does it mark them all taken and report them RESERVED;
 * otherwise no state changes and the per-port results show why.
 */
using System.Linq;
using ObvaRo.WCF;

namespace ObvaRo.WCF.Server
{
    internal class ObvaRo4PortReservationManager
    {
        private object reserveLock = new object();

        public ObvaRo4PortReservationManager(int numberOfPorts)
        {
            // Starts every port as free; a negative count makes Enumerable.Repeat throw.
            this.AvailablePorts = Enumerable.Repeat(0, numberOfPorts).Select(i => true).ToArray();
            this.NumberOfPorts = numberOfPorts;
        }

        #region Public properties
        public int NumberOfPorts { get; protected set; }
        public bool[] AvailablePorts { get; protected set; }
        public bool InReservationMode { get; set; }
        #endregion

        #region Public methods
        public PortReservationResult ReservePorts(int[] ports)
        {
            // A null or empty request fails with an empty map and never takes the lock.
            if (ports == null || ports.Length == 0)
            {
                return new PortReservationResult { Success = false };
            }
            lock (reserveLock)
            {
                PortReservationResult portReservationResult = new PortReservationResult();
                foreach (var p in ports)
                {
                    // A port listed twice makes Dictionary.Add throw ArgumentException before
                    // anything is reserved.
                    portReservationResult.PortResults.Add(p, CheckPort(p));
                }

                // With four ports and port 3 taken, {2, 3} yields 2 AVAILABLE and 3 NOT_AVAILABLE,
                // so it fails and port 2 stays free.
                if (portReservationResult.PortResults.Values.All(r => r == PortReservationResult.PortReservationResultEnum.AVAILABLE))
                {
                    // Keys are copied first so the loop does not enumerate the dictionary it
                    // writes to.
                    foreach (var p in portReservationResult.PortResults.Keys.ToArray())
                    {
                        this.AvailablePorts[p - 1] = false;
                        portReservationResult.PortResults[p] = PortReservationResult.PortReservationResultEnum.RESERVED;
                    }
                    portReservationResult.Success = true;
                }
                else
                {
                    portReservationResult.Success = false;
                }
                return portReservationResult;
            }
        }
        #endregion

        #region Protected methods

        protected PortReservationResult.PortReservationResultEnum CheckPort(int port)
        {
            // Ports are 1-based, so 0, negatives and anything above the count fall outside the
            // array.
            if (port < 1 || port > this.NumberOfPorts)
            {
                return PortReservationResult.PortReservationResultEnum.INVALID_PORT_NUMBER;
            }
            if (AvailablePorts[port - 1] == false)
            {
                return PortReservationResult.PortReservationResultEnum.NOT_AVAILABLE;
            }
            return PortReservationResult.PortReservationResultEnum.AVAILABLE;
        }

        public void ReleasePorts(int[] ports)
        {
            
        }

        #endregion Protected methods


    }
}
