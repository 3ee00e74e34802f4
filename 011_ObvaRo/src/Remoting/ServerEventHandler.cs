using System;

namespace ObvaRo.Remoting
{
    /// <summary>
    /// Wrapper for event handler. 
    /// Registered in the ObvaRoClient controller, and holds an instance of ClientEventHandler.
    /// As a server object, instances of this class MUST get a GUID key when a server tries to read the object.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ServerEventHandler
    {
        /// <summary>Client side event handler.</summary>
        protected ClientEventHandler ceh;

        /// <summary>Server's GUID for this object - needed for marshalling purposes</summary>
        protected Guid key;

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="initCeh">The client event handler.</param>
        public ServerEventHandler(ClientEventHandler initCeh)
        {
            this.ceh = initCeh;
            // A new key is made for each instance, so two wrappers around the same client handler
            // still have distinct keys.
            this.key = Guid.NewGuid();
        }

        /// <summary>
        /// The event handler instance.
        /// </summary>
        /// <param name="sender">The object firing the event.</param>
        /// <param name="e">Event arguments.</param>
        public void EventHandler(object sender, EventArgs e)
        {
            // As in the local wrapper, the sender is dropped and null is passed on to the client
            // handler.
            this.ceh.EventHandler(null, e);
        }

        /// <summary>Accessor method for the objects' key.</summary>
        public object Key
        {
            // The Guid is returned boxed as an object, so callers compare keys with Equals rather
            // than ==.
            get { return this.key; }
        }

    }
}
