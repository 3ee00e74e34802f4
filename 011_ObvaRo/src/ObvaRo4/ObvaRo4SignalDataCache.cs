/*
 * Routes signal-data lookups to per-port-list caches kept in a dictionary keyed by descriptor
 * string, and builds every cache from the same device object. The constructor seeds a "default"
 * entry, which the overload without a port list always uses, while the other overload creates a
 * port list's cache on first use.
 */
using System.Collections.Generic;
using ObvaRo.ObvaRo3;
using ObvaRo.IR;

namespace ObvaRo.ObvaRo4
{
    public class ObvaRo4SignalDataCache : IObvaRo4SignalDataCache, ISignalDataCache
    {

        #region Data

        private const string defaultCacheId = "default";

        private readonly IObvaRo4 obvaRo4;
        private readonly IDictionary<string, ISignalDataCache> cacheList = new Dictionary<string, ISignalDataCache>();

        #endregion

        #region Methods

        public ObvaRo4SignalDataCache(IObvaRo4 obvaRo4) {
            this.obvaRo4 = obvaRo4;
            this.cacheList.Add(ObvaRo4SignalDataCache.defaultCacheId, SignalDataCache.CreateInstance(obvaRo4));
        }

        public byte[] GetSignalData(IRPacket inSig, bool doCaching) {
            return this.cacheList[ObvaRo4SignalDataCache.defaultCacheId].GetSignalData(inSig, doCaching);
        }
        
        /// <summary>
        /// The cache for a descriptor is created once and reused on later calls. A port list whose
        /// descriptor is the string "default" lands in the same cache as the two-argument overload.
        /// </summary>
        public byte[] GetSignalData(IRPacket inSig, IPortListDescriptor portList, bool doCaching) {
            if (!this.cacheList.ContainsKey(portList.PortListDescriptor)) {
                SignalDataCache cache = SignalDataCache.CreateInstance(this.obvaRo4);
                this.cacheList.Add(portList.PortListDescriptor, cache);
            }
            return this.cacheList[portList.PortListDescriptor].GetSignalData(inSig, doCaching);
        }
        #endregion
    }
}
