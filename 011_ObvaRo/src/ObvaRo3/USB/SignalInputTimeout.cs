using System.Threading;

namespace ObvaRo.ObvaRo3.USB
{
    /// <summary>
    /// Cancels a signal input that brings no signal within the timeout (ms); DoTimeout runs on its own thread.
    /// </summary>
    public class SignalInputTimeout
    {
        private readonly IObvaRo3 rr;
        private readonly int timeout;
        private volatile bool waiting = true;

        public SignalInputTimeout(int timeout, IObvaRo3 rr)
        {
            this.timeout = timeout;
            this.rr = rr;
            rr.LearningSignalIn += SignalDataIn;
        }

        public void DoTimeout()
        {
            for (int totalWait = 0; waiting && totalWait < timeout; totalWait += 100)
                Thread.Sleep(100);
            if (waiting)
                rr.CancelSignalInput();
            rr.LearningSignalIn -= SignalDataIn;
        }

        private void SignalDataIn(object sender, SignalEventArgs e)
        {
            waiting = false;
        }
    }
}
