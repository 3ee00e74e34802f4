/*
 * Drives dual-mode Bluetooth module boards. It opens each board through its host, attaches a
 * per-module RCU controller chosen from a named configuration, and mirrors pairing and connection
 * state into a database fetched fresh from dbServiceFactory for each operation. A module must be
 * opened before SetConfig, and it must be configured before Advertise, MakeDiscoverable, connect,
 * disconnect or SendCommandAsync, because those look the controller up in rcuContollers.
 * Controller connect and disconnect events pass through private handlers that update the database
 * and then re-raise them as TargetConnectedEvent and TargetDisconnectedEvent. Classic and LE scans
 * block the caller on the shared scanWait event, and most hardware calls sit between LockModule
 * and a ReleaseModule in finally. The TRACE define keeps the Trace.WriteLineIf calls compiled into
 * this file.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ObvaRo.Module;
using ObvaRo.ModuleApi.Db;
using ObvaRo.ModuleApi.Db.Model;
using ObvaRo.ModuleApi.Model;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs;
using ObvaRo.ModuleApi.RcuController;
using ObvaRo.Util;

namespace ObvaRo.ModuleApi
{
    /// <summary>
    /// Uses openModules, ConfigService, traceSwitch and dbServiceFactory from the ModuleApi base
    /// class, and adds the controller map and scan state on top of them.
    /// </summary>
    public class BtApi : ModuleApi
    {
        /// <summary>
        /// Minimum accepted by CheckModuleFirmwareVersion. Version compares component by component,
        /// so 0.0.9 is rejected while 0.1.0 and 0.2.3 pass.
        /// </summary>
        public static readonly Version minBtFirmwareVersion = new Version(0, 1, 0);

        /// <summary>
        /// Category passed to every Trace.WriteLineIf call here, so this class's output can be
        /// filtered as a group.
        /// </summary>
        public const string traceCat = "BT API";
        public const int btDiscoverTime = 31;

        // Fires every time a result is gathered during a scan
        public EventHandler<GapInquiryEntryResult> ScanResultEvent;

        // Fires every time an advertising report is gathered during a LE scan
        public EventHandler<GapLeAdvertisingReportData> LeAdvertisingReportEvent;

        /// <summary>
        /// One controller per module, keyed by the module instance. SetConfig and SyncConfigState
        /// fill it and DisposeOfController empties it. When manageRcuControllers is false it stays
        /// empty, so every method that needs a controller reports the module as not configured.
        /// </summary>
        private readonly IDictionary<TIDualBluetooth, IRcuController> rcuContollers =
            new Dictionary<TIDualBluetooth, IRcuController>();

        /// <summary>
        /// Decides whether this instance builds, stores and initialises RCU controllers. When
        /// false, SetConfig only records the config name and SendCommandAsync refuses to run.
        /// </summary>
        private readonly bool manageRcuControllers;

        /// <summary>
        /// Shared by Scan and LeScan. Each scan resets it before starting and waits on it
        /// afterwards. The inquiry-finished handler, CancelScan and LeCancelScan set it, and a Set
        /// releases every thread waiting on it at that moment.
        /// </summary>
        private readonly ManualResetEvent scanWait = new ManualResetEvent(false);

        /// <summary>
        /// Written by both cancel methods and read only by Scan after its wait, to skip name
        /// lookups and return null. Scan clears it at the start of each call.
        /// </summary>
        private bool scanCancelled;

        public event EventHandler<BtConnectionEvent> TargetConnectedEvent;

        public event EventHandler<BtConnectionEvent> TargetDisconnectedEvent;

        /// <summary>
        /// The configuration list is read from Config/BT relative to the working directory, and
        /// this constructor always manages controllers.
        /// </summary>
        public BtApi(Func<IDbService> dbServiceFactory) : base(dbServiceFactory, new RfConfigService(new DirectoryInfo(@"Config/BT")))
        {
            manageRcuControllers = true;
        }

        /// <summary>
        /// Same config source as the other constructor, but the caller chooses whether controllers
        /// are managed.
        /// </summary>
        public BtApi(Func<IDbService> dbServiceFactory, bool manageRcuControllers) : base(dbServiceFactory, new RfConfigService(new DirectoryInfo(@"Config/BT")))
        {
            this.manageRcuControllers = manageRcuControllers;
        }

        /// <summary>
        /// Opens the module first, a no-op if it is already open, so the host is connected and the
        /// board initialised before FirmwareVersion is read. Any version below minBtFirmwareVersion
        /// throws.
        /// </summary>
        public void CheckModuleFirmwareVersion(IModuleBoard module)
        {
            OpenModule(module);
            var firmwareVersion = FirmwareVersionUtil.GetFirmwareVersion(module.FirmwareVersion);
            if (firmwareVersion.CompareTo(minBtFirmwareVersion) < 0)
            {
                throw new Exception($@"The Bluetooth module's firmware version is too low. Please upgrade to at least {minBtFirmwareVersion}.");
            }
        }

        /// <summary>
        /// Open a module for use. This will connect to the ObvaRo device if not already done so.
        /// If a Bluetooth module is passed then also initialise this.
        /// </summary>
        public override void OpenModule(IModuleBoard module, bool resetModule = false)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);

            // Opening is idempotent. A module already in openModules returns here without
            // reconnecting or reinitialising, even when resetModule is true.
            if (openModules.Contains(module))
            {
                return;
            }
            //type IObvaRo is locked within IModuleHost
            var host = module.Host;
            // The host is connected for every module type. Non-Bluetooth modules return just below
            // and are never added to openModules, so each later call connects their host again.
            host.Connect();
            Trace.WriteLineIf(traceSwitch.TraceInfo, @"Connected to ObvaRo device (ModuleHost) - " + host.LocationInformation.Name, traceCat);

            if (!(module is TIDualBluetooth btModule))
            {
                return;
            }

            // The lock covers init, config sync and db sync. If anything throws, finally releases
            // the lock and the module is not added to openModules, so a later OpenModule tries
            // again.
            btModule.LockModule();
            try
            {
                // The reset path power-cycles the board before Init and does not call
                // SyncConfigState, so no controller is rebuilt from a stored config on this path.
                if (resetModule)
                {
                    host.ResetModule((btModule).PositionId, false);
                    btModule.Init();
                }
                else
                {
                    // SyncConfigState runs before SyncDbWithModule so that a rebuilt controller
                    // already exists when the db sync asks it for connected devices.
                    btModule.Init();
                    //Can the module already have a config stored? If it does then let's reflect this.
                    SyncConfigState(btModule);
                }

                //make the db have the latest info about the module from the hw.
                SyncDbWithModule(btModule);
                // Reached only after init and both syncs succeed, so a module is marked open only
                // when fully set up.
                openModules.Add(module);
            }
            finally
            {
                btModule.ReleaseModule();
            }
        }

        public bool IsModuleOpen(IModuleBoard module)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            return openModules.Contains(module);
        }

        /// <summary>
        /// Rebuilds the controller from the config name the module reports. An empty name, or a
        /// name with no matching BluetoothTiDualConfigInfo, leaves the map untouched and only
        /// traces. Unlike SetConfig, this does not call controller.Init.
        /// </summary>
        private void SyncConfigState(TIDualBluetooth btModule)
        {
            var currentConfigName = btModule.CurrentActiveConfig;
            if (string.IsNullOrEmpty(currentConfigName))
            {
                return;
            }

            // The match is an exact, case-sensitive name comparison. The as cast turns an entry of
            // another config type into null, so that case is handled the same as no match.
            var configInfo = ConfigService.ConfigList.FirstOrDefault(c => string.Equals(c.Name, currentConfigName)) as BluetoothTiDualConfigInfo;
            if (configInfo == null)
            {
                var msg = $"Module has configuration '{currentConfigName}' but can't find config info to match.";
                Trace.WriteLineIf(traceSwitch.TraceError, msg, traceCat);
                return;
            }

            Trace.WriteLineIf(traceSwitch.TraceInfo, $"Module configured as '{configInfo.Name}'", traceCat);
            if (manageRcuControllers)
            {
                // Any existing controller is disposed and removed first, because Dictionary.Add
                // throws on a duplicate key.
                DisposeOfController(btModule);
                var controller = GetRcuControllerByName(btModule, configInfo);
                rcuContollers.Add(btModule, controller);
            }
        }

        //perform a hardware reset of the RF module by asking it be powered down and up again by the RCU
        public override void ResetModule(IModuleBoard module)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);

            // A null module and a module of another type both become null here, so both get the
            // same exception.
            var btModule = module as TIDualBluetooth;
            if (btModule == null)
            {
                throw new Exception("Module is null or of wrong type.");
            }

            // The db service is created before the lock is taken and disposed after the finally
            // has released it.
            using (var dbService = dbServiceFactory.Invoke())
            {
                btModule.LockModule();
                try
                {
                    //will dispose of a previously created module configuration so it is fresh again.
                    //That will detach event handlers so we don't get stale calls coming through.
                    DisposeOfController(btModule);

                    //update DB to reflect reset state
                    var dbModuleInfo = dbService.ModuleService.GetModule(btModule.DeviceInformation.SerialNumber);
                    // Every Connected pair is downgraded to Paired with index -1 before the reset,
                    // so the db does not report links that the reset ends.
                    foreach (var dbPairInfo in dbModuleInfo.PairInfo)
                    {
                        if (dbPairInfo.BtPairState == BtTargetInfo.PairStateEnum.Connected)
                        {
                            dbService.ModuleService.UpdateBtModuleTargetPairState(btModule.DeviceInformation.SerialNumber, dbPairInfo.Target.AddressObj, BtTargetInfo.PairStateEnum.Paired, -1);
                        }
                    }

                    // After the power cycle, a fixed one-second pause gives the board time to come
                    // back before Init talks to it.
                    btModule.Host.ResetModule(btModule.PositionId, false);
                    Thread.Sleep(1000);

                    //initialising now configures the BT module once more
                    btModule.Init();
                    //update our own state
                    SyncConfigState(btModule);
                }
                finally
                {
                    btModule.ReleaseModule();
                }
            }
        }

        /// <summary>
        /// Checks run in this order: the config name exists, the module is open, the module is not
        /// already configured. An unknown name therefore throws even for a module that was never
        /// opened.
        /// </summary>
        public override void SetConfig(IModuleBoard module, string configName)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            var btModule = module as TIDualBluetooth;
            if (btModule == null)
            {
                throw new Exception("Module is null or of wrong type.");
            }

            btModule.LockModule();
            try
            {
                var configInfo = ConfigService.ConfigList.FirstOrDefault(c => string.Equals(c.Name, configName)) as BluetoothTiDualConfigInfo;
                if (configInfo == null)
                {
                    var msg = $"No config with the name '{configName}' found.";
                    Trace.WriteLineIf(traceSwitch.TraceError, msg, traceCat);
                    throw new Exception(msg);
                }

                if (!openModules.Contains(module))
                {
                    throw new Exception("Module is not open - it needs to be opened first.");
                }

                if (manageRcuControllers)
                {
                    // Reconfiguring requires ResetModule first, since that is what disposes the
                    // existing controller and removes it from the map.
                    if (rcuContollers.ContainsKey(btModule))
                    {
                        throw new Exception("The module has already been configured, so please reset first before attempting to reconfigure.");
                    }

                    // Built after the check: the controller subscribes to the module's events.
                    var controller = GetRcuControllerByName(btModule, configInfo);
                    // The controller is stored before Init. If Init throws, the entry stays, and
                    // later SetConfig calls fail as already configured until ResetModule clears
                    // it.
                    rcuContollers.Add(btModule, controller);
                    //issue config commands down to the module
                    controller.Init();
                }

                //this will already have been set to the module, but update the lib value anyway
                btModule.CurrentActiveConfig = configInfo.Name;
                Trace.WriteLineIf(traceSwitch.TraceInfo, "BT module initialised.", traceCat);
            }
            finally
            {
                btModule.ReleaseModule();
            }
        }

        /// <summary>
        /// Asks the module to persist the active config under its current name. A missing name
        /// throws a plain Exception, which the catch below ignores. A FunctionSpecificError status
        /// from the module becomes an explanatory exception, and any other protocol error is
        /// rethrown with `throw;`, keeping its stack.
        /// </summary>
        public void StoreConfigOnModule(TIDualBluetooth btModule)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            btModule.LockModule();
            try
            {
                var currentConfigName = btModule.CurrentActiveConfig;
                if (string.IsNullOrEmpty(currentConfigName))
                {
                    throw new Exception("No currently active configuration on module to store.");
                }

                btModule.StoreConfiguration(currentConfigName);
            }
            catch (BluetoothProtocolException ex)
            {
                if (ex.CommandStatusReturn.status == TIDualBluetooth.ReturnStatus.FunctionSpecificError)
                {
                    throw new Exception("There is no active configuration on the device for storage.", ex);
                }

                throw;
            }
            finally
            {
                btModule.ReleaseModule();
            }
        }

        /// <summary>
        /// If ControllerClass is set, it is resolved with Type.GetType, which throws on failure,
        /// and constructed with (btModule, config), so that class needs a public constructor with
        /// those parameter types. Otherwise one fixed config name maps to a built-in controller,
        /// and any other name throws.
        /// </summary>
        private IRcuController GetRcuControllerByName(TIDualBluetooth btModule, BluetoothTiDualConfigInfo config)
        {
            IRcuController controller = null;
            if (!string.IsNullOrEmpty(config.ControllerClass))
            {
                controller = (IRcuController) Activator.CreateInstance(Type.GetType(config.ControllerClass, true), btModule, config);
            } else if (config.Name == "Galrotro")
            {
                controller = new GalrotroRcuController(btModule, config);
            } else
            {
                throw new Exception($"Don't have an RCU controller for configuration: {config.Name}");
            }

            // These subscriptions are paired with the unsubscriptions in DisposeOfController.
            // Every controller created here routes its events through this instance.
            controller.TargetConnectEvent += RcuControllerOnTargetConnectEventHandler;
            controller.TargetDisconnectEvent += RcuControllerOnTargetDisconnectEventHandler;
            return controller;
        }

        /// <summary>
        /// Does nothing when the module has no controller. Handlers are detached before Dispose, so
        /// events raised during or after disposal are not forwarded to this class's subscribers.
        /// </summary>
        private void DisposeOfController(TIDualBluetooth btModule)
        {
            var controller = GetRcuControllerForModule(btModule);
            if (controller != null)
            {
                controller.TargetDisconnectEvent -= RcuControllerOnTargetDisconnectEventHandler;
                controller.TargetConnectEvent -= RcuControllerOnTargetConnectEventHandler;
                controller.Dispose();
            }

            if (rcuContollers.ContainsKey(btModule))
            {
                rcuContollers.Remove(btModule);
            }
        }

        /// <summary>
        /// Only successful connects whose target reports Connected are recorded; other events are
        /// dropped without a trace. The db is updated before TargetConnectedEvent fires, so
        /// subscribers see the new state.
        /// </summary>
        private void RcuControllerOnTargetConnectEventHandler(object sender, BtConnectionEvent btConnEvt)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name + @"()", traceCat);

            if (!(sender is IRcuController controller))
            {
                return;
            }

            if ((btConnEvt.Status != RcuControllerStatus.Success) || (btConnEvt.TargetInfo.PairState != BtTargetInfo.PairStateEnum.Connected))
            {
                return;
            }

            HandleConnectionChange(controller, btConnEvt.TargetInfo, BtTargetInfo.PairStateEnum.Connected);
            Trace.WriteLineIf(traceSwitch.TraceInfo, $"Target '{btConnEvt.TargetInfo.Address}' connected.", traceCat);
            TargetConnectedEvent?.Invoke(this, btConnEvt);
        }

        /// <summary>
        /// Unlike the connect handler, this does not check status. Every disconnect a controller
        /// raises sets the pair back to Paired and is re-raised.
        /// </summary>
        private void RcuControllerOnTargetDisconnectEventHandler(object sender, BtConnectionEvent btConnEvt)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            if (!(sender is IRcuController controller))
            {
                return;
            }

            HandleConnectionChange(controller, btConnEvt.TargetInfo, BtTargetInfo.PairStateEnum.Paired);
            Trace.WriteLineIf(traceSwitch.TraceInfo, $"Target '{btConnEvt.TargetInfo.Address}' disconnected.", traceCat);
            TargetDisconnectedEvent?.Invoke(this, btConnEvt);
        }

        /// <summary>
        /// Finds the db target by the reported address. If there is none, it falls back to the
        /// module's pairing that has the same Index. For example, an unknown address reported with
        /// Index 2 resolves to the target of the module's pairing with Index 2. If neither lookup
        /// finds a target, nothing is written.
        /// </summary>
        private void HandleConnectionChange(IRcuController rcuController, BtTargetInfo btTargetInfo, BtTargetInfo.PairStateEnum newPairState)
        {
            using (var dbService = dbServiceFactory())
            {
                //  First get the matching target in the db
                var dbTarget = dbService.TargetService.GetTarget(DbTargetInfo.ConnTypeEnum.Bluetooth, btTargetInfo.Address);

                var btModule = rcuController.BtModule;

                //  It might not exist at this point if we are using the Galrotro box, as the MAC we
                //  will have here will only be valid at the app layer and not
                //  the actual BD ADDR.
                if (dbTarget == null)
                {
                    //so search the pairings on that module and if one has that Index then that'll be it
                    var dbModuleInfo = dbService.ModuleService.GetModule(btModule.DeviceInformation.SerialNumber);
                    // If several pairings share an index, the first one returned by the db wins.
                    var dbPairInfo = dbModuleInfo.PairInfo.FirstOrDefault(p => p.Index == btTargetInfo.Index);
                    if (dbPairInfo == null)
                    {
                        //not much more we can do if we don't know the target
                        return;
                    }

                    //this is the correct dtTargetInfo we need
                    dbTarget = dbService.TargetService.GetTarget(DbTargetInfo.ConnTypeEnum.Bluetooth, dbPairInfo.Target.AddressObj);
                }

                //failsafe but should never happen
                if (dbTarget == null)
                {
                    return;
                }
                //this is magic number shorthand - if we have been passed the targetId we know we have just paired, the index will
                //have been allocated and we should save the database table with that index.
                //If it is -1, we should just indicate to the db that the module has no relationship to the target.
                var indexOrNegativeOne = newPairState == BtTargetInfo.PairStateEnum.Connected ? btTargetInfo.Index : -1;
                dbService.ModuleService.UpdateBtModuleTargetPairState(btModule.DeviceInformation.SerialNumber, dbTarget.AddressObj, newPairState, indexOrNegativeOne);
            }
        }

        /// <summary>
        /// Returns null when no controller exists, and each caller throws its own "not configured"
        /// message in that case.
        /// </summary>
        public IRcuController GetRcuControllerForModule(TIDualBluetooth btModule)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);

            if (!rcuContollers.ContainsKey(btModule))
            {
                return null;
            }

            return rcuContollers[btModule];
        }

        /// <summary>
        /// Start a scan, wait for it to end and then return the found addresses
        /// </summary>
        public IList<BtTargetInfo> Scan(TIDualBluetooth btModule, int scanDuration, int maxResponses)
        {
            // Blocks until the module reports the inquiry finished or CancelScan runs. Results
            // reach the db and ScanResultEvent as they arrive, before the method returns.
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);

            var scanResultList = new List<GapInquiryEntryResult>();
            scanCancelled = false;
            // Each entry takes its name from the complete local name in the extended inquiry data.
            // If that is null, the entry is saved without a name now and queried again after the
            // scan.
            EventHandler<GapInquiryEntryResult> eventHandlerResult = (s, gapInquiryEntryResult) =>
            {
                //collate all scan results for processing at end of scan
                scanResultList.Add(gapInquiryEntryResult);

                //handle this
                gapInquiryEntryResult.Name = gapInquiryEntryResult.ExtendedDataLocalNameComplete;
                HandleScanResult(gapInquiryEntryResult);
            };
            // Raised once when the inquiry ends. Setting scanWait is the normal way out of the
            // wait below.
            EventHandler eventHandlerFinished = (s, e) =>
            {
                //release scanWait allowing scan to complete
                scanWait.Set();
            };
            var gap = btModule.GapProfile;
            try
            {
                // The lock is held only while subscribing and starting the inquiry, and is
                // released for the whole wait so other calls can use the module meanwhile.
                btModule.LockModule();
                gap.GapInquiryEntryResultEvent += eventHandlerResult;
                gap.GapInquiryResultEvent += eventHandlerFinished;
                //start waiting on scan event
                scanWait.Reset();
                //make module perform a scan
                gap.PerformInquiry(scanDuration, maxResponses);
            }
            finally
            {
                btModule.ReleaseModule();
            }

            //wait for the scan to end
            scanWait.WaitOne();
            //unbind event handlers
            gap.GapInquiryEntryResultEvent -= eventHandlerResult;
            gap.GapInquiryResultEvent -= eventHandlerFinished;

            //if cancelled, our job is over
            if (scanCancelled)
            {
                return null;
            }

            //post process results - let's get proper names for the targets so we can put them in the db
            try
            {
                btModule.LockModule();
                foreach (var entry in scanResultList)
                {
                    // Only unnamed entries are queried, one after another while the lock is held,
                    // each for up to five seconds. A name that gets no reply stays null, and the
                    // second HandleScanResult call stores any name found.
                    if (entry.Name == null)
                    {
                        //query the remote device for its name
                        var name = FindRemoteDeviceName(btModule, entry.Address);
                        entry.Name = name;
                        //let the system know
                        HandleScanResult(entry);
                    }
                }
            }
            finally
            {
                btModule.ReleaseModule();
            }

            // OfType keeps only the collected entries that are BtTargetInfo instances.
            return scanResultList.OfType<BtTargetInfo>().ToList();
        }

        /// <summary>
        /// Searches all Bluetooth targets for the address and builds a new one if none matches. A
        /// stored name is only filled when empty and never overwritten, while device class and RSSI
        /// are replaced on every result. The event is raised after the db write.
        /// </summary>
        private void HandleScanResult(GapInquiryEntryResult gapInquiryEntryResult)
        {
            using (var dbService = dbServiceFactory())
            {
                var dbTarget = dbService.TargetService.GetTargetsOfConnType(DbTargetInfo.ConnTypeEnum.Bluetooth)
                    .FirstOrDefault(t => t.AddressObj.Equals(gapInquiryEntryResult.Address));
                if (dbTarget == null)
                {
                    dbTarget = new DbTargetInfo()
                    {
                        Address = gapInquiryEntryResult.Address.ToString(),
                        ConnType = DbTargetInfo.ConnTypeEnum.Bluetooth
                    };
                }

                if (string.IsNullOrEmpty(dbTarget.Name))
                {
                    dbTarget.Name = gapInquiryEntryResult.Name;
                }

                dbTarget.DeviceClass = gapInquiryEntryResult.ClassOfDevice;
                dbTarget.RSSI = gapInquiryEntryResult.RSSI;

                dbService.TargetService.AddOrUpdateTarget(dbTarget);
                if (ScanResultEvent != null && gapInquiryEntryResult != null)
                {
                    ScanResultEvent(this, gapInquiryEntryResult);
                }
            }
        }

        /// <summary>
        /// A null module is ignored. The flag is set before scanWait is released, so Scan sees the
        /// cancel as soon as it wakes.
        /// </summary>
        public void CancelScan(TIDualBluetooth btModule)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            if (btModule == null)
            {
                return;
            }

            btModule.GapProfile.CancelInquiry();
            scanCancelled = true;
            scanWait.Set();
        }

        /// <summary>
        /// Start a LE scan and wait until it is cancelled
        /// </summary>
        public void LeScan(TIDualBluetooth btModule)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);

            var gap = btModule.GapProfile;
            EventHandler<GapLeAdvertisingReportData>
                gapLeAdvertisingReportDataHandler = (s, gapLeAdvertisingReportData) =>
                {
                    HandleLeAdvertisingReportData(gapLeAdvertisingReportData);
                };
            try
            {
                btModule.LockModule();
                gap.GapLeAdvertisingReportEvent += gapLeAdvertisingReportDataHandler;

                //start waiting on scan event
                scanWait.Reset();
                gap.LePerformScan();
            }
            finally
            {
                btModule.ReleaseModule();
            }

            //wait for the scan to end
            scanWait.WaitOne();

            //unbind event handlers
            gap.GapLeAdvertisingReportEvent -= gapLeAdvertisingReportDataHandler;
        }

        private void HandleLeAdvertisingReportData(GapLeAdvertisingReportData gapLeAdvertisingReportData)
        {
            if (LeAdvertisingReportEvent != null && gapLeAdvertisingReportData != null)
            {
                LeAdvertisingReportEvent(this, gapLeAdvertisingReportData);
            }
        }

        /// <summary>
        /// Also sets scanCancelled, which LeScan never reads; the next Scan clears it on start.
        /// </summary>
        public void LeCancelScan(TIDualBluetooth btModule)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            if (btModule == null)
            {
                return;
            }

            btModule.GapProfile.LeCancelScan();
            scanCancelled = true;
            scanWait.Set();
        }

        /// <summary>
        /// Find name of a device given its address. This can take some time.
        /// </summary>
        public string FindRemoteDeviceName(TIDualBluetooth btModule, Address address)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            var nameWait = new ManualResetEvent(false);

            //event handler that will release the waitHandle
            string name = null;
            EventHandler<GapRemoteNameEventData> eventHandlerResult = (s, e) =>
            {
                name = e.RemoteName;
                Trace.WriteLineIf(traceSwitch.TraceInfo, @"Have remote device name: " + e.RemoteName, traceCat);
                nameWait.Set();
            };
            btModule.GapProfile.GapRemoteNameResultEvent += eventHandlerResult;

            nameWait.Reset();

            //use the target's address bytes
            btModule.GapProfile.QueryRemoteDeviceName(address.AddressBytes);

            //wait for the name query to end
            nameWait.WaitOne(5000);
            //event handler is called during above, so we have result

            //unbind event handler
            btModule.GapProfile.GapRemoteNameResultEvent -= eventHandlerResult;

            //pass 'result' around as we have it from asynchronous call
            return name;
        }

        /// <summary>
        /// Requires a controller. If advertising yields no result or no address, it returns null
        /// and writes nothing. Otherwise it records the pairing as Connected, using TargetId as the
        /// index and the controller's config name. An LE address type is stored only when the
        /// result is a GapDiscoverResult.
        /// </summary>
        public DiscoverResult Advertise(TIDualBluetooth btModule)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);

            if (btModule == null)
            {
                return null;
            }

            using (var dbService = dbServiceFactory())
            {
                btModule.LockModule();
                try
                {
                    var controller = GetRcuControllerForModule(btModule);
                    if (controller == null)
                    {
                        throw new Exception("The module has not yet been configured.");
                    }

                    var discoverResult = controller.Advertise(null);
                    if ((discoverResult == null) || (discoverResult.Address == null))
                    {
                        return null;
                    }

                    var targetAddress = new Address(discoverResult.Address);
                    var dbPairInfo = new DbPairInfo()
                    {
                        BtPairState = BtTargetInfo.PairStateEnum.Connected,
                        Target = new DbTargetInfo()
                        {
                            Address = targetAddress.ToString()
                        },
                        Index = discoverResult.TargetId,
                        ConfigName = controller.ConfigInfo.Name
                    };

                    if (discoverResult is GapDiscoverResult gapDiscoverResult)
                    {
                        dbPairInfo.Target.LEAddressType = gapDiscoverResult.GapLeAddressType;
                    }
                    //this will create a target if required
                    dbService.ModuleService.AddOrUpdatePairInfoForModule(btModule.DeviceInformation.SerialNumber, dbPairInfo, DbTargetInfo.ConnTypeEnum.Bluetooth);
                    return discoverResult;
                }
                finally
                {
                    btModule.ReleaseModule();
                }
            }
        }

        /// <summary>
        /// Unlike Advertise, this returns the result even when Success is false, so callers must
        /// check it, and the db is written only on success. No LE address type is recorded.
        /// </summary>
        public DiscoverResult MakeDiscoverable(TIDualBluetooth btModule)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);

            if (btModule == null)
            {
                return null;
            }

            using (var dbService = dbServiceFactory())
            {
                btModule.LockModule();
                try
                {
                    var controller = GetRcuControllerForModule(btModule);
                    if (controller == null)
                    {
                        throw new Exception("The module has not yet been configured.");
                    }

                    var discoverResult = controller.MakeDiscoverable();
                    if ((discoverResult != null) && discoverResult.Success)
                    {
                        var sourceAddress = new Address(discoverResult.Address);
                        var dbPairInfo = new DbPairInfo()
                        {
                            Target = new DbTargetInfo()
                            {
                                Address = sourceAddress.ToString()
                            },
                            Index = discoverResult.TargetId,
                            ConfigName = controller.ConfigInfo.Name,
                            BtPairState = BtTargetInfo.PairStateEnum.Connected
                        };

                        dbService.ModuleService.AddOrUpdatePairInfoForModule(btModule.DeviceInformation.SerialNumber, dbPairInfo, DbTargetInfo.ConnTypeEnum.Bluetooth);
                    }

                    return discoverResult;
                }
                finally
                {
                    btModule.ReleaseModule();
                }
            }
        }

        /// <summary>
        /// Runs on the thread pool, and a missing controller surfaces as a faulted task when
        /// awaited. A failed connect is only traced, and the method still returns the db's current
        /// view of the target, so callers inspect the returned state. This method itself writes
        /// nothing to the db.
        /// </summary>
        public async Task<BtTargetInfo> ConnectToTargetAsync(TIDualBluetooth btModule, Address targetAddress)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);

            if (btModule == null)
            {
                return null;
            }

            return await Task.Run(() =>
           {
               btModule.LockModule();
               try
               {
                   var controller = GetRcuControllerForModule(btModule);
                   if (controller == null)
                   {
                       throw new Exception("The module has not been configured.");
                   }

                   if (!controller.Connect(targetAddress))
                   {
                       Trace.WriteLineIf(traceSwitch.TraceInfo, $"BtApi: Connection to {targetAddress} failed.", traceCat);
                   }

                   using (var dbService = dbServiceFactory())
                   {
                       return dbService.TargetService.GetBtTargetInfoFromAddress(btModule.DeviceInformation.SerialNumber, targetAddress);
                   }
               }
               finally
               {
                   btModule.ReleaseModule();
               }
           });
        }

        /// <summary>
        /// A null module is ignored; an unconfigured module throws. Db changes are left to the
        /// controller's disconnect event handler.
        /// </summary>
        public void DisconnectFromTarget(TIDualBluetooth btModule, Address targetAddress)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            if (btModule == null)
            {
                return;
            }

            btModule.LockModule();
            try
            {
                var controller = GetRcuControllerForModule(btModule);
                if (controller == null)
                {
                    throw new Exception("The module has not been configured.");
                }

                controller.Disconnect(targetAddress);
            }
            finally
            {
                btModule.ReleaseModule();
            }
        }

        //control device with that address
        //press and hold or release a key for a Bluetooth (pre-configured) source device
        public async Task SendCommandAsync(TIDualBluetooth btModule, Address targetAddress, string command, bool press)
        {
            Trace.WriteLineIf(traceSwitch.TraceInfo, @"SendCommandAsync()", traceCat);
            await Task.Run(() =>
            {
                if (!manageRcuControllers)
                {
                    throw new Exception("BtApi has not been setup to manage RCU controllers.");
                }

                if (!openModules.Contains(btModule))
                {
                    throw new Exception($"Module {btModule.DeviceInformation.SerialNumber} has not yet been opened.");
                }

                if (!rcuContollers.ContainsKey(btModule))
                {
                    throw new Exception("Remote control instance not found for the module - has it been configured?");
                }

                var rc = rcuContollers[btModule];
                btModule.LockModule();
                try
                {
                    rc.SendCommand(targetAddress, command, press);
                }
                finally
                {
                    btModule.ReleaseModule();
                }
            });
        }

        /// <summary>
        /// Makes two passes. First, every Connected pairing is downgraded to Paired with index -1.
        /// Then, if a controller exists, each device it reports as connected is written back as
        /// Connected with its index. For example, if the db shows A and B connected and the
        /// controller reports only B, A ends Paired and B ends Connected. Without a controller,
        /// only the first pass runs.
        /// </summary>
        protected void SyncDbWithModule(TIDualBluetooth btModule)
        {
            //update DB to reflect state
            using (var dbService = dbServiceFactory())
            {
                btModule.LockModule();
                try
                {
                    Trace.WriteLineIf(traceSwitch.TraceInfo, @"SyncDbWithModule()", traceCat);

                    //previously connected targets might think they are connected but actually are not.
                    var dbModuleInfo = dbService.ModuleService.GetModule(btModule.DeviceInformation.SerialNumber);
                    foreach (var dbPairInfo in dbModuleInfo.PairInfo)
                    {
                        if (dbPairInfo.BtPairState == BtTargetInfo.PairStateEnum.Connected)
                        {
                            dbService.ModuleService.UpdateBtModuleTargetPairState(btModule.DeviceInformation.SerialNumber, dbPairInfo.Target.AddressObj, BtTargetInfo.PairStateEnum.Paired, -1);
                        }
                    }

                    if (rcuContollers.ContainsKey(btModule))
                    {
                        var rcuController = rcuContollers[btModule];
                        //any targets that do appear connected we will update.
                        //as we are re-syncing we can assume any connected devices as currently connected.
                        foreach (var connectedDevice in rcuController.GetConnectedDevices())
                        {
                            var dbInfo = new DbPairInfo()
                            {
                                BtPairState = BtTargetInfo.PairStateEnum.Connected,
                                Target = new DbTargetInfo()
                                {
                                    Address = connectedDevice.Address.ToString()
                                },
                                Index = connectedDevice.Index,
                                ConfigName = rcuController.ConfigInfo.Name
                            };

                            dbService.ModuleService.AddOrUpdatePairInfoForModule(btModule.DeviceInformation.SerialNumber, dbInfo, DbTargetInfo.ConnTypeEnum.Bluetooth);
                        }
                    }
                }
                finally
                {
                    btModule.ReleaseModule();
                }
            }
        }
    }
}
