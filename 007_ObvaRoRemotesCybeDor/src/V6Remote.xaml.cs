/*
 * Provides the WPF control for the V6 remote, registered under the Remote attribute's name. The
 * indicator methods route through Dispatcher.Invoke so any thread can call them, while
 * CloseButtonVisible touches the control directly and must run on the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.CybeDor
{
    [Remote("VirginV6", "CybeDor V6")]
    public partial class V6Remote : WpfRemoteControlBase
    {
        public V6Remote() : base(typeof(V6Remote))
        {
            InitializeComponent();
        }

        public override void ActivityIndicatorOn()
        {
            // Hidden rather than Collapsed keeps the indicator's layout space, so toggling it does
            // not shift neighbouring elements.
            Dispatcher.Invoke(() => activityIndicator.Visibility = Visibility.Visible);
        }

        public override void ActivityIndicatorOff()
        {
            Dispatcher.Invoke(() => activityIndicator.Visibility = Visibility.Hidden);
        }

        public override bool CloseButtonVisible
        {
            get => closeButton.Visibility == Visibility.Visible;
            set => closeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
