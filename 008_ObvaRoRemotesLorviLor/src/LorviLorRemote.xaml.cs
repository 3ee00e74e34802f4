/*
 * Provides the WPF desktop form of the LorviLor remote and turns keyboard input into named
 * commands. The constructor wires both KeyDown and KeyUp to one handler, which maps the key
 * through GetCatsCommand and picks a press, hold-repeat or release state before passing both to
 * SendSignal from the base class. The activity indicator and close button are shown or hidden
 * through overrides of base members.
 */
using System.Windows;
using System.Windows.Input;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.LorviLor
{
    /// <summary>
    /// Interaction logic for LorviLorRemote.xaml
    /// </summary>
    [Remote("LorviLor", "LorviLor")]
    public partial class LorviLorRemote : WpfRemoteControlBase
    {
        //Did we send Hold command?
        private bool pressed = false;

        public LorviLorRemote() : base(typeof(LorviLorRemote))
        {
            InitializeComponent();
            // Both events share one handler, which tells press, repeat and release apart from the
            // event arguments rather than from which event fired.
            KeyDown += LorviLorRemoteKeyDownHoldUp;
            KeyUp += LorviLorRemoteKeyDownHoldUp;
        }

        public override void ActivityIndicatorOn()
        {
            // Dispatcher.Invoke runs the change on the UI thread and waits for it, so both
            // indicator overrides can be called from other threads.
            Dispatcher.Invoke(() => activityIndicator.Visibility = Visibility.Visible);
        }

        public override void ActivityIndicatorOff()
        {
            Dispatcher.Invoke(() => activityIndicator.Visibility = Visibility.Hidden);
        }

        public override bool CloseButtonVisible
        {
            get => closeButton.Visibility == Visibility.Visible;
            // Hidden keeps the button's layout space. The getter reports true only for Visible, so
            // a Collapsed button also reads false.
            set => closeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        private void LorviLorRemoteKeyDownHoldUp(object sender, KeyEventArgs e)
        {
            var command = GetCatsCommand(e.Key);
            if (command == null) return;

            // A first key-down keeps this default; auto-repeat while the key is held gives
            // SendHoldRepeat; key-up gives SendUp. Holding U thus sends one UP press, a run of UP
            // repeats, then one UP release.
            var outputState = ButtonPressRoutedEventArgs.OutputStateEnum.SendPressOnly;
            if (e.IsRepeat)
            {
                outputState = ButtonPressRoutedEventArgs.OutputStateEnum.SendHoldRepeat;
            }
            else if (e.IsUp)
            {
                outputState = ButtonPressRoutedEventArgs.OutputStateEnum.SendUp;
            }

            SendSignal(command, outputState);
        }

        /// <summary>
        /// Method to convert a key to a CATS command.
        /// </summary>
        public static string GetCatsCommand(Key key)
        {
            switch (key)
            {
                case Key.U:
                    return "UP";
                case Key.M:
                    return "MENU";
                case Key.G:
                    return "GUIDE";
                case Key.I:
                    return "INFO";
                case Key.S:
                    return "SELECT";
                case Key.R:
                    return "RIGHT";
                case Key.L:
                    return "LEFT";
                case Key.D:
                    return "DOWN";
                case Key.E:
                    return "EXIT";
                case Key.P:
                    return "POWER";
            }

            // Any key other than the ten above returns null, which the handler treats as nothing
            // to send.
            return null;
        }
    }
}
