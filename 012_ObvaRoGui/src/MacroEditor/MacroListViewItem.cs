using System.Windows.Forms;
using ObvaRo.Macro;


namespace ObvaRo.Gui.MacroEditor
{
    /// <summary>
    /// List row for one macro step: column 0 is the step position, 1 the kind of step, 2 what it
    /// does (for a signal step the device and signal names).
    /// </summary>
    public class MacroListViewItem : ListViewItem
    {
        protected MacroAction action;

        public MacroListViewItem(MacroAction action) : base(new[] { "", "", "" })
        {
            this.action = action;
            SetGUI();
        }

        public MacroAction Action
        {
            get { return action; }
        }

        protected virtual void SetGUI()
        {
            this.SubItems[0].Text = action.Position.ToString();
            this.SubItems[1].Text = action is SignalAction ? "Signal" : action.GetType().Name;
            this.SubItems[2].Text = action is SignalAction sa ? sa.DeviceName + ": " + sa.SignalName : "";
        }

        public void UpdateGUI()
        {
            SetGUI();
        }
    }
}
