/*
 * Wraps an event handler so that read events are forwarded only while Enabled is true (it starts
 * false); with a null handler every call does nothing.
 */
namespace ObvaRo.StreamIO {
	using System;

	public class DataReadFilter {
		public bool Enabled {
			get;
			set;
		}

		private readonly EventHandler<DataReadEventArgs> handler;

		public DataReadFilter(EventHandler<DataReadEventArgs> handler) {
			this.handler = handler;
		}

		public void Handler(object sender, DataReadEventArgs drea) {
			if (this.handler != null && this.Enabled) {
				this.handler.Invoke(sender, drea);
			}
		}
	}
}
