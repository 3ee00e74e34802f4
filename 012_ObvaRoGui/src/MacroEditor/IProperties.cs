/*
 * Declares one member, PushState, which takes no arguments and returns nothing.
 */
namespace ObvaRo.Gui.MacroEditor
{
    public interface IProperties
    {
        void PushState();
    }
}
