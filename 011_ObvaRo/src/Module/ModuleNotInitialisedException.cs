/*
 * Exception with a fixed message for a module not yet initialised.
 */
namespace ObvaRo.Module
{
    public class ModuleNotInitialisedException : ObvaRoException
    {
        public ModuleNotInitialisedException() : base("Module has not been initialised.")
        {
        }
    }
}
