/*
 * Wraps whatever device the multiplexer currently selects and passes each IObvaRo4 call straight
 * through to it. Each method and property reads rrMux.ActualRR again at call time and casts it to
 * IObvaRo4. It then marks the multiplexer busy, writes a trace line under the "RR_MUX" category
 * when verbose tracing is on, and calls the same member on the device. The IROutputsChanged
 * accessors follow a different path: they skip the busy mark and keep a per-subscriber wrapper in
 * irOutputsChangedEvents, so a later remove can detach the exact delegate that add attached.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo3;
using System.Diagnostics;

namespace ObvaRo.Remoting 
{
    /// <summary>
    /// Proxy that forwards every IObvaRo4 call to whichever device rrMux.ActualRR holds at call
    /// time, so a change of selected device takes effect on the next call without rebuilding this
    /// object.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class RemoteObvaRo4 : RemoteObvaRo3, IObvaRo4
    {
        /// <summary>
        /// Maps each ServerEventHandler.Key to the wrapper created for it. Add throws
        /// ArgumentException if the same key subscribes twice, and does so before anything reaches
        /// the device. Removing a key that was never added throws KeyNotFoundException from the
        /// indexer.
        /// </summary>
        protected Dictionary<object, LocalEventHandlerWrapper> irOutputsChangedEvents =
            new System.Collections.Generic.Dictionary<object, LocalEventHandlerWrapper>();

		
        public event EventHandler<ObvaRo4.StreamIO.ConnStateChangedEventArgs> ConnStateChanged;

		/// <summary>
		/// Constructor
		/// </summary>
        public RemoteObvaRo4(ObvaRoMultiplexer initRRMux)
            : base(initRRMux)
        { 
        }

                
        /// <summary>
        /// Unlike the other members, neither accessor calls rrMux.SetBusy, so subscribing or
        /// unsubscribing does not mark the multiplexer busy.
        /// </summary>
        public event EventHandler<IROutputChangedEventArgs> IROutputsChanged
        {
            add
            {	
                // The device is looked up again on every access; if ActualRR does not implement
                // IObvaRo4, the cast yields null and the subscribe below throws.
                IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;
                
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine(rrMux.GetCallCxt() + ": IROutputsChanged_add", "RR_MUX");

				// Cast the event to the server event type to get the key and create
				// a unique wrapper for this new event handler
				LocalEventHandlerWrapper localEventHandlerWrapper = new LocalEventHandlerWrapper((s, e) => value(s, (IROutputChangedEventArgs)e));
				// The handler's Target must be a ServerEventHandler; any other target leaves
				// serverEvent null, and reading serverEvent.Key on the next step throws.
				ServerEventHandler serverEvent = value.Target as ServerEventHandler;

                // Add the wrapper to the dictionary
                this.irOutputsChangedEvents.Add(serverEvent.Key, localEventHandlerWrapper);

                // Add the wrapper as an event handler to the server
                irObvaRo4.IROutputsChanged += localEventHandlerWrapper.EventHandler;
            }
            remove
            {
                // The device is resolved again here, so the unsubscribe goes to whichever device
                // is current at removal, which need not be the one that received the subscribe in
                // add.
                IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine(rrMux.GetCallCxt() + ": IROutputsChanged_remove", "RR_MUX");

				// Cast the event to get the key and find the wrapper in the dictionary
				ServerEventHandler serverEvent = value.Target as ServerEventHandler;
				LocalEventHandlerWrapper localEventHandlerWrapper = 
					this.irOutputsChangedEvents[serverEvent.Key];
				
                // The stored wrapper is needed because -= only detaches a delegate equal to the
                // one attached; a freshly built lambda would not match.
                irObvaRo4.IROutputsChanged -= localEventHandlerWrapper.EventHandler;

                // The entry is dropped only after the device unsubscribe returns, so a throw from
                // the device leaves the key in place.
                this.irOutputsChangedEvents.Remove(serverEvent.Key);
            }
        }

        public void LockRR4()
        {
            IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

			// SetBusy runs before the trace and the forwarded call, so the multiplexer is marked
			// busy even when the device call then throws.
			rrMux.SetBusy();
			
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                Trace.WriteLine(rrMux.GetCallCxt() + ": LockRR4()", "RR_MUX");
            
			irObvaRo4.LockRR4();
        }

        public void ReleaseRR4()
        {
            IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

			rrMux.SetBusy();

            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                Trace.WriteLine(rrMux.GetCallCxt() + ": ReleaseRR4()", "RR_MUX");
            
			// Releasing goes through the same busy-marking path as locking; nothing here clears
			// the busy state.
			irObvaRo4.ReleaseRR4();
        }

	
        public void Connect()
        {
            IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

			rrMux.SetBusy();

            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                Trace.WriteLine(rrMux.GetCallCxt() + ": Connect()", "RR_MUX");
            
			irObvaRo4.Connect();
        }

        public void Disconnect()
        {
            IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

			rrMux.SetBusy();

            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                Trace.WriteLine(rrMux.GetCallCxt() + ": Disconnect()", "RR_MUX");
            
			irObvaRo4.Disconnect();
        }

        /// <summary>
        /// Declared with new, so it hides the RemoteObvaRo3 member. Code holding this object
        /// through a RemoteObvaRo3 reference reaches the base property, not this forwarding one.
        /// </summary>
        public new bool IsConnected
        {
            get
            {
            IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

			rrMux.SetBusy();

            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                Trace.WriteLine(rrMux.GetCallCxt() + ": IsConnected()", "RR_MUX");
            
			return irObvaRo4.IsConnected;
            }
        }

        /// <summary>
        /// output and power reach the device unchanged; no range check happens on this side.
        /// </summary>
        public void EnableIROutput(int output, int power)
        {
            IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

			rrMux.SetBusy();

            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                Trace.WriteLine(rrMux.GetCallCxt() + ": EnableIROutput()", "RR_MUX");
            
			irObvaRo4.EnableIROutput(output, power);
        }

        public bool HighPowerOutput
        {
            get
            {
                IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

				rrMux.SetBusy();

                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine(rrMux.GetCallCxt() + ": HighPowerOutput_get", "RR_MUX");
                
				// No device interface has a high-power switch any more (outputs take a power level).
				throw new NotImplementedException();
            }
            // The setter traces and marks busy like the getter, then throws as well, so neither
            // accessor ever reaches the device.
            set
            {
                IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

				rrMux.SetBusy();

                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine(rrMux.GetCallCxt() + ": HighPowerOutput_set", "RR_MUX");

                throw new NotImplementedException();
            }
        }

        public void DisableIROutput(int output)
        {
            IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

			rrMux.SetBusy();

            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                Trace.WriteLine(rrMux.GetCallCxt() + ": DisableIROutput()", "RR_MUX");

            irObvaRo4.DisableIROutput(output);
        }


        public void SetAllIROutputsEnabled(bool onOff)
        {
            IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

			rrMux.SetBusy();

            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                Trace.WriteLine(rrMux.GetCallCxt() + ": SetAllIROutputsEnabled()", "RR_MUX");
            
            irObvaRo4.SetAllIROutputsEnabled(onOff);
        }

        /// <summary>
        /// The getter and setter resolve the device separately, so a read followed by a write may
        /// touch two different devices if the selection changes in between.
        /// </summary>
        public OutputList EnabledIROutputs
        {
            get
            {
                IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

				rrMux.SetBusy();

                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine(rrMux.GetCallCxt() + ": EnabledIROutputs_get", "RR_MUX");
                
				return irObvaRo4.EnabledIROutputs;
            }
            set
            {
                IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

				rrMux.SetBusy();

                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine(rrMux.GetCallCxt() + ": EnabledIROutputs_set", "RR_MUX");

                irObvaRo4.EnabledIROutputs = value;
            }
        }

        public int NumIROutputs
        {
            get
            {
                IObvaRo4 irObvaRo4 = rrMux.ActualRR as IObvaRo4;

				rrMux.SetBusy();

                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine(rrMux.GetCallCxt() + ": NoIROutputs_get", "RR_MUX");
                
				return irObvaRo4.NumIROutputs;
            }
        }        
    }
}
