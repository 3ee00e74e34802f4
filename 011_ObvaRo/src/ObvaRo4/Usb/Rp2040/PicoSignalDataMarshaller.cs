/*
 * Converts between raw IR capture packets from a Pico device and signal objects, and builds the
 * byte buffer sent back to the device. Captured packets are queued by AddPacket, then one of the
 * Get*FromData methods decodes them through ProcessPacket, which parses each packet header, merges
 * similar lengths through AddLength and appends index bytes to signalDataList. Those methods also
 * collect modulation frequencies and pauses per packet, and every one of them calls Reset in a
 * finally block. The packets therefore have to be added again before another decode. ToData goes
 * the other way, but only for ModulatedSignal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;

namespace ObvaRo.ObvaRo4.Usb.Rp2040
{
    public unsafe class PicoSignalDataMarshaller : ISignalDataMarshaller
    {
        /// <summary>
        /// Packed header at the start of each incoming packet, five uints with no padding, so 20
        /// bytes. It is followed by numLengths uint length values and then sigSize signal bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SignalDataIn
        {
            public uint pause;
            public uint modFreqCount;
            public uint numPeriods;
            public uint numLengths;
            public uint sigSize;
        }

        /// <summary>
        /// Packed outgoing header of 4+4+4+1+2+1 = 16 bytes. It is followed by MaxNumLengths ushort
        /// length slots and then the signal bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SignalDataOut
        {
            public uint  pause;
            public uint  repeatPause;
            public float modFreqCount;
            public byte  noLengths;
            public ushort sigSize;
            public byte  numRepeats;
        }

        /// <summary>
        /// One cluster of measured lengths: its running mean and how many measurements have been
        /// folded into it.
        /// </summary>
        private struct LengthVal
        {
            public double value;
            public int    numberValues;
        }
        
        private readonly IObvaRo3   rrPico;
        /// <summary>
        /// Decode state shared by all Get*FromData methods. signalDataList holds indices into
        /// lengthsList or marker values of 127 and above; interPacketGaps and modFreqValues get one
        /// entry per processed packet.
        /// </summary>
        private readonly List<byte[]> packets           = new List<byte[]>();
        private readonly List<LengthVal> lengthsList    = new List<LengthVal>();
        private readonly List<byte> signalDataList      = new List<byte>();
        private readonly List<double> interPacketGaps   = new List<double>();
        private readonly List<double> modFreqValues     = new List<double>();

        public PicoSignalDataMarshaller(IObvaRo3 rrPico)
        {
            this.rrPico = rrPico;
            Reset();
        }

        public void Reset()
        {
            packets.Clear();
            lengthsList.Clear();
            signalDataList.Clear();
            interPacketGaps.Clear();
            modFreqValues.Clear();
        }

        public void AddPacket(byte[] data)
        {
            packets.Add(data);
        }

        /// <summary>
        /// Only ModulatedSignal is encoded; a null signal matches no type pattern and falls through
        /// to the default branch.
        /// </summary>
        public byte[] ToData(IRPacket signal)
        {    
            switch (signal)
            {
                case ModulatedSignal typeSignal: return ModulatedSignalToData(typeSignal);
                default:
                    throw new Exception($"Unable to convert this type of IR signal to data: {signal.GetType()}");
            }
        }

        public ModulatedSignal GetModulatedSignalFromData()
        {
            try
            {
                ModulatedSignal sig = new ModulatedSignal()
                {
                    UID = Guid.NewGuid().ToByteArray()
                };
                // With no packets, the returned signal carries only its new UID, and no lengths,
                // data or frequency are set.
                if (packets.Count == 0)
                {
                    return sig;
                }

                // The delta is divided by 1000 to give the tolerance that AddLength uses to decide
                // whether two measured lengths are the same.
                double fuzzValue = rrPico.LengthMeasurementDelta / 1000.0;
                int count = 0;
                // The predicate increments count for every packet enumerated, but only the first
                // two pass. As a result count ends equal to packets.Count, and only packets 0 and
                // 1 are decoded. For example, 5 packets give NoRepeats = 4.
                foreach (var p in packets.Where(p => count++ < 2))
                {
                    ProcessPacket(p, fuzzValue,true);
                }

                sig.Lengths = lengthsList.Select(l => l.value).ToArray();
                sig.SigData = signalDataList.ToArray();
                sig.NoRepeats = count - 1;
                // This is never empty here, because each processed packet adds one frequency.
                sig.ModulationFreq = modFreqValues.Average();
                // Pauses are recorded only when they are positive, so the list can be empty.
                if (interPacketGaps.Count > 0)
                {
                    sig.IntraSigPause = interPacketGaps.Average();
                }
                return sig;
            }
            finally
            {
                Reset();
            }
        }

        public KeyboardModulatedSignal GetKeyboardModulatedSignalFromData()
        {
            try
            {
                KeyboardModulatedSignal kbdSig = new KeyboardModulatedSignal
                {
                    UID = Guid.NewGuid().ToByteArray()
                };
                // Packets 0, 1 and the last one are decoded, which needs at least three packets.
                // For example, 6 packets give NoRepeats = 6 - 2 = 4.
                if (packets.Count < 3)
                {
                    throw new ObvaRoException("Insufficient packets in signal data to determine keyboard signal structure.");
                }
                double fuzzValue = rrPico.LengthMeasurementDelta / 1000.0;
                ProcessPacket(packets[0], fuzzValue,true);
                ProcessPacket(packets[1], fuzzValue,true);
                ProcessPacket(packets[packets.Count-1], fuzzValue,true);

                kbdSig.Lengths = lengthsList.Select(l => l.value).ToArray();
                kbdSig.SigData = signalDataList.ToArray();
                kbdSig.NoRepeats = packets.Count - 2;
                kbdSig.ModulationFreq = modFreqValues.Average();
                kbdSig.IntraSigPause = interPacketGaps.Average();

                // SigData is rebuilt as KeyDownSignal, 127, KeyHoldSignal, 126, KeyUpSignal, 127.
                List<byte> si = new List<byte>();
                si.AddRange(kbdSig.KeyDownSignal);
                si.Add(127);
                si.AddRange(kbdSig.KeyHoldSignal);
                si.Add(126);
                si.AddRange(kbdSig.KeyUpSignal);
                si.Add(127);
                kbdSig.SigData = si.ToArray();

                return kbdSig;
            }
            finally
            {
                Reset();
            }
        }

        public GewaModulatedSignal GetGewaModulatedSignalFromData()
        {
            try
            {
                GewaModulatedSignal gewaSig = new GewaModulatedSignal()
                {
                    UID = Guid.NewGuid().ToByteArray()
                };
                if (packets.Count < 7)
                {
                    throw new ObvaRoException("Insufficient packets in signal data to determine GEWA signal structure.");
                }
                double fuzzValue = rrPico.LengthMeasurementDelta / 1000.0;
                int count = 0;
                foreach (var p in packets)
                {
                    // Every packet contributes frequency and pause values, but only packets 0, 3
                    // and Count-3 contribute lengths and signal data. For example, 9 packets
                    // decode data from packets 0, 3 and 6 and give NoRepeats = 3.
                    bool addData = count == 0 || count == 3 || (count == packets.Count - 3);
                    ProcessPacket(p, fuzzValue, addData);
                    count++;
                }                

                gewaSig.Lengths = lengthsList.Select(l => l.value).ToArray();
                gewaSig.SigData = signalDataList.ToArray();
                gewaSig.NoRepeats = packets.Count - 6;
                gewaSig.ModulationFreq = modFreqValues.Average();
                // Pauses of 50 or less are averaged as the intra-signal pause, and pauses above 50
                // as the repeat pause.
                gewaSig.IntraSigPause = interPacketGaps.Where(g => g <= 50).Average();
                gewaSig.RepeatPause = interPacketGaps.Where(g => g > 50).Average();

                List<byte> si = new List<byte>();
                si.AddRange(gewaSig.KeyDownSignal);
                si.Add(127);
                si.AddRange(gewaSig.KeyHoldSignal);
                si.Add(126);
                si.AddRange(gewaSig.KeyUpSignal);
                si.Add(127);
                gewaSig.SigData = si.ToArray();

                return gewaSig;
            }
            finally
            {
                Reset();
            }
        }


        private void ProcessPacket(byte[] packetData, double fuzzValue, bool addSignalData)
        {
            if (packetData == null || packetData.Length < sizeof(SignalDataIn))
            {
                throw new ObvaRoException("Packet data is too short to contain a signal header.");
            }
            fixed (byte* packetP = &packetData[0])
            {
                SignalDataIn* packet = (SignalDataIn*)packetP;
                // The frequency is 125000000 divided by the count per period. For example,
                // modFreqCount 7576 over numPeriods 2 gives 125000000 / 3788 ≈ 32999. A zero count
                // yields 0.
                double modFreq        = packet->modFreqCount > 0 ? 125000000.0 / (packet->modFreqCount / (double)packet->numPeriods) : 0.0;
                modFreqValues.Add(modFreq);
                double pauseVal = packet->pause / 1000.0;
                if (pauseVal > 0)
                {
                    interPacketGaps.Add(pauseVal);
                }
                // Packets without data return here, before the size check, so only their header
                // has to be present.
                if (!addSignalData)
                {
                    return;
                }
                // Long arithmetic keeps a large numLengths or sigSize from wrapping around before
                // it is compared with the real packet length.
                long requiredSize = sizeof(SignalDataIn) + (long)packet->numLengths * sizeof(uint) + (long)packet->sigSize;
                if (requiredSize > packetData.Length)
                {
                    throw new ObvaRoException(
                        $"Packet data size ({packetData.Length}) is smaller than the size described by its header ({requiredSize}).");
                }
                double[] lengthsArray = new double[packet->numLengths];
                byte[] sigData        = new byte[packet->sigSize];
                if (packet->numLengths > 0)
                {
                    fixed (byte* lengthP = &packetData[sizeof(SignalDataIn)])
                    {
                        uint* lengthData = (uint*)lengthP;
                        for (int i = 0; i < packet->numLengths; i++)
                        {
                            lengthsArray[i] = rrPico.LengthToMilliSec(lengthData[i]);
                        }
                    }
                }
                if (packet->sigSize > 0)
                {
                    long bytesOffset = sizeof(SignalDataIn) + packet->numLengths * sizeof(uint);
                    fixed (byte* sigDataP = &packetData[bytesOffset])
                    {
                        byte* sigDataArray = sigDataP;
                        for (int i = 0; i < packet->sigSize; i++)
                        {
                            sigData[i] = sigDataArray[i];
                        }
                    }
                }
                foreach (var sigVal in sigData)
                {
                    // Values below 127 are indices into this packet's own lengths and must be in
                    // range. Values of 127 and above are markers and are copied through unchanged.
                    if (sigVal < 127 && sigVal >= lengthsArray.Length)
                    {
                        throw new ObvaRoException(
                            $"Signal data refers to length index {sigVal} but the packet contains only {lengthsArray.Length} lengths.");
                    }
                    // AddLength remaps the packet-local index to an index into the merged
                    // lengthsList. That way, lengths from different packets that fall within the
                    // tolerance share one index.
                    int index = sigVal < 127 ? AddLength(lengthsArray[sigVal], fuzzValue) : sigVal;
                    signalDataList.Add((byte)index);
                }
            }
        }

        /// <summary>
        /// The first cluster whose mean is strictly within fuzzValue absorbs the new length with an
        /// incremental mean, value += diff / n. For example, a cluster at 0.56 with n=1 gets 0.60,
        /// so n=2 and the mean becomes 0.58. Otherwise a new cluster is appended and its index is
        /// returned.
        /// </summary>
        private int AddLength(double newLength, double fuzzValue)
        {
            for (int i = 0; i < lengthsList.Count; i++)
            {
                LengthVal lengthVal = lengthsList[i];
                double    diff      = newLength - lengthVal.value;
                if (Math.Abs(diff) < fuzzValue)
                {
                    lengthVal.numberValues++;
                    double adjust = diff / lengthVal.numberValues;
                    lengthVal.value += adjust;
                    // LengthVal is a struct, so the changed copy must be written back into the
                    // list.
                    lengthsList[i] = lengthVal;
                    return i;
                }
            }

            lengthsList.Add(new LengthVal {value = newLength, numberValues = 1});
            return lengthsList.Count - 1;
        }

        private byte[] ModulatedSignalToData(ModulatedSignal signal)
        {
            // Both limits come from the device, and exceeding either one rejects the signal before
            // any buffer is built.
            if (signal.Lengths.Length > rrPico.MaxNumLengths)
            {
                throw new ObvaRoException(
                    $"Lengths array size signal ({signal.Lengths.Length}) is larger than the device can handle ({rrPico.MaxNumLengths}).");                
            }
            if (signal.SigData.Length > rrPico.SignalMemorySize)
            {
                throw new ObvaRoException($"Signal memory size({signal.SigData.Length}) is larger than the device can handle ({rrPico.SignalMemorySize}).");                
            }

            // The length area is sized for MaxNumLengths slots, not just the lengths in use, so
            // the signal bytes always start at the same offset. Unused slots stay zero.
            byte[] sigData = new byte[sizeof(SignalDataOut) + rrPico.MaxNumLengths * sizeof(short) + signal.SigData.Length];
            fixed (byte* p = &sigData[0])
            {
                SignalDataOut* data = (SignalDataOut*) p;
                data->pause         = rrPico.MilliSecToLength(signal.IntraSigPause);
                data->repeatPause   = rrPico.MilliSecToLength(signal.RepeatPause);
                // The outgoing header stores the frequency itself as a float, unlike the incoming
                // header, which holds a count.
                data->modFreqCount  = (float) signal.ModulationFreq;
                data->noLengths     = (byte)signal.Lengths.Length;
                data->sigSize       = (ushort)signal.SigData.Length;
                data->numRepeats    = (byte)signal.NoRepeats;
                fixed (byte* lengthP = &sigData[sizeof(SignalDataOut)])
                {
                    ushort* lengthsData = (ushort*)lengthP;
                    foreach (var (ind, l) in signal.Lengths.Select((l, i) => (i, l)))
                    {
                        // Each length in milliseconds is converted to device units and truncated
                        // to 16 bits.
                        lengthsData[ind] = (ushort)rrPico.MilliSecToLength(l);
                    }
                }
                // The offset uses MaxNumLengths and must match the buffer size computed above.
                long bytesOffset = sizeof(SignalDataOut) + rrPico.MaxNumLengths * sizeof(ushort);
                fixed (byte* sigDataP = &sigData[bytesOffset])
                {
                    byte* sigDataArray = sigDataP;
                    byte[] d           = signal.SigData;
                    for (int i = 0; i < signal.SigData.Length; i++)
                    {
                        sigDataArray[i] = d[i];
                    }
                }
            }

            return sigData;
        }
    }
}
