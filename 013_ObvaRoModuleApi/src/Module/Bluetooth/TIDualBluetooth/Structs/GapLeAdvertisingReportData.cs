/*
 * Pairs an LE advertising report's target with its decoded AdvertisingInfo, which the constructor
 * creates empty so Name and ToString can read it right away.
 */
namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class GapLeAdvertisingReportData : BtTargetInfo
    {
        public GapLeAdvertisingReportData()
        {
            AdvertisingInfo = new AdvertisingInfo();
        }
        public AdvertisingInfo AdvertisingInfo { get; set; }
        /// <summary>
        /// Prefers a base name that is already set, then the complete local name from advertising
        /// data, then the one from scan data. The found name is stored in base.Name so later reads
        /// skip the lookup; the result stays null or empty if no name is found.
        /// </summary>
        public override string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(base.Name)) { return base.Name; }
                if (!string.IsNullOrEmpty(AdvertisingInfo.AdvertDataCompleteLocalName))
                {
                    base.Name = AdvertisingInfo.AdvertDataCompleteLocalName;
                }
                else if (!string.IsNullOrEmpty(AdvertisingInfo.ScanDataCompleteLocalName))
                {
                    base.Name = AdvertisingInfo.ScanDataCompleteLocalName;
                }
                return base.Name;
            }
        }

        public override string ToString()
        {
            return string.Format("Address: {0}\n{1}", Address, AdvertisingInfo);
        }
    }
}
