using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.IR;

namespace ObvaRo.AvDeviceDb
{
    /// <summary>
    /// A device of the signal database and the signals of its remote control, kept in the order
    /// they were added. Signal names are unique within a device.
    /// </summary>
    public class AVDevice
    {
        public enum AVDeviceType { TV, SETTOPBOX, DVD, VCR, AUDIO, OTHER }

        public enum SignalTypeEnum { STANDARD, KEYBOARD, XMP1, GEWA }

        /// <summary>
        /// The shift in ms that an RC detector may give the bursts and spaces of a captured signal;
        /// the decoder allows for it when matching.
        /// </summary>
        public struct RcCorrectionData
        {
            public const double DEFAULT_VALUE = 0.16;

            public bool useDefault;
            public double rcCorrVal;

            public RcCorrectionData Clone()
            {
                return this;
            }

            public double Value => useDefault ? DEFAULT_VALUE : rcCorrVal;
        }

        private List<IRPacket> signals = new List<IRPacket>();

        public AVDevice()
        {
        }

        public AVDevice(string name, AVDeviceType type)
        {
            Name = name;
            DeviceType = type;
        }

        public string Name { get; set; }
        public AVDeviceType DeviceType { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceModelNumber { get; set; }
        public string RemoteModelNumber { get; set; }

        /// <summary>
        /// Class name of the decoder for this device's signals; null, empty or "default" for the
        /// decoder that matches against the stored signals.
        /// </summary>
        public string DecoderClass { get; set; }

        public RcCorrectionData RCCorrection { get; set; } = new RcCorrectionData { useDefault = true, rcCorrVal = RcCorrectionData.DEFAULT_VALUE };

        public bool DoubleSignals { get; set; }
        public bool KeyboardSignals { get; set; }
        public bool Xmp1Signals { get; set; }
        public bool GewaSignals { get; set; }

        /// <summary>
        /// If several flags are set, the last of keyboard, XMP1, Gewa wins, as in the device dialog.
        /// </summary>
        public SignalTypeEnum SignalType =>
            GewaSignals ? SignalTypeEnum.GEWA :
            Xmp1Signals ? SignalTypeEnum.XMP1 :
            KeyboardSignals ? SignalTypeEnum.KEYBOARD : SignalTypeEnum.STANDARD;

        public IRPacket[] Signals
        {
            get { return signals.ToArray(); }
            set { signals = new List<IRPacket>(value); }
        }

        /// <summary>
        /// A signal of the same name is replaced in its place when overwrite is set; otherwise
        /// the signal is refused with an ArgumentException.
        /// </summary>
        public void AddSignal(IRPacket signal, bool overwrite)
        {
            int i = signals.FindIndex(s => s.Name == signal.Name);
            if (i < 0)
                signals.Add(signal);
            else if (overwrite)
                signals[i] = signal;
            else
                throw new ArgumentException("A signal with the name " + signal.Name + " already exists in device " + Name + ".");
        }

        public void RemoveSignal(string name)
        {
            signals.RemoveAll(s => s.Name == name);
        }

        public IRPacket GetSignal(string name)
        {
            return signals.Find(s => s.Name == name);
        }

        public string[] GetSignalNames()
        {
            return signals.Select(s => s.Name).ToArray();
        }

        /// <summary>
        /// The names a new device of the type starts with, as the remote controls name their buttons.
        /// </summary>
        public static string[] GetDefaultSignalNameSet(AVDeviceType type)
        {
            const string digits = "0 1 2 3 4 5 6 7 8 9 ", cursor = "MENU UP DOWN LEFT RIGHT OK ",
                volume = "VOLUP VOLDOWN MUTE ", channel = "CHANNELUP CHANNELDOWN ", play = "PLAY PAUSE STOP REWIND FASTFORWARD ";
            string names = "POWER ";
            switch (type)
            {
                case AVDeviceType.TV: names += digits + channel + volume + cursor; break;
                case AVDeviceType.SETTOPBOX: names += digits + channel + cursor + "BACK INFO TVGUIDE RED GREEN YELLOW BLUE"; break;
                case AVDeviceType.DVD: names += play + cursor; break;
                case AVDeviceType.VCR: names += digits + channel + play + "RECORD"; break;
                case AVDeviceType.AUDIO: names += volume; break;
            }
            return names.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string GetNewUniqueSignalName(AVDevice device)
        {
            return GetUniqueName("New Signal", n => device.GetSignal(n) != null);
        }

        /// <summary>
        /// baseName if free, else baseName followed by the first free number from 2.
        /// </summary>
        internal static string GetUniqueName(string baseName, Func<string, bool> taken)
        {
            string name = baseName;
            for (int i = 2; taken(name); i++)
                name = baseName + " " + i;
            return name;
        }
    }
}
