using System;
using System.Text;

using System.Runtime.InteropServices;



namespace ObvaRo.USB.Cypress {
    /// <summary>
    /// Holds the parsed configuration: power draw, interface count and per-interface endpoint
    /// lists.
    /// </summary>
    public class ConfigDescriptor {

        protected int powerRequired;
        protected int noInterfaces;
        protected Interface[] interfaces;

        // Accessors
        public int PowerRequired {
            get { return this.powerRequired; }
        }
        public int NoInterfaces{
            get { return this.noInterfaces; }
        }
        public Interface[] Interfaces {
            get { return this.interfaces; }
        }

        public override string ToString() {
            var sb = new StringBuilder();
            sb.Append("  Power required (max): " + this.PowerRequired + "mA\n");
            sb.Append("  No. of interfaces: " + this.NoInterfaces + "\n");
            if (this.interfaces != null) {
                for (int i = 0; i < interfaces.Length; i++) {
                    sb.Append("  Interface " + i + ": " + this.interfaces[i] + "\n");
                }
            }
            return sb.ToString();
        }

        // Format of the configuration descriptor from the FX2LP 
		//Offset	Field	        Size	Value	                   Description
		//0	     bLength	        1	      09h	                     Size of Descriptor in Bytes.
        //1	     bDescriptorType	1	      02	 CONFIGURATION Type (CONFIGURATION)
        //2	     wTotalLength	2	      See Footnote 	             Total Length of Data Returned
        //4	     bNumInterfaces	1	      See Footnote 	             Number of Interfaces
        //5	     bConfigurationValue   1	Number	                   Value to Use as an 
//	Argument to Set Configuration to Select this Configuration
        //6	     iConfiguration	       1	Index	                   Index of String Descriptor Describing 
//	This Configuration
        //7	    bmAttributes	1	 Bitmap	            D7 BUS Powered
//	D6 Self Powered
//	D5 Remote Wakeup
//	D4..0 Reserved   (set to 0)
        //8	    MaxPower	    1	mA	               See Footnote 
//	Footnote: 
//	For wTotalLength = 002Eh includes all Interface, and Endpoint descriptors that are in the Configuration.  High-speed operation requires this value to be 002Eh.  
//	For bNumInterfaces = 01h are in this Configuration.  
//	For MaxPower = 1Eh (60mA) to 50h (160mA). 

        public struct RawConfigDescriptor {
            /// <summary>
            /// Field order follows the descriptor byte layout, but this struct has no Pack
            /// attribute, so the ushort may be padded if it is marshalled directly.
            /// </summary>
            public byte length;             // Size of this descriptor
            public byte descriptorType;     // CONFIGURATION Type = 2
            public ushort totalLen;         // Total length of data returned 
            public byte noInterfaces;       // Number of interface spported by this device
            public byte interfaceNo;        // Value to use as an argument to select this configuration 
            public byte configString;       // Index of string descriptor describing this configuration
            public byte attributes;         // Powerm remote wake, and battery settings
            public byte power;              // Max power in mA              
        }

        // Format of the interface descriptor from the FX2LP
		//Offset	Field	                Size	Value	                       Description
        //   0	bLength	                1	   09h	                        Size of this Descriptor in Bytes
        //   1	bDescriptorType	        1	   04h	                        INTERFACE type = 4
        //   2	bInterfaceNumber	    1	   Number	                    Number of Interface 0..(bNumInterfaces-1)
        //   3	bAlternateSetting	    1	   Number	                    Descriptor Number of Interface 0...
        //   4	bNumEndpoints	        1	    02	                        Number of Endpoints for this Interface
        //   5	bInterfaceClass	        1	    FFh	                        Class Code (FFh = Vendor specific)
        //   6	bInterfaceSubClass	    1	    00h	                        Subclass Code (FFh = Vendor specific)
        //   7	bInterfaceProtocol	    1	    FFh	                        Protocol Code (FFh = Vendor specific)
        //   8	iInterface	            1	    Index	                    Index of String Descriptor Describing this Interface

        public struct RawInterfaceDescriptor {
            public byte length;             // Size in bytes of this descriptor
            public byte descriptorType;     // INTERFACE Type = 4
            public byte descNo;             // Interface no
            public byte altSetting;         // Index of string descriptor dscribing this interface
            public byte noEndPoints;        // Number of end poits for this interface
            public byte iClass;             // Should =FF = vendor specific 
            public byte iSubClass;          // Should = 0 = vendor specific 
            public byte iSubSubClass;       // Should = FF = vendor specific 
            public byte strIndex;           // String index
        }

        // Format of the end point descriptor from the FX2LP
		//Offset	Field	    Size	Value	      Description
        //   0	bLength	    1	    07h	          Size of this Descriptor in Bytes
        //   1	bDescriptorType	1	05h 	      ENDPOINT type = 5
        //   2	bEndpointAddress
        //   1	Number 	       Address of this Endpoint, 0..15 and Direction
        //               0	       OUT direction for all but	                          
        //               1          1024-byte High-Speed BULK or Isochronous mode:
        //                          INT direction and Endpoints are Ignored. OUT = 0x00 , IN = 0x80	
        //   3	bmAttributes	1	   Bitmap	    Set to 02h for BULK mode 2's 
        //                                          Complement for INT mode
        //D7..D2 Reserved   (set to 0) 
        //D1..D0 Endpoint Type 10 = BULK, 11=INTERRUPT
        //   4	wMaxPacketSize	2	   Number	  Maximum Packet Size
        //                                                  Set to 0512 for BULK mode
        //                                                  Max 8 Bytes for INT mode
        //                                                  Max 1023 for Isochronous


        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EndPointDescriptor {
            /// <summary>
            /// Pack = 1 keeps this struct at the 7-byte wire size, so a raw descriptor can be
            /// marshalled straight into it.
            /// </summary>
            public byte length;             // Used to read in this descriptor
            public byte descriptorType;     // EndPoint Type 
            /// <summary>
            /// Bit 7 is the direction. The EndPoint constructor takes it from this byte.
            /// </summary>
            public byte number;             // Bit 4-6 = 0, bit 0-3 = endpoint no, 
            public byte epType;             // Bits 0 and 1 define type, 0 = control, 1 = isochronous, 2 = bulk, 3 = interrupt
            public ushort maxPacketSize;    // Max size of cypress bulk transfers...
            public byte pollingInterval;    // Interval in ms for hid polling
        }
    } // End class ConfigDescriptor

    // This is declared as a STRUCT
    public struct Interface {
        public int noEndPoints;
        public EndPoint[] endPoints;

        public Interface( int initNoEPs, EndPoint[] initEndPoints) {
            this.noEndPoints = initNoEPs;
            this.endPoints = initEndPoints;
        }

        public override string ToString() {
            var sb = new StringBuilder("No. of end points: " + noEndPoints + "\n");
            if (endPoints != null) {
                // The loop is bounded by noEndPoints, not by the array length, so the two must
                // agree or indexing throws.
                for (int i = 0; i < noEndPoints; i++) {
                    sb.Append("   " + this.endPoints[i] + "\n");
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Maps a raw endpoint to a logical pipe number that matches RRCypressFirmwareDevice.Pipes.
    /// </summary>
    public class EndPoint {
        public int pipeNo;
        public int number;
        public EPDirection direction;
        public int epType;
        public int maxPacketSize;

        // Constructor
		public EndPoint(int initEPNoDir, int initEpType, int initMaxPacketSize){

            // Keeps the address bits and drops the direction bit. For example, 0x82 gives number
            // 2, direction IN.
            number = initEPNoDir & 0x7F;

            // Bit 7 = Direction
            if( (initEPNoDir & 0x80) == 0){
                direction = EPDirection.OUT;
            }else {
                direction = EPDirection.IN;
            }

            this.epType = initEpType;
            this.maxPacketSize = initMaxPacketSize;

            // Only control and bulk EP1 OUT and EP1 to EP3 IN get a pipe. Any other endpoint keeps
            // pipeNo at 0, the same value as EP1 OUT.
            if( this.epType == 0 ){
                this.pipeNo = -1;            // Control pipe
            }else if(this.epType == 2){
                if (direction == EPDirection.OUT && number == 1){
                    this.pipeNo = 0;        // Out EP 01
                }else if(direction == EPDirection.IN){
                    if( number == 1 ){
                        this.pipeNo = 1;    // In EP 01
                    }else if( number == 2 ){
                        this.pipeNo = 2;     // In EP 02
                    }else if( number == 3 ){
                        this.pipeNo = 3;     // In EP 03                                         
                    }
                }
            }
		}

        public override string ToString(){
            return "Pipe: " + pipeNo + ", EP no: " + number + ", Direction: " + direction + ", Type: " + epType + ", Max pkt size: " + maxPacketSize;
        }

        public enum EPDirection{ IN = 0x1, OUT = 0x2 }
    }
}
