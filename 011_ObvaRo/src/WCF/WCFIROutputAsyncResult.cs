/*
 * Carries an IR output result to clients through OnIROutputAsyncCallback, adding fault detail and
 * a stream error.
 */
using System.ServiceModel;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;

namespace ObvaRo.WCF
{
    public class WCFIROutputAsyncResult : IROutputAsyncResult
    {
        public ExceptionDetail ExceptionDetail { get; set; }
        public ObvaRo4SIOError ObvaRo4SIOError { get; set; }
    }
}
