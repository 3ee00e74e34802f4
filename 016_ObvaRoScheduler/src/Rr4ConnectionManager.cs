/*
 * Keeps connections to IR output devices open between macro runs while the hold-open option is
 * set. Before a macro runs, CheckConnection finds each distinct output location used by its signal
 * actions. It then connects every supported device that is not already connected and records it in
 * a list. When the option is switched off, every recorded device that is still connected is
 * disconnected and the list is emptied. A single lock serialises both paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.Macro;
using ObvaRo;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.Scheduler.Options;

namespace ObvaRo.Scheduler
{
    public class Rr4ConnectionManager
    {
        private readonly object connManagerLock = new object();
        private readonly IList<IObvaRo4> rr4List = new List<IObvaRo4>();
        private bool holdConnsOpen;

        public Rr4ConnectionManager(bool holdConnsOpen)
        {
            this.holdConnsOpen = holdConnsOpen;
        }

        public void CheckConnection(ObvaRo.Macro.Macro macro)
        {
            lock (connManagerLock)
            {
                // Distinct collapses locations that are equal under LocationInfo's equality, so
                // each location is opened at most once per macro.
                var distinctIrNbOutputs = macro.MacroActions.Where(m => m is SignalAction).Cast<SignalAction>().Select(m => m.IROutputLocation).Distinct();

                foreach (var irNbOp in distinctIrNbOutputs)
                {
                    // With hold-open off, nothing is connected here.
                    if (holdConnsOpen)
                    {
                        this.OpenConnection(irNbOp);
                    }
                }
            }
        }

        protected void OpenConnection(LocationInfo irNbOp)
        {
            // Only ObvaRo4 and ObvaRoX locations are handled; a null location or any other type
            // is ignored.
            if (irNbOp == null || (!LocationInfo.IsObvaRo4(irNbOp.RRType) && !LocationInfo.IsObvaRoX(irNbOp.RRType)))
            {
                return;
            }

            // Uses the device object the location already provides when it is an IObvaRo4, and
            // otherwise the instance from ObvaRoX.GetInstance.
            var rr4 =  (irNbOp.GetObvaRo() as IObvaRo4) ?? ObvaRoX.GetInstance(irNbOp);

            if (rr4.IsConnected)
            {
                return;
            }

            // Only devices connected here are added to the list, so a device that was already
            // connected is not recorded.
            rr4.Connect();
            this.rr4List.Add(rr4);
        }

        /// <summary>
        /// Senders other than AppOptions are ignored. Turning hold-open on only records the flag,
        /// and connections are made on the next CheckConnection.
        /// </summary>
        public void OptionsIrNetBoxConnSettingChanged(object sender, EventArgs e)
        {
            lock (connManagerLock)
            {
                var appOptions = sender as AppOptions;
                if (appOptions == null)
                {
                    return;
                }

                this.holdConnsOpen = appOptions.HoldConnectionsOpen;

                // If we don't want to hold connections open, close any open ones and return:
                if (this.holdConnsOpen)
                {
                    return;
                }
                foreach (var rr4 in this.rr4List.Where(obvaRo4 => obvaRo4.IsConnected))
                {
                    rr4.Disconnect();
                }
                this.rr4List.Clear();
            }
        }
    }
}
