/*
 * Carries firmware download progress to DownloadProgress subscribers: a percentage, a completion
 * flag and any exception. The constructor sets all three, and the properties leave each one
 * writable afterwards.
 */
using System;

namespace ObvaRo.USB.Cypress {
    public class DownloadEventArgs : EventArgs {
        protected int progress;
        protected bool complete;
        protected Exception ex;


        public DownloadEventArgs(int initProgress, bool initComplete, Exception initEx) {
            this.progress = initProgress;
            this.complete = initComplete;
            this.ex = initEx;
        }

        public int Progress{
            get{ return(this.progress); }
            set{ this.progress = value; }
        }
        public bool Complete{
            get{ return(this.complete); }
            set{ this.complete = value; }
        }
        public Exception Exception{
            get{return(this.ex);}
            set{this.ex = value;}
        }
    }
}
