/*
 * Base for RF4CE remote-control profiles that run on a TIRF4CE module. CreateInstance builds a
 * configured profile type by name and can wrap it in a decorator. Discover and Unpair send network
 * requests to the module while holding its lock. Discovery is synchronous: Discover attaches
 * NlmeDiscoveryEventHandler, sends the request and blocks on networkDiscoveryWait, which the
 * handler sets when the module reports completion or an error. Pairing-state changes go out
 * through ParingStateChangeEvent via OnPairingStateChange, which subclasses also call from their
 * Pair implementations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ObvaRo.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.Module.Target;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Profiles
{
    public abstract class RF4CEProfile : IRF4CEProfile
    {
        #region PairStateEnum enum

        /// <summary>
        /// Pairing states carried by ParingStateChangeEvent; subclasses also use this type to hold
        /// a pairing result.
        /// </summary>
        public enum PairStateEnum
        {
            UNPAIRED,
            PAIRING,
            PAIRED,
        }

        #endregion

        protected const string traceCat = "RF4CEProfile";
        protected readonly TIRF4CE module;
        /// <summary>
        /// Filled by NlmeDiscoveryEventHandler during Discover and cleared at the start of every
        /// Discover call. Discover returns this same list instance, so a later Discover empties the
        /// list an earlier caller received.
        /// </summary>
        private readonly IList<NlmeDiscoveredEvent> discoveryEvents = new List<NlmeDiscoveredEvent>();
        /// <summary>
        /// Starts unsignalled and blocks Discover until the handler reports completion or failure.
        /// </summary>
        protected ManualResetEvent networkDiscoveryWait = new ManualResetEvent(false);

        protected RF4CEProfile(TIRF4CE module)
        {
            this.module = module;
            // Index -1 marks a target with no pairing reference yet; a successful pair in a
            // subclass overwrites it.
            TargetInfo = new RF4CETargetInfo { Index = -1 };
        }

        #region IRF4CEProfile Members

        public TIRF4CE Module
        {
            get { return module; }
        }

        #endregion

        /// <summary>
        /// Type.GetType returns null for an unknown name, and that is turned into an exception
        /// here. The profile type needs a public constructor taking the module. A decorator type,
        /// when named and found, must take the inner profile as its constructor argument and is
        /// returned in its place. A decorator name that does not resolve is ignored, and the
        /// profile is returned undecorated.
        /// </summary>
        public static IRF4CEProfile CreateInstance(TIRF4CEConfigInfo configInfo, TIRF4CE module)
        {
            Type profileType = Type.GetType(configInfo.ProfileType);
            if (profileType == null) throw new Exception(string.Format("Unable to find controller type '{0}'.", configInfo.ProfileType));

            IRF4CEProfile profile = (IRF4CEProfile)Activator.CreateInstance(profileType, module);

            //Check for a decorator for the profile
            if(configInfo.DecoratorProfileType != null)
            {
                Type decoratorType = Type.GetType(configInfo.DecoratorProfileType);
                if(decoratorType != null)
                    profile = (IRF4CEProfile)Activator.CreateInstance(decoratorType, profile);
            }

            return profile;
        }

        public event EventHandler<PairingEventArgs> ParingStateChangeEvent;

        /// <summary>
        /// The module serial number is read only when at least one handler is attached.
        /// </summary>
        protected void OnPairingStateChange(PairStateEnum pairState, RF4CETargetInfo target)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("OnPairingStateChange() - '{0}'", pairState), traceCat);
            if (ParingStateChangeEvent != null)
                ParingStateChangeEvent(this, new PairingEventArgs
                {
                    ParingChange = pairState,
                    TargetInfo = target,
                    ModuleSerialNumber = module.DeviceInformation.SerialNumber
                }
                    );
        }

        #region IRF4CEProfile Members

        public abstract bool Pair(NlmeDiscoveredEvent discoveredTargetInfo);
        public abstract void SendKey(byte key, int index, TIRF4CE.KeyState keyState);

        /// <summary>
        /// Holds the module lock for the whole exchange, so the request and every discovery
        /// response belong to this call. responsePeriod is in milliseconds, must be at least 50,
        /// and is sent as a ushort. The call blocks until the handler signals.
        /// </summary>
        public IList<NlmeDiscoveredEvent> Discover(int responsePeriod, TIRF4CEConfigInfo configInfo)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Discover()", traceCat);
            if (responsePeriod < 50)
                throw new Exception("Response period may not be less than 50ms.");
            module.LockModule();
            try
            {
                discoveryEvents.Clear();

                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Starting RF4CE discovery...", traceCat);
                var deviceTypes = configInfo.RtiConfigTable.DeviceTypes.Cast<byte>().ToArray();
                var profileList = configInfo.RtiConfigTable.ProfileList.Cast<byte>().ToArray();
                ConfigTable.RtiDeviceType searchDevice = configInfo.SearchDeviceType;

                // An unknown search type is widened to the wildcard, so the request matches any
                // device type.
                if (searchDevice == ConfigTable.RtiDeviceType.RTI_DEVICE_TYPE_UNKNOWN)
                    searchDevice = ConfigTable.RtiDeviceType.RTI_DEVICE_TYPE_WILDCARD;

                // Reset and subscribe before sending the request. Otherwise a stale signal from an
                // earlier run would end the wait at once, and a response arriving right after the
                // request would find no handler attached.
                networkDiscoveryWait.Reset();
                module.NlmeDiscoveryEvent += NlmeDiscoveryEventHandler;
                module.RcnNlmeDiscoveryRequest(configInfo.RtiConfigTable.ApplicationCapabilities.ByteValue,
                    deviceTypes,
                    profileList,
                    (byte)searchDevice,
                    (ushort)responsePeriod);
                networkDiscoveryWait.WaitOne();

                if (discoveryEvents.Count == 0)
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Have not discovered any targets for pairing.", traceCat);
                else
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Have discovered {0} targets for pairing.", discoveryEvents.Count), traceCat);

                return discoveryEvents;
            }
            finally
            {
                // Runs even if the request throws, so the handler is detached and the lock
                // released on every path.
                module.NlmeDiscoveryEvent -= NlmeDiscoveryEventHandler;
                module.ReleaseModule();
            }
        }

        #endregion

        #region IRF4CEProfile Members

        public PairTableEntry PairTableEntry { get; set; }

        #endregion

        #region IRF4CEProfile Members

        public TargetInfo TargetInfo { get; set; }

        #endregion

        /// <summary>
        /// Adds each successful response that is not the completion marker to discoveryEvents. The
        /// completion marker or any non-success status releases Discover, which keeps whatever was
        /// collected so far.
        /// </summary>
        private void NlmeDiscoveryEventHandler(object sender, NlmeDiscoveryEventArgs dea)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "NlmeDiscoveryEventHandler()", traceCat);
            if (dea.Status != TIRF4CE.RtiResultCodes.RTI_SUCCESS)
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, string.Format("Error returned with discovery response: {0}", dea.Status), traceCat);
                networkDiscoveryWait.Set();
            }
            else
            {
                if (!dea.DiscoveryComplete)
                {
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Discovery response: " + dea.DiscoveryEvent, traceCat);
                    discoveryEvents.Add(dea.DiscoveryEvent);
                }
                else
                {
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Discovery complete.", traceCat);
                    networkDiscoveryWait.Set();
                }
            }
        }

        /// <summary>
        /// Under the module lock, sends the unpair request for the target's index, cast to a byte.
        /// Raises UNPAIRED once the request call returns.
        /// </summary>
        public void Unpair(RF4CETargetInfo target)
        {
            module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Unpair() - index = {0}", target.Index), traceCat);
                module.RcnNlmeUnpairRequest((byte)target.Index);
                OnPairingStateChange(PairStateEnum.UNPAIRED, target);
            }
            finally
            {
                module.ReleaseModule();
            }
        }
    }
}
