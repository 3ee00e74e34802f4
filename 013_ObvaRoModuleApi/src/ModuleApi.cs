/*
 * Discovers devices, records them and their module boards in a database, and keeps in-memory
 * lookups of live hosts and boards keyed by serial number. A search marks every stored device and
 * module offline, clears the in-memory state, finds devices on a background thread under
 * searchLock, then syncs each device: it connects briefly, writes device and board rows, and
 * refills the dictionaries. Database queries answer from stored rows, while GetModuleHost and
 * GetModule answer only from the dictionaries, so they find hosts and boards only after a search
 * has synced them. USB hot-plug events raise PluggedInEvent for hosts already known. Subclasses
 * supply opening, resetting and configuring of boards, and CloseModule undoes an open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ObvaRo.Module;
using ObvaRo.ModuleApi.Db;
using ObvaRo.ModuleApi.Db.Model;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.StreamIO;
using static ObvaRo.Usb.UsbHotPlugHandler;
using ObvaRo.Util;

namespace ObvaRo.ModuleApi
{
    
    /// <summary>
    /// Carries a Bluetooth HCI status code together with the target it refers to.
    /// </summary>
    public class BtConnectionEvent
    {
        public Module.Bluetooth.TIDualBluetooth.TIDualBluetooth.HciErrorCodes Status { get; set; }
        public Module.Bluetooth.TIDualBluetooth.BtTargetInfo TargetInfo { get; set; }
    }

    public abstract class ModuleApi : IDisposable
    {
        

        public const string traceCat = "MOD API";
        public static TraceSwitch traceSwitch = new TraceSwitch("Mod Api", "Module API");

        protected readonly object searchLock = new object();

        /// <summary>
        /// Static, so all ModuleApi instances share it; keyed by host serial number, filled by
        /// SyncModuleInfoForHost, emptied by ClearAllModuleState and trimmed by RemoveObvaRoDevice.
        /// </summary>
        private static readonly IDictionary<int, IModuleHost> moduleHostDict = new Dictionary<int, IModuleHost>();
        /// <summary>
        /// Boards this instance has opened; CloseModule removes entries under searchLock, and
        /// ClearAllModuleState closes all of them.
        /// </summary>
        protected readonly List<IModuleBoard> openModules = new List<IModuleBoard>();
        /// <summary>
        /// Static like moduleHostDict and shared the same way, but keyed by board serial number.
        /// </summary>
        private static readonly IDictionary<int, IModuleBoard> moduleDict = new Dictionary<int, IModuleBoard>();
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public event EventHandler<PairingEventArgs> ParingStateChangeEvent;
        public event EventHandler<IModuleHost> PluggedInEvent;


        /// <summary>
        /// Invoked once per operation; each service it returns is disposed by a using block after
        /// that single unit of work.
        /// </summary>
        protected readonly Func<IDbService> dbServiceFactory;


        protected ModuleApi(Func<IDbService> dbServiceFactory, RfConfigService configService)
        {
            this.dbServiceFactory = dbServiceFactory;
            ConfigService = configService;
            
            // Removal is only traced. On an addition, PluggedInEvent fires only when the serial
            // number is already in moduleHostDict, meaning an earlier search synced that host; a
            // device never synced is traced and nothing more.
            Usb.UsbDeviceFactory.UsbHotplugHandler.UsbPlugEvent += ((sender, uphea) =>
            {
                var serialNumber = uphea.deviceSerialNumber;
                if (uphea.plugEventType == DevicePlugEventEnum.Removed)
                {
                    Trace.WriteLineIf(traceSwitch.TraceWarning, $"Module host {serialNumber} has been unplugged.", traceCat);
                }
                else if (uphea.plugEventType == DevicePlugEventEnum.Added)
                {
                    Trace.WriteLineIf(traceSwitch.TraceWarning, $"Module host {serialNumber} plugged in.", traceCat);
                    if (moduleHostDict.ContainsKey(serialNumber))
                    {
                        PluggedInEvent?.Invoke(this, moduleHostDict[serialNumber]);
                    }
                }
            });
        }

        protected void OnPairingStateChange(object sender, PairingEventArgs e)
        {
            ParingStateChangeEvent?.Invoke(sender, e);
        }


        public void Dispose()
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "Dispose()", traceCat);
            // Disconnects every host in the shared static dictionary, including hosts found
            // through other instances; ToList takes a snapshot before the Disconnect calls run.
            moduleHostDict.Values.ToList().ForEach(mh => mh.Disconnect());
        }

        public RfConfigService ConfigService { get; }


        protected async Task DoDeviceSearchAsync(bool includeNetworkSearch = true)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "DoDeviceSearchAsync()", traceCat);
            var obvaRoLocationInfos = new List<LocationInfo>();

            // Marks all stored rows offline first; any device or module not found again stays
            // offline, while each one found is set back to Available or InUse during sync.
            using (var dbService = dbServiceFactory.Invoke()) {
                dbService.ObvaRoDeviceService.SetToAllOffline();
                dbService.ModuleService.SetToAllOffline();
            }

            // Closes open boards and empties both dictionaries so hosts from an earlier search
            // cannot be reached until they are found again.
            ClearAllModuleState();

            // Discovery runs on the thread pool under searchLock, the same lock CloseModule takes,
            // so closing a board cannot overlap a scan; the results are read only after the await
            // completes.
            await Task.Run(() =>
            {
                lock (searchLock) {
                    var devType = LocationInfo.ObvaRoType.All;
                    if (!includeNetworkSearch) {
                        devType = LocationInfo.ObvaRoType.USB;
                    }
                    obvaRoLocationInfos.AddRange(RRUtil.FindRedRats(devType));
                }
            });

            // Devices are synced one at a time; a remote error other than NO_CONN_AVAILABLE
            // propagates out of SyncModuleInfoForHost and ends the loop for the remaining devices.
            foreach (var rrLi in obvaRoLocationInfos)
            {
                var rr = ResolveObvaRo(rrLi);
                SyncModuleInfoForHost(rr);
            }
        }

        public void SyncModuleInfoForHost(IObvaRo rr)
        {
            // Resolved again from the location info, so the object used here comes from
            // ResolveObvaRo and not from the caller.
            rr = ResolveObvaRo(rr.LocationInformation);
            // Set only when this method opens the connection, so the finally block disconnects
            // only a connection made here; a device that was already connected stays connected.
            var wasConnected = false;
            using (var dbService = dbServiceFactory.Invoke())
            {
                try {
                    if (!rr.IsConnected) {
                        rr.Connect();
                        wasConnected = true;
                    }

                    // Passing true refreshes serial number, product name, firmware version and
                    // type from the live device before saving.
                    var d = LocationInfoToDbModel(dbService, rr.LocationInformation, true);
                    d.OnlineStatus = DbUtil.OnlineStatusEnum.Available;
                    dbService.ObvaRoDeviceService.AddOrUpdateObvaRoDevice(d);

                    if (rr is IModuleHost mh)
                    {
                        // Runs before the boards the host reports now are written below, so stored
                        // module rows for this host serial are rebuilt from the current boards.
                        dbService.ModuleService.RemoveModuleHostFromModules(mh.DeviceInformation.SerialNumber);
                        

                        // Keyed by d.SerialNumber, which was just copied from the live device in
                        // LocationInfoToDbModel.
                        moduleHostDict[d.SerialNumber] = mh;
                        foreach (var module in mh.GetModuleBoards())
                        {
                            moduleDict[module.DeviceInformation.SerialNumber] = module;
                            var m = ModuleBoardToDbModel(module, d);
                            m.OnlineStatus = DbUtil.OnlineStatusEnum.Available;
                            dbService.ModuleService.AddOrUpdateModule(m);
                        }
                    }

                } catch (ObvaRo4SIORemoteException ex) {
                    // ReSharper disable once MergeIntoPattern
                    if (ex is ObvaRo4SIORemoteException re && re.ObvaRo4SIOError.ErrorCode != ObvaRo4SIOError.NO_CONN_AVAILABLE)
                    {
                        throw;
                    }

                    var d = LocationInfoToDbModel(dbService, rr.LocationInformation, false);
                    d.OnlineStatus = DbUtil.OnlineStatusEnum.InUse;
                    dbService.ObvaRoDeviceService.AddOrUpdateObvaRoDevice(d);
                    dbService.ModuleService.SeobleNorStatusForModulesOnHost(d.SerialNumber, DbUtil.OnlineStatusEnum.InUse);
                } catch (StreamIOTimeoutException) {
                    var d = LocationInfoToDbModel(dbService, rr.LocationInformation, false);
                    d.OnlineStatus = DbUtil.OnlineStatusEnum.InUse;
                    dbService.ObvaRoDeviceService.AddOrUpdateObvaRoDevice(d);
                    dbService.ModuleService.SeobleNorStatusForModulesOnHost(d.SerialNumber, DbUtil.OnlineStatusEnum.InUse);
                }
                catch (Exception ex)
                {
                    // Any other failure is only traced, leaving the device and its modules in the
                    // offline state set at the start of the search.
                    Trace.WriteLineIf(traceSwitch.TraceError, ex.Message, traceCat);
                }
                finally {
                    if (wasConnected) {
                        rr.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored row with the same unique key, or a new unsaved row that the caller
        /// must save. With online false, stored identity fields stay as they were, but an IP
        /// address is still refreshed from the location on every call.
        /// </summary>
        protected DbObvaRoDeviceInfo LocationInfoToDbModel(IDbService dbService, LocationInfo rrLi, bool online)
        {
            var rr = ResolveObvaRo(rrLi);
            var d = dbService.ObvaRoDeviceService.ObvaRoDevices.FirstOrDefault(r => r.UniqueKey == rrLi.GetUniqueKey());
            if (d == null) {
                d = new DbObvaRoDeviceInfo {
                    UniqueKey=rrLi.GetUniqueKey(),
                    Name=rrLi.Name,
                    Description=rrLi.Description,
                    ObvaRoType = (int) rrLi.RRType,
                    IsModuleHost = rr is IModuleHost
                };
            }
            if (online)
            {
                d.SerialNumber = rr.DeviceInformation.SerialNumber;
                d.ProductName = rr.DeviceInformation.ProductName;
                d.FirmwareVersion = rr.FirmwareVersion;
                d.ObvaRoType = (int) rr.LocationInformation.RRType;
            }

            if (rr?.LocationInformation is ObvaRo4IpLocationInfo rrIpLi)
            {
                d.IpAddress = rrIpLi.IPAddress.ToString();
            }

            return d;
        }

        /// <summary>
        /// Builds a new row on every call without a lookup; the caller's AddOrUpdateModule merges
        /// it with any stored row.
        /// </summary>
        protected DbModuleInfo ModuleBoardToDbModel(IModuleBoard module, DbObvaRoDeviceInfo rrDevInfo)
        {
            var m = new DbModuleInfo
            {
                SerialNumber = module.DeviceInformation.SerialNumber,
                ModuleType=(int)module.ModuleType,
                FirmwareVersion = module.FirmwareVersion,
                Host = rrDevInfo
            };

            if (module.DeviceInformation is Module.Bluetooth.TIDualBluetooth.TIDualBluetoothDeviceInfo tiBtDeviceInfo)
            {
                m.Address = tiBtDeviceInfo.BtAddress.ToString();
            }

            if (module is Module.Bluetooth.TIDualBluetooth.TIDualBluetooth btModule)
            {
                // Reading the timeout from the board can throw; 0 is stored instead so one board
                // cannot abort the sync of its whole host.
                try
                {
                    m.DisconnectTimeout = btModule.AutoDisconnectTimeout;
                }
                catch (Exception)
                {
                    m.DisconnectTimeout = 0;
                }
            }
            
            return m;
        }

        /// <summary>
        /// ObvaRoX USB locations go through ObvaRoX.GetInstance. All other locations create the
        /// device from the location info itself.
        /// </summary>
        public static IObvaRo ResolveObvaRo(LocationInfo li)
        {
            IObvaRo rr;
            if (li is ObvaRoXUsbLocationInfo rxLi)
            {
                rr = ObvaRoX.GetInstance(rxLi);
            }
            else
            {
                rr = li.GetObvaRo();
            }
            Trace.WriteLineIf(traceSwitch.TraceVerbose, $"Found ObvaRo device: '{li.Name}', ID = {li.GetUniqueKey()}, Type = {li.RRType}", ModuleApi.traceCat);
            return rr;
        }

        public void ClearAllModuleState()
        {
            // Iterates a copy because CloseModule removes entries from openModules during the
            // loop.
            foreach (var m in openModules.ToArray()) {
                CloseModule(m);
            }
            moduleDict.Clear();
            moduleHostDict.Clear();
        }

        public async Task<IList<DbObvaRoDeviceInfo>> GetObvaRoDevicesInfoAsync(bool rescan, bool includeNetworkSearch=true)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, $"GetObvaRoDevicesInfoAsync() - rescan={rescan}", traceCat);
            using (var dbService = dbServiceFactory.Invoke()) {
                // A search runs only when a rescan is asked for or no device is stored; the list
                // is then read from the database, which the search has just updated.
                if (rescan || dbService.ObvaRoDeviceService.ObvaRoDevices.Count == 0) {
                    await DoDeviceSearchAsync(includeNetworkSearch);
                }
                return dbService.ObvaRoDeviceService.ObvaRoDevices.ToList();
            }
        }
        
        public void RemoveObvaRoDevice(string uniqueKey) {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "RemoveObvaRoDevice() - " + uniqueKey, traceCat);
            using (var dbService = dbServiceFactory.Invoke()) {
                dbService.ObvaRoDeviceService.DeleteObvaRo(uniqueKey);

                // The host is found by its location key but removed by serial number, because the
                // dictionary is keyed by serial number.
                var mh = moduleHostDict.Values.FirstOrDefault(h => h.LocationInformation.GetUniqueKey() == uniqueKey);
                if (mh != null) {
                    moduleHostDict.Remove(mh.DeviceInformation.SerialNumber);
                }
            }
        }

        public async Task<IList<DbObvaRoDeviceInfo>> GetModuleHostsInfoAsync(bool rescan, bool includeNetworkSearch=true)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, $"GetModuleHostsInfoAsync() - rescan={rescan}", traceCat);
            var devices = (await GetObvaRoDevicesInfoAsync(rescan, includeNetworkSearch)).Where(r => r.IsModuleHost);
            if (includeNetworkSearch) {
                return devices.ToList();
            }
            // The database can still hold network hosts from earlier full searches, so without
            // network search the result is filtered to USB types.
            return devices.Where(r => LocationInfo.IsUSB((LocationInfo.ObvaRoType)r.ObvaRoType)).ToList();
        }

        public DbObvaRoDeviceInfo GetModuleHostInfo(int serialNumber)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "GetModuleHostInfo()", traceCat);
            using (var dbService = dbServiceFactory.Invoke()) {
                return dbService.ObvaRoDeviceService.ObvaRoDevices.FirstOrDefault(r => r.IsModuleHost && r.SerialNumber == serialNumber);
            }
        }
        
        public async Task<IList<DbModuleInfo>> GetAllModuleInfosAsync(bool rescan, bool includeNetworkSearch=true)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "GetAllModuleInfosAsync()", traceCat);
            var count = 0;
            using (var dbService = dbServiceFactory.Invoke()) {
                count = dbService.ModuleService.Modules.Count;
            }

            // GetObvaRoDevicesInfoAsync searches again only when rescan is set or the device
            // table is empty. With rescan false, no modules and some devices stored, nothing is
            // searched and the empty module list is returned.
            if (rescan || count == 0) {
                await GetObvaRoDevicesInfoAsync(rescan, includeNetworkSearch);
            }

            using (var dbService = dbServiceFactory.Invoke()) {
                return dbService.ModuleService.Modules;
            }
        }

        public IModuleHost GetModuleHost(int serialNumber)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "GetModuleHost()", traceCat);
            if (moduleHostDict.ContainsKey(serialNumber)) {
                return moduleHostDict[serialNumber];
            }
            // Unlike GetModule, a missing host throws; this happens for any host not synced since
            // the last ClearAllModuleState.
            throw new Exception($"No Module Host with serial number {serialNumber} found.");
        }

        public IList<DbModuleInfo> GetModuleInfoForHost(int hostSerialNumber)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "GetModuleInfoForHost()", traceCat);
            using (var dbService = dbServiceFactory.Invoke()) {
                return dbService.ModuleService.Modules.Where(m => m.Host != null && m.Host.SerialNumber == hostSerialNumber).ToList();
            }
        }

        public IList<DbModuleInfo> GetModuleInfoForHost(int hostSerialNumber, ModuleType moduleType)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "GetModuleInfoForHost()", traceCat);
            return GetModuleInfoForHost(hostSerialNumber).Where(m => m.ModuleType == (int)moduleType).ToList();
        }

        public DbModuleInfo GetModuleInfo(int serialNumber)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "GetModuleInfo()", traceCat);
            using (var dbService = dbServiceFactory.Invoke()) {
                return dbService.ModuleService.Modules.FirstOrDefault(m => m.SerialNumber == serialNumber);
            }
        }

        public IModuleBoard GetModule(int serialNumber)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "GetModule()", traceCat);
            // A board not synced since the last ClearAllModuleState gives null rather than an
            // exception.
            if (!moduleDict.ContainsKey(serialNumber)) {
                return null;
            }
            return moduleDict[serialNumber];
        }

        public IModuleBoard GetModule(int serialNumber, ModuleType moduleType)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "GetModule()", traceCat);
            var m = moduleDict.ContainsKey(serialNumber) ? moduleDict[serialNumber] : null;
            // Null both when the serial number is unknown and when the board has a different
            // module type.
            return m?.ModuleType == moduleType ? m : null;
        }


        public void RemoveModule(int serialNumber)
        {
            using (var dbService = dbServiceFactory.Invoke()) {
                dbService.ModuleService.DeleteModule(serialNumber);
                // Only the stored row and the dictionary entry go; if the board is in openModules
                // it stays there.
                moduleDict.Remove(serialNumber);
            }
        }


        public abstract void OpenModule(IModuleBoard module, bool resetModule = false);

        public abstract void ResetModule(IModuleBoard module);

        public abstract void SetConfig(IModuleBoard module, string configName);

        public virtual void CloseModule(IModuleBoard module)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, "CloseModule()", traceCat);
            // Shares the search lock so closing cannot run during discovery. A board that is not
            // open is ignored; closing an open one disconnects its whole host, not just the board.
            lock (searchLock) {
                if (openModules.Contains(module)) {
                    var mh = module.Host;
                    mh.Disconnect();
                    Trace.WriteLineIf(traceSwitch.TraceInfo, "Disconnected from ObvaRo (ModuleHost) - " + mh.LocationInformation.Name, ModuleApi.traceCat);
                    openModules.Remove(module);
                }
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers see later opens and closes.
        /// </summary>
        public List<IModuleBoard> OpenModules { get { return openModules;} }

        public List<DbTargetInfo> GetTargetsInfo(DbTargetInfo.ConnTypeEnum connType)
        {
            using (var dbService = dbServiceFactory.Invoke()) {
                return dbService.TargetService.GetTargetsOfConnType(connType).ToList();
            }
        }

        public void RemoveTarget(Address address) {
            using (var dbService = dbServiceFactory.Invoke()) {
               dbService.TargetService.DeleteTarget(address);
            }
        }

    }
}
