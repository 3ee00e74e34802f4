/*
 * Event data for MacroEditorDialog. Each event carries the macro concerned; a rename also carries
 * the old and new names and is raised while the macro still has its old name.
 */
namespace ObvaRo.Gui.MacroEditor
{
    public class MacroEditorEventArgs : System.EventArgs
    {
        public MacroEditorEventArgs(ObvaRo.Macro.Macro macro)
        {
            Macro = macro;
        }

        public ObvaRo.Macro.Macro Macro { get; }
    }

    public class MacroEditorNameChangeEventArgs : MacroEditorEventArgs
    {
        public MacroEditorNameChangeEventArgs(ObvaRo.Macro.Macro macro, string oldName, string newName) : base(macro)
        {
            OldName = oldName;
            NewName = newName;
        }

        public string OldName { get; }

        public string NewName { get; }
    }
}
