/*
 * Event arguments carrying one ConnectionStatus value, fixed at construction and exposed read-only
 * through ConnectionState.
 */
using System;

namespace ObvaRo.ObvaRo4.StreamIO
{
	public class ConnStateChangedEventArgs : EventArgs
	{
		protected readonly ConnectionStatus connState;

		public ConnStateChangedEventArgs( ConnectionStatus connState )
		{
			this.connState = connState;
		}
		public ConnectionStatus ConnectionState
		{
			get
			{
				return this.connState;
			}
		}
	}
}
