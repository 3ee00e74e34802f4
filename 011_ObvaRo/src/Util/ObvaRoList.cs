/*
 * Keeps the found ObvaRo locations, one per unique key, and looks them up by name; the lock is
 * static, so all instances share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.ObvaRo4.StreamIO.X;

namespace ObvaRo.Util
{
    internal class ObvaRoList
    {
        protected static object listLock = new object();

        readonly Dictionary<string, LocationInfo> rrList;

        internal ObvaRoList()
        {
            // Keys are compared ignoring case, so keys that differ only in case count as
            // duplicates.
            rrList = new Dictionary<string, LocationInfo>(StringComparer.InvariantCultureIgnoreCase);
        }

        internal void Add(LocationInfo locInfo)
        {
            lock (listLock)
            {
                // A duplicate key is not added; the first entry stays and the call is only traced.
                if (rrList.ContainsKey(locInfo.GetUniqueKey()))
                {
                    System.Diagnostics.Trace.WriteLineIf(RRTrace.sdkTraceSwitch.TraceInfo, "LocationInfo with unique key '" + locInfo.GetUniqueKey() + "' already exists in list.", "RR_SDK");
                    return;
                }
                rrList.Add(locInfo.GetUniqueKey(), locInfo);
            }
        }

        internal void Add(IList<LocationInfo> rrs)
        {
            foreach (var li in rrs) { Add(li); }
        }

        internal void Clear()
        {
            lock (listLock) { rrList.Clear(); }
        }

        /// <summary>
        /// Read without taking the lock.
        /// </summary>
        internal int Count => rrList.Count;

        internal LocationInfo GetLocationInfoByName(string rrName)
        {
            if (rrName == null) { return null; }
            // Name matching is case-sensitive, unlike the keys, and the first match in the copy
            // from Values wins. Values takes the lock again, which Monitor allows on the same
            // thread.
            lock (listLock) { return Values.FirstOrDefault(li => li.Name.Equals(rrName)); }
        }

        internal IObvaRo GetObvaRoByName(string rrName)
        {
            var loc = GetLocationInfoByName(rrName);
            // A USB ObvaRo-X is returned through ObvaRoX.GetInstance. Returns null when the name
            // is null or not listed.
            if (loc is ObvaRoXUsbLocationInfo) { return ObvaRoX.GetInstance(loc);}
            return loc?.GetObvaRo();
        }

        /// <summary>
        /// Returns a copy, so callers can iterate over it while the list changes.
        /// </summary>
        internal List<LocationInfo> Values { get { lock (listLock) { return rrList.Values.ToList(); } } }
    }
}
