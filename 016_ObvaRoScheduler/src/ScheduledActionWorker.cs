/*
 * Drives one ScheduledAction with a threading Timer through three states: before the first event,
 * repeating, and completed. SetupWorker resets the state, and UpdateTimer arms the timer for the
 * first firing, adding a period only when more than one firing remains. Each firing runs
 * DoTimerAction under a lock. It decrements the count unless the action repeats forever, advances
 * the state, recomputes the next timeout, then blocks until the macro has run; the macro is looked
 * up by name in the shared SchedulerState. ActionDone is raised after every run attempt, with an
 * exception attached if one occurred.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using NLog;

using Timer = System.Threading.Timer;

namespace ObvaRo.Scheduler
{
    public class ScheduledActionWorker
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public enum WorkerStateEnum
        {
            BeforeFirstEvent,
            DoingRepeat,
            Completed
        };

        protected Timer timer;
        protected ScheduledAction action;
        private readonly SchedulerState schedulerState;
        /// <summary>
        /// Holds the last computed firing time. NextTimeout reports it only once the start time has
        /// passed.
        /// </summary>
        protected DateTime nextTimeout;

        public event EventHandler ActionDone;

        public bool EnabledAfterStartup { get; set; }

        public ScheduledActionWorker(ScheduledAction action, SchedulerState schedulerState)
        {
            this.action = action;
            this.schedulerState = schedulerState;
            this.timer = new Timer(DoTimerAction);
            // The timer is created stopped, with -1 as both due time and period, and only
            // UpdateTimer starts it.
            this.timer.Change(-1, -1);
            this.WorkerState = WorkerStateEnum.BeforeFirstEvent;
        }

        public void Dispose()
        {
            this.timer.Change(-1, -1);
            this.timer.Dispose();
        }

        public WorkerStateEnum WorkerState { get; protected set; }

        /// <summary>
        /// A future start time is returned unchanged. Otherwise the stored nextTimeout is returned
        /// while firings remain, and null once the count is used up. A null StartDateTime compares
        /// as false and falls through.
        /// </summary>
        public DateTime? NextTimeout()
        {
            if (this.action.StartDateTime > DateTime.Now)
            {
                return this.action.StartDateTime;
            }
            if (this.action.RepeatIndefinitely || this.action.ActionCount > 0)
            {
                return this.nextTimeout;
            }
            return null;
        }

        public void SetupWorker()
        {
            this.WorkerState = WorkerStateEnum.BeforeFirstEvent;
            this.UpdateTimer();
        }

        private readonly object timerActionLock = new object();
        
        protected void UpdateTimer()
        {
            // A missing start or a used-up count forces Completed, whatever the current state.
            if (this.action.StartDateTime == null || (!this.action.RepeatIndefinitely && this.action.ActionCount == 0))
            {
                this.WorkerState = WorkerStateEnum.Completed;
            }

            // A disabled action stops the timer but keeps its state, so a later SetupWorker can
            // restart it.
            if (!this.action.Enabled)
            {
                this.timer.Change(-1, -1);
                return;
            }

            switch (this.WorkerState)
            {
                case WorkerStateEnum.BeforeFirstEvent:
                    if (this.action.StartDateTime.Value < DateTime.Now)
                    {
                        // A past start with a zero period cannot be moved to a future firing,
                        // because CalculateNextTimeout divides by the period. The action is
                        // disabled and a message box is shown instead.
                        if (this.action.RepeatPeriod.Ticks == 0)
                        {
                            this.action.Enabled = false;
                            string errMsg, errTitle;
                            
                            if (this.EnabledAfterStartup)
                            {
                                errTitle = "Cannot enable device";
                                errMsg =
                                    "Can't have a 0 repeat period for an event with a start time in the past. Please edit the event to enable.";
                            }
                            else
                            {
                                errTitle = "Event disabled";
                                errMsg = "At least one event has been disabled because it has a 0 repeat period with a start time in the past. Please edit the event to enable again.";
                            }

                            System.Windows.Forms.MessageBox.Show(errMsg, errTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                            return;
                        }
                    }

                    this.nextTimeout = CalculateFirstTimeForEvent(this.action.StartDateTime.Value, this.action.RepeatPeriod);
                        
                    long repPeriod = -1;
                    var repPeriodStr = "Not used";
                    //  Only apply a periodic timeout if we really need it - saves CPU load:
                    if (this.action.RemainingActionEvents > 1 || this.action.RepeatIndefinitely)
                    {
                        // The timer period is the repeat period in milliseconds. For example,
                        // 1h30m gives 5400000, logged as "5400.00s".
                        repPeriod = (long) this.action.RepeatPeriod.TotalMilliseconds;
                        repPeriodStr = $"{repPeriod/1000f:F2}s";
                    }
                        
                    // The due time is the gap from now to nextTimeout in milliseconds. The timer
                    // then repeats on its own period, so later firings need no re-arming.
                    this.timer.Change((long) (this.nextTimeout - DateTime.Now).TotalMilliseconds, repPeriod);
                    logger.Debug("[{0}] Timer started - Next timeout: {1:HH.mm.ss}, Repeat interval={2}",
                        this.action.Name, this.nextTimeout, repPeriodStr);
                    break;

                // While repeating, the timer keeps its period, so only nextTimeout is refreshed
                // for display.
                case WorkerStateEnum.DoingRepeat:
                    if (this.action.RepeatPeriod.Ticks != 0)
                    {
                        this.nextTimeout = CalculateNextTimeout(this.action.StartDateTime.Value, this.action.RepeatPeriod);
                    }
                    break;

                case WorkerStateEnum.Completed:
                    logger.Debug("[{0}] Timer stopped.", this.action.Name);
                    this.timer.Change(-1, -1);
                    break;
            }
        }

        /// <summary>
        /// The lock makes overlapping timer callbacks run one after another. A callback that
        /// arrives after completion does nothing.
        /// </summary>
        public void DoTimerAction(object state)
        {
            lock (timerActionLock)
            {
                if (this.WorkerState == WorkerStateEnum.Completed)
                {
                    return;
                }
                if (!this.action.RepeatIndefinitely)
                {
                    // The count is decremented before the macro runs, so it tracks the firings
                    // still to come. For example, a count of 3 becomes 2, then 1, then 0 and
                    // Completed on the third firing.
                    this.action.ActionCount--;

                    // Final repeat?
                    if (this.action.ActionCount <= 0)
                    {
                        this.WorkerState = WorkerStateEnum.Completed;
                    }
                }

                if (this.WorkerState == WorkerStateEnum.BeforeFirstEvent)
                {
                    this.WorkerState = WorkerStateEnum.DoingRepeat;
                }

                // Runs before the macro so that the state and the next timeout are already
                // current, and in Completed it stops the timer.
                this.UpdateTimer();

                // Wait blocks this timer thread, still holding the lock, until the macro finishes.
                // ExecuteMacroAsync catches its own exceptions.
                Task.Run(() => this.ExecuteMacroAsync(this.action.MacroName)).Wait();
            }
        }

        /// <summary>
        /// Macros are matched by name ignoring case. A null name or an unknown macro is only
        /// logged, and ActionDone then reports no exception. Any exception from connecting or
        /// running is wrapped with the macro name and passed on through ActionDone from the finally
        /// block.
        /// </summary>
        private async Task ExecuteMacroAsync(string macroName)
        {
            Exception ret = null;
            try
            {
                logger.Info(
                    "[{0}] Executing macro: '{1}'. {2}",
                    this.action.Name, macroName, this.action.RepeatIndefinitely ? "Indefinite repeats." : $"{this.action.ActionCount} repeats remaining.");

                if (macroName == null)
                {
                    logger.Warn("Macro name has not been set for action {0}", this.action.Name);
                    return;
                }

                var macro =
                    this.schedulerState.Macros.FirstOrDefault(
                        m => m.Name.Equals(macroName, StringComparison.InvariantCultureIgnoreCase));
                
                if (macro == null)
                {
                    logger.Error("[{0}] Macro of name '{1}' doesn't exist.", this.action.Name, macroName);
                    return;
                }

                // Connections are checked only when a connection manager is set.
                this.schedulerState.Rr4ConnectionManager?.CheckConnection(macro);
                await macro.ExecuteAsync();
            }
            catch (Exception e)
            {
                ret = new Exception($"Problem executing macro {macroName}: {e.Message}", e);
                logger.Error(e);
            }
            finally
            {
                OnActionDone(ret);
            }
        }

        protected void OnActionDone(Exception ex)
        {
            ActionDone?.Invoke(this, new ActionDoneEventArgs
            {
                Exception = ex
            });
        }

        /// <summary>
        /// A future start is used unchanged, and a past one moves on to the next period boundary
        /// after now.
        /// </summary>
        public static DateTime CalculateFirstTimeForEvent(DateTime startDateTime, TimeSpan repeatPeriod)
        {
            if (startDateTime > DateTime.Now)
            {
                return startDateTime;
            }
            return CalculateNextTimeout(startDateTime, repeatPeriod);
        }

        /// <summary>
        /// Integer division counts the whole periods elapsed since the start, and adding one more
        /// gives the first boundary strictly after now. For example, with a start of 09:00, a 2 h
        /// period and now at 12:30, 3.5 h / 2 h = 1, so the result is 09:00 + 4 h = 13:00. The
        /// period must be nonzero.
        /// </summary>
        public static DateTime CalculateNextTimeout(DateTime startDateTime, TimeSpan repeatPeriod)
        {
            var repeatCount = (DateTime.Now - startDateTime).Ticks / repeatPeriod.Ticks;
            return startDateTime + new TimeSpan((repeatCount + 1) * repeatPeriod.Ticks);
        }
    }
}
