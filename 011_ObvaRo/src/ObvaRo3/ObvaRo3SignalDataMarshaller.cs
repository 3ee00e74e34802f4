/*
 * Converts between the byte layout a device returns or accepts for an IR signal and
 * ModulatedSignal objects. Callers feed received chunks through AddData, then call
 * GetModulatedSignalFromData or GetKeyboardModulatedSignalFromData. Each of these takes a snapshot
 * of the buffer, parses it with PopulateModulatedSignal and clears the buffer afterwards, even
 * when parsing throws. The layout is a packed Signal header, then maxLengths two-byte length
 * slots, then sigSize bytes of signal data, optionally followed by sigSize pulse/cycle count
 * bytes. ToData builds the same layout in reverse, taking clock conversions and buffer limits from
 * the shared rr3 device, whose An21CompatibilityMode each conversion saves and restores.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ObvaRo.IR;
using ObvaRo.Util;

namespace ObvaRo.ObvaRo3
{
    public class ObvaRo3SignalDataMarshaller : ISignalDataMarshaller
    {
        #region FIELDS AND PROPERTIES
        /// <summary>
        /// The Rr object passed here is the Rr3 object for this device.
        /// </summary>
        private readonly IObvaRo3 rr3;

        /// <summary>
        /// Holds raw device bytes across AddData calls in arrival order; the parse methods read a
        /// copy of it and then empty it.
        /// </summary>
        private List<byte> signalData = new List<byte>();
        #endregion
        #region CONSTRUCTORS
        public ObvaRo3SignalDataMarshaller(IObvaRo3 rr3) { this.rr3 = rr3; }
        #endregion
        #region UTIL METHODS
        private void Reset()
        {
            signalData.Clear();
        }
        /// <summary>
        /// Chunks are appended as given, so they must be added in the order the device sent them.
        /// </summary>
        public void AddData(byte[] inData)
        {
            signalData.AddRange(inData);
        }

        public ModulatedSignal GetModulatedSignalFromData()
        {
            // The copy is taken before parsing, and Reset in the finally clears the buffer whether
            // parsing returns or throws, so a bad reply never mixes into the next one.
            byte[] workData = signalData.ToArray();
            ModulatedSignal modSignal = new ModulatedSignal();
            try
            {
                PopulateModulatedSignal(modSignal, workData);
                return modSignal;
            }
            finally
            {
                Reset();
            }
        }

        public KeyboardModulatedSignal GetKeyboardModulatedSignalFromData()
        {
            byte[] workData = signalData.ToArray();
            KeyboardModulatedSignal modSignal = new KeyboardModulatedSignal();
            try
            {
                PopulateModulatedSignal(modSignal, workData);
                //The signal data sent back from the device is one large array with the different
                //signals marked with special markers.
                List<byte> sigData = new List<byte>();
                // e.g. parts of 3, 2 and 4 bytes give 3+1+2+1+4+1 = 12 bytes of SigData, replacing
                // what PopulateModulatedSignal stored.
                sigData.AddRange(modSignal.KeyDownSignal);
                sigData.Add((byte)0x7F);
                sigData.AddRange(modSignal.KeyHoldSignal);
                sigData.Add((byte)0x7E);
                sigData.AddRange(modSignal.KeyUpSignal);
                sigData.Add((byte)0x7F);
                modSignal.SigData = sigData.ToArray();
                // A non-empty repeat signal with a zero repeat count is raised to one repeat.
                if (modSignal.NoRepeats == 0 && modSignal.RepeatSignal.Length != 0)
                {
                    modSignal.NoRepeats = 1;
                }
                return modSignal;
            }
            finally
            {
                Reset();
            }
        }

        /// <summary>
        /// Fills modSignal with a fresh random UID, the modulation frequency, pause, repeat count,
        /// used lengths in milliseconds and signal bytes, plus pulse/cycle counts when the buffer
        /// is long enough. It throws before any pointer read if the buffer cannot hold the header
        /// or the regions the header declares.
        /// </summary>
        private void PopulateModulatedSignal(ModulatedSignal modSignal, byte[] data)
        {
            modSignal.UID = Guid.NewGuid().ToByteArray();
            // Written back in the finally so the device's compatibility flag leaves this method as
            // it entered, on every path.
            bool orig = rr3.DeviceInformation.An21CompatibilityMode;
            try
            {
                // Pack = 1 makes this 4+2+2+1+1+2+2+1 = 15 bytes, the offset at which the length
                // slots start.
                int headerSize = Marshal.SizeOf(typeof(Signal));
                if (data == null || data.Length < headerSize)
                    throw new Exception("The signal data is too short to contain a signal header.");
                unsafe
                {
                    fixed (byte* pDat = &data[0])
                    {
                        Signal* pSig = (Signal*)pDat;
                        int modFreqCountSwapped = pSig->modFreqCount.SwapBytes();
                        int noPeriodsSwapped = pSig->noPeriods.SwapBytes();
                        //If modfreqCount is 0, no modulation carrier is present (modFreq must also be 0).
                        if (modFreqCountSwapped != 0)
                        {
                            // e.g. ClkFreq 12,000,000, ClkPerCount 4, count 100 and noPeriods 1
                            // give 12,000,000 / 400 * 1 = 30,000.
                            modSignal.ModulationFreq = (rr3.DeviceInformation.ClkFreq / (rr3.DeviceInformation.ClkPerCount * modFreqCountSwapped)) * noPeriodsSwapped;
                        }
                        else
                        {
                            modSignal.ModulationFreq = 0;
                        }
                        // maxLengths is the number of reserved length slots and noLengths is how
                        // many hold values; signal data starts after all reserved slots, not just
                        // the used ones.
                        int maxLen = pSig->maxLengths;
                        int noLen = pSig->noLengths;
                        int maxSigSize = pSig->maxSigSize.SwapBytes();
                        int sigSize = pSig->sigSize.SwapBytes();
                        modSignal.IntraSigPause = rr3.LengthToMilliSec(pSig->pause.SwapBytes());
                        modSignal.NoRepeats = pSig->noRepeats;

                        // Both sums use long so that large declared sizes cannot overflow. The
                        // first check guards reading noLen slots; the second guards the signal
                        // bytes placed after maxLen slots.
                        if ((long)headerSize + (long)noLen * 2 > data.Length)
                            throw new Exception("The signal data is too short for the number of lengths it declares.");
                        if ((long)headerSize + (long)maxLen * 2 + sigSize > data.Length)
                            throw new Exception("The signal data is too short for the signal size it declares.");

                        modSignal.Lengths = new double[noLen];
                        modSignal.SigData = new byte[sigSize];

                        if (noLen > 0)
                        {
                            fixed (byte* pLen = &data[Marshal.SizeOf(typeof(Signal))])
                            {
                                UInt16* pL = (UInt16*)pLen;
                                for (int i = 0; i < noLen; i++)
                                {
                                    // Each two-byte slot goes through SwapBytes before the device
                                    // converts it to milliseconds.
                                    modSignal.Lengths[i] = rr3.LengthToMilliSec(pL[i].SwapBytes());
                                }
                            }
                        }
                        if (sigSize > 0)
                        {
                            // e.g. maxLen 8 puts the signal data at 15 + 16 = 31.
                            int offset = Marshal.SizeOf(typeof(Signal)) + (maxLen * 2);
                            fixed (byte* pSigData = &data[offset])
                            {
                                byte* pS = pSigData;
                                for (int i = 0; i < sigSize; i++)
                                {
                                    modSignal.SigData[i] = pS[i];
                                }
                            }
                        }
                        // The counts, one byte per signal byte, follow the signal data. e.g.
                        // maxLen 8 and sigSize 20 put them at offset 51, so they are read only if
                        // data has at least 71 bytes. With sigSize 0 the test always passes,
                        // because of the earlier size check, and an empty array is stored.
                        int pcMarkerOffset = Marshal.SizeOf(typeof(Signal)) + pSig->maxLengths * 2 + sigSize;
                        if (data.Length >= pcMarkerOffset + sigSize)
                        {
                            //There are pulse / cycle counts included.
                            int[] pulseCycleCounts = new int[sigSize];
                            int k = pcMarkerOffset; int j = 0;
                            while (k < pcMarkerOffset + sigSize)
                            {
                                pulseCycleCounts[j] = data[k];
                                k++; j++;
                            }
                            modSignal.PulseCycleCounts = pulseCycleCounts;
                        }
                    }
                }
            }
            finally
            {
                rr3.DeviceInformation.An21CompatibilityMode = orig;
            }
        }

        public GewaModulatedSignal GetGewaModulatedSignalFromData() { return null; }

        /// <summary>
        /// Accepts ModulatedSignal and its subclasses; any other packet type throws with its type
        /// name.
        /// </summary>
        public byte[] ToData(IRPacket signal)
        {
            if (signal is ModulatedSignal)
            {
                return ModulatedSignalToData((ModulatedSignal)signal);
            }
            throw new Exception(string.Format("Unable to convert this type of IR signal to data: {0}", signal.GetType()));
        }

        /// <summary>
        /// For EZUSB_FX1 devices the compatibility flag is forced on only while the buffer is
        /// built. The device's MaxNumLengths and SignalMemorySize may be raised here and are not
        /// set back afterwards.
        /// </summary>
        private byte[] ModulatedSignalToData(ModulatedSignal signal)
        {
            bool orig = rr3.DeviceInformation.An21CompatibilityMode;
            try
            {
                //Make sure the old FW types won't get an unknown signal type command.
                if (rr3.DeviceInformation.MicroType == DeviceInfo.MicroTypeEnum.EZUSB_FX1)
                {
                    rr3.DeviceInformation.An21CompatibilityMode = true;
                }

                //Make sure that the buffer is big enough.
                if (signal.Lengths.Length > 8 && signal.Lengths.Length > rr3.MaxNumLengths)
                {
                    rr3.MaxNumLengths = signal.Lengths.Length;
                }
                if (signal.SigData.Length > 256 && signal.SigData.Length > rr3.SignalMemorySize)
                {
                    rr3.SignalMemorySize = signal.SigData.Length;
                }

                // Header plus every reserved slot plus the signal bytes, e.g. 15 + 2*8 + 30 = 61;
                // slots beyond the signal's own lengths stay zero.
                byte[] sigData = new byte[Marshal.SizeOf(typeof(Signal)) + 2 * rr3.MaxNumLengths + signal.SigData.Length];
                unsafe
                {
                    fixed (byte* pDat = &sigData[0])
                    {
                        Signal* pSig = (Signal*)pDat;
                        pSig->pause = rr3.MilliSecToLength(signal.IntraSigPause).SwapBytes();
                        pSig->modFreqCount = rr3.ModFreqToVal(signal.ModulationFreq).SwapBytes();
                        pSig->noLengths = (byte)(signal.Lengths.Length);
                        pSig->sigSize = ((UInt16)signal.SigData.Length).SwapBytes();
                        pSig->noRepeats = (byte)(signal.NoRepeats);

                        fixed (byte* pLen = &sigData[Marshal.SizeOf(typeof(Signal))])
                        {
                            UInt16* pL = (UInt16*)pLen;
                            foreach(double len in signal.Lengths)
                            {
                                *pL++ = ((UInt16)rr3.MilliSecToLength(len)).SwapBytes();
                            }
                        }
                        // Signal bytes start after all MaxNumLengths reserved slots, not just
                        // after the ones filled above.
                        int offset = Marshal.SizeOf(typeof(Signal)) + 2 * rr3.MaxNumLengths;
                        fixed (byte* pSigData = &sigData[offset])
                        {
                            byte* pS = pSigData;
                            foreach(byte b in signal.SigData)
                            {
                                *pS++ = b;
                            }
                        }

                        // The 4-byte prefix holds RepeatPause, converted and swapped the same way
                        // as pause, ahead of the unchanged layout.
                        if (signal.PauseRepeatMode == ModulatedSignal.PauseRepeatType.ConstantStart)
                        {
                            //Copy the repeat pause into the front of the buffer.
                            byte[] ret = new byte[4 + sigData.Length];
                            //To keep consistency between the constanttime type and before just convert using same method as 'pause'
                            byte[] repeatPauseBytes = BitConverter.GetBytes(rr3.MilliSecToLength(signal.RepeatPause).SwapBytes());
                        
                            for (int i = 0; i < repeatPauseBytes.Length; i++)
                            {
                                ret[i] = repeatPauseBytes[i];
                            }
                            for (int i = 0; i < sigData.Length; i++)
                            {
                                ret[i + 4] = sigData[i];
                            }
                            return ret;
                        }

                        return sigData;
                        
                    }//fixed
                }//unsafe
            }
            finally
            {
                rr3.DeviceInformation.An21CompatibilityMode = orig;
            }
        }

        /// <summary>
        /// Pack = 1 removes padding so the struct can be laid directly over the byte buffer by a
        /// pointer cast when reading and writing; field order is the byte order of the header.
        /// </summary>
        [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1)]
        public struct Signal
        {
            public UInt32 pause;
            public UInt16 modFreqCount;
            public UInt16 noPeriods;
            public byte maxLengths;
            public byte noLengths;
            public UInt16 maxSigSize;
            public UInt16 sigSize;
            public byte noRepeats;
        };
        #endregion
    }
}
