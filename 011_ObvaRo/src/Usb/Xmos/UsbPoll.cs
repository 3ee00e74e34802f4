/*
 * Runs a background loop that keeps reading the device through a supplied control-read function
 * and raises DataRead for every non-empty result. After data arrives the loop runs without
 * sleeping. After a run of empty reads it sleeps 1 ms, then 10 ms, then 100 ms between reads.
 * Start blocks until the loop has begun, and Stop clears the running flag and waits up to one
 * second for the loop to end.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ObvaRo.StreamIO;

namespace ObvaRo.USB.Xmos
{
    public class UsbPoll
    {
        public event EventHandler<DataReadEventArgs> DataRead;

        readonly AutoResetEvent pollStartWaitMutex = new AutoResetEvent(false);
        readonly AutoResetEvent pollEndWaitMutex = new AutoResetEvent(false);

        public UsbPoll(Func<int, byte[]> controlTransferIn)
        {
            ControlTransferIn = controlTransferIn;
            // Throttling is on from the start, but sleepWait is 0 until Reset or IncCount sets it,
            // so the first sleeps are zero-length.
            doThrottle = true;
            PollRunning = false;
        }

        public bool PollRunning { get; private set; }

        int sleepWait;

        bool doThrottle;
        int emptyReadCount;

        const int minEmptyReadCount = 20;
        const int maxEmptyReadCount = 200;

        /// <summary>
        /// Called after data is read and after each outgoing transfer, so polling runs at full
        /// speed until 20 more empty reads.
        /// </summary>
        public void Reset()
        {
            doThrottle = false;
            emptyReadCount = 0;
            sleepWait = 1;
        }

        /// <summary>
        /// Count 20 turns throttling on at 1 ms, 101 to 199 sleep 10 ms, and 200 and above sleep
        /// 100 ms. Once the count passes 200 it stops growing.
        /// </summary>
        public void IncCount()
        {
            if (emptyReadCount > maxEmptyReadCount) {
                return; // Already at the limit.
            }
            
            emptyReadCount++;
            if (emptyReadCount == minEmptyReadCount) {
                doThrottle = true;
                sleepWait = 1;
            }
            else if (emptyReadCount >= maxEmptyReadCount) {
                sleepWait = 100;
            }
            else if (emptyReadCount > 100) {
                sleepWait = 10;
            }
        }

        public void Start()
        {
            PollRunning = true;
            // PollRunning is set before the task starts so the loop condition holds on its first
            // check.
            Task.Run(() => UsbReadPollLoop());
            // Blocks until the loop signals that it has started.
            pollStartWaitMutex.WaitOne();
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "USB read poll started.");
        }

        public void Stop()
        {
            PollRunning = false;
            // Returns after one second even if the loop has not ended. If the loop is not running,
            // the full second passes unless an earlier loop exit left the event set.
            pollEndWaitMutex.WaitOne(1000);
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "USB read poll stopped.");
        }

        void UsbReadPollLoop()
        {
            try
            {
                pollStartWaitMutex.Set();

                while (PollRunning) {

                    var bytesReceived = ControlTransferIn(XmosUsbDevice.VR_LEGACY_MESSAGE);

                    if (bytesReceived.Length != 0) {
                        DataRead?.Invoke(this, new DataReadEventArgs(bytesReceived));
                        Reset();
                    }

                    // Also runs after a successful read, so the count is 1 right after Reset.
                    IncCount();
                    
                    if (doThrottle) {
                        Thread.Sleep(sleepWait);
                    }
                }
            }
            catch (Exception e) {
                // A failed read ends polling; the exception is traced and not rethrown.
                PollRunning = false;
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, e.Message);
            }
            finally
            {
                // Signals Stop whether the loop ended normally or by an exception.
                pollEndWaitMutex.Set();
            }
        }

        private readonly Func<int, byte[]> ControlTransferIn;
    }
}
