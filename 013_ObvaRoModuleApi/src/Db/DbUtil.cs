/*
 * Holds database-wide constants: a trace switch named by dbTraceCat that starts at level Off, and
 * a three-valued online status enum.
 */
using System.Diagnostics;

namespace ObvaRo.ModuleApi.Db
{
    public class DbUtil
    {
        public const string dbTraceCat = "RR_DB";
        public static TraceSwitch dbTraceSwitch = new TraceSwitch(dbTraceCat, "ObvaRo Device DB", TraceLevel.Off.ToString());
        public enum OnlineStatusEnum
        {
            Offline = 0,
            InUse = 1,
            Available = 2
        };

    }
}
