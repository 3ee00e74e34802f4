/*
 * Holds one scheduled event's settings and lazily owns the worker that times it. The settings are
 * plain properties, and the period can also be read or written as a tick count through
 * RepeatPeriodTicks. None of these settings reach the worker's timer until CommitToWorker runs
 * SetupWorker. The worker is created on first access to Worker through
 * Scheduler.CreateWorkerInstance and is disposed with the action.
 */
using System;

namespace ObvaRo.Scheduler
{
    public class ScheduledAction : IDisposable
    {
        protected ScheduledActionWorker worker;
        protected int actionCount;

        public ScheduledAction()
        {
            this.Enabled = false;
            this.ActionCount = 0;
            this.RepeatIndefinitely = false;
            this.RepeatPeriod = TimeSpan.Zero;
			this.StartDateTime = null;
		}

        public void Dispose()
        {
            this.worker?.Dispose();
        }

        /// <summary>
        /// Passing true marks the worker so that a start-time error is reported as "Cannot enable
        /// device" rather than "Event disabled".
        /// </summary>
        public void CommitToWorker(bool enabledAfterStartup = false)
        {
            if (enabledAfterStartup)
            {
                this.Worker.EnabledAfterStartup = true;
            }
            this.Worker.SetupWorker();
        }

        public ScheduledActionWorker Worker
        {
            get
            {
                return this.worker ?? (this.worker = Scheduler.CreateWorkerInstance(this));
            }
        }

        public bool Enabled
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string MacroName
        {
            get;
            set;
        }

        public DateTime? StartDateTime
        {
            get;
            set;
        }

        public bool RepeatIndefinitely
        {
            get;
            set;
        }

        public TimeSpan RepeatPeriod
        {
            get;
            set;
        }

        public long RepeatPeriodTicks
        {
            // Stub for serialisation
            get
            {
                return this.RepeatPeriod.Ticks;
            }
            set
            {
                this.RepeatPeriod = new TimeSpan(value);
            }
        }

        public int ActionCount
        {
            get
            {
                return this.actionCount;
            }
            set
            {
                // Negative values are clamped to 0, so the worker decrementing past zero stores 0.
                this.actionCount = value >= 0 ? value : 0;
            }
        }

        /// <summary>
        /// Infinite repeats report 0 remaining, so callers must check RepeatIndefinitely first.
        /// </summary>
        public int RemainingActionEvents
        {
            get
            {
                return this.RepeatIndefinitely ? 0 : this.ActionCount;
            }
        }
    }
}
