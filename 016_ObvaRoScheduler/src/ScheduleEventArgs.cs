/*
 * Event data that carries a macro name, fixed at construction and read-only afterwards.
 */
using System;

namespace ObvaRo.Scheduler
{
    public class ScheduleEventArgs : System.EventArgs
    {
        protected string macroName;

        public ScheduleEventArgs(string initMacroName)
        {
            this.macroName = initMacroName;
        }

        public string MacroName
        {
            get
            {
                return this.macroName;
            }
        }
    }
}
