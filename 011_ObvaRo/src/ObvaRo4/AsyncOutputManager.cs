using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ObvaRo.IR;
using System.Diagnostics;
using static ObvaRo.LocationInfo;

namespace ObvaRo.ObvaRo4
{
    /// <summary>
    /// This class manages asynchronous output to devices, ensuring that the correct ports are free and maintaining a queue of outputs that are yet to be sent.
    /// </summary>
    public class AsyncOutputManager : IDisposable
    {
        /// <summary>
        /// Wait this amount after sending a signal, then give up.
        /// </summary>
        public const int TimeoutDelay = 20000;

        private readonly IObvaRo4_III rr4;

        private readonly LinkedList<OutputInfo> outputList = new LinkedList<OutputInfo>();
        private readonly object outputListLock = new object();
        private bool running = false;
        private bool signalPending = false;

        /// <summary>
        /// The tag passed to the device with each send, used to match its completion callback back
        /// to the client callback.
        /// </summary>
        volatile int seqNumber = 0;

        /// <summary>
        /// Called every 5 seconds to ensure the busy list has been cleared of expired ports.
        /// </summary>
        private System.Threading.Timer busyOutputCheckTimer = null;
        private const int opListCheckInterval = 5000; // How often to check the busy output array, in milliseconds.

        private bool checkingBusyList = false;
        /// <summary>
        /// One entry per IR output, indexed by port number minus one.
        /// </summary>
        private readonly OutputBusy[] opBusyArray;

        // Required because async output callback is called from background thread. This ensures that
        // it routes the original send callback to the main app.
        private readonly IDictionary<int, IROutputAsyncCallback> clientAsyncCallbackList =
            new Dictionary<int, IROutputAsyncCallback>();

        private readonly object asyncCallbackListLock = new object();

        /// <summary>
        /// Create an asynchronous output manager for the RR device.
        /// </summary>
        /// <param name="rr4III">RR4 of type III or X</param>
        public AsyncOutputManager(IObvaRo4_III rr4III)
        {
            rr4 = rr4III ?? throw new ArgumentNullException("rr4III");

            if (IsObvaRoX(rr4III.LocationInformation.RRType) ||
                (IsObvaRo4(rr4III.LocationInformation.RRType) && (IsMKIV(rr4III.LocationInformation.RRType) || IsMKIII(rr4III.LocationInformation.RRType)))) { }
            else throw new ObvaRoException("Physical device does not support async output.");


            opBusyArray = new OutputBusy[rr4.NumIROutputs];
            // OutputBusy is a struct, so this lambda only changes a copy; the array relies on the
            // default value of busy being false.
            Array.ForEach(opBusyArray, op => op.busy = false);

            StartOutputRunning();

            // Created disarmed; QueueSignal starts it, and it is stopped again once every output
            // is idle.
            busyOutputCheckTimer = new System.Threading.Timer(CheckBusyOutputList, null, Timeout.Infinite, Timeout.Infinite);
            checkingBusyList = false;
            seqNumber = 0;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~AsyncOutputManager()
        {
            Dispose();
        }

        /// <summary>
        /// Stop the output thread.
        /// </summary>
        public void Dispose()
        {
            // The processing loop checks this flag only after each pass, so a worker blocked in
            // Monitor.Wait stays blocked until the next pulse.
            IsRunning = false;
            if (busyOutputCheckTimer != null)
            {
                busyOutputCheckTimer.Dispose();
                busyOutputCheckTimer = null;
            }
        }

        /// <summary>
        /// Start the output task.
        /// </summary>
        protected void StartOutputRunning()
        {
            running = true;
            System.Threading.Tasks.Task.Run(() => ProcessOutputQueue());
        }

        /// <summary>
        /// Stop all IR output. First all outstanding signal transmissions are cancelled then we wait until all outputs are idle.
        /// </summary>
        public void StopIrOutput()
        {
            // Queued callbacks are told of the cancellation first, then this waits for sends
            // already in flight to complete or time out.
            EmptyQueue();
            while (!IsIdle())
                Thread.Sleep(25);
        }

        public void QueueSignal(IRPacket sig, OutputList outputs)
        {
            QueueSignal(sig, outputs, null);
        }


        public void QueueSignal(IRPacket sig, OutputList outputs, IROutputAsyncCallback asyncCallback)
        {
            // First validate. If any port errors occur, it should fail immediately.
            var invalidPorts = outputs.Where(op => op.PortNumber < 1 || op.PortNumber > rr4.NumIROutputs);
            // Throws on the first out-of-range port before anything is queued, so a request with a
            // bad port is never partly sent.
            foreach (var invalidPort in invalidPorts)
                throw new Exception($"Invalid port number {invalidPort.PortNumber}. It should be between 1 and {rr4.NumIROutputs} for this device.");
            var opInfo = new OutputInfo
            {
                IRPacket = sig,
                Outputs = outputs,
                AsyncCallback = asyncCallback
            };
            lock (outputListLock)
            {
                outputList.AddLast(opInfo);
                if (RRTrace.asyncOutputTraceSwitch.TraceVerbose)
                    Trace.WriteLine($"Signal OP queued. OPs - {outputs}, queue size - {outputList.Count}", "ASYNC-OP");
                // The worker waits on outputList itself rather than on outputListLock, so the
                // pulse has to go through that monitor.
                lock (outputList)
                {
                    signalPending = true;
                    Monitor.Pulse(outputList);
                }
            }

            // Arms the timeout check once; it runs every opListCheckInterval until the outputs go
            // idle.
            if (!checkingBusyList)
            {
                busyOutputCheckTimer.Change(opListCheckInterval, opListCheckInterval);
                checkingBusyList = true;
            }
        }

        /// <summary>
        /// Obtain the current state of output queue.
        /// </summary>
        public OutputInfo[] QueueState
        {
            get
            {
                lock (outputListLock)
                {
                    OutputInfo[] sigArray = new OutputInfo[outputList.Count];
                    outputList.CopyTo(sigArray, 0);
                    return sigArray;
                }
            }
        }

        /// <summary>
        /// Determine whether the output thread is running.
        /// </summary>
        public bool IsRunning
        {
            get { return running; }
            set
            {
                if (value == running)
                    return;
                if (value)
                    StartOutputRunning();
                else
                    running = false;
            }
        }

        /// <summary>
        /// Returns an array of outputs busy transmitting.
        /// </summary>
        public bool[] BusyOutputs
        {
            get
            {
                // returns a boolean array.
                var busyOutputsList = new bool[opBusyArray.Length];
                lock (opBusyArray)
                    for (var i = 0; i < opBusyArray.Length; i++) 
                        busyOutputsList[i] = opBusyArray[i].busy;

                return busyOutputsList;
            }
            // This writes the busy flags without taking the opBusyArray lock.
            set
            {
                // If filled with all false, removes all busy flags.
                if(value.Length != opBusyArray.Length)
                    throw new Exception("Array must be of length " + opBusyArray.Length);
                for (var i = 0; i < opBusyArray.Length; i++)
                    opBusyArray[i].busy = value[i];
            }
        }

        /// <summary>
        /// Asynchronous task to handle the output routing. 
        /// </summary>
        protected void ProcessOutputQueue()
        {
            Trace.WriteLineIf(RRTrace.asyncOutputTraceSwitch.TraceInfo, "ProcessOutputQueue() started.", "ASYNC-OP");

            while (running)
            {
                OutputInfo nextOpInfo = null;
                try
                {
                    // Takes the first queued entry whose ports are all free, so a later entry can
                    // go ahead of an earlier one that is blocked.
                    nextOpInfo = FindNextSignal();
                    if (nextOpInfo != null)
                    {
                        // If the async output callback is not null, add it to the list so that it can
                        // be called in the main app when transmission is complete.
                        if (nextOpInfo.AsyncCallback != null)
                        {
                            // Registered before the send so that a completion arriving quickly can
                            // still find the client callback under this number.
                            lock (asyncCallbackListLock) 
                                clientAsyncCallbackList.Add(seqNumber, nextOpInfo.AsyncCallback);
                        }

                        // Now send it to the device.
                        rr4.OutputIRPacketAsync(nextOpInfo.IRPacket,
                            nextOpInfo.Outputs, seqNumber, IROutputCallback);
                        seqNumber++;
                        // Ports stay busy until the completion callback clears them or
                        // TimeoutDelay plus the signal length has passed.
                        SetOutputsBusy(nextOpInfo.Outputs, nextOpInfo.IRPacket.SignalLength());
                        if (RRTrace.asyncOutputTraceSwitch.TraceVerbose)
                        {
                            Trace.WriteLine($"Signal sent to RR4. OPs - {nextOpInfo.Outputs}, queue size - {outputList.Count}",
                                "ASYNC-OP");
                            Trace.WriteLine("RR4 busy outputs (1): " + DumpOpBusyArray(), "ASYNC-OP");
                        }
                    }
                    else
                    {
                        // Wait until it is pulsed again indicating an IRPacket has been added to the queue.
                        lock (outputList)
                        {
                            // No timeout here; the loop wakes only on a pulse from QueueSignal, a
                            // completion, or a timeout clearing a port.
                            if (!signalPending)
                                Monitor.Wait(outputList);
                            signalPending = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Mainly to trap the null-pointer exception if the server is terminated when async send still running.
                    var asyncResult = new IROutputAsyncResult
                    {
                        State = seqNumber,
                        OutputList = nextOpInfo?.Outputs,
                        Error = e
                    };
                    // Reports the failure with the current sequence number and advances it, so the
                    // next send does not reuse that number.
                    IROutputCallback(asyncResult);
                    seqNumber++;
                }
            }
        }

        /// <summary>
        /// Set busy flags for the ports using this output list.
        /// </summary>
        /// <param name="opList"></param>
        /// <param name="sigOutputTime"></param>
        public void SetOutputsBusy(OutputList opList, double sigOutputTime)
        {
            lock (opBusyArray)
            {
                foreach (var op in opList)
                {
                    opBusyArray[op.PortNumber - 1].busy = true;
                    // For example, a 500 ms signal keeps its ports busy for at most 20.5 s if no
                    // completion arrives.
                    opBusyArray[op.PortNumber - 1].timeout =
                        DateTime.Now.AddMilliseconds(TimeoutDelay + sigOutputTime);
                }
            }
        }
        /// <summary>
        /// Go through our IR packets looking for one where the output is not busy..
        /// </summary>
        /// <returns></returns>
        public OutputInfo FindNextSignal()
        {
            lock (outputListLock)
            {
                // Find a signal where the outputs are not busy and return.
                for (var listNode = outputList.First; listNode != null; listNode = listNode.Next)
                {
                    var outputInfo = listNode.Value;
                    var outputs = outputInfo.Outputs;
                    // Skips any entry that has at least one busy port; an entry with an empty
                    // output list is always taken.
                    if (!outputs.All(op => !opBusyArray[op.PortNumber - 1].busy)) continue;
                    
                    outputList.Remove(listNode);
                    return outputInfo;
                }

                return null;
            }
        }

        /// <summary>
        /// Delete all entries in the output queue. Calls callback in whichever thread is running with an appropriate
        /// exception message so broadcast result is updated.
        /// </summary>
        public void EmptyQueue()
        {
            var asyncResult = new IROutputAsyncResult
            {
                Error = new Exception("IR output queue forcibly emptied.")
            };
            lock (outputListLock)
            {
                // Every callback receives the same result object, which carries no State or
                // OutputList.
                foreach (var outputInfo in outputList.Where(outputInfo => outputInfo.AsyncCallback != null))
                {
                    outputInfo.AsyncCallback(asyncResult);
                }

                outputList.Clear();
            }
        }

        private void IROutputCallback(IROutputAsyncResult asyncResult)
        {
            if (asyncResult.Error != null)
            {
                Trace.WriteLineIf(RRTrace.asyncOutputTraceSwitch.TraceError,
                    "Error from async IR output: " + asyncResult.Error.Message, "ASYNC-OP");
                if (asyncResult.Error.StackTrace != null)
                    Trace.WriteLineIf(RRTrace.asyncOutputTraceSwitch.TraceError,
                        "Error from async IR output: " + asyncResult.Error.StackTrace, "ASYNC-OP");
            }

            // With no output list, no ports can be freed and no client callback is looked up, so a
            // client callback registered for this number is never called.
            if (asyncResult.OutputList == null)
            {
                Trace.WriteLineIf(RRTrace.asyncOutputTraceSwitch.TraceError,
                    "Null parameter 'outputs' in AsyncOutputManager.IROutputCallback()", "ASYNC-OP");
                return;
            }

            lock (opBusyArray)
            {
                foreach (var op in asyncResult.OutputList) 
                    opBusyArray[op.PortNumber - 1].busy = false;
            }

            // Freed ports may unblock a queued entry that FindNextSignal skipped before.
            lock (outputList) 
            {
                signalPending = true;
                Monitor.Pulse(outputList);
            }

            if (IsIdle() && checkingBusyList)
            {
                busyOutputCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
                checkingBusyList = false;
            }

            var seqNum = (int) asyncResult.State;
            // Only sends queued with a callback have an entry; a missing key means no client
            // callback is called.
            IROutputAsyncCallback callback = null;
            lock (asyncCallbackListLock)
            {
                if (clientAsyncCallbackList.TryGetValue(seqNum, out callback))
                    clientAsyncCallbackList.Remove(seqNum);
            }
            if (callback != null)
            {

                // Called outside the lock so a client callback that queues more output cannot
                // deadlock on asyncCallbackListLock.
                callback(asyncResult);
            }

            if (RRTrace.asyncOutputTraceSwitch.TraceVerbose)
            {
                Trace.WriteLine($"IROutputCallback. OPs - {asyncResult.OutputList}, queue size - {outputList.Count}",
                    "ASYNC-OP");
                Trace.WriteLine("RR4 busy outputs (2): " + DumpOpBusyArray(), "ASYNC-OP");
            }
        }

        /// <summary>
        /// Check the busy ports prior to cleanup thread executing.
        /// </summary>
        /// <returns>Returns false if the busy output condition is TRUE.</returns>
        internal bool IsIdle()
        {
            return !opBusyArray.Any(op => op.busy);
        }

        /// <summary>
        /// Checks the busy ports prior to cleanup thread executing.
        /// </summary>
        private void CheckBusyOutputList(object state)
        {
            lock (opBusyArray)
            {
                // Check busy list.
                for (var i = 0; i < opBusyArray.Length; i++)
                {
                    // This is the recovery path when a device never reports completion for a port.
                    if (opBusyArray[i].busy && opBusyArray[i].timeout < DateTime.Now)
                    {

                        opBusyArray[i].busy = false;
                        if (RRTrace.asyncOutputTraceSwitch.TraceInfo)
                            Trace.WriteLine($"Element {i} cleared from output busy array.", "ASYNC-OP");
                        lock(outputList) { signalPending = true; Monitor.Pulse(outputList); }
                    }
                }
            }

            // Turn the cleanup thread off if possible.
            if (IsIdle() && checkingBusyList)
            {
                busyOutputCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
                checkingBusyList = false;
                // Once every output is idle, pending client callbacks are dropped, so a completion
                // arriving later does not reach its client.
                lock (asyncCallbackListLock) clientAsyncCallbackList.Clear(); // Paranoid.
            }

            if (RRTrace.asyncOutputTraceSwitch.TraceVerbose)
                Trace.WriteLine("Busy output timeout check called [CheckBusyOutputList()]", "ASYNC-OP");
        }

        /// <summary>
        /// Dump the busy output array for debugging.
        /// </summary>
        /// <returns>A string of values representing the boolean values.</returns>
        protected string DumpOpBusyArray()
        {
            var dump = new StringBuilder();
            foreach (var op in opBusyArray)
                dump.Append(op.busy ? "1 " : "0 ");
            return dump.ToString();
        }

        /// <summary>
        /// Information on queued outputs.
        /// </summary>
        public class OutputInfo
        {
            /// <summary>
            /// Queued IR to send.
            /// </summary>
            public IRPacket IRPacket { get; internal set; }

            /// <summary>
            /// List of ports on which to send the IR.
            /// </summary>
            public OutputList Outputs { get; internal set; }

            /// <summary>
            /// A callback to request asynchronous output status from a device.
            /// </summary>
            public IROutputAsyncCallback AsyncCallback { get; internal set; }
        }



        /// <summary>
        /// A value type, so a flag must be changed through the array index and not through a copy.
        /// </summary>
        private struct OutputBusy
        {
            public bool busy;
            public DateTime timeout;
        }
    }
}
