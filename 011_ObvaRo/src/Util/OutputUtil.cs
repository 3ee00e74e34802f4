/*
 * Resolves an output name to an IR device and sends it a signal or a macro. If no device matches
 * the name, it falls back to the IR output groups with that name. Signal databases and macro files
 * are loaded once per file name and kept in caches. The public OutputSignal and OutputMacro
 * overloads check output number, power and repeat count, then hand off to DoOutputSignal or
 * DoOutputMacro. DoOutputSignal sends to IObvaRo4-type hardware through RR4SignalOutput. Most
 * paths that connect a device also record its location in the static rrList, and Dispose walks
 * that list to disconnect them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ObvaRo.AvDeviceDb;
using ObvaRo.IR;
using ObvaRo.IROutput;
using ObvaRo.Macro;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.ObvaRo4.Usb.ObvaRoPico;
using ObvaRo.ObvaRo4.Usb.Rp2040;
using ObvaRo.Util.Serialization;
using ObvaRo.ObvaRo4.Usb;

namespace ObvaRo.Util
{
    #region OutputUtil class

    public class OutputUtil : IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every caller of the singleton. It holds the location of each
        /// device connected by the paths that add to it, and only Dispose reads and clears it.
        /// </summary>
        internal static ObvaRoList rrList = new ObvaRoList();
        private static OutputUtil instance;
        /// <summary>
        /// Creates the single instance on first access. The constructor is private, so this
        /// property is the only way to get one.
        /// </summary>
        public static OutputUtil Instance { get { return instance ?? (instance = new OutputUtil()); } }

        /// <summary>
        /// Keyed by the file name string exactly as passed. Two different spellings of the same
        /// path load and cache the file twice.
        /// </summary>
        private readonly Dictionary<string, AVDeviceDB> deviceDbList = new Dictionary<string, AVDeviceDB>();
        private readonly Dictionary<string, Macro.Macro[]> macroDbList = new Dictionary<string, Macro.Macro[]>();

        private OutputUtil() { }

        #region Helper methods
        
        /// <summary>
        /// Returns the cached database for this file name, or deserializes the XML file and caches
        /// the result. A null result is cached too, so later calls return null again without
        /// rereading the file until RemoveDeviceDB drops the entry.
        /// </summary>
        protected AVDeviceDB GetDeviceDB(string databaseFileName)
        {
            if (deviceDbList.ContainsKey(databaseFileName))
            {
                return deviceDbList[databaseFileName];
            }
            var db = Serializer.AvDeviceDbFromXmlFile(databaseFileName).Object;
            deviceDbList.Add(databaseFileName, db);
            return db;
        }

        /// <summary>
        /// Works the same way as GetDeviceDB but for macro files. A null array is cached as well,
        /// and it stays cached until RemoveMacroDB is called.
        /// </summary>
        protected Macro.Macro[] GetMacroDB(string macroFileName)
        {
            if (macroDbList.ContainsKey(macroFileName))
            {
                return macroDbList[macroFileName];
            }
            var macros = GenericXmlSerializer<Macro.Macro[]>.FromFile(macroFileName).Object;
            macroDbList.Add(macroFileName, macros);
            return macros;
        }

        /// <summary>
        /// Resolution order: name lookup first, and a USB ObvaRo-X is swapped for its ObvaRoX
        /// instance. If outputName parses as an IP address and a location is found there, that
        /// device replaces the name result. Throws rather than returning null when nothing matches.
        /// </summary>
        private static IObvaRo GetObvaRo(string outputName, bool doNetworkLookup)
        {
            var rr = RRUtil.FindObvaRo(outputName, doNetworkLookup);
            if (rr is ObvaRoXUsbDevice)
            {
                rr = ObvaRoX.GetInstance(rr.LocationInformation);
            }
            // check if output is IP address
            if (IPAddress.TryParse(outputName, out IPAddress ip))
            {
                var li = ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(ip, true);
                if(li != null)
                {
                    rr = li.GetObvaRo();
                }
            }
            if (rr == null)
            {
                throw new Exception("No ObvaRo device with name " + outputName + " found.");
            }
            return rr;
        }

        #endregion Helper methods

        /// <summary>
        /// Returns the Name of each location found. The USB-only search is used unless
        /// doNetworkLookup is true.
        /// </summary>
        public string[] ListRedRats(bool doNetworkLookup = false) { return (doNetworkLookup ? RRUtil.FindRedRats() : RRUtil.FindUsbRedRats()).Select(li => li.Name).ToArray(); }
        
        /// <summary>
        /// Returns false on any exception, including when no device is found. A device implementing
        /// IObvaRo4 is connected first if needed and recorded in rrList. The name is then written
        /// through each of the two global-name interfaces it implements. Encoding.ASCII replaces
        /// non-ASCII characters with '?' before they reach the device.
        /// </summary>
        public bool ChangeObvaRoName(string oldName, string newName, bool doNetworkLookup = false)
        {
            try
            {
                var rr = GetObvaRo(oldName, doNetworkLookup);
                if (rr == null) { return false; }

                var rr4 = rr as IObvaRo4;
                if (rr4 != null)
                {
                    if (!rr4.IsConnected)
                    {
                        rr4.Connect();
                        rrList.Add(rr.LocationInformation);
                    }
                    var rriv = rr4 as IObvaRo4_IV;
                    if (rriv != null)
                    {
                        rriv.SetGlobalName(Encoding.ASCII.GetBytes(newName));
                    }
                    var rrx = rr4 as IObvaRoX;
                    if (rrx != null)
                    {
                        rrx.SetGlobalName(Encoding.ASCII.GetBytes(newName));
                    }
                }
                // Updates the local name even for devices without IObvaRo4, so later lookups in
                // this process use the new name.
                rr.LocationInformation.Name = newName;
                return true;
            }
            catch (Exception) { return false; }
        }

        #region OutputSignal methods

        /// <summary>
        /// Passes null for number, power and repeats. RR4SignalOutput therefore decides which
        /// outputs to enable, and DoOutputSignal does not rebuild the signal.
        /// </summary>
        public void OutputSignal(string outputName, string databaseFileName, string deviceName, string signalName, bool doNetworkLookup = false)
        {
            if (string.IsNullOrEmpty(outputName)) { throw new ArgumentNullException("outputName"); }
            // Passing no output number leaves the choice to RR4SignalOutput, which enables all
            // outputs on ObvaRo4-type hardware.
            DoOutputSignal(outputName, null, null, null, databaseFileName, deviceName, signalName, doNetworkLookup);
        }

        /// <summary>
        /// The output power is fixed at 33. For example, if NumIROutputs is 16, numbers 1 to 16 are
        /// accepted and 0 or 17 throw.
        /// </summary>
        public void OutputSignal(string outputName, int outputNumber, string databaseFileName, string deviceName, string signalName, bool doNetworkLookup = false)
        {
            if (string.IsNullOrEmpty(outputName)) { throw new ArgumentNullException("outputName"); }
            // The device is resolved here only to validate the number. DoOutputSignal resolves the
            // name again on its own.
            var rr = GetObvaRo(outputName, doNetworkLookup);
            // This overload casts to IObvaRo4, so other device types fail with
            // InvalidCastException. Valid outputs are 1 to NumIROutputs inclusive.
            if (outputNumber < 1 || outputNumber > ((IObvaRo4)rr).NumIROutputs)
            {
                throw new Exception(string.Format("The output number given is not valid - it must be between 1 and {0} for this device.", ((IObvaRo4)rr).NumIROutputs));
            }
            DoOutputSignal(outputName, outputNumber, 33, null, databaseFileName, deviceName, signalName, doNetworkLookup);
        }

        /// <summary>
        /// An ObvaRoPico is connected before NumIROutputs is read. Power must be 1 to 100 inclusive
        /// for IObvaRo4 devices.
        /// </summary>
        public void OutputSignal(string outputName, int outputNumber, int outputPower, string databaseFileName, string deviceName, string signalName, bool doNetworkLookup = false)
        {
            if (string.IsNullOrEmpty(outputName)) { throw new ArgumentNullException("outputName"); }
            var rr = GetObvaRo(outputName, doNetworkLookup);
            // Devices without IObvaRo4 skip validation, and the given number and power are passed
            // through unchecked.
            if (rr is IObvaRo4)
            {
                var rr4 = (IObvaRo4)rr;
                if (rr is ObvaRoPico)
                { rr.Connect(); }
                if (outputNumber < 1 || outputNumber > rr4.NumIROutputs)
                {
                    throw new Exception(string.Format("The output number given is not valid - it must be between 1 and {0} for this device.", rr4.NumIROutputs));
                }
                if ((outputPower < 1 || outputPower > 100))
                {
                    throw new Exception("The output power given is not valid - it must be between 1 and 100 for this device.");
                }
            }
            DoOutputSignal(outputName, outputNumber, outputPower, null, databaseFileName, deviceName, signalName, doNetworkLookup);
        }

        /// <summary>
        /// Casts to IObvaRo4 the same way as the two-number overload. The repeat count must fit 0
        /// to 255, and DoOutputSignal uses it to build a new signal with that repeat count.
        /// </summary>
        public void OutputSignal(string outputName, int outputNumber, int outputPower, int numberRepeats, string databaseFileName, string deviceName, string signalName, bool doNetworkLookup = false)
        {
            if (string.IsNullOrEmpty(outputName)) { throw new ArgumentNullException("outputName"); }
            var rr = GetObvaRo(outputName, doNetworkLookup);
            if (outputNumber < 1 || outputNumber > ((IObvaRo4)rr).NumIROutputs)
            {
                throw new Exception(string.Format("The output number given is not valid - it must be between 1 and {0} for this device.", ((IObvaRo4)rr).NumIROutputs));
            }
            if (outputPower < 1 || outputPower > 100)
            {
                throw new Exception("The output power given is not valid - it must be between 1 and 100 for this device.");
            }
            if (numberRepeats < 0 || numberRepeats > 255)
            {
                throw new Exception("The numberRepeats parameter value given is not valid - it must be between 0 and 255.");
            }
            DoOutputSignal(outputName, outputNumber, outputPower, numberRepeats, databaseFileName, deviceName, signalName, doNetworkLookup);
        }

        #endregion OutputSignal methods

        #region Macro methods

        /// <summary>
        /// With no output name, the macro runs against the output locations already stored in its
        /// signal actions.
        /// </summary>
        public void OutputMacro(string macroFileName, string macroName)
        {
            DoOutputMacro(macroFileName, macroName, null, null);
        }

        /// <summary>
        /// Passes null number and power, so DoOutputMacro takes the path without an output number
        /// once the name is resolved.
        /// </summary>
        public void OutputMacro(string outputName, string macroFileName, string macroName, bool doNetworkLookup = false)
        {
            if (string.IsNullOrEmpty(outputName)) { throw new ArgumentNullException("outputName"); }
            DoOutputMacro(macroFileName, macroName, null, null, outputName, doNetworkLookup);
        }

        /// <summary>
        /// Uses the same fixed power of 33 as the matching OutputSignal overload.
        /// </summary>
        public void OutputMacro(string outputName, int outputNumber, string macroFileName, string macroName, bool doNetworkLookup = false)
        {
            if (string.IsNullOrEmpty(outputName)) { throw new ArgumentNullException("outputName"); }
            var rr = GetObvaRo(outputName, doNetworkLookup);
            if (outputNumber < 1 || outputNumber > ((IObvaRo4)rr).NumIROutputs)
            {
                throw new Exception(string.Format("The output number given is not valid - it must be between 1 and {0} for this device.", ((IObvaRo4)rr).NumIROutputs));
            }
            DoOutputMacro(macroFileName, macroName, outputNumber, 33, outputName, doNetworkLookup);
        }

        public void OutputMacro(string outputName, int outputNumber, int outputPower, string macroFileName, string macroName, bool doNetworkLookup = false)
        {
            if (string.IsNullOrEmpty(outputName)) { throw new ArgumentNullException("outputName"); }
            var rr = GetObvaRo(outputName, doNetworkLookup);
            if (outputNumber < 1 || outputNumber > ((IObvaRo4)rr).NumIROutputs)
            {
                throw new Exception(string.Format("The output number given is not valid - it must be between 1 and {0} for this device.", ((IObvaRo4)rr).NumIROutputs));
            }
            if (outputPower < 1 || outputPower > 100)
            {
                throw new Exception("The output power given is not valid - it must be between 1 and 100 for this device.");
            }
            DoOutputMacro(macroFileName, macroName, outputNumber, outputPower, outputName, doNetworkLookup);
        }

        #endregion Macro methods

        /// <summary>
        /// Loads the database through the cache, so a file read once is not read again here.
        /// </summary>
        public string[] ListDevices(string databaseFileName)
        {
            if (string.IsNullOrEmpty(databaseFileName)) { throw new ArgumentNullException("databaseFileName"); }
            var db = GetDeviceDB(databaseFileName);
            if (db == null) { throw new Exception("Unable to load IR signal database file: " + databaseFileName); }
            return db.GetAVDeviceNames();
        }
        /// <summary>
        /// Returns macro names in the order they appear in the loaded array. Duplicates are kept.
        /// </summary>
        public List<string> ListMacros(string macroFileName)
        {
            if (string.IsNullOrEmpty(macroFileName)) { throw new ArgumentNullException("macroFileName"); }
            var macros = GetMacroDB(macroFileName);
            if (macros == null) { throw new Exception("Unable to load Macro file: " + macroFileName); }
            var macroList = new List<string>();
            foreach (var macro in macros) { macroList.Add(macro.Name); }
            return macroList;
        }

        /// <summary>
        /// Both names are required. The device lookup happens in the cached database.
        /// </summary>
        public string[] ListSignals(string databaseFileName, string deviceName)
        {
            if (string.IsNullOrEmpty(databaseFileName)) { throw new ArgumentNullException("databaseFileName"); }
            if (string.IsNullOrEmpty(deviceName)) { throw new ArgumentNullException("deviceName"); }

            var db = GetDeviceDB(databaseFileName);
            if (db == null) { throw new Exception("Unable to load IR signal database file: " + databaseFileName); }
            var dev = db.GetAVDevice(deviceName);
            if (dev == null) { throw new Exception("Device " + deviceName + " not found in data file " + databaseFileName + "."); }
            return dev.GetSignalNames();
        }

        /// <summary>
        /// A failure to resolve the name is swallowed so the name can be tried as an output group.
        /// The exception is thrown only when neither a device nor a group matches. Device
        /// resolution comes before the database is loaded, so an unknown output fails before the
        /// file is read.
        /// </summary>
        private void DoOutputSignal(string outputName, int? outputNumber, int? outputPower, int? numberRepeats, string databaseFileName, string deviceName, string signalName, bool doNetworkLookup)
        {
            if (string.IsNullOrEmpty(databaseFileName)) { throw new ArgumentNullException("databaseFileName"); }
            if (string.IsNullOrEmpty(deviceName)) { throw new ArgumentNullException("deviceName"); }
            if (string.IsNullOrEmpty(signalName)) { throw new ArgumentNullException("signalName"); }

            IObvaRo rr;
            try { rr = GetObvaRo(outputName, doNetworkLookup); }
            catch (Exception) { rr = null; }
            // Try to look for outputs group
            IROutputGroup[] outputGroups = null;
            if (rr == null)
            {
                outputGroups = RRUtil.FindOutputGroups(outputName);
                if (!outputGroups.Any()) { throw new Exception("No ObvaRo device or IR output group with name " + outputName + " found."); }
            }
            var db = GetDeviceDB(databaseFileName);
            if (db == null) { throw new Exception("Unable to load IR signal database file: " + databaseFileName); }
            var dev = db.GetAVDevice(deviceName);
            if (dev == null) { throw new Exception("Device " + deviceName + " not found in data file " + databaseFileName + "."); }
            var signal = dev.GetSignal(signalName);
            if (signal == null) { throw new Exception("Signal " + signalName + " not found for device file " + deviceName + "."); }

            // With repeats, the signal from the database is replaced by a copy built for that
            // count. With null, it is sent as stored.
            if (numberRepeats != null)
            {
                signal = ModulatedSignal.CreateSignalOfRepeatCount(signal, (int)numberRepeats);
            }

            // Output the signal.

            if (rr is IObvaRo4)
            {
                // No group is passed, so outputNumber and outputPower decide which outputs are
                // enabled.
                RR4SignalOutput(rr as IObvaRo4, null, outputNumber, outputPower, signal);
            }
            else if (rr is IObvaRo3)
            {
                // outputNumber and outputPower play no part for this device type. Only the signal
                // is sent.
                var rr3 = rr as IObvaRo3;
                // Only modulated or double signals are sent to an ObvaRo3. Other packet types are
                // skipped without error.
                if (signal is ModulatedSignal || signal is DoubleSignal)
                {
                    rr3.OutputModulatedSignal(signal);
                }
            }
            else if (outputGroups != null)
            {
                // if doing output to receiver groups it is because some devices are IRBlaster boards
                // connected directly to the sockets - these need the OC enables set
                foreach (var outputGroup in outputGroups)
                {
                    // Each group belongs to a parent device. A USB ObvaRo-X must be reached
                    // through ObvaRoX.GetInstance rather than the location's own GetObvaRo.
                    var li = outputGroup.ParentLocationInfo;
                    // handle usb-connected ObvaRo-X
                    IObvaRo4 rr4;
                    if(li is ObvaRoXUsbLocationInfo)
                    {
                        rr4 = ObvaRoX.GetInstance(li);
                    }
                    else
                    {
                        rr4 = (li.GetObvaRo() as IObvaRo4);
                    }
                    // The group enables its own outputs on rr4, so no number or power is passed.
                    RR4SignalOutput(rr4, outputGroup, null, null, signal);
                }
            }
            else { throw new Exception("Do not have an IR output set."); }
        }

        /// <summary>
        /// Runs in one of three modes. With output groups it runs once per group and returns. With
        /// a named device it points every signal action at that device. With no name it uses the
        /// locations already in the macro. outputNumber and outputPower only matter when no group
        /// was found.
        /// </summary>
        private void DoOutputMacro(string macroFileName, string macroName, int? outputNumber, int? outputPower, string outputName = null, bool doNetworkLookup = false)
        {
            if (string.IsNullOrEmpty(macroFileName)) { throw new ArgumentNullException("macroFileName"); }
            if (string.IsNullOrEmpty(macroName)) { throw new ArgumentNullException("macroName"); }

            IObvaRo rr = null;
            IROutputGroup[] outputGroups = null;
            if (outputName != null)
            {
                try { rr = GetObvaRo(outputName, doNetworkLookup); }
                catch (Exception) { rr = null; }
                // Try to look for outputs group
                if (rr == null)
                {
                    outputGroups = RRUtil.FindOutputGroups(outputName);
                    if (!outputGroups.Any()) { throw new Exception("No ObvaRo device or IR output group with name " + outputName + " found."); }
                }
            }
            var macros = GetMacroDB(macroFileName);
            if (macros == null) { throw new Exception("Unable to load Macro file: " + macroFileName); }
            // Comparison is ordinal and case-sensitive. SingleOrDefault throws
            // InvalidOperationException if two macros in the file share the name.
            var macro = macros.SingleOrDefault(m => m.Name.Equals(macroName));
            if (macro == null) { throw new Exception("Macro " + macroName + " not found in data file " + macroFileName + "."); }

            if (outputGroups != null)
            {
                foreach (var opGroup in outputGroups)
                {
                    var li = opGroup.ParentLocationInfo;
                    // handle usb-connected ObvaRo-X
                    if (li is ObvaRoXUsbLocationInfo)
                    {
                        rr = ObvaRoX.GetInstance(li);
                    }
                    else
                    {
                        rr = li.GetObvaRo();
                    }

                    // Connections made here are recorded so Dispose can close them later.
                    if (!rr.IsConnected)
                    {
                        rr.Connect();
                        rrList.Add(rr.LocationInformation);
                    }

                    // This changes the SignalAction objects inside the cached macro array. The
                    // location set here stays in effect for later runs of that macro from the same
                    // cache entry.
                    foreach (var ma in macro.MacroActions)
                    {
                        var sa = ma as SignalAction;
                        if (sa != null) { sa.IROutputLocation = opGroup.ParentLocationInfo; }
                    }

                    // Blocks until the macro finishes for this group before moving to the next.
                    // Exceptions from the macro come back wrapped in an AggregateException.
                    Task.Run(() => macro.ExecuteAsync(opGroup)).Wait();
                }
                // Returning here skips the outputNumber and outputPower handling below.
                return;
            }

            if (outputName != null)
            {
                // rr comes from the GetObvaRo call above, since outputGroups was null and
                // outputName was set.
                if (!rr.IsConnected)
                {
                    rr.Connect();
                    rrList.Add(rr.LocationInformation);
                }
                foreach (var ma in macro.MacroActions)
                {
                    var sa = ma as SignalAction;
                    if (sa != null) { sa.IROutputLocation = rr.LocationInformation; }
                }
            }

            // An explicit output number requires a power. Overloads that give a number without a
            // power pass 33, so the null check only catches direct calls.
            if (outputNumber != null)
            {
                if (outputPower == null) { throw new ArgumentNullException("outputPower"); }
                Task.Run(() => macro.ExecuteAsync((int)outputNumber, (int)outputPower)).Wait();
            }
            else
            {
                // get the RR from the SignalActions
                foreach (var ma in macro.MacroActions)
                {
                    // Connects each device that a signal action targets, skipping actions with no
                    // location, so the macro runs only against connected devices.
                    var sa = ma as SignalAction;
                    if (sa != null && sa.IROutputLocation != null)
                    {
                        rr = sa.IROutputLocation.GetObvaRo();
                        if (!rr.IsConnected)
                        {
                            rr.Connect();
                            rrList.Add(rr.LocationInformation);
                        }
                    }
                }
                // Runs with each action's own location, since no number or power is given.
                Task.Run(() => macro.ExecuteAsync()).Wait();
            }
        }

        /// <summary>
        /// Holds the device lock for the whole sequence: connect, enable outputs, send, disable
        /// all. The finally releases the lock even when a step throws.
        /// </summary>
        internal void RR4SignalOutput(IObvaRo4 rr4, IROutputGroup og, int? outputNumber, int? outputPower, IRPacket signal)
        {
            try
            {
                rr4.LockRR4();
                if (!rr4.IsConnected)
                {
                    rr4.Connect();
                    rrList.Add(rr4.LocationInformation);
                }

                // With a group, the group chooses outputs. Without one, a given number enables
                // that single output at the given power.
                if (og == null)
                {
                    if (outputNumber == null)
                    {
                        // only do the all sockets hack for some targets
                        if (LocationInfo.IsObvaRo4(rr4.LocationInformation.RRType))
                        {
                            rr4.SetAllIROutputsEnabled(true);
                        }

                    }
                    else
                    {
                        // A number without a power is rejected before any output is enabled.
                        if (outputPower == null) { throw new ArgumentNullException("outputPower"); }
                        rr4.EnableIROutput((int)outputNumber, (int)outputPower);
                    }
                }
                else
                {
                    og.EnableOutputs(rr4);
                }

                // Sending goes through the IObvaRo3 interface, so the device must implement it as
                // well. Other packet types are not sent.
                if (signal is ModulatedSignal || signal is DoubleSignal)
                {
                    ((IObvaRo3)rr4).OutputModulatedSignal(signal);
                }

                // Every call ends with all outputs off, so the next call starts from nothing
                // enabled. If the send throws, this step is skipped, but the lock is still
                // released.
                rr4.SetAllIROutputsEnabled(false);
            }
            finally
            {
                rr4.ReleaseRR4();
            }
        }

        /// <summary>
        /// Retrieves the specified ObvaRo and disconnects it. Subsequent use will require connecting again.
        /// </summary>
        /// <param name="outputName">The name of the specified ObvaRo</param>
        /// <exception cref="ArgumentNullException">The outputName is null</exception>
        /// <exception cref="Exception">No ObvaRo device with name <paramref name="outputName"/> was found.</exception>
        public void DisconnectObvaRo(string outputName)
        {
            if (string.IsNullOrEmpty(outputName)) { throw new ArgumentNullException("outputName"); }
            // Always resolves without network lookup.
            var rr = GetObvaRo(outputName, false);
            if (rr == null) { throw new Exception("No ObvaRo device with name " + outputName + " found."); }
            rr.Disconnect();
        }

        /// <summary>
        /// Dropping the entry makes the next GetDeviceDB call read the file again, which picks up
        /// any changes made on disk. Unknown names are ignored.
        /// </summary>
        public void RemoveDeviceDB(string databaseFileName)
        {
            if (deviceDbList.ContainsKey(databaseFileName))
            {
                deviceDbList.Remove(databaseFileName);
            }
        }

        /// <summary>
        /// Same as RemoveDeviceDB for the macro cache. Macro actions whose locations were changed
        /// in memory are discarded with the entry.
        /// </summary>
        public void RemoveMacroDB(string macroFileName)
        {
            if (macroDbList.ContainsKey(macroFileName))
            {
                macroDbList.Remove(macroFileName);
            }

        }

        /// <summary>
        /// Resolves each recorded location the same way the send paths do, using
        /// ObvaRoX.GetInstance for a USB ObvaRo-X, and then disconnects it. The caches and the
        /// singleton instance are kept. If a Disconnect throws, the remaining devices are not
        /// disconnected and rrList is not cleared.
        /// </summary>
        public void Dispose()
        {
            var rrs = rrList.Values.Select(li => li is ObvaRoXUsbLocationInfo ? ObvaRoX.GetInstance(li) : li.GetObvaRo()).ToList();
            foreach (var rr in rrs) { rr.Disconnect(); }
            rrList.Clear();
        }
    }


    #endregion OutputUtil class

}
