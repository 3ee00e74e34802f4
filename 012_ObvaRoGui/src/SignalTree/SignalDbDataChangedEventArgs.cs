/*
 * Event data for a change to the signal database: the kind of change, plus optional old and new
 * device names, old and new signals, and a new file name.
 */
using System;
using ObvaRo.IR;

namespace ObvaRo.Gui.SignalTree
{
    public class SignalDbDataChangedEventArgs : EventArgs
    {  
        public enum DataChangeTypeEnum
        {
            General,
            DeviceDeleted,
            DeviceAdded,
            SignalDeleted,
            SignalChanged,
            FileChanged
        }  
        
        public SignalDbDataChangedEventArgs()
        {
            // General is the type reported when a sender does not set one.
            DataChangeType = DataChangeTypeEnum.General;
        }
        
        public DataChangeTypeEnum DataChangeType { get; set; }
        public string OldDeviceName { get; set; }
        public string NewDeviceName { get; set; }
        public IRPacket OldSignal { get; set; }
        public IRPacket NewSignal { get; set; }
        public string NewFilename { get; set; }
    }
}
