/*
 * Base outcome of a discovery: a success flag, raw address bytes and a target id.
 */
namespace ObvaRo.ModuleApi.Model
{
    public class DiscoverResult
    {
        public bool Success { get; set; }
        public byte[] Address { get; set; }
        public int TargetId { get; set; }

        public DiscoverResult()
        {
        }
    }
}
