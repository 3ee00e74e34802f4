/*
 * Extends IObvaRo4 with asynchronous IR packet output to an OutputList, which reports to an
 * IROutputAsyncCallback along with a caller-supplied state object. One overload adds a post-signal
 * delay. Also adds device reset, network info, and continuous output that can be stopped for one
 * output or an array of outputs.
 */
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;

namespace ObvaRo.ObvaRo4
{
    public interface IObvaRo4_III : IObvaRo4
    {
        void OutputIRPacketAsync(IRPacket irPacket, OutputList outputs, object state, IROutputAsyncCallback asyncCallback);
        void OutputIRPacketAsync(IRPacket irPacket, OutputList outputs, int postSignalDelay, object state, IROutputAsyncCallback asyncCallback);

        AsyncOutputManager AsyncOutputManager { get; }                

        void ResetDevice(bool factory);
        NetworkInfo NetworkInfo { get; set; }
        void StartContinuousIrOutput(IRPacket irPacket, OutputList outputs);
        void StopContinuousIrOutput(int[] outputs);
        void StopContinuousIrOutput(int output);
    }
}
