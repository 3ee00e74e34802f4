using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;

namespace ObvaRo.ObvaRo4
{
    public interface IObvaRo4SignalDataCache : ISignalDataCache
    {
        /*
         * if doCaching is false, the cache will be read but nothing will be added to it if the signal doesn't exist
         */
        byte[] GetSignalData(ObvaRo.IR.IRPacket inSig, IPortListDescriptor portList, bool doCaching);
    }
}
