/*
 * Shows one IR packet as a list row, with the packet's name as its text and a state icon telling
 * whether it holds data; both are fixed when the row is built.
 */
using System.Windows.Forms;
using ObvaRo.IR;

namespace ObvaRo.Gui.NewDeviceWizard
{
    public class SignalListViewItem : ListViewItem
    {
        protected IRPacket sig;

        public enum ImageIndexEnum
        {
            NO_SIGNAL,
            SIGNAL
        }

        public SignalListViewItem(IRPacket initSig)
        {
            // NO_SIGNAL stays for a null packet or one without data.
            base.StateImageIndex = (int)ImageIndexEnum.NO_SIGNAL;
            this.sig = initSig;
            if (this.sig != null)
            {
                base.Text = this.sig.Name;
                if (this.sig.HasData())
                {
                    base.StateImageIndex = (int)ImageIndexEnum.SIGNAL;
                }
            }
        }
    }
}
