/*
 * Contract for a signal database: load and save device database files, manage AV devices and their
 * info, store and fetch signals by device and signal name, decode signals, and convert signals and
 * IrDA packets to and from XML.
 */
namespace ObvaRo.CCW {
    public interface ISignalDB {
        void AddDeviceDB(string dbFileName);
        void AddDeviceDB(string dbFileName, bool readWrite);
        void SaveDeviceDB(string dbFileName);
        void AddAVDevice(string avDeviceName);
        void RemoveAVDevice(string avDeviceName);
        CCWAVDeviceInfo GetAVDeviceInfo(string avDeviceName);
        /// <summary>
        /// CCWAVDeviceInfo carries the device name with its details, so no separate name is passed.
        /// </summary>
        void SetAVDeviceInfo(ref CCWAVDeviceInfo newAVDeviceInfo);
        string[] GetDeviceNames();
        string[] GetSignalNames(string avDeviceName);
        void AddSignal(string avDeviceName, ref CCWModulatedSignal newSig, bool overWrite);
        void AddDoubleModSignal(string avDeviceName, ref CCWDoubleModulatedSignal newSig, bool overWrite);
        void RemoveSignal(string avDeviceName, string signalName);
        /// <summary>
        /// Signals are keyed by device name then signal name, the same pair used by AddSignal and
        /// RemoveSignal.
        /// </summary>
        CCWModulatedSignal GetSignal(string avDeviceName, string signalName);
        CCWDoubleModulatedSignal GetDoubleModSignal(string avDeviceName, string signalName);
        CCWIrDaSignal GetIrDaSignal(string avDeviceName, string signalName);
        string DecodeSignal(ref CCWModulatedSignal inSig);
        void SetDebugOutput(string textFile);
        string SignalToXML(ref CCWModulatedSignal inSig);
        CCWModulatedSignal XMLToSignal(string xml);
        string IrDaPacketToXML(ref CCWIrDaSignal inSig);
        CCWIrDaSignal XMLToIrDaPacket(string xml);
        double DecoderSMCreateDelta { get; set; }
        double DecoderSMDecodeDelta { get; set; }
    }
}
