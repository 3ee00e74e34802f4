/*
 * Polls through a callback on a one-shot timer that is re-armed after each run instead of firing
 * periodically. Start schedules the first poll after pollPeriod; DoPoll runs the callback, traces
 * any exception, then Reset schedules the next poll after retryPeriod if RetryMode is set, else
 * after pollPeriod. timerLock guards the timer across Start, Stop and Reset.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace ObvaRo.ObvaRo4.StreamIO
{
	public class ConnectionPollTimer
	{
		private const string traceCategory = "ConnectionPollTimer";
		private Timer connectionPollTimer;
		private readonly int pollPeriod;
		private readonly int retryPeriod;
		private readonly Action pollCallback;
		private readonly object timerLock = new object();

		public ConnectionPollTimer( Action pollCallback, int pollPeriod, int retryPeriod )
		{
			this.pollPeriod = pollPeriod;
			this.retryPeriod = retryPeriod;
			this.pollCallback = pollCallback;
		}
		public void Start()
		{
			Trace.WriteLineIf( RRTrace.connStateTraceSwitch.TraceVerbose, "Connection poll timer started", traceCategory );
			lock ( timerLock )
			{
				// A period of Infinite makes the timer fire once; DoPoll's Reset re-arms it.
				connectionPollTimer = new Timer( DoPoll, null, pollPeriod, Timeout.Infinite );
			}
		}
		public void Stop()
		{
			lock ( timerLock )
			{
				if ( connectionPollTimer == null )
				{
					return;
				}
				connectionPollTimer.Change( Timeout.Infinite, Timeout.Infinite );
				connectionPollTimer.Dispose();
				connectionPollTimer = null;
				Trace.WriteLineIf( RRTrace.connStateTraceSwitch.TraceVerbose, "Connection poll timer stopped", traceCategory );
			}
		}
		public bool RetryMode { get; set; }

		public void Reset()
		{
			lock(timerLock)
			{
				if ( connectionPollTimer == null )
				{
					return;
				}
				// Does nothing after Stop, so a poll finishing after Stop does not restart the
				// timer.
				connectionPollTimer.Change( RetryMode ? retryPeriod : pollPeriod, Timeout.Infinite );
			}
		}
		protected void DoPoll( object state )
		{
			try
			{
				if( pollCallback != null )
				{
					pollCallback();
				}
			}
			catch( Exception e )
			{
				Trace.WriteLineIf( RRTrace.connStateTraceSwitch.TraceError, "Error from PollCallback(): " + e.Message, traceCategory );
			}
			finally
			{
				Reset();
			}
		}
	}
}
