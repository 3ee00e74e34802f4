namespace ObvaRo.ObvaRo3
{
    public interface ISignalDataCache
    {
        /*
         * if doCaching is false, the cache will be read but nothing will be added to it if the signal doesn't exist
         */
        byte[] GetSignalData(ObvaRo.IR.IRPacket inSig, bool doCaching);
    }
}
