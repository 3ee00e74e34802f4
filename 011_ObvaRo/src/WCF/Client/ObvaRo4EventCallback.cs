/*
 * Receives the service's duplex callbacks on the client side and turns each one into a local
 * event. The multiplexer client subscribes to these events and re-raises them to its own
 * subscribers. For asynchronous outputs it builds an IROutputAsyncResult whose State still holds
 * the sequence number the client sent. Every handler catches and traces its own exceptions, so a
 * failing subscriber's exception does not leave the callback method.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Diagnostics;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;

namespace ObvaRo.WCF.Client
{
    internal class ObvaRo4EventCallback: IObvaRo4Events, IObvaRo3Events
    {

        /// <summary>
        /// Shape of the completion event for asynchronous outputs; the multiplexer client's
        /// CallbackAsyncOutputComplete is the handler it adds.
        /// </summary>
        public delegate void RemoteAsyncCallback(IROutputAsyncResult asyncResult);

        /// <summary>Delegate containing all subscribers to the device signal learning event.</summary>
        public event EventHandler LearningSignalIn;

        public event EventHandler IROutputsChanged;

        public event RemoteAsyncCallback IROutputAsyncCallback;

        protected void ExceptionTrace(Exception ex)
        {
            // Writes the message and stack trace only when the RR_MUX switch enables error
            // tracing; otherwise the exception is dropped without output.
            if (RRTrace.rrMuxTraceSwitch.TraceError)
            {
                Trace.WriteLine(String.Format("Callback exception: '{0}'", ex.Message), "RR_MUX");
                Trace.WriteLine(ex.StackTrace, "RR_MUX");
            }
        }

        public void OnRCDetectorSignalIn(SignalEventArgs sea)
        {
            
        }

        /// <summary>
        /// Handler to pass on the device signal learning event.
        /// </summary>
        /// <param name="sea">SignalEventArgs object containing latest signal information.</param>
        public void OnLearningSignalIn(SignalEventArgs sea)
        {
            try
            {
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine("Client: OnLearningSignalIn: " + sea, "RR_MUX");
                if (LearningSignalIn != null)
                    LearningSignalIn(this, sea);

            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
            }
        }

        public void OnIROutputsChanged(IROutputChangedEventArgs opea)
        {
            try
            {
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine("Client: OnIROutputsChanged: " + opea, "RR_MUX");
                if (IROutputsChanged != null)
                    IROutputsChanged(this, opea);
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
            }
        }

        public void OnIROutputAsyncCallback(WCFIROutputAsyncResult asyncResult)
        {
            try
            {
            if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                Trace.WriteLine("Client: OnIROutputAsyncCallback: sequence=" + (int)asyncResult.State, "RR_MUX");

            if (IROutputAsyncCallback != null)
            {
                // Copies the wire result into the client-side type; State passes through
                // unchanged, so it is still the sequence number, not the caller's state.
                IROutputAsyncResult ioar = new IROutputAsyncResult();
                
                ioar.OutputList = asyncResult.OutputList;
                ioar.State = asyncResult.State;
                if (asyncResult.ExceptionDetail != null)
                {
                    // ExtractException rebuilds an exception from the serialized detail; for an
                    // ObvaRo4SIOException, the ObvaRo4SIOError carried beside it in the result is
                    // copied back onto it when present.
                    ioar.Error = asyncResult.ExceptionDetail.ExtractException();
                    if (ioar.Error is ObvaRo4.StreamIO.ObvaRo4SIOException && asyncResult.ObvaRo4SIOError != null)
                    {
                        ((ObvaRo4.StreamIO.ObvaRo4SIOException)ioar.Error).ObvaRo4SIOError = asyncResult.ObvaRo4SIOError;
                    }
                }
                IROutputAsyncCallback(ioar);
            }
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
            }
        }
    }
}
