/*
 * Exception with a fixed message, set as Error on a Stalled response.
 */
namespace ObvaRo.Module
{
    public class ModuleStalledException : ObvaRoException
    {
        public ModuleStalledException() : base("Module has stalled.")
        {
        }
    }
}
