/*
 * Event data for a download: an int progress value, a completion flag and an exception. All three
 * are set in the constructor and stay writable through public properties.
 */
using System;

namespace ObvaRo.USB.Windows.Cypress
{
	public class DownloadEventArgs : System.EventArgs
	{
		protected int progress;
		protected bool complete;
		protected Exception ex;

		public DownloadEventArgs(int initProgress, bool initComplete, Exception initEx)
		{
			this.progress = initProgress;
			this.complete = initComplete;
			this.ex = initEx;
		}

		public int Progress
		{
			get { return progress; }
			set { this.progress = value; }
		}

		public bool Complete
		{
			get { return complete; }
			set { this.complete = value;}
		}

		public Exception Exception
		{
			get { return ex; }
			set { this.ex = value; }
		}
	}
}
