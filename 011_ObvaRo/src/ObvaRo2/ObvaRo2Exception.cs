using System;
using System.Runtime.InteropServices;

namespace ObvaRo.ObvaRo2
{
	/// <summary>
	/// Class to encapsulate a <b>ObvaRo</b> exception
	/// </summary>
	[ComVisible(false)]
	public class ObvaRo2Exception : ObvaRoException
	{
		protected ObvaRo2Error obvaRo2Error; 

		/// <summary>Constructor
		/// </summary>
		/// <param name="initObvaRo2Error">The error instance</param>
		public ObvaRo2Exception(ObvaRo2Error initObvaRo2Error) : base(initObvaRo2Error.ToString())
		{
			this.obvaRo2Error = initObvaRo2Error;
		}
        /// <summary>
        /// Built this way, ObvaRo2Error stays null; callers must check it before use.
        /// </summary>
        public ObvaRo2Exception(string msg) : base(msg)
        { }

		public ObvaRo2Exception(string msg, Exception ex) : base(msg, ex)
		{}


		public ObvaRo2Error ObvaRo2Error
		{
			get{return this.obvaRo2Error;}
		}
	}
}
