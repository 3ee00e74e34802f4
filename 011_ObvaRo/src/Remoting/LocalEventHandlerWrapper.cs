using System;

namespace ObvaRo.Remoting
{
    /// <summary>
    /// A simple wrapper class for event handlers. Contains only a single event handler.
    /// </summary>
    public class LocalEventHandlerWrapper
    {
        /// <summary>The event handler instance.</summary>
        protected System.EventHandler eh;

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="initEh">The event handler instance.</param>
        public LocalEventHandlerWrapper(System.EventHandler initEh)
        {
            this.eh = initEh;
        }

        /// <summary>
        /// The event handler instance.
        /// </summary>
        /// <param name="sender">The object firing the event.</param>
        /// <param name="e">Event arguments.</param>
        public void EventHandler(object sender, EventArgs e)
        {
            // The sender is always replaced with null before forwarding, so handlers cannot rely
            // on it. A null handler throws here.
            eh(null, e);
        }

    }
}
