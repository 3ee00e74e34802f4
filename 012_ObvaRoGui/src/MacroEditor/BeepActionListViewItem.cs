/*
 * Shows a beep action as a macro list row: its position, the label Beep, and a summary of pitch
 * and repeat count.
 */
using ObvaRo.Macro;


namespace ObvaRo.Gui.MacroEditor
{
    public class BeepActionListViewItem : MacroListViewItem
    {
        public BeepActionListViewItem(BeepAction beepAction) : base(beepAction)
        {
        }

        protected override void SetGUI()
        {
            BeepAction action = (BeepAction) this.action;
            this.SubItems[0].Text = this.action.Position.ToString();
            this.SubItems[1].Text = "Beep";

            // Pitch prints by its enum name, so NumTimes 3 gives that name plus "; 3 times";
            // duration is left out.
            this.SubItems[2].Text = action.Pitch.ToString() + "; " + action.NumTimes.ToString() + " times";
        }   
    }
}
