/*
 * COM-facing contract for a version-3 device: capture settings, device and location info, and
 * signal input and output in modulated, IrDA, Pronto or named form.
 */
namespace ObvaRo.CCW {
    public interface ICCWObvaRo3 {
        //function to allow the client to detach event handlers.  
        void UnHookEvents();

        //Indicators
        int MaxNumLengths { get; set; }
        int SignalMemorySize { get; set; }
        bool RCDetectorEnabled { get; set; }

        //Properties
        void ClearRCSignalInQueue();
        CCWRR3DeviceInfo DeviceInformation { get; }
        CCWRR3LocationInfo LocationInformation { get; set; }
        string FirmwareVersion { get; }

        void Blink();
        /// <summary>
        /// Returns nothing, so a captured signal must reach the client by another route, such as
        /// the LearningSignalIn callback in IRR3Events.
        /// </summary>
        void GetModulatedSignal(int timeout);
        void CancelSignalInput();
        void OutputModulatedSignal(ref CCWModulatedSignal outSig);
        void OutputIrDaSignal(ref CCWIrDaSignal outSig);
        void OutputProntoSignal(string prontoSignalData);
        void OutputSignal(string deviceName, string signalName);
        void SetSignalDB(ISignalDB signalDB);
        double EndOfSignalTimeout { get; set; }
        int LengthMeasurementDelta { get; set; }
        int ModFreqPeriodsToMeasure { get; set; }

    }
}
