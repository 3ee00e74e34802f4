namespace ObvaRo.Module.RF4CE.TIRF4CE
{
	using System;
	using ObvaRo.Module.RF4CE.TIRF4CE.Structs;

	/// <summary>
	/// Class to hold the nlme data indication.
	/// </summary>
	public class NlmeDataEventArgs : EventArgs
	{
		/// <summary>
		/// Gets or sets the data indication.
		/// </summary>
		/// <value>The nlme data.</value>
		public NlmeDataInd NlmeData { get; set; }
    }
}
