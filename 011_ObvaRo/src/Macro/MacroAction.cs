namespace ObvaRo.Macro
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    using ObvaRo4;

    /// <summary>
    /// One step of a macro. Position orders the steps, and Pause is the wait in ms after the step.
    /// Every step reports what it does through the static MacroActionLog event.
    /// </summary>
    [XmlInclude(typeof(SignalAction))]
    [XmlInclude(typeof(BeepAction))]
    [XmlInclude(typeof(MessageBoxAction))]
    public abstract class MacroAction : ICloneable
    {
        public static event EventHandler<string> MacroActionLog;

        public int Position { get; set; }

        public int Pause { get; set; }

        public abstract Task ExecuteAsync();

        public virtual Task ExecuteAsync(IObvaRo rr)
        {
            return ExecuteAsync();
        }

        public virtual Task ExecuteAsync(IROutputGroup og)
        {
            return ExecuteAsync();
        }

        public virtual Task ExecuteAsync(int outputNumber, int outputPower = 33)
        {
            return ExecuteAsync();
        }

        public abstract object Clone();

        protected void Log(string message)
        {
            Trace.WriteLineIf(RRTrace.macroTraceSwitch.TraceInfo, message, RRTrace.macroTraceCategory);
            MacroActionLog?.Invoke(this, message);
        }
    }
}
