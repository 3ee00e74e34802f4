/*
 * Defines module types, with NONE as 0, and a host contract extending IObvaRo that lists its
 * boards and indicates or resets modules by id.
 */
using System.Collections.Generic;

namespace ObvaRo.Module
{
    public enum ModuleType { NONE=0, TIRf4ce=1, TiBleSoc1 = 2, BluetoothTiStack = 3};

    public interface IModuleHost : IObvaRo
    {
        List<IModuleBoard> GetModuleBoards();
        ModuleHostProtocolHandler ModuleHostProtocolHandler { get; }
        void IndicateModuleOutput(int moduleId);
        bool ResetModule(int moduleId, bool factory = false);
    }
}
