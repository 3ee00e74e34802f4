using System.Windows.Forms;
using ObvaRo.IR;

namespace ObvaRo.Gui.SignalTree
{
    #region Treenodes

    // Extends TreeNode class, holding a single object (own IRPacket instance) of a ObvaRo signal
    public class SignalTreeNode : TreeNode
    {
        protected IRPacket irPacket;

        /// <summary>
        /// The base constructor reads the packet's Name, so a null packet throws before the body
        /// runs. Image index 1 is used both unselected and selected.
        /// </summary>
        public SignalTreeNode(IRPacket initIRPacket) : base(initIRPacket.Name)
        {
            this.ImageIndex = 1;
            this.SelectedImageIndex = 1;

            irPacket = initIRPacket;
        }

        public IRPacket IRPacket
        {
            get { return irPacket; }
            // Setting a new packet also refreshes the node text. A null value then throws inside
            // Refresh.
            set
            {
                irPacket = value; 
                Refresh();
            }
        }

        // Update node with IRPacket information
        public void Refresh()
        {
            this.Text = irPacket.Name;
        }
    }

    #endregion
}
