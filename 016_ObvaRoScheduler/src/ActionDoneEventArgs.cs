/*
 * Carries the exception, if any, raised while a scheduled macro ran.
 */
using System;
namespace ObvaRo.Scheduler
{
    public class ActionDoneEventArgs : System.EventArgs
    {
        public Exception Exception { get; set; }
    }
}
