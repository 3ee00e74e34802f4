/*
 * Declares a contract that exposes a port list descriptor as a string.
 */
namespace ObvaRo.ObvaRo4
{
    public interface IPortListDescriptor
    {
        string PortListDescriptor { get; }
    }
}
