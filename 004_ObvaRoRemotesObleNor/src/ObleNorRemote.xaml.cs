/*
 * WPF user control for the ObleNor remote, registered through the Remote attribute; it shows or
 * hides an activity indicator through the Dispatcher so that calls from other threads are run on
 * the UI thread, and it exposes the close button's visibility as a bool.
 */
using System.Windows;
using System.Windows.Controls;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.ObleNor {
	[Remote("ObleNor", "ObleNor")]
	public partial class ObleNorRemote : WpfRemoteControlBase {

		public ObleNorRemote() : base(typeof(ObleNorRemote)) {
			InitializeComponent();
		}


		public override void ActivityIndicatorOn() {
			Dispatcher.Invoke(() => this.activityIndicator.Visibility = Visibility.Visible);
		}

		public override void ActivityIndicatorOff() {
			Dispatcher.Invoke(() => this.activityIndicator.Visibility = Visibility.Hidden);
		}

		public override bool CloseButtonVisible {
			get => (this.closeButton.Visibility == Visibility.Visible);
			set => this.closeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
		}

	}





}
