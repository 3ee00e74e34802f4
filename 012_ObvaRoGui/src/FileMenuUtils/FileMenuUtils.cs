/*
 * Declares the platform hooks a file menu relies on (exiting, asking about unsaved changes,
 * choosing a file) and the actions passed to them.
 */
namespace ObvaRo.Gui.FileMenuUtils
{
    public interface IFileMenuLogicImpl
    {
        void Exit(object eventArgs, bool really);
        bool? PromptForUnsavedChanges(FileMenuAction action);
        string PromptForFileLocation(FileMenuAction action, string filter, string initialDirectory = null);
    }
    public enum FileMenuAction
    {
        New,
        Open,
        Save,
        SaveAs,
        Close,
        Exit
    }
}
