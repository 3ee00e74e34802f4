/*
 * RF4CE module contract on top of IModuleBoard: aborting a pairing, reading the pair table and
 * clearing pairing info.
 */
using System.Collections.Generic;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.Module;

namespace ObvaRo.ModuleApi.Module.RF4CE
{
    public interface IRF4CE : IModuleBoard
    {
        void AbortPair();
        IList<PairTableEntry> GetPairedDevices();
        void ClearPairingInfo();
    }
}
