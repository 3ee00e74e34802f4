/*
 * Event data for a device plug change, pairing an ADDED or REMOVED action with the device's
 * LocationInfo. Both values are fixed when the object is constructed.
 */
using System;

namespace ObvaRo.USB.Windows.Cypress
{
	public class PlugEventArgs : EventArgs
	{
		public enum PlugAction {ADDED, REMOVED};

		protected LocationInfo locInfo;
		protected PlugAction action;

		public PlugEventArgs(PlugAction initAction, LocationInfo initLocInfo)
		{
			this.action  = initAction;
			this.locInfo = initLocInfo;
		}

		public PlugAction Action
		{
			get { return this.action; }
		}

		public LocationInfo LocationInfo
		{
			get { return this.locInfo; }
		}
	}
}
