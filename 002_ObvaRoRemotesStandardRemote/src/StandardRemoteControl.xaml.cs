namespace ObvaRo.Remotes.StandardRemote
{
    using System.Windows;
    using System.Windows.Controls;
    using ObvaRo.WpfGui.Remotes;

    /// <summary>The class that controls the standard remote control skin and its mapping to commands.</summary>
    [Remote("Standard", "Standard")]
    public partial class StandardRemoteControl : WpfRemoteControlBase
    {
        /// <summary>Constructor.</summary>
        public StandardRemoteControl() : base(typeof(StandardRemoteControl))
        {
            // Assigns closeButton and activityIndicator, so no member may touch them before this
            // runs.
            InitializeComponent();
        }

        /// <summary>Shows the activity indicator for showing remote control activity.</summary>
        public override void ActivityIndicatorOn()
        {
            // Invoke runs on the UI thread and waits, so callers on any thread can toggle the
            // light.
            Dispatcher.Invoke(() => activityIndicator.Visibility = Visibility.Visible);
        }

        /// <summary>Hide the activity indicator.</summary>
        public override void ActivityIndicatorOff()
        {
            Dispatcher.Invoke(() => activityIndicator.Visibility = Visibility.Hidden);
        }

        /// <summary>Get or set whether the close control is visible.</summary>
        public override bool CloseButtonVisible
        {
            get => closeButton.Visibility == Visibility.Visible;
            // Hidden and Collapsed both read back as false.
            set => closeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
