/*
 * Carries a raw message type byte and its payload from a module.
 */
namespace ObvaRo.Module
{
    using System;

    public class ModuleMessageEventArgs : EventArgs
    {
        public byte MessageType { get; set; }

        public byte[] Data { get; set; }
    }
}
