namespace ObvaRo.IR.Protocols {
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using ObvaRo.Util;
    using System.Xml.Serialization;
    using System.Collections;


    [DataContract(Namespace = "http://www.irvendor.example", Name = "XMP1Signal")]
    [Serializable]
    public class XMP1Signal : ModulatedSignal {
        public const double ticksToMicroS = 1.085;

        /// <summary>
        /// The XMP-1 parameters: a 4-digit register code, 2-digit key data, and 1-digit tag and
        /// owner, as laid out by XMP1SigData.
        /// </summary>
        public int RegCode { get; set; }
        public byte KeyData { get; set; }
        public byte Tag { get; set; }
        public byte Owner { get; set; }

        /// <summary>
        /// Builds the signal from the four captured packets (see Analyse) and reads its parameters.
        /// </summary>
        public static XMP1Signal CreateXMP1Signal( IList<ModulatedSignal> inSigs ) {
            XMP1Signal xmpSig = new XMP1Signal { UID = Guid.NewGuid().ToByteArray() };
            xmpSig.SetModSigData( Analyse( inSigs.ToArray() ) );
            xmpSig.SetXmp1ParamsFromModSigData();
            return xmpSig;
        }

        /// <summary>
        /// Reads the parameters from the main signal's two packets. Digit k of a packet sits at
        /// index 2k+1 of it, stored as digit+1 (see AddPacket); packet 2 starts at 18.
        /// </summary>
        /// <exception cref="Exception">The signal is not valid XMP-1 data.</exception>
        public void SetXmp1ParamsFromModSigData() {
            byte[] data = Analyse( this ).MainSignal;
            int Digit( int packet, int k ) => data[packet * 18 + 2 * k + 1] - 1;
            Owner = (byte)Digit( 0, 0 );
            Tag = (byte)Digit( 0, 2 );
            RegCode = ( Digit( 0, 4 ) << 12 ) | ( Digit( 0, 5 ) << 8 ) | ( Digit( 0, 6 ) << 4 ) | Digit( 0, 7 );
            KeyData = (byte)( ( Digit( 1, 4 ) << 4 ) | Digit( 1, 5 ) );
        }

        /// <summary>
        /// Rebuilds lengths, main and repeat signal from the parameters.
        /// </summary>
        public void CreateModSigDataFromXmpParams() {
            XMP1SigData xmpData = new XMP1SigData( Name, RegCode.ToString( "X4" ), KeyData.ToString( "X2" ),
                (char)FormatConversion.NumToASCIIHex( Tag ), (char)FormatConversion.NumToASCIIHex( Owner ) );
            SetModSigData( CreateNewSignal( xmpData.Section1, xmpData.Section2, xmpData.Section3, xmpData.Section4 ) );
        }

        protected void SetModSigData( ModulatedSignal sig ) {
            ModulationFreq = sig.ModulationFreq;
            IntraSigPause = sig.IntraSigPause;
            NoRepeats = sig.NoRepeats;
            Lengths = sig.Lengths;
            SigData = sig.SigData;
        }

        public override string ToString() {
            return $"XMP-1 register code {RegCode:X4}, key data {KeyData:X2}, tag {Tag:X}, owner {Owner:X}";
        }

        /// <summary>
        /// This analyses a ModulatedSignal given in the input, and creates a new XMP-1 type signal by
        /// using the important section of the signal's data.
        /// The given signal MUST BE an XMP-1 type signal to be valid.
        /// </summary>
        /// <param name="inSig">The XMP-1 signal to analyse.</param>
        /// <returns>The new XMP-1 signal.</returns>
        /// <exception cref="Exception">
        /// The analysis failed as the given signal was not 
        /// valid XMP-1 data.
        /// </exception>
        public static ModulatedSignal Analyse( ModulatedSignal inSig ) {
            ModulatedSignal[] sigs = new ModulatedSignal[4];
            for( int i=0; i<sigs.Length; i++ ) {
                sigs[i] = new ModulatedSignal();
                // All four packets share the input's Lengths array, so AnalysePacket reads
                // durations from the captured table and not from the rebuilt one.
                sigs[i].Lengths = inSig.Lengths;
                sigs[i].ModulationFreq = inSig.ModulationFreq;
            }
            //split into the 4 signals...
            if( inSig.MainSignal.Length != 35 ) {
                throw new Exception("This doesn't look like an XMP-1 signal as main sig data length != 35." );
            }
            if( inSig.RepeatSignal.Length != 35 ) {
                throw new Exception("This doesn't look like an XMP-1 signal as repeat sig data length != 35.");
            }
            byte [] tmpArr = new byte[17];
            for( int i=0; i<17; i++ ) {
                tmpArr[i] = inSig.MainSignal[i];
            }
            sigs[0].MainSignal = tmpArr;

            tmpArr = new byte[17];
            for( int i=0; i<17; i++ ) {
                tmpArr[i] = inSig.MainSignal[i + 18];
            }
            sigs[1].MainSignal = tmpArr;

            tmpArr = new byte[17];
            for( int i=0; i<17; i++ ) {
                tmpArr[i] = inSig.RepeatSignal[i];
            }
            sigs[2].MainSignal = tmpArr;

            tmpArr = new byte[17];
            for( int i=0; i<17; i++ ) {
                tmpArr[i] = inSig.RepeatSignal[i + 18];
            }
            sigs[3].MainSignal = tmpArr;
            
            return Analyse( sigs );
        }

        /// <summary>
        /// This analyses a set of ModulatedSignals given in the input, and creates a new XMP-1 type signal by
        /// using the important section of the signals' data.
        /// The given signals MUST BE XMP-1 type signals, each holding one packet of the data,
        /// in the order: main packet 1, main packet 2, repeat packet 1, repeat packet 2.
        /// </summary>
        /// <param name="inSigs">The XMP-1 signals to analyse.</param>
        /// <returns>The new XMP-1 signal.</returns>
        /// <exception cref="Exception">Thrown if the given signals are not valid XMP-1 data.</exception>
        public static ModulatedSignal Analyse( ModulatedSignal[] inSigs ) {
            if( inSigs.Length < 4 ) {
                throw new Exception("Do not have enough signal data.");
            }
            int counter = 0;
            object[] hexVals = new object[4];
            foreach( ModulatedSignal sig in inSigs ) {
                // The post-increment means the packet number shown in error messages starts at 0.
                // Any signals after the fourth would index past hexVals and throw.
                hexVals[counter] = AnalysePacket( sig, counter++ );
            }
            return CreateNewSignal( (int[])hexVals[0], (int[]) hexVals[1], (int[]) hexVals[2], (int[]) hexVals[3] );
        }

        protected static int[] AnalysePacket( ModulatedSignal sig, int packetNo ) {
            byte[] sigData = sig.MainSignal;
            double[] lengths = sig.Lengths;
            if( sig.MainSignal.Length != 17 ) {
                throw new Exception("Data is not of correct length in packet " + packetNo + ".");
            }
            
            int[] microSeconds = new int[8];
            int[] hexVals = new int[8];
            int counter1=0 ,counter2=0;
            for( ; counter1 < 8; counter1++ ) {
                // Each digit is a pair of durations, an index into Lengths for the carrier burst
                // and another for the gap, added together and scaled to microseconds; counter2
                // advances by two per digit, so 16 of the 17 entries are read and the last one is
                // never used.
                double length = ( lengths[sigData[counter2++]] + lengths[sigData[counter2++]] ) * 1000;
                microSeconds[counter1] = (int)( length/ticksToMicroS );
                
                microSeconds[counter1] -= 894;
                
                // The offset and step reverse CreateNewSignal: a pair built from index 0 (0.212)
                // and index d+1 gives (212 + (699+126d)*1.085)/1.085, which is about 894 + 126d
                // ticks. A pair of 0.212 and 0.91 ms, for example, gives about 1034 - 894 = 140,
                // and 140/126 rounds to 1.
                hexVals[counter1] = (int)Math.Round( microSeconds[counter1]/126.0 );

                // Only the upper bound is checked, so a digit shorter than the zero value can
                // round to a negative number and is passed on.
                if( hexVals[counter1] > 15 ) {
                    throw new Exception( "Value should not be > 0x0F: " + hexVals[counter1] + "." );
                }
            }
            return hexVals;
        }

        public static ModulatedSignal CreateNewSignal( int[] hexVals1, int[] hexVals2, int[] hexVals3, int[] hexVals4 ) {
            //set the size, +1 for initial low followed by 16 values, last one is high for 13ms
            double[] lengths = new double[18];
            ArrayList mainSigData = new ArrayList();
            ArrayList repeatSigData = new ArrayList();

            // Index 0 is the short burst that AddPacket writes before every digit and at the end
            // of each packet.
            lengths[0] = 0.212;

            for( int i=0; i<16; i++ ) {
                // Digit d uses index d+1, because AddPacket writes hexVals[i] + 1, and lasts (699
                // + 126d) ticks of 1.085 us. So 0 gives about 0.758 ms and 15 gives about 2.809
                // ms.
                lengths[i+1] = ((699 + i*126) * ticksToMicroS) / 1000.0;
            }

            // This 13 ms entry sits between the two packets of both the main and repeat parts, and
            // Analyse(ModulatedSignal) skips it at offset 17.
            lengths[17] = 13;

            AddPacket( mainSigData, hexVals1 );
            mainSigData.Add( (byte)17 );
            AddPacket( mainSigData, hexVals2 );

            AddPacket( repeatSigData, hexVals3 );
            repeatSigData.Add( (byte)17 );
            AddPacket( repeatSigData, hexVals4 );

            ModulatedSignal sigNew = new ModulatedSignal();
            sigNew.ModulationFreq = 38000;
            sigNew.IntraSigPause = 80;
            sigNew.Lengths = lengths;
            sigNew.MainSignal = (byte[])mainSigData.ToArray( typeof( byte ) );
            sigNew.RepeatSignal = (byte[])repeatSigData.ToArray( typeof( byte ) );
            sigNew.NoRepeats = 1;

            return sigNew;
        }

        protected static void AddPacket( ArrayList sigData, int[] hexVals ) {
            for( int i=0; i<8; i++ ) {
                sigData.Add( (byte)0 );
                // A digit above 16 here would point past the 18-entry Lengths table, since index
                // 17 is the separator.
                sigData.Add( (byte)( hexVals[i] + 1 ) );
            }
            // The closing burst brings a packet to 17 entries: eight pairs plus one.
            sigData.Add( (byte)0 );
        }

        public class XMP1SigData {
            protected int[] sect1, sect2, sect3, sect4;
            protected bool split;

            public XMP1SigData( String name, String data ) {
                Name = name;
                Data = data;
            }

            public XMP1SigData( String name, String regCode, String fn, char tag, char owner ) {
                if( fn.Length != 2 ) {
                    throw new Exception("Data has to be 2 chars in length.");
                }
                if( regCode.Length != 4 ) {
                    throw new Exception("Reg code has to be 4 chars in length.");
                }
                
                Name = name;
                char[] packet = new char[8], finalSeq = new char[32];
                packet[0] = owner;
                packet[2] = tag;
                packet[3] = 'F';
                packet[4] = regCode[0];
                packet[5] = regCode[1];
                packet[6] = regCode[2];
                packet[7] = regCode[3];
                // CalcChecksum clears packet[1] before summing, so slot 1 has to be filled only
                // after all the other slots are set.
                packet[1] = CalcChecksum(packet);
                packet.CopyTo(finalSeq, 0);
                // The first and third 8-digit blocks are the same register packet. The second and
                // fourth differ only in digit 2 ('0' against '9'), so each block needs its own
                // checksum.
                packet.CopyTo(finalSeq, 16);
                packet[0] = owner;
                packet[2] = '0';
                packet[3] = tag;
                packet[4] = fn[0];
                packet[5] = fn[1];
                packet[6] = '0';
                packet[7] = '0';
                packet[1] = CalcChecksum(packet);
                packet.CopyTo(finalSeq, 8);
                packet[0] = owner;
                packet[2] = '9';
                packet[3] = tag;
                packet[4] = fn[0];
                packet[5] = fn[1];
                packet[6] = '0';
                packet[7] = '0';
                packet[1] = CalcChecksum(packet);
                packet.CopyTo(finalSeq, 24);
                Data = new String(finalSeq);
            }

            public String Name {
                get;
                set;
            }

            public String Data {
                get;
                set;
            }

            protected char CalcChecksum( char[] packet ) {
                if( packet.Length != 8 ) {
                    throw new Exception("Packet has to be 8 chars in length.");
                }
                packet[1] = '0';
                int[] packetAsNums = CharsToNums( packet );
                int checkSum = 0;
                for( int i = 0; i < packet.Length; i++ ) {
                    checkSum = checkSum + packetAsNums[i];
                }
                // This chooses a digit so that all eight digits add up to 0 mod 16. If the other
                // digits sum to 0x2B, for example, the low nibble is 0xB and the value sent is
                // 0x5.
                checkSum = checkSum & 0xF;
                int valToTransmit = (0x10 - checkSum) & 0xF;
                return (char)FormatConversion.NumToASCIIHex( valToTransmit );
            }

            /// <summary>
            /// This assumes Data holds at least 32 characters, or Substring throws. It runs once,
            /// and later changes to Data are not seen by the Section getters.
            /// </summary>
            protected void SplitSignal() {
                char[] s = this.Data.Substring( 0, 8 ).ToCharArray();
                this.sect1 = CharsToNums( s );
                s = this.Data.Substring( 8, 8 ).ToCharArray();
                this.sect2 = CharsToNums( s );
                s = this.Data.Substring( 16, 8 ).ToCharArray();
                this.sect3 = CharsToNums( s );
                s = this.Data.Substring( 24, 8 ).ToCharArray();
                this.sect4 = CharsToNums( s );
                this.split = true;
            }

            protected int[] CharsToNums( char[] ca ) {
                int[] nums = new int[ca.Length];
                for( int i = 0; i < ca.Length; i++ ) {
                    nums[i] = FormatConversion.ASCIIHexToNum( (byte)ca[i] );
                }
                return nums;
            }

            public int[] Section1 {
                get {
                    if( !this.split ) {
                        this.SplitSignal();
                    }
                    return this.sect1;
                }
            }

            public int[] Section2 {
                get {
                    if( !this.split ) {
                        this.SplitSignal();
                    }
                    return this.sect2;
                }
            }

            public int[] Section3 {
                get {
                    if( !this.split ) {
                        this.SplitSignal();
                    }
                    return this.sect3;
                }
            }

            public int[] Section4 {
                get {
                    if( !this.split ) {
                        this.SplitSignal();
                    }
                    return this.sect4;
                }
            }
        }
    }
}
