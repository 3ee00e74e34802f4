namespace ObvaRo.ObvaRo4
{
    /// <summary>
    /// Description of an output port by port number and power level. From MKIII onwards, the level is a
    /// percentage 0-100
    /// </summary>
    public class OutputPort
    {
        /// <summary>
        /// Create output port with the given port number and power level
        /// </summary>
        public OutputPort(int portNumber, int powerLevel)
        {
            PortNumber = portNumber;
            PowerLevel = powerLevel;
        }

        /// <summary>
        /// Leaves both values at 0.
        /// </summary>
        public OutputPort()
        {
        }

        /// <summary>
        /// Port number
        /// </summary>
        public int PortNumber { get; set; }

        /// <summary>
        /// Power level of the port
        /// </summary>
        public int PowerLevel { get; set; }

        public override string ToString()
        {
            return $"Port {PortNumber} at {PowerLevel}";
        }
    }
}
