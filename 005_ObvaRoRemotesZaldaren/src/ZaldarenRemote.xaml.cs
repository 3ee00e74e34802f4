/*
 * Gives the Zaldaren remote as a WPF control. It passes its own type to the base class and routes
 * activity-indicator changes through the UI dispatcher, so other threads can call them.
 */
using System.Windows;
using ObvaRo.WpfGui;
using ObvaRo.WpfGui.Remotes;
using Button = System.Windows.Controls.Button;

namespace ObvaRo.Remotes.Zaldaren
{
    [Remote("Zaldaren", "Zaldaren")]
    public partial class ZaldarenRemote : WpfRemoteControlBase
    {
        public ZaldarenRemote() : base(typeof(ZaldarenRemote))
        {
            InitializeComponent();
        }

        public override void ActivityIndicatorOn()
        {
            // Invoke is synchronous, so the caller waits until the UI thread has applied the
            // change.
            this.Dispatcher.Invoke(() => activityIndicator.Visibility = Visibility.Visible);
        }

        public override void ActivityIndicatorOff()
        {
            // Hidden, unlike Collapsed, keeps the indicator's layout space.
            this.Dispatcher.Invoke(() => activityIndicator.Visibility = Visibility.Hidden);
        }

        public override bool CloseButtonVisible
        {
            get => closeButton.Visibility == Visibility.Visible;
            set => closeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
