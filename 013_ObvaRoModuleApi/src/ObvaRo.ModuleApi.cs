/*
 * Manages TI RF4CE module boards: it opens and configures them, keeps one profile controller per
 * module serial number, discovers and pairs targets, sends key commands, and copies pairing state
 * into a database. OpenModule initializes a module and then calls SyncConfigState, which rebuilds
 * the profile controller from the config already on the module, and SyncDbWithModule, which writes
 * the module's pair table to the database. Most public operations look up the module with
 * CheckAndGetModule and its controller in rf4CEProfiles, so they throw until a config has been
 * applied through SetConfig or recovered on open. Pairing changes reported by a controller are
 * written to the database before they are forwarded to listeners. Each database step gets its own
 * IDbService from the factory and disposes it when the step ends.
 */
using ObvaRo.Module;
using ObvaRo.ModuleApi.Db;
using ObvaRo.ModuleApi.Db.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.RF4CE;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.MSO;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZID;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZRC;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Structs;
using ZidHidCode = ObvaRo.ModuleApi.Module.RF4CE.ZidUtil.ZidHidCode;

namespace ObvaRo.ModuleApi
{
    public class Rf4ceApi : ModuleApi
    {
        /// <summary>
        /// Category string passed to every Trace call in this class, so its trace output can be
        /// filtered as one group.
        /// </summary>
        public const String traceCat = "RF4CE API";

        /// <summary>
        /// Raised only while Discover is running, because the handler that forwards profile
        /// discovery responses is attached just before profile.Discover and detached just after it.
        /// </summary>
        public event EventHandler<NlmeDiscoveredEvent> DiscoveryEvent;
        /// <summary>
        /// Keyed by module serial number, so each module has at most one controller. Entries are
        /// added only by SetModuleProfileController and removed only by
        /// RemoveModuleProfileController.
        /// </summary>
        protected readonly IDictionary<int, IRF4CEProfile> rf4CEProfiles = new Dictionary<int, IRF4CEProfile>();

        /// <summary>
        /// The config service reads configs from the relative directory Config/RF4CE, which
        /// resolves against the process's current directory.
        /// </summary>
        public Rf4ceApi(Func<IDbService> dbServiceFactory): base(dbServiceFactory, new RfConfigService(new System.IO.DirectoryInfo("Config/RF4CE")))
        {
            DiscoveryCount = 1;
            MinimumDiscoveryPeriod = 500;
        }

        /// <summary>
        /// Resets the module through its host, blocks the calling thread for a fixed 2000 ms, and
        /// then runs Init again. It leaves rf4CEProfiles and the open-module list unchanged.
        /// </summary>
        public override void ResetModule(IModuleBoard module)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "ResetModule()", traceCat);
            int serialNumber = module.DeviceInformation.SerialNumber;
            TIRF4CE rf4ceModule = CheckAndGetModule(serialNumber);

            // start with a reset of the sled as this will kick out any ongoing pairing etc
            rf4ceModule.Host.ResetModule(rf4ceModule.PositionId, false);
            System.Threading.Thread.Sleep(2000);
            rf4ceModule.Init();
        }

        /// <summary>
        /// The module from GetModule is cast with 'as', so a module of another type throws the same
        /// exception as a missing one.
        /// </summary>
        private TIRF4CE CheckAndGetModule(int serialNumber)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "CheckAndGetModule()", traceCat);
            TIRF4CE rf4ceModule = GetModule(serialNumber) as TIRF4CE;
            if (rf4ceModule is null)
            {
                throw new Exception($"No TI RF4CE module found with serial number '{serialNumber}'");
            }
            return rf4ceModule;
        }

        /// <summary>
        /// An entry exists only after SetConfig or SyncConfigState has applied a config, so a
        /// module that is open but has no config ends up in this exception.
        /// </summary>
        public IRF4CEProfile GetProfileController(int serialNumber)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "GetProfileController()", traceCat);
            if (rf4CEProfiles.ContainsKey(serialNumber))
            {
                return rf4CEProfiles[serialNumber];
            }
            else
            {
                throw new Exception($"Do not have a profile controller for module {serialNumber}. Maybe the module has not been configured?");
            }
        }

        /// <summary>
        /// A board that is not a TIRF4CE is ignored without an error. For a module that is already
        /// open, only the config and database syncs are run again, with no Connect or Init.
        /// </summary>
        public override void OpenModule(IModuleBoard module, bool resetModule = false)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "OpenModule()", traceCat);
            TIRF4CE rf4ceModule = module as TIRF4CE;
            if (rf4ceModule is null)
            {
                return;
            }
            if (openModules.Contains(rf4ceModule))
            {
                SyncConfigState(rf4ceModule);
                SyncDbWithModule(rf4ceModule);
                return;
            }

            IModuleHost moduleHost = module.Host;
            moduleHost.Connect();
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "Connected to ObvaRo device (ModuleHost) - " + moduleHost.LocationInformation.Name, traceCat);

            // The lock covers Init and every sync step, and the finally block releases it even if
            // one of them throws. In that case the module is not added to openModules, so the next
            // call runs the full open sequence again.
            module.LockModule();
            try
            {
                rf4ceModule.Init();

                // The config must be synced before the database, because SyncDbWithModule falls
                // back to the module's config name for pairs that have no recorded config.
                SyncConfigState(rf4ceModule);

                SyncModuleInfoForHost(moduleHost);
                SyncDbWithModule(rf4ceModule);

                Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "RF4CE module opened.", traceCat);
                // Reached only after every step above has succeeded.
                openModules.Add(module);
            }
            finally
            {
                module.ReleaseModule();
            }
        }

        // Ensures that the internal RF4CE state matches the state in module.
        private void SyncConfigState(TIRF4CE rf4ceModule)
        {
            // A null, empty or "NULL" name in any letter case means the module has no config. The
            // method then returns and leaves any existing controller in place.
            String currentConfigName = rf4ceModule.GetConfigName();
            if (string.IsNullOrEmpty(currentConfigName) || currentConfigName.Equals("NULL", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // The name must match exactly, including case. A config that is not a
            // TIRF4CEConfigInfo becomes null through 'as' and is handled as not found: the error
            // is logged, not thrown.
            TIRF4CEConfigInfo configInfo = ConfigService.ConfigList.FirstOrDefault(c => string.Equals(c.Name, currentConfigName)) as TIRF4CEConfigInfo;
            if (configInfo is null)
            {
                String msg = "Module has configuration '" + currentConfigName + "' but can't find config info to match.";
                Trace.WriteLineIf(ModuleApi.traceSwitch.TraceError, msg, traceCat);
                return;
            }
            // Passes false as the second argument, where the public SetConfig passes true.
            rf4ceModule.SetConfig(configInfo, false);
            SetModuleProfileController(rf4ceModule, configInfo);
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "Module configured as '" + configInfo.Name + "'", traceCat);
        }

        public override void CloseModule(IModuleBoard module)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "CloseModule()", traceCat);

            // Drops this module's controller before the base class closes the module.
            RemoveModuleProfileController(module as TIRF4CE);

            base.CloseModule(module);
        }

        /// <summary>
        /// Checks run in a set order before anything is locked: the module type, then that the
        /// config exists, then that the module is open. Each failing check throws.
        /// </summary>
        public override void SetConfig(IModuleBoard module, string configName)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "SetConfig()", traceCat);
            TIRF4CE rf4ceModule = module as TIRF4CE;
            if (rf4ceModule is null)
            {
                throw new Exception("Module is null or of wrong type.");
            }
            // Uses the same exact, case-sensitive name match as SyncConfigState.
            TIRF4CEConfigInfo configInfo = ConfigService.ConfigList.FirstOrDefault(c => string.Equals(c.Name, configName)) as TIRF4CEConfigInfo;
            if (configInfo is null)
            {
                String msg = "No config with the name '" + configName + "' found.";
                Trace.WriteLineIf(ModuleApi.traceSwitch.TraceError, msg, traceCat);
                throw new Exception(msg);
            }
            if (!openModules.Contains(rf4ceModule))
            {
                throw new Exception("Module is not open - it needs to be opened first.");
            }
            try
            {
                module.LockModule();
                rf4ceModule.SetConfig(configInfo, true);
                // Replaces the controller only if the new config names a different profile type.
                SetModuleProfileController(rf4ceModule, configInfo);

            }
            finally
            {
                module.ReleaseModule();
            }
        }
        /// <summary>
        /// Clears the config stored on the module, sets startup control to the default state,
        /// resets the module, and then resets and restarts the network layer. The entry in
        /// rf4CEProfiles is left as it is.
        /// </summary>
        public async Task ClearConfigAsync(IModuleBoard module)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "ClearConfig()", traceCat);
            TIRF4CE rf4ceModule = module as TIRF4CE;
            if (rf4ceModule is null)
            {
                throw new Exception("Module is null or of wrong type.");
            }
            if (!openModules.Contains(rf4ceModule))
            {
                throw new Exception("Module is not open - it needs to be opened first.");
            }

            rf4ceModule.SetConfig(null, false);
            rf4ceModule.RtiSetStartupControl(ConfigTable.StartupOptionEnum.SetDefaultState);
            // the upstream library ends with what looks like a hang after the reset
            // wrap it in a task so that the underlying component waits forever while
            // at least the return from this function is allowed to continue
            await Task.Run(()=> {
                ResetModule(module);
            });
            // The network layer is reset and started again only after the module reset has
            // returned.
            rf4ceModule.Rcn.RcnNlmeReset(true);
            rf4ceModule.Rcn.RcnNlmeStart();
            
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo,
                              $"Config cleared on module '{module.DeviceInformation.SerialNumber}'", traceCat);
        }

        /// <summary>
        /// If the module already has a controller whose full type name equals config.ProfileType,
        /// it is kept, so reopening a module does not rebuild it. Otherwise the old controller is
        /// disposed and removed first, which also stops Dictionary.Add below from throwing on a
        /// duplicate key.
        /// </summary>
        private void SetModuleProfileController(TIRF4CE rf4ceModule, TIRF4CEConfigInfo config)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "SetModuleProfileController()", traceCat);
            if (rf4CEProfiles.ContainsKey(rf4ceModule.DeviceInformation.SerialNumber))
            {
                IRF4CEProfile profile = rf4CEProfiles[rf4ceModule.DeviceInformation.SerialNumber];
                if (profile.GetType().FullName == config.ProfileType)
                {
                    return;
                }
                else
                {
                    RemoveModuleProfileController(rf4ceModule);
                }
            }

            IRF4CEProfile profileController = RF4CEProfile.CreateInstance(config, rf4ceModule);
            // The pairing handler is attached before the controller is stored, so every controller
            // in the dictionary reports pairing changes.
            profileController.ParingStateChangeEvent += Rf4ceControllerOnParingStateChangeEventHandler;
            rf4CEProfiles.Add(rf4ceModule.DeviceInformation.SerialNumber, profileController);
        }

        /// <summary>
        /// Detaches the pairing handler, disposes the controller and removes its entry. Nothing
        /// happens when the module has no entry.
        /// </summary>
        private void RemoveModuleProfileController(TIRF4CE rf4ceModule)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "RemoveModuleProfileController()", traceCat);
            if (rf4CEProfiles.ContainsKey(rf4ceModule.DeviceInformation.SerialNumber))
            {
                IRF4CEProfile profile = rf4CEProfiles[rf4ceModule.DeviceInformation.SerialNumber];
                profile.ParingStateChangeEvent -= Rf4ceControllerOnParingStateChangeEventHandler;
                profile.Dispose();
                rf4CEProfiles.Remove(rf4ceModule.DeviceInformation.SerialNumber);
            }
        }

        /// <summary>
        /// A PAIRED change is stored with the module's current config name and the target's address
        /// and index, and an UNPAIRED change deletes the row. Any other state is only forwarded. If
        /// the module can no longer be found, CheckAndGetModule throws and the event is not
        /// forwarded.
        /// </summary>
        private void Rf4ceControllerOnParingStateChangeEventHandler(object sender, PairingEventArgs pea)
        {
            using (IDbService dbService = dbServiceFactory())
            {
                TIRF4CE m = CheckAndGetModule(pea.ModuleSerialNumber);

                if (pea.ParingChange == RF4CEProfile.PairStateEnum.PAIRED)
                {
                    dbService.ModuleService.AddOrUpdateRf4ceModuleTargetPairInfo(pea.ModuleSerialNumber, m.GetConfigInfo().Name, pea.TargetInfo.Address, true, pea.TargetInfo.Index);
                }
                else if (pea.ParingChange == RF4CEProfile.PairStateEnum.UNPAIRED)
                {
                    dbService.ModuleService.DeletePairInfo(pea.ModuleSerialNumber, pea.TargetInfo.Address);
                }
            }

            // Listeners are notified after the database service has been disposed, so the change
            // is already stored when they run.
            OnPairingStateChange(this, pea);
        }

        /// <summary>
        /// Sets the minimun discovery period in ms. During this period discovery responses are collected,
        /// after which the discovery operation ends. If responses are continously received after the period,
        /// it is terminated nonetheless. Default is 500 ms.
        /// </summary>
        public int MinimumDiscoveryPeriod { set; get; }

        /// <summary>
        /// Sets the number of times each channel should be scanned (RF4CE spec). Default is 1.
        /// </summary>
        public int DiscoveryCount { set; get; }

        /// <summary>
        /// Starts sending out discovery commands. If at least one block of period milllisconds has
        /// elapsed since last response, the method terminates. The method returns an IList of responses
        /// on success, null otherwise.
        /// </summary>
        /// <param name="moduleSerialNumber"></param>
        /// <returns>List of discovery responses.</returns>
        public IList<NlmeDiscoveredEvent> Discover(int moduleSerialNumber)
        {
            // Both properties are read here, so changes to them take effect on the next call.
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, $"Discover() - DiscoveryCount={DiscoveryCount}, MinResponsePeriod={MinimumDiscoveryPeriod}.", traceCat);
            using (IDbService dbService = dbServiceFactory())
            {
                TIRF4CE rf4ceModule = CheckAndGetModule(moduleSerialNumber);
                // The scan count is set on the module before each discovery, so a changed
                // DiscoveryCount applies on the next call.
                rf4ceModule.SetDiscoveryCount(DiscoveryCount);

                IRF4CEProfile profile = GetProfileController(moduleSerialNumber);

                // Forwards each response to DiscoveryEvent while the scan runs, so callers can see
                // responses before the full list is returned.
                profile.DiscoveryEvent += ProfileControllerOnDiscoveryEvent;
                IList<NlmeDiscoveredEvent> discoveredEvents = profile.Discover(MinimumDiscoveryPeriod, rf4ceModule.GetConfigInfo());
                profile.DiscoveryEvent -= ProfileControllerOnDiscoveryEvent;
                
                // Every response is stored as an RF4CE target, matched by the string form of its
                // IEEE address. A new target takes its name from the response's UserString, and an
                // existing target keeps its stored name but is still passed to AddOrUpdateTarget.
                foreach (NlmeDiscoveredEvent r in discoveredEvents)
                {
                    DbTargetInfo target =
                        dbService.TargetService.GetTargetsOfConnType(DbTargetInfo.ConnTypeEnum.RF4CE)
                        .FirstOrDefault(t => t.Address == r.IeeeAddress.ToString());
                    if (target is null)
                    {
                        target = new DbTargetInfo
                        {
                            Address = r.IeeeAddress.ToString(),
                            Name = r.UserString,
                            ConnType = DbTargetInfo.ConnTypeEnum.RF4CE
                        };
                    }
                    dbService.TargetService.AddOrUpdateTarget(target);
                }
                return discoveredEvents;
            }
        }

        /// <summary>
        /// Passes the abort on to the module's controller, so it throws if the module has no
        /// config.
        /// </summary>
        public void AbortDiscovery(int moduleSerialNumber)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "AbortDiscovey()", traceCat);
            GetProfileController(moduleSerialNumber).AbortDiscovery();
        }

        private void ProfileControllerOnDiscoveryEvent(object sender, NlmeDiscoveredEvent e)
        {
            Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "ProfileControllerOnDiscoveryEvent()", traceCat);
            DiscoveryEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Pairs module with the target device given by ieeeAddress.
        /// If the doDiscover argument is true, the devie is first discovered and
        /// if found, it is paired. If false, this method does no discovery of the target,
        /// but sends out pairing requests that will only succeed if the target
        /// is nearby. On success, returns true on success, false otherwise.
        /// </summary>
        /// <param name="moduleSerialNumber"></param>
        /// <param name="address"></param>
        /// <param name="doDiscover"></param>
        /// <returns></returns>
        public bool Pair(int moduleSerialNumber, string address, bool doDiscover)
        {
            // Both lookups run first, so a module without a controller throws before anything is
            // sent.
            TIRF4CE rf4ceModule = CheckAndGetModule(moduleSerialNumber);
            IRF4CEProfile profile = GetProfileController(moduleSerialNumber);

            // The duplicate check compares address strings, so the given address must be in the
            // same text format that Address.ToString produces.
            if (rf4ceModule.GetPairedDevices().Any(pd => pd.IeeeAddress.ToString().Equals(address)))
            {
                throw new Exception("This module is already paired with the target device '" + address + "'.");
            }

            NlmeDiscoveredEvent d;
            if (doDiscover)
            {
                String msg = "Not able to find target device with address '" + address + "'.";

                // This path runs a full Discover, so the responses found are also stored as
                // targets, and DiscoveryEvent fires for each of them.
                IList<NlmeDiscoveredEvent> discoveredEvents =  Discover(moduleSerialNumber);
                if (discoveredEvents == null)
                {
                    throw new Exception(msg);
                }

                d = discoveredEvents.FirstOrDefault(t => t.IeeeAddress.ToString().Equals(address));
                if (d == null)
                {
                    throw new Exception(msg);
                }
                // The profile list in the response is replaced with the profile list from the
                // module's own config before the pairing request is sent.
                d.ProfileIdList = rf4ceModule.GetConfigInfo().RtiConfigTable.ProfileList.Cast<byte>().ToArray();
                return profile.Pair(d);
            }

            // Without discovery, the request is built from the module's own config table: vendor,
            // device types, profiles and capabilities. PanId is set to 0xffff.
            ConfigTable rtiTable = rf4ceModule.GetConfigInfo().RtiConfigTable;
            d = new NlmeDiscoveredEvent
                    {
                        VendorId = rtiTable.VendorId,
                        IeeeAddress = Address.Parse(address),
                        DeviceTypeList = rtiTable.DeviceTypes.Cast<byte>().ToArray(),
                        ProfileIdList = rtiTable.ProfileList.Cast<byte>().ToArray(),
                        AppCapabilities = rtiTable.ApplicationCapabilities.ByteValue,
                        PanId = 0xffff
                    };

            // the target device could be on any channel
            int[] channels = new int[] { 15, 20, 25 };
            // Channels are tried in the order 15, 20, 25, and the first successful pairing
            // returns. For example, if pairing fails on 15 and succeeds on 20, channel 25 is never
            // tried. If all three fail, the result is false.
            foreach (int channel in channels)
            {
                d.LogicalChannel = channel;
                if (profile.Pair(d))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the string overload, this one compares Address objects with Equals. It also
        /// overwrites the caller's ProfileIdList with the config's profile list.
        /// </summary>
        public bool Pair(int moduleSerialNumber, NlmeDiscoveredEvent discoveredEvent)
        {
            TIRF4CE rf4ceModule = CheckAndGetModule(moduleSerialNumber);
            IRF4CEProfile profile = GetProfileController(moduleSerialNumber);

            if (rf4ceModule.GetPairedDevices().Any(pd => pd.IeeeAddress.Equals(discoveredEvent.IeeeAddress)))
            {
                throw new Exception($"This module is already paired with the target device '{discoveredEvent.IeeeAddress}'.");
            }

            discoveredEvent.ProfileIdList = rf4ceModule.GetConfigInfo().RtiConfigTable.ProfileList.Cast<byte>().ToArray();
            return profile.Pair(discoveredEvent);
        }

        /// <summary>
        /// Unpairing is refused unless the module's own pair table holds the address. Target
        /// details are then read from the database pair info for that address. The database row is
        /// not deleted here; the pairing handler deletes rows when a profile reports UNPAIRED.
        /// </summary>
        public void Unpair(int moduleSerialNumber, Address address)
        {
            using (IDbService dbService = dbServiceFactory())
            {
                TIRF4CE rf4ceModule = CheckAndGetModule(moduleSerialNumber);
                IRF4CEProfile profile = GetProfileController(moduleSerialNumber);

                PairTableEntry pairTableEntry = rf4ceModule.GetPairedDevices().FirstOrDefault(pd => pd.IeeeAddress.Equals(address));
                if (pairTableEntry is null)
                {
                    throw new Exception($"This module is not paired with the target device '{address}'.");
                }

                DbModuleInfo moduleInfo = dbService.ModuleService.GetModule(moduleSerialNumber);
                DbPairInfo pairInfo = moduleInfo.PairInfo.FirstOrDefault(pi => pi.Target.AddressObj.Equals(address));
                RF4CETargetInfo targetInfo = dbService.TargetService.GetRf4ceTargetInfoFromPairInfo(pairInfo);
                profile.Unpair(targetInfo);
            }
        }

        /// <summary>
        /// Clears the module's pairing data first, and then deletes every database pair row for the
        /// module. A row with no target passes a null address through '?.'.
        /// </summary>
        public void ClearPairingInfo(int moduleSerialNumber)
        {
            using (IDbService dbService = dbServiceFactory())
            {
                TIRF4CE rf4ceModule = CheckAndGetModule(moduleSerialNumber);
                rf4ceModule.ClearPairingInfo();

                DbModuleInfo moduleInfo = dbService.ModuleService.GetModule(moduleSerialNumber);
                foreach (DbPairInfo pairInfo in moduleInfo.PairInfo)
                {
                    dbService.ModuleService.DeletePairInfo(moduleInfo.SerialNumber, pairInfo.Target?.AddressObj);
                }
            }
        }

        public void SendCommand(int moduleSerialNumber, int targetIndex, string keyName, TIRF4CE.KeyState keyState)
        {
            CheckAndGetModule(moduleSerialNumber);
            IRF4CEProfile profile = GetProfileController(moduleSerialNumber);

            byte keyCode = 0;
            // For MSO profiles, an unknown key name throws. For ZID and ZRC profiles, the ZRC name
            // map is used without a check for unknown names. For any other profile type, keyCode
            // stays 0 and that value is sent.
            if (profile is MSOProfile)
            {
                MSOProfile.MSOKeyCodes msoCode = MSOKeyNameMap.GetMsoCode(keyName);
                if (msoCode == MSOProfile.MSOKeyCodes.MSO_UNKNOWN)
                {
                    throw new Exception("Unknown MSO command name: '" + keyName + "'");
                }
                keyCode = (byte)msoCode;
            }
            if (profile is ZIDProfile || profile is ZRCProfile)
            {
                keyCode = (byte)ZRCKeyNameMap.GetZrcCommand(keyName);
            }
            profile.SendKey(keyCode, targetIndex, keyState);
        }

        /// <summary>
        /// The cast to byte keeps only the low 8 bits. For example, keyCode 300 is sent as 44,
        /// because 300 - 256 = 44.
        /// </summary>
        public void SendCommand(int moduleSerialNumber, int taregtIndex, int keyCode, TIRF4CE.KeyState keyState)
        {
            CheckAndGetModule(moduleSerialNumber);
            IRF4CEProfile profile = GetProfileController(moduleSerialNumber);
            profile.SendKey((byte)keyCode, taregtIndex, keyState);
        }

        public void SendZidCommand(int moduleSerialNumber, int taregtIndex, char keyChar, TIRF4CE.KeyState keyState)
        {
            CheckAndGetModule(moduleSerialNumber);
            IRF4CEProfile profile = GetProfileController(moduleSerialNumber);
            // A character with no HID code returns at once, before the profile type is checked, so
            // such a character does not throw even for a profile that is not ZID.
            ZidHidCode hidCode = ZidUtil.AsciiCharToZidHidCode(keyChar);
            if (hidCode == ZidHidCode.HID_NONE)
            {
                return;
            }
            if (profile is ZIDProfile zidProfile)
            {
                zidProfile.SendZidCommand(hidCode, taregtIndex, keyState);
                return;
            }
            throw new Exception("ZID commands are not supported by this profile type.");
        }


        /// <summary>
        /// Treats the module's NIB pair table as the source. Each paired address gets a database
        /// target, created with the name "Unknown" when missing, and an upserted pair row that uses
        /// the table's PairingRef as its index. Database pair rows whose target address is no
        /// longer in the module table are then deleted.
        /// </summary>
        protected void SyncDbWithModule(TIRF4CE module)
        {
            using (IDbService dbService = dbServiceFactory())
            {
                module.LockModule();
                try
                {
                    Trace.WriteLineIf(ModuleApi.traceSwitch.TraceInfo, "SyncDbWithModule()", traceCat);
                    DbModuleInfo dbModuleInfo = dbService.ModuleService.GetModule(module.DeviceInformation.SerialNumber);
                    IList<PairTableEntry> modulePairTable = module.GetNIB().PairTable;
                    // The RF4CE target list is read once, before the loop, and is not refreshed
                    // when targets are created inside the loop.
                    IList<DbTargetInfo> dbTargets = dbService.TargetService.GetTargetsOfConnType(DbTargetInfo.ConnTypeEnum.RF4CE);

                    foreach (PairTableEntry pairedTarget in modulePairTable)
                    {
                        // check that target exists in the database
                        DbTargetInfo dbTarget = dbTargets.FirstOrDefault(t => t.Address.Equals(pairedTarget.IeeeAddress.ToString()));
                        if (dbTarget is null)
                        {
                            // no...then create it
                            dbTarget = new DbTargetInfo { Address = pairedTarget.IeeeAddress.ToString(), Name = "Unknown", 
                                                            ConnType = DbTargetInfo.ConnTypeEnum.RF4CE };
                            dbService.TargetService.AddOrUpdateTarget(dbTarget);

                        }

                        // the target is now in the target system
                        // get the config used for the pairing (if there is any...this table might be populated outside this
                        // library
                        String configName = dbModuleInfo.PairInfo.FirstOrDefault(pi => pi.Target != null && pi.Target.AddressObj.Equals(pairedTarget.IeeeAddress))?.ConfigName;
                        // default to assuming that module config applies
                        if (configName is null)
                        {
                            configName = module.GetConfigInfo().Name;
                        }
                        DbPairInfo pairInfo = new DbPairInfo { Index = pairedTarget.PairingRef, Rf4ceIsPaired = true, Target = dbTarget, ConfigName = configName };
                        dbService.ModuleService.AddOrUpdatePairInfoForModule(module.DeviceInformation.SerialNumber, pairInfo, DbTargetInfo.ConnTypeEnum.RF4CE);
                    }

                    // delete database paired targets that are removed from the pairing table
                    IEnumerable<Address> modulePairedTargets = modulePairTable.Select(p => p.IeeeAddress);
                    // Rows with a null Target are skipped, so they are never deleted by this sync.
                    foreach (DbPairInfo dbTarget in dbModuleInfo.PairInfo)
                    {
                        if (dbTarget.Target != null && !modulePairedTargets.Contains(dbTarget.Target.AddressObj))
                        {
                            dbService.ModuleService.DeletePairInfo(dbModuleInfo.SerialNumber, dbTarget.Target.AddressObj);
                        }
                    }
                }
                finally
                {
                    module.ReleaseModule();
                }
            }
        }

        /// <summary>
        /// Takes the first x.y.z number group from the firmware string and compares it numerically
        /// with the target version. For example, "v1.4.2 build 7" against "1.4.10" gives 1.4.2 &lt;
        /// 1.4.10, so the result is false, while a plain string comparison would put "1.4.2" after
        /// "1.4.10".
        /// </summary>
        public static Boolean IsFirmwareGreaterOrAbove(String fmVerStr, String targetVerStr)
        {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"(?<ver>\d+\.\d+\.\d+)");
            Version fmVer = Version.Parse( r.Match(fmVerStr).Groups["ver"].Value);
            // The target string is parsed as a whole, so it must itself be a valid version string.
            Version tarVer = Version.Parse(targetVerStr);
            return fmVer.CompareTo(tarVer) >= 0 ;
        }

    }
    
}
