namespace ObvaRo.USB
{
    /// <summary>
    /// Struct containing description of a USB interface 
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct Interface
    {
        /// <summary>Number of end points on this interface</summary>
        public int noEndPoints;
        /// <summary>The end points on this interface</summary>
        public EndPoint[] endPoints;

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="initNoEPs">Number of end points on the interface.</param>
        /// <param name="initEndPoints">The end points on the interface.</param>
        public Interface(int initNoEPs, EndPoint[] initEndPoints)
        {
            // The count and the array are stored separately and are not checked against each
            // other.
            noEndPoints = initNoEPs;
            endPoints = initEndPoints;
        }

        /// <summary>
        /// Override the Object.ToString method to return a single string describing the interface
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("No. of end points: " + this.noEndPoints + "\n");
            if (this.endPoints != null) {
                // The loop is bounded by noEndPoints, not endPoints.Length, so a count larger than
                // the array throws IndexOutOfRangeException.
                for (int i = 0; i < this.noEndPoints; i++)
                    sb.Append("   " + this.endPoints[i] + "\n");
            }
            
            return sb.ToString();
        }
    }
}
