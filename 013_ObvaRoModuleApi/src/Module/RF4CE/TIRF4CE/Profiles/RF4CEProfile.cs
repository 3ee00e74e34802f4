/*
 * Builds the configured RF4CE profile for a TIRF4CE module by type name, optionally wrapped in a
 * decorator, and gives every profile a blocking network discovery, an abort, unpairing and
 * pairing-state events. Discover holds the module lock only while it clears the shared result
 * list, subscribes NlmeDiscoveryEventHandler to module.Rcn and sends the request. It then waits on
 * networkDiscoveryWait. The handler appends each discovered node, raises DiscoveryEvent, and sets
 * the wait handle on a completion or a failure status. AbortDiscovery releases a waiting Discover
 * the same way, by having the Rcn layer raise an abort completion. Subclasses supply SendKey, Pair
 * and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.ModuleApi.Module.Target;


namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles
{
    public abstract class RF4CEProfile : IRF4CEProfile
    {
        protected const string traceCat = "RF4CEProfile";
        protected readonly TIRF4CE module;
        /// <summary>
        /// Result list shared by all discoveries. Discover clears it, the handler appends to it,
        /// and Discover returns this same instance. A caller holding the returned list therefore
        /// sees it emptied and refilled by the next Discover.
        /// </summary>
        private readonly IList<NlmeDiscoveredEvent> discoveryEvents = new List<NlmeDiscoveredEvent>();
        protected ManualResetEvent networkDiscoveryWait = new ManualResetEvent(false);

        public enum PairStateEnum
        {
            UNPAIRED,
            PAIRING,
            PAIRED,
        }

        protected RF4CEProfile(TIRF4CE module)
        {
            this.module = module;
            this.TargetInfo = new RF4CETargetInfo() {Index = -1 };
        }

        public TIRF4CE Module => this.module;

        public event EventHandler<PairingEventArgs> ParingStateChangeEvent;

        public event EventHandler<NlmeDiscoveredEvent> DiscoveryEvent;

        //*********************************************
        //  Methods

        public static IRF4CEProfile CreateInstance(TIRF4CEConfigInfo configInfo, TIRF4CE module)
        {
            var type = Type.GetType(configInfo.ProfileType);
            if (type == null)
            {
                throw new Exception($"Unable to find controller type '{configInfo.ProfileType}'.");
            }
            var profile = (IRF4CEProfile) Activator.CreateInstance(type, module);

            // Profile decorators.
            if (configInfo.DecoratorProfileType != null)
            {
                var t = Type.GetType(configInfo.DecoratorProfileType);
                // A decorator type name that cannot be resolved is skipped without error, leaving
                // the undecorated profile. A resolved one is constructed with the inner profile as
                // its single argument.
                if (t != null)
                {
                    profile = (IRF4CEProfile) Activator.CreateInstance(t, profile);
                }
            }

            return profile;
        }
        
        protected void OnPairingStateChange(PairStateEnum pairState, RF4CETargetInfo target)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"OnPairingStateChange() - '{pairState}'", traceCat);
            // ModuleSerialNumber is read from module.DeviceInformation on each raise. Subscribers
            // run on the calling thread, which is still inside the module lock when Unpair calls
            // this.
            ParingStateChangeEvent?.Invoke(this, new PairingEventArgs() {ParingChange = pairState, TargetInfo = target, ModuleSerialNumber = module.DeviceInformation.SerialNumber});
        }
        
        public abstract void SendKey(byte key, int index, TIRF4CE.KeyState keyState);
        
        /// <summary>
        /// Blocks until discovery completes, fails or is aborted, then returns the shared
        /// discoveryEvents list. responsePeriod is in milliseconds and is sent as the ushort
        /// discovery duration.
        /// </summary>
        public IList<NlmeDiscoveredEvent> Discover(int responsePeriod, TIRF4CEConfigInfo configInfo)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Discover()", traceCat);
            if (configInfo == null)
            {
                throw new ArgumentNullException(nameof(configInfo), "No RF4CE configuration information given.");
            }

            if (responsePeriod < 50)
            {
                throw new Exception("Response period may not be less than 50ms.");
            }

            module.LockModule();
            // needsUnlocking records whether the finally block still owes a ReleaseModule. It is
            // cleared right after the explicit release below, so the lock is released exactly once
            // on every path, including an exception thrown by the request.
            bool needsUnlocking = true;
            try
            {
                discoveryEvents.Clear();

                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Starting RF4CE discovery...", traceCat);
                var deviceTypes = configInfo.RtiConfigTable.DeviceTypes.Cast<byte>().ToArray();
                var profileList = configInfo.RtiConfigTable.ProfileList.Cast<byte>().ToArray();

                // We might be discovering for a specific device type, e.g. giving a specific target (just probably haven't paired yet). Or if that's not the case, (probably trying
                // to pair al STB) another TIRF4CE device...
                var searchDeviceType = configInfo.SearchDeviceType;
                if (searchDeviceType == ConfigTable.RtiDeviceType.RTI_DEVICE_SET_TOP_BOX)
                    searchDeviceType = ConfigTable.RtiDeviceType.RTI_DEVICE_TYPE_WILDCARD;

                // We'll wait until we are told that discovery is complete via discovery responses.
                networkDiscoveryWait.Reset();
                // The handler is subscribed, and networkDiscoveryWait reset, before the request
                // goes out. A notification arriving right after RcnNlmeDiscoveryRequest therefore
                // cannot be missed.
                module.Rcn.NlmeDiscoveryEvent += NlmeDiscoveryEventHandler;

                module.Rcn.RcnNlmeDiscoveryRequest(configInfo.RtiConfigTable.ApplicationCapabilities.ByteValue, deviceTypes, profileList, (byte) searchDeviceType, (ushort) responsePeriod);
                // The lock is released before the wait, so it is not held for the whole discovery.
                // AbortDiscovery calls LockModule to send its abort.
                module.ReleaseModule();
                needsUnlocking = false;

                // Now wait until we are told that discovery is complete.
                networkDiscoveryWait.WaitOne();

                if (discoveryEvents.Count == 0)
                {
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Have not discovered any targets for pairing.", traceCat);
                } else {
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Have discovered {discoveryEvents.Count} targets for pairing.", traceCat);
                }

                return discoveryEvents;
            }
            finally
            {
                // Unsubscribed on every exit path, so later discovery notifications no longer
                // reach this profile's list or its DiscoveryEvent subscribers.
                module.Rcn.NlmeDiscoveryEvent -= NlmeDiscoveryEventHandler;
                if (needsUnlocking)
                {
                    module.ReleaseModule();
                }
            }
        }

        /// <summary>
        /// Sends the discovery abort, then calls RcnNlmeNotifyDiscoveryAbort. As written in RcnApi,
        /// that raises a completion with status RCN_DISCOVERY_ABORT. The handler treats this
        /// non-success status as the end of discovery, so a blocked Discover returns whatever it
        /// had collected.
        /// </summary>
        public void AbortDiscovery()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "AbortDiscovery()", traceCat);
            module.LockModule();
            try
            {
                module.Rcn.RcnNlmeDiscoveryAbort();
                module.Rcn.RcnNlmeNotifyDiscoveryAbort();
            }
            finally
            {
                module.ReleaseModule();
            }
        }
        //*********************************************
        // Event Handlers
        
        private void NlmeDiscoveryEventHandler(object sender, NlmeDiscoveryEventArgs dea)
        {
            // Runs on whichever thread raises module.Rcn's NlmeDiscoveryEvent while Discover
            // waits. An abort arrives here as a non-success status, not as DiscoveryComplete.
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "NlmeDiscoveryEventHandler()", traceCat);
            
            // Supposedly we got an error... signal to app to stop waiting.
            if (dea.Status != RcnStatusReturn.RcnStatusCode.RCN_SUCCESS)
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, $"Error returned with discovery response: {dea.Status}", traceCat);
                networkDiscoveryWait.Set();
                return;
            }

            if (!dea.DiscoveryComplete)
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Discovery response: " + dea.DiscoveryEvent, traceCat);
                // No error. Append discovery result. 
                discoveryEvents.Add(dea.DiscoveryEvent);

                DiscoveryEvent?.Invoke(this, dea.DiscoveryEvent);
            } else {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Discovery complete.", traceCat);
                networkDiscoveryWait.Set();
            }
        }

        public abstract bool Pair(NlmeDiscoveredEvent discoveredTargetInfo);

        public void Unpair(RF4CETargetInfo target)
        {
            module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Unpair() - index = {target.Index}", traceCat);
                
                // Index is cast to a byte pairing reference. In an unchecked context, the
                // constructor's default Index of -1 becomes 255.
                module.Rcn.RcnNlmeUnpairRequest((byte)target.Index);
                // Raised only after RcnNlmeUnpairRequest returns. A failure status makes that call
                // throw, so no UNPAIRED event is raised, and the finally block still releases the
                // lock.
                OnPairingStateChange(PairStateEnum.UNPAIRED, target);
            }
            finally
            {
                module.ReleaseModule();
            }
        }

        public PairTableEntry PairTableEntry { get; set; }
        
        public TargetInfo TargetInfo { get; set; }

        public abstract void Dispose();
    }
}
