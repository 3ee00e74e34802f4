namespace ObvaRo.ObvaRo4
{
    /// <summary>
    /// Used in async IR commands to specify the port, and the power level on that port.
    /// </summary>
    public class AsyncOutputPort 
    {

        /// <summary>
        /// No range checks; the list converters treat PortNumber as 1-based.
        /// </summary>
        public AsyncOutputPort(int portNumber, int powerLevel)
        {
            PortNumber = portNumber;
            PowerLevel = powerLevel;
        }

        public AsyncOutputPort()
        {
        }

        public int PortNumber { get; set; }
        public int PowerLevel { get; set; }

        public override string ToString()
        {
            return string.Format("Port {0} at {1}", PortNumber, PowerLevel);
        }
    }
}
