/*
 * Code-behind for a WPF remote window registered through the Remote attribute; it shows or hides
 * an activity indicator and a close button.
 */
using System.Windows;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.Directv {
   [Remote( "Directv", "Directv" )]
   public partial class DirectvRemote {
      public DirectvRemote() : base( typeof( DirectvRemote ) ) {
         InitializeComponent();
      }

      #region WpfRemote Members

      /// <summary>
      /// Dispatcher.Invoke runs the change synchronously on the UI thread, so background threads
      /// may call this.
      /// </summary>
      public override void ActivityIndicatorOn() {
         Dispatcher.Invoke( () => activityIndicator.Visibility = Visibility.Visible );
      }

      public override void ActivityIndicatorOff() {
         Dispatcher.Invoke( () => activityIndicator.Visibility = Visibility.Hidden );
      }

      public override bool CloseButtonVisible {
         get => closeButton.Visibility == Visibility.Visible;
         // This setter touches the control directly, so WPF requires it on the UI thread.
         set => closeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
      }

      #endregion
   }
}
