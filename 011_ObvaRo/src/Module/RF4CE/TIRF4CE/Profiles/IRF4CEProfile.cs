/*
 * Declares what an RF4CE profile offers: discovering targets, pairing with one it found,
 * unpairing, sending keys with a key state, and a pairing state event, along with its module and
 * the pair-table and target info it holds.
 */
using System;
using System.Collections.Generic;
using ObvaRo.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.Module.Target;
using ObvaRo.Module.RF4CE.TIRF4CE.Profiles;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Profiles
{
    public interface IRF4CEProfile
    {
        event EventHandler<PairingEventArgs> ParingStateChangeEvent;
        TIRF4CE Module { get; }
        IList<NlmeDiscoveredEvent> Discover(int responsePeriod, TIRF4CEConfigInfo configInfo);
        bool Pair(NlmeDiscoveredEvent discoveredTargetInfo);
        void Unpair(RF4CETargetInfo target);
        PairTableEntry PairTableEntry { get; set; }
        TargetInfo TargetInfo { get; set; }
        void SendKey(byte key, int index, TIRF4CE.KeyState keyState);
    }
}
