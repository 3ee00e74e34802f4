/*
 * Carries the id of the module whose board sent a command.
 */
namespace ObvaRo.Module
{
    using System;

    public class CommandEventArgs : EventArgs
    {
        public int ModuleId { get; set; }
    }
}
