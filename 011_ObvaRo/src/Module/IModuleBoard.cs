/*
 * Declares a module board contract: Init, identity properties, a link back to its IModuleHost, a
 * position id, lock and release calls, and an event carrying CommandEventArgs.
 */
using System;
using ObvaRo.Module;

namespace ObvaRo.Module
{
    public interface IModuleBoard
    {
        event EventHandler<CommandEventArgs> CommandSentEvent;

        void Init();

        ModuleType ModuleType { get; }
        DeviceInfo DeviceInformation { get; }
        string FirmwareVersion { get; }
        IModuleHost Host { get; }
        int PositionId { get; }
        void LockModule();
        void ReleaseModule();
    }
}
