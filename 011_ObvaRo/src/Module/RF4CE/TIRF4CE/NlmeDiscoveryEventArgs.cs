namespace ObvaRo.Module.RF4CE.TIRF4CE
{
	using System;
	using ObvaRo.Module.RF4CE.TIRF4CE.Structs;

	/// <summary>
	/// Class to hold the discovery node information.
	/// </summary>
	public class NlmeDiscoveryEventArgs : EventArgs
	{
		/// <summary>
		/// Gets or sets the discovery event.
		/// </summary>
		/// <value>The discovery event.</value>
		public NlmeDiscoveredEvent DiscoveryEvent { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [discovery complete].
		/// </summary>
		/// <value><c>true</c> if [discovery complete]; otherwise, <c>false</c>.</value>
		public bool DiscoveryComplete { get; set; }

		/// <summary>
		/// Gets or sets the discovery request status.
		/// </summary>
		/// <value>The status.</value>
		public RtiStatusReturn.RtiStatusCode Status { get; set; }
	}
}
