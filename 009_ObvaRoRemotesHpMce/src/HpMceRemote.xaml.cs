/*
 * Code-behind for the WPF view of this remote, registered under the same name and caption that
 * WebRemoteInfo reports. Both activity-indicator methods go through Dispatcher.Invoke, so they can
 * be called from any thread and wait until the UI thread applies the change.
 */
using System.Windows.Controls;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.HpMce
{
    [RemoteAttribute("HpMceRemote", "HP MCE")]
    public partial class HpMceRemote : WpfRemoteControlBase
    {
        public HpMceRemote() : base(typeof(HpMceRemote))
        {
            InitializeComponent();
        }

        public override void ActivityIndicatorOn()
        {
            Dispatcher.Invoke((() => activityIndicator.Visibility = System.Windows.Visibility.Visible));
        }

        public override void ActivityIndicatorOff()
        {
            Dispatcher.Invoke((() => activityIndicator.Visibility = System.Windows.Visibility.Hidden));
        }
        
        public override bool CloseButtonVisible {
            get => closeButton.Visibility == System.Windows.Visibility.Visible;
            // Hidden, not Collapsed, keeps the button's layout space; the getter reports false for
            // either state.
            set => closeButton.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }
    }
}
