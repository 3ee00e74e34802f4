/*
 * Polls a read function on a background task and raises DataRead whenever it returns bytes,
 * sleeping longer and longer while reads keep coming back empty. Start launches the loop and
 * blocks until the loop signals that it is running; Stop clears the running flag and waits up to
 * one second for the loop to signal its end. The throttle state is reset after each non-empty read
 * and advanced after every read.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ObvaRo.StreamIO;

namespace ObvaRo.Usb
{
    public class UsbPoll
    {
        // Measured constants on single RR device in PC
        private const int minEmptyReadCount = 20;
        private const int maxEmptyReadCount = 200;

        /// <summary>
        /// Milliseconds to sleep between reads while throttling is on.
        /// </summary>
        private int sleepWait;
        private bool doThrottle;
        private AutoResetEvent pollStartWaitMutex = new AutoResetEvent(false);
        private AutoResetEvent pollEndWaitMutex = new AutoResetEvent(false);
        /// <summary>
        /// Reads since the last data; IncCount stops raising it once it passes maxEmptyReadCount.
        /// </summary>
        private int emptyReadCount;
        /// <summary>
        /// Called once per loop pass and must return an empty array when nothing is waiting, since
        /// a null result ends the loop through the catch.
        /// </summary>
        private readonly Func<byte[]> transferIn;

        public bool PollRunning { get; private set; }

        /// <summary>
        /// This event is only raised when there is data - i.e. if there is no incoming
        /// data then the event is not raised.
        /// </summary>
        public event EventHandler<DataReadEventArgs> DataRead;

        /// <summary>
        /// Until the first data arrives, throttling is on with a sleep of 0 ms, and it becomes 1 ms
        /// at the twentieth empty read.
        /// </summary>
        public UsbPoll(Func<byte[]> transferIn)
        {
            this.transferIn = transferIn;
            doThrottle = true;
            PollRunning = false;
        }

        /// <summary>
        /// After data arrives, reads run with no sleep until twenty empty reads have passed.
        /// </summary>
        public void Reset()
        {
            doThrottle = false;
            emptyReadCount = 0;
            sleepWait = 1;
        }

        /// <summary>
        /// Traced from zero: reads 1 to 19 run unthrottled, at 20 the sleep becomes 1 ms, from 101
        /// to 199 it is 10 ms, from 200 on it is 100 ms, and the count stops at 201.
        /// </summary>
        private void IncCount()
        {
            if (emptyReadCount > maxEmptyReadCount)
            { 
                return;
            }
            emptyReadCount++;

            if (emptyReadCount == minEmptyReadCount)
            {
                doThrottle = true;
                sleepWait = 1;
            }
            else if (emptyReadCount >= maxEmptyReadCount)
            {
                sleepWait = 100;
            }
            else if (emptyReadCount > 100)
            {
                
                sleepWait = 10;
            }
        }

        public void Start()
        {
            PollRunning = true;
            // The loop sets pollStartWaitMutex as its first step, so Start returns only once the
            // task is running.
            Task.Run(UsbReadPollLoop);
            pollStartWaitMutex.WaitOne();
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "USB read poll started.");
        }

        public void Stop()
        {
            PollRunning = false;
            // Returns after one second even if the loop has not yet come round to check the flag.
            pollEndWaitMutex.WaitOne(1000);
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "USB read poll stopped.");
        }

        private void UsbReadPollLoop()
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "USB read poll starting up....");
            try
            {
                pollStartWaitMutex.Set();

                while (PollRunning)
                {
                    var data = transferIn();
                    if (data.Length > 0)
                    {
                        DataRead?.Invoke(this, new DataReadEventArgs(data));
                        Reset();
                    }
                    // IncCount also runs after a data read, so the count restarts at 1 rather than
                    // 0.
                    IncCount();
                    if (doThrottle)
                    {
                        Thread.Sleep(sleepWait);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from the read or from a DataRead handler ends polling and clears
                // the running flag.
                PollRunning = false;
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, e.Message);
            }
            finally
            {
                // Signalled on every exit path, so Stop does not have to wait the full second.
                pollEndWaitMutex.Set();
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "USB read poll ended.");
            }
        }
        
    }
}
