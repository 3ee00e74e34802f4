/*
 * Discovery result that adds a status byte, a master flag, the LE address type, a connection type
 * byte and the MTU.
 */
namespace ObvaRo.ModuleApi.Model
{
    public class GapDiscoverResult : DiscoverResult
    {
        public byte Status { get; set; }
        public bool IsMaster { get; set; }
        public byte GapLeAddressType { get; set; }
        public byte ConnType { get; set; }

        public int MTU { get; set; }
    }
}
