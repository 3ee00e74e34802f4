/*
 * Shows an AVDevice as a tree node with one SignalTreeNode child per IRPacket. AddSignal and
 * ReplaceSignal change the device first and then update or add the matching child, which keeps the
 * device's signals and the tree in step.
 */
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.IR;

namespace ObvaRo.Gui.SignalTree
{
    /// <summary>
    /// Summary description for AVDeviceTreeNode.
    /// </summary>
    public class AVDeviceTreeNode : TreeNode
    {
        #region Member Variables
        protected AVDevice avDevice;
        #endregion

        #region Constructor & Disposal
        public AVDeviceTreeNode(AVDevice initAVDevice) : base(initAVDevice.Name)
        {
            this.ImageIndex         = 0;
            this.SelectedImageIndex = 0;
            this.avDevice           = initAVDevice;

            if(this.avDevice != null)
            {
                // Children are built once here. Later changes reach the tree only through
                // AddSignal, ReplaceSignal and Refresh.
                foreach(IRPacket sig in this.avDevice.Signals)
                {
                    this.Nodes.Add(new SignalTreeNode(sig));
                }
            }
        }
        #endregion

        #region Properties
        public AVDevice AVDevice { get { return this.avDevice; } }
        #endregion

        #region Methods
        /// <summary>
        /// Add a signal to the tree, and to the device.
        /// </summary>
        /// <param name="newSignal"></param>
        /// <param name="overwrite"></param>
        public void AddSignal(IRPacket newSignal, bool overwrite)
        {
            this.avDevice.AddSignal(newSignal, overwrite);
            if(overwrite)
            {
                // Every child is cast to SignalTreeNode, so only such nodes may sit under this
                // node. The first child whose packet has the same Name takes the new packet in
                // place. If no child matches, the loop falls through to the append below.
                for(int i=0; i<this.Nodes.Count; i++)
                {
                    SignalTreeNode node = (SignalTreeNode)this.Nodes[i];
                    if(node.IRPacket != null && node.IRPacket.Name == newSignal.Name)
                    {
                        node.IRPacket = newSignal;
                        return;
                    }
                }
            }
            this.Nodes.Add(new SignalTreeNode(newSignal));
        }

        /// <summary>
        /// Replace a signal in the tree, and the device.
        /// </summary>
        /// <param name="oldSig"></param>
        /// <param name="newSig"></param>
        public void ReplaceSignal(IRPacket oldSig, IRPacket newSig)
        {
            // The device entry is found by name, but the tree node is found by the old packet
            // object itself. If no child holds oldSig, the tree is left unchanged.
            this.avDevice.RemoveSignal(oldSig.Name);
            this.avDevice.AddSignal(newSig, false);
            
            for(int i=0; i<this.Nodes.Count; i++) 
            {
                SignalTreeNode node = (SignalTreeNode)this.Nodes[i];
                if(oldSig == node.IRPacket) 
                {
                    node.IRPacket = newSig;
                    return;
                }
            }
        }

        /// <summary>
        /// Copies the device name into the label again, because the constructor copies it only
        /// once.
        /// </summary>
        public void Refresh()
        {
            this.Text = this.avDevice.Name;
        }
        #endregion
    }
}
