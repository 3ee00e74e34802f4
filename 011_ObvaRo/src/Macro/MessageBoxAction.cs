/*
 * A macro action that shows a message, optionally with a beep. Every ExecuteAsync overload ignores
 * its arguments and awaits ShowMessageBoxAsync, which throws NotSupportedException, so each
 * returned task faults. ExecuteBeepAsync runs the configured BeepAction and signals beepDone
 * around it, letting another thread wait for the beep to finish. Clone copies the settings and
 * gives the copy its own cloned BeepAction.
 */
namespace ObvaRo.Macro
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using IROutput;
    using ObvaRo4;

    public class MessageBoxAction : MacroAction
    {
        protected bool waitForBeep;
        /// <summary>
        /// Starts unsignalled; ExecuteBeepAsync resets it before the beep and sets it after, so a
        /// thread waiting on it blocks until the beep completes.
        /// </summary>
        protected ManualResetEvent beepDone = new ManualResetEvent(false);

        public MessageBoxAction()
        {
            Modal = true;
            // Beep starts non-null, so Clone can call Beep.Clone() unless a caller sets Beep to
            // null.
            Beep = new BeepAction();
        }

        public override async Task ExecuteAsync()
        {
            await ShowMessageBoxAsync();
        }

        public override async Task ExecuteAsync(IObvaRo rr)
        {
            await ShowMessageBoxAsync();
        }

        public override async Task ExecuteAsync(IROutputGroup og)
        {
            await ShowMessageBoxAsync();
        }

        public override async Task ExecuteAsync(int outputNumber, int outputPower = 33)
        {
            await ShowMessageBoxAsync();
        }

        public string Message { get; set; }

        public bool Modal { get; set; }

        public bool DoBeep { get; set; }

        public BeepAction Beep { get; set; }

        /// <summary>
        /// Since the method is async, the exception is stored in the returned task and surfaces
        /// when that task is awaited.
        /// </summary>
        protected async Task ShowMessageBoxAsync()
        {
            throw new NotSupportedException("Message box action is not supported on this platform.");
        }

        protected async Task ExecuteBeepAsync(object state)
        {
            // State is passed as object, and any value that is not a MessageBoxAction returns
            // without beeping.
            if (!(state is MessageBoxAction mba))
            {
                return;
            }

            // Uses the beepDone and Beep of the passed instance, not of this.
            mba.beepDone.Reset();
            await mba.Beep.ExecuteAsync();
            mba.beepDone.Set();
        }

        public override object Clone()
        {
            return new MessageBoxAction
            {
                Pause = Pause,
                Position = Position,
                Message = Message,
                DoBeep = DoBeep,
                Beep = Beep.Clone() as BeepAction
            };
        }
    }
}
