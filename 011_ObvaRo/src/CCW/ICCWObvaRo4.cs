/*
 * COM-facing contract for a version-4 device: the version-3 signal operations plus explicit
 * Connect and Disconnect, control over which IR outputs are enabled, and version-4 info structs.
 */
namespace ObvaRo.CCW {
    public interface ICCWObvaRo4 {
        //function to allow the client to detach event handlers.  
        void UnHookEvents();

        //Methods
        void Connect();
        void Disconnect();
        bool IsConnected();

        //Methods
        void EnableIROutput(int output);
        void DisableIROutput(int output);
        void SetAllIROutputsEnabled(bool onOff);

        //Indicators
        bool[] EnabledIROutputs { get; set; }

        //Properties
        int NoIROutputs { get; }
        int MaxNumLengths { get; set; }
        int SignalMemorySize { get; set; }
        bool RCDetectorEnabled { get; set; }
        void ClearRCSignalInQueue();
        CCWRR4DeviceInfo DeviceInformation { get; }
        CCWRR4LocationInfo LocationInformation { get; set; }
        string FirmwareVersion { get; }

        //Methods
        void Blink();
        void GetModulatedSignal(int timeout);
        void CancelSignalInput();
        void OutputModulatedSignal(ref CCWModulatedSignal outSig);
        void OutputIrDaSignal(ref CCWIrDaSignal outSig);
        void OutputProntoSignal(string prontoSignalData);
        /// <summary>
        /// The two names match the device and signal name parameters of ISignalDB.GetSignal.
        /// </summary>
        void OutputSignal(string deviceName, string signalName);
        void SetSignalDB(ISignalDB signalDB);

        //Properties
        double EndOfSignalTimeout { get; set; }
        int LengthMeasurementDelta { get; set; }
        int ModFreqPeriodsToMeasure { get; set; }

    }
}
