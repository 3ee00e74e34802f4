using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
#pragma warning disable 1570

namespace ObvaRo.Gui.SoftwareUpdate
{
    /// <summary>
    ///     Provides a task scheduler that runs tasks on STA threads.
    /// </summary>
    public sealed class StaTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly List<Thread> threads;
#pragma warning disable IDE0044
        /// <summary>
        /// Dispose sets this to null, so no task may be queued to the scheduler after Dispose.
        /// </summary>
        private BlockingCollection<Task> tasks;
#pragma warning restore IDE0044
        /// <summary>
        ///     Initializes a new instance of the StaTaskScheduler class with a
        ///     single STA thread.
        /// </summary>
        public StaTaskScheduler()
        {
            // One STA thread, so queued tasks run one at a time in the order they were queued, and
            // MaximumConcurrencyLevel reports 1.
            const int numberOfThreads = 1;

            tasks = new BlockingCollection<Task>();
            // Create the threads to be used by this scheduler
            threads = Enumerable.Range(0, numberOfThreads).Select(i =>
            {
                // The loop ends only after CompleteAdding has been called and the queue has
                // drained. Marking the thread as background stops it from keeping the process
                // alive while it waits for work.
                Thread thread = new Thread(() =>
                {
                // Continually get the next task and try to execute it.
                // This will continue until the scheduler is disposed and no more tasks remain.
                foreach (Task t in tasks.GetConsumingEnumerable())
                    TryExecuteTask(t);
                })
                { IsBackground = true };
                // The apartment state can only be set before Start, which is why it is set here.
                thread.SetApartmentState(ApartmentState.STA);
                return thread;
            }).ToList();
            // Start all of the threads
            threads.ForEach(t => t.Start());
        }

        /// <summary>
        ///     Queues a Task to be executed by this scheduler.
        /// </summary>
        /// <param name="task">The task to be executed.</param>
        protected override void QueueTask(Task task)
        {
            // Push it into the blocking collection of tasks
            tasks.Add(task);
        }

        /// <summary>
        ///     Provides a list of the scheduled tasks for the debugger to consume.
        /// </summary>
        /// <returns>An enumerable of all tasks currently scheduled.</returns>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            // Serialize the contents of the blocking collection of tasks for the debugger
            return tasks.ToArray();
        }

        /// <summary>
        ///     Determines whether a Task may be inlined.
        /// </summary>
        /// <param name="task">The task to be executed.</param>
        /// <param name="taskWasPreviouslyQueued">Whether the task was previously queued.</param>
        /// <returns>
        ///     true if the task was successfully inlined; otherwise, false.
        /// </returns>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Try to inline if the current thread is STA
            return (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) &&
                   TryExecuteTask(task);
        }

        /// <summary>
        ///     Gets the maximum concurrency level to use when processing tasks.
        /// </summary>
        public override int MaximumConcurrencyLevel => threads.Count;

        /// <summary>
        ///     Cleans up the scheduler.
        /// </summary>
        public void Dispose()
        {
            // The null check makes a second Dispose call do nothing. Join waits for every task
            // already queued, so a task on this scheduler that calls Dispose would never return.
            if (tasks != null)
            {
                // Indicate that no new tasks will be coming in
                tasks.CompleteAdding();
                // Wait for all threads to finish processing tasks
#pragma warning disable IDE0058
                threads.ForEach(t => t.Join());
#pragma warning restore IDE0058
                // Cleanup
                tasks.Dispose();
                tasks = null;
            }
        }
    }
}
