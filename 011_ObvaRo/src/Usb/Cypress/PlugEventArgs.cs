/*
 * Describes one plug event: whether a device was added or removed, plus its location. USBDevice
 * passes null location for additions, and for removals it cannot match.
 */
using System;


namespace ObvaRo.USB.Cypress {
    public class PlugEventArgs : EventArgs {
        public enum PlugAction { ADDED, REMOVED };
        protected LocationInfo locInfo;
        protected PlugAction action;

        public PlugEventArgs( PlugAction initAction, LocationInfo initLocInfo) {
            action = initAction;
            locInfo = initLocInfo;
        }

        public PlugAction Action{
            get{return(action);}
        }
        public LocationInfo LocationInfo{
            get{return(locInfo);}
        }
    }
}
