using System;
using System.Collections.Generic;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.ModuleApi.Module.Target;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles
{
    /// <summary>
    /// Interface for classes providing RF4CE "profiles" i.e. higher level operation support.
    /// </summary>
    public interface IRF4CEProfile : IDisposable
    {
        event EventHandler<PairingEventArgs> ParingStateChangeEvent;
        event EventHandler<NlmeDiscoveredEvent> DiscoveryEvent;

        TIRF4CE Module { get; }
        /// <summary>
        /// Start discovery for x amount of miliseconds
        /// </summary>
        IList<NlmeDiscoveredEvent> Discover(int responsePeriod, TIRF4CEConfigInfo configInfo);

        void AbortDiscovery();

        /// <summary>
        /// Returns false when pairing does not complete.
        /// </summary>
        bool Pair(NlmeDiscoveredEvent discoveredTargetInfo);

        void Unpair(RF4CETargetInfo target);

        PairTableEntry PairTableEntry { get; set; }
        TargetInfo TargetInfo { get; set; }

        /// <summary>
        /// The index selects the pairing table entry the key is sent to.
        /// </summary>
        void SendKey(byte key, int index, TIRF4CE.KeyState keyState);
    }
}
