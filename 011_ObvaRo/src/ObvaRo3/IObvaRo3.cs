/*
 * Extends IObvaRo with IR signal input through two events carrying SignalEventArgs, measurement
 * tuning properties, and modulated signal output. Conversions run between raw UInt32 lengths and
 * milliseconds, and ModFreqToVal packs a modulation frequency into a UInt16. OutputModulatedSignal
 * has an overload that adds a cacheSignalData flag.
 */
using System;
using ObvaRo.IR;

namespace ObvaRo.ObvaRo3
{
    public interface IObvaRo3 : IObvaRo
    {
        event EventHandler<SignalEventArgs> LearningSignalIn;
        event EventHandler<SignalEventArgs> RCDetectorSignalIn;

        ISignalDataMarshaller SignalDataMarshaller { get; }
        int MaxNumLengths { get; set; }
        int SignalMemorySize { get; set; }
        double MinPauseSize { get; set; }
        double EndOfSignalTimeout { get; set; }
        int LengthMeasurementDelta { get; set; }
        int ModFreqPeriodsToMeasure { get; set; }
        double LengthToMilliSec(UInt32 length);
        UInt32 MilliSecToLength(double millis);
        UInt16 ModFreqToVal(double modFreq);
        /// <summary>
        /// Both input calls take only a timeout and return void, so the call itself hands back no
        /// signal data.
        /// </summary>
        void GetKeyboardModulatedSignal(int timeout);
        void GetModulatedSignal(int timeout);
        void CancelSignalInput();       
        void OutputModulatedSignal(IRPacket outSig);
        void OutputModulatedSignal(IRPacket outSig, bool cacheSignalData);
        bool RCDetectorEnabled { get; set; }
        bool RCInputOneShot { get; set; }
        bool HiSpeedMode { get; set; }
        void ClearRCSignalInQueue();
        void StartTestSignal(double carrierFreq, double dutyCycle);
        void StopTestSignal();
    }
}
