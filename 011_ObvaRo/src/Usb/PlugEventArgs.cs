using System;
using System.Runtime.InteropServices;

namespace ObvaRo.USB
{
    /// <summary>
    /// Class containing event arguent data for a USB connector (de-)attachment event.
    /// </summary>
    [ComVisible(false)]
    public class PlugEventArgs : EventArgs
    {
        /// <summary>
        /// Action types for event
        /// </summary>
        [ComVisible(false)]
        public enum PlugAction {   
            /// <summary>
            /// ADDED is the first member, so a default-initialised PlugAction reads as ADDED rather
            /// than as an unset value.
            /// </summary>
            ADDED,
            REMOVED
        }


        /// <summary>
        /// Protected member used to store information about location of detected device.
        /// </summary>
        protected LocationInfo locInfo;

        /// <summary>
        /// Action that caused event.
        /// </summary>
        protected PlugAction action;

        /// <summary>
        /// Constructs new instance.
        /// </summary>
        /// <param name="initAction">Action (Add/Remove) that caused (de-)attachment event.</param>
        /// <param name="initLocInfo">USB connector location information for (de-)attached device.</param>
        public PlugEventArgs(PlugAction initAction, LocationInfo initLocInfo)
        {
            // Both fields are set only here and have no setters, so the action and location stay
            // fixed for the life of the event object.
            action = initAction;
            // The location is stored as passed in and is not checked, so a null location reaches
            // subscribers unchanged.
            locInfo = initLocInfo;
        }

        /// <summary>
        /// Action that caused event.
        /// </summary>
        public PlugAction Action
        {
            get
            {
                return this.action;
            }
        }
        
        /// <summary>
        ///  USB connector location information for (de-)attached device.
        /// </summary>
        public LocationInfo LocationInfo
        {
            get
            {
                return this.locInfo;
            }
        }
    }
}
