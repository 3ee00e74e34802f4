namespace ObvaRo.USB
{
    /// <summary>
    /// Class describing a USB end point, and giving access to the Windows USB 
    /// driver's pipe number.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EndPoint
    {
        /// <summary>The driver pipe no accessed via this end point.</summary>
        public int pipeNo;
        /// <summary>The End point number, as per our1st generation device descriptors.</summary>
        public int number;
        /// <summary>The End point direction (IN|OUT).</summary>
        public EPDirection direction;
        /// <summary>The End point type.</summary>
        public int epType;
        /// <summary>The max packet size for the End point</summary>
        public int maxPacketSize;

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="initEPNoDir">End point number an direction combined into a single byte.</param>
        /// <param name="initEpType">Number describing the End point type.</param>
        /// <param name="initMaxPacketSize">Max pkt size for the End point.</param>
        public EndPoint(int initEPNoDir, int initEpType, int initMaxPacketSize)
        {
            // Bits 0-6 hold the number and bit 7 is the direction. For example, 0x81 gives number
            // 1, IN, and 0x01 gives number 1, OUT.
            this.number = initEPNoDir & 0x7f; // strip off the top bit - this is the DIR flag
            if ((initEPNoDir & 0x80) == 0)
                this.direction = EPDirection.OUT;
            else
                this.direction = EPDirection.IN;

            this.epType = initEpType;
            this.maxPacketSize = initMaxPacketSize;

            // Type 0 gets pipe -1. Type 2 maps OUT 1 to 0 and IN 1, IN 2 and IN 3 to 1, 2 and 3.
            // Any other type or end point keeps the default pipe 0, the same as OUT 1.
            if (this.epType == 0) {
                this.pipeNo = -1;
            } else if (this.epType == 2) { 
                // second generation firmware - setup pipes based on end points
                if (this.direction == EPDirection.OUT && this.number == 1) pipeNo = 0;
                else if (direction == EPDirection.IN && this.number == 1) pipeNo = 1;
                else if (direction == EPDirection.IN && this.number == 2) pipeNo = 2;
                else if (direction == EPDirection.IN && this.number == 3) pipeNo = 3;
            }
        }

        /// <summary>
        /// Override the Object.ToString method to return a single string describing the EP
        /// </summary>
        public override string ToString()
        {
            return "Pipe: " + pipeNo + ", EP no: " + number + ", Direction: " + direction + ", Type: " + epType + ", Max pkt size: " + maxPacketSize;
        }

        /// <summary>Enum defining possible end point directions.</summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public enum EPDirection
        {
            /// <summary>Input data flow</summary>
            IN = 1 << 0,
            /// <summary>Output data flow</summary>
            OUT = 1 << 1,
        }

    }// end of class
}// end of namespace
