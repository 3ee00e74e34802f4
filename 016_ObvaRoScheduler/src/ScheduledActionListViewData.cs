/*
 * Turns a ScheduledAction into display strings for one list view row, reading the action and its
 * worker afresh on every property read. UpdateDisplay raises PropertyChanged with a null name,
 * which tells bindings that all properties changed, so one call refreshes the whole row.
 * ActionDone matches the worker's ActionDone event signature. It records in InError whether the
 * run failed, then refreshes the row.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;

namespace ObvaRo.Scheduler
{
    public class ScheduledActionListViewData : INotifyPropertyChanged
    {
        protected ScheduledAction scheduledAction;
        protected Scheduler parent;

        public ScheduledActionListViewData(ScheduledAction scheduledAction, Scheduler parent)
        {
            this.scheduledAction = scheduledAction;
            this.parent = parent;
        }

        public string Name
        {
            get
            {
                return this.scheduledAction.Name;
            }
        }

        /// <summary>
        /// The disabled case takes priority over completion, and "Completed" also covers a worker
        /// with no next timeout. Reading this property goes through Worker, which creates the
        /// worker if none exists yet.
        /// </summary>
        public string NextDate
        {
            get
            {
                if (!this.scheduledAction.Enabled)
                {
                    return "Not Running";
                }

                if (this.scheduledAction.Worker.WorkerState == ScheduledActionWorker.WorkerStateEnum.Completed
                    || this.scheduledAction.Worker.NextTimeout() == null)
                {
                    return "Completed";
                }

                return this.scheduledAction.Worker.NextTimeout()?.ToLongDateString();
            }
        }

        /// <summary>
        /// Follows the same rules as NextDate, formatted as a long time string.
        /// </summary>
        public string NextTime
        {
            get
            {
                if (!this.scheduledAction.Enabled)
                {
                    return "Not Running";
                }

                if (this.scheduledAction.Worker.WorkerState == ScheduledActionWorker.WorkerStateEnum.Completed
                    || this.scheduledAction.Worker.NextTimeout() == null)
                {
                    return "Completed";
                }

                return this.scheduledAction.Worker.NextTimeout()?.ToLongTimeString();
            }
        }

        /// <summary>
        /// Days appear only when nonzero, in singular form for 1. For example, 1.02:30:15 gives "1
        /// day - 2h 30m 15s " and 00:00:45 gives "0h 0m 45s ", each with a trailing space.
        /// </summary>
        public string RepeatPeriod
        {
            get
            {
                var repeatPeriod = this.scheduledAction.RepeatPeriod;
                var str = new StringBuilder();
                if (repeatPeriod.Days == 1)
                {
                    str.Append(repeatPeriod.Days + " day - ");
                }
                else if (repeatPeriod.Days > 1)
                {
                    str.Append(repeatPeriod.Days + " days - ");
                }
                str.Append(repeatPeriod.Hours + "h ");
                str.Append(repeatPeriod.Minutes + "m ");
                str.Append(repeatPeriod.Seconds + "s ");
                return str.ToString();
            }
        }

        /// <summary>
        /// Shows the stored count, which the worker decrements on each firing.
        /// </summary>
        public string Remaining
        {
            get
            {
                if (!this.scheduledAction.RepeatIndefinitely)
                {
                    return this.scheduledAction.RemainingActionEvents.ToString();
                }

                return "Infinite";
            }
        }

        public string Enabled
        {
            get
            {
                if (!this.scheduledAction.Enabled)
                {
                    return "No";
                }

                return "Yes";
            }
        }

        public bool InError { get; set; }

        public ScheduledAction ScheduledAction
        {
            get
            {
                return this.scheduledAction;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null property name marks every property as changed.
        /// </summary>
        public void UpdateDisplay()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// A null e, or an e of another type, counts as success and clears InError. The 250 ms
        /// sleep blocks the calling thread before the refresh.
        /// </summary>
        public void ActionDone(object sender, System.EventArgs e)
        {
            var doneEArgs = e as ActionDoneEventArgs;
            if (doneEArgs != null && doneEArgs.Exception != null)
            {
                this.InError = true;
            }
            else
            {
                this.InError = false;
            }
            Thread.Sleep(250);
            this.UpdateDisplay();
        }
    }
}
