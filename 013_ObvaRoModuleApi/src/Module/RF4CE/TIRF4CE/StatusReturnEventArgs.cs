/*
 * Event arguments that carry one RtiStatusReturn to status-return handlers.
 */
using System;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE
{
    public class StatusReturnEventArgs : EventArgs
    {
        public RtiStatusReturn RtiStatusReturn { get; set; }
    }
}
