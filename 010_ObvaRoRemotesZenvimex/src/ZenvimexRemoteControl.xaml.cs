/*
 * WPF user control for the Zenvimex remote that shows or hides an activity indicator and a close
 * button on request.
 */
using System.Windows;
using System.Windows.Controls;
using ObvaRo.Remotes.Zenvimex;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.Zenvimex
{
    [Remote("Zenvimex", "Zenvimex")]
    public partial class ZenvimexRemoteControl : WpfRemoteControlBase
    {
        public ZenvimexRemoteControl() : base(typeof(ZenvimexRemoteControl))
        {
            InitializeComponent();
        }
        
        public override void ActivityIndicatorOn()
        {
            // Dispatcher.Invoke runs the change on the control's UI thread and waits, so both
            // indicator methods can be called from any thread.
            Dispatcher.Invoke(() => this.activityIndicator.Visibility = Visibility.Visible);
        }

        public override void ActivityIndicatorOff()
        {
            Dispatcher.Invoke(() => this.activityIndicator.Visibility = Visibility.Hidden);
        }
        
        public override bool CloseButtonVisible
        {
            get => this.closeButton.Visibility == Visibility.Visible;
            // The setter changes the control without the Dispatcher, so it must run on the UI
            // thread.
            set => this.closeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
