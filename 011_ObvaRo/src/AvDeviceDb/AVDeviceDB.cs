using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaRo.AvDeviceDb.Decode;
using ObvaRo.AvDeviceDb.Decode.Decoders;
using ObvaRo.IR;

namespace ObvaRo.AvDeviceDb
{
    /// <summary>
    /// The signal database: devices with unique names, saved as XML with the root "AVDeviceDB".
    /// After CreateDecoder it tells captured signals apart by the decoders its devices name.
    /// </summary>
    public class AVDeviceDB
    {
        private List<AVDevice> devices = new List<AVDevice>();
        private readonly DecoderLog decoderLog = new DecoderLog();
        private List<Decoder> decoders = new List<Decoder>();

        public AVDevice[] AVDevices
        {
            get { return devices.ToArray(); }
            set { devices = new List<AVDevice>(value); }
        }

        public bool DecoderLogEnabled
        {
            set { decoderLog.Enabled = value; }
        }

        public TextWriter DecoderLogOutput
        {
            set { decoderLog.Output = value; }
        }

        /// <summary>
        /// A device whose name is already in the database is refused with an ArgumentException.
        /// </summary>
        public void AddAVDevice(AVDevice device)
        {
            if (GetAVDevice(device.Name) != null)
                throw new ArgumentException("A device with the name " + device.Name + " already exists.");
            devices.Add(device);
        }

        /// <summary>
        /// Two devices of one name come only from a rename to a name in use: refused as on add, before anything is removed.
        /// </summary>
        public void RemoveAVDevice(string name)
        {
            if (devices.Count(d => d.Name == name) > 1)
                throw new ArgumentException("A device with the name " + name + " already exists.");
            devices.RemoveAll(d => d.Name == name);
        }

        public void RemoveAVDevice(AVDevice device)
        {
            devices.Remove(device);
        }

        public AVDevice GetAVDevice(string name)
        {
            return devices.Find(d => d.Name == name);
        }

        public string[] GetAVDeviceNames()
        {
            return devices.Select(d => d.Name).ToArray();
        }

        /// <summary>
        /// Null when the device or the signal is not there.
        /// </summary>
        public IRPacket GetIRPacket(string deviceName, string signalName)
        {
            return GetAVDevice(deviceName)?.GetSignal(signalName);
        }

        public static string GetNewUniqueDeviceName(AVDeviceDB db)
        {
            return AVDevice.GetUniqueName("New Device", n => db.GetAVDevice(n) != null);
        }

        /// <summary>
        /// One decoder per class named by the devices, each given its devices. A class is found by
        /// its full name or by its name in ObvaRo.AvDeviceDb.Decode.Decoders; an unknown name throws.
        /// </summary>
        public void CreateDecoder()
        {
            var byClass = new Dictionary<string, Decoder>();
            foreach (AVDevice device in devices)
            {
                string cls = device.DecoderClass;
                if (string.IsNullOrEmpty(cls) || cls.Equals("default", StringComparison.OrdinalIgnoreCase))
                    cls = nameof(DefaultDecoder);
                if (!byClass.TryGetValue(cls, out Decoder decoder))
                {
                    Type type = Type.GetType(cls) ?? typeof(Decoder).Assembly.GetType(typeof(DefaultDecoder).Namespace + "." + cls)
                        ?? throw new Exception("Unknown decoder class '" + cls + "' of device " + device.Name + ".");
                    decoder = (Decoder) Activator.CreateInstance(type, decoderLog);
                    byClass.Add(cls, decoder);
                }
                decoder.AddAVDevice(device);
            }
            decoders = byClass.Values.ToList();
        }

        /// <summary>
        /// The key of the first decoder that knows the signal, else an UNKNOWN key; the result is
        /// logged when the decoder log is enabled.
        /// </summary>
        public SignalKey DecodeSignal(ModulatedSignal signal)
        {
            DateTime now = DateTime.Now;
            SignalKey key = decoders.Select(d => d.DecodeSignal(signal, now)).FirstOrDefault(k => k.KeyStatus != SignalKey.Status.UNKNOWN)
                ?? new SignalKey(SignalKey.Status.UNKNOWN);
            decoderLog.Write(now, key.ToString());
            return key;
        }
    }
}
