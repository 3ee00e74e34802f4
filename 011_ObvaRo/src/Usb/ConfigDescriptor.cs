namespace ObvaRo.USB
{
    /// <summary>
    /// Class wrapping up the USB configuration descriptor. 
    /// This governs what the device can offer, power-wise, and what interfaces it 
    /// contains. We only interest ourselves with a couple of fields. The rest is dropped.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ConfigDescriptor
    {
        /// <summary>The power requirements of the device.</summary>
        protected int powerRequired;
        /// <summary>The number of interfaces on the device.</summary>
        protected int noInterfaces;
        /// <summary>The interfaces on the device.</summary>
        protected Interface[] interfaces;

        /// <summary>
        /// Accessor for the power required field.
        /// </summary>
        public int PowerRequired
        {
            get { return this.powerRequired; }
        }

        /// <summary>
        /// Accessor for the number of interfaces field.
        /// </summary>
        public int NoInterfaces
        {
            get { return this.noInterfaces; }
        }

        /// <summary>
        /// Accessor for the interfaces field.
        /// </summary>
        public Interface[] Interfaces
        {
            get { return this.interfaces; }
        }

        /// <summary>
        /// Override the Object.ToString method to return a single string describing the config
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // The value is printed as mA with no scaling applied here.
            sb.Append("  Power required (max): " + this.PowerRequired + "mA\n");
            sb.Append("  No. of interfaces: " + this.NoInterfaces + "\n");

            // NoInterfaces is printed as stored and may differ from interfaces.Length. The loop
            // uses the array length.
            if (this.interfaces != null) {
                for (int i = 0; i < this.interfaces.Length; i++)
                    sb.Append("  Interface " + i + ": " + this.interfaces[i] + "\n");
            }

            return sb.ToString();
        }
        
        /// <summary>Config descriptor struct - identical to the raw config descriptor defined in usbspec.h except for the byte ordering - totalLen is a ushort.</summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public struct RawConfigDescriptor 
        {
            public byte length;
            public byte descriptorType;
            /// <summary>
            /// totalLen is a ushort so that a single field covers the 2-byte total length in the
            /// raw descriptor.
            /// </summary>
            public ushort totalLen;
            public byte noInterfaces;
            public byte interfaceNo;
            public byte configString;
            public byte attributes;
            /// <summary>
            /// The raw power byte is kept unscaled in this struct.
            /// </summary>
            public byte power;
        };

        /// <summary>Interface descriptor struct - identical to the raw interface descriptor defined in usbspec.h</summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public struct RawInterfaceDescriptor
        {
            /// <summary>
            /// Unlike EndPointDescriptor, the two raw structs have no Pack = 1 attribute. Here it
            /// makes no difference, because they hold only bytes, or one ushort at an even offset.
            /// </summary>
            public byte length;
            public byte descriptorType;
            public byte descNo;
            public byte altSetting;
            public byte noEndPoints;
            public byte iClass;
            public byte iSubClass;
            public byte iSubSubClass;
            public byte strIndex;
        };

        /// <summary>End point descriptor struct - identical to the raw end point descriptor defined in usbspec.h</summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct EndPointDescriptor
        {
            /// <summary>
            /// Pack = 1 keeps maxPacketSize right after epType, at offset 4, with a total size of 7
            /// bytes, so the struct matches the packed raw layout.
            /// </summary>
            public byte length;
            public byte descriptorType;
            public byte number;
            public byte epType;
            public ushort maxPacketSize;
            public byte pollingInterval;
        }

    }// end of class
}// end of namespace
