/*
 * Describes a remote control named "Wind" in two forms. One is a fixed layout for a web-drawn
 * remote: its size, background image, a small blinking marker, and the button images with their
 * pixel positions and the command each sends. The other is a WPF control registered under the same
 * name that shows or hides an activity indicator and a close button. Indicator changes go through
 * the dispatcher, so they can be called from threads other than the UI thread.
 */
using ObvaRo.WpfGui.Remotes;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ObvaRo.Remotes.Wind
{
	public class WebRemoteInfo : IWebRemoteInfo
    {
        /// <summary>
        /// Every property is get-only and set only here, so an instance's layout cannot change
        /// after construction.
        /// </summary>
        public WebRemoteInfo()
        {
            Name = "Wind";
            DisplayName = "Wind Remote";
            BackgroundImage = "Images/WindRemote.png";
            Width = 171;
            Height = 600;
            // An 8x8 shape with corner radius 4 (half its side) draws as a circle. At X=81 its
            // centre is at 85, about the middle of the 171-wide remote.
            WebBlinkShape = new WebBlinkShapeModel {
                X = 81,
                Y = 26,
                Height = 8,
                Width = 8, 
                CornerRadius=4,
                Opacity=0.9
            };

        }

        public string Name { get; }
        public string DisplayName { get; }
        public string BackgroundImage { get; }
        public int Width { get; }
        public int Height { get; }
        public WebBlinkShapeModel WebBlinkShape { get; }

        /// <summary>
        /// Each read builds a new list of 34 entries, so a caller can change the returned list
        /// without affecting later reads.
        /// </summary>
        public IList<WebRcuButtonInfo> RcuButtonInfo
        {
            get
            {
                // X and Y place each image within the 171x600 layout. Image names do not always
                // match the command sent: wind.png sends MENU and playpause.png sends PLAY.
                return new List<WebRcuButtonInfo>
                {
new WebRcuButtonInfo{ImageName="images/power.png",X=24,Y=43,DefaultCommand="POWER"},
new WebRcuButtonInfo{ImageName="images/mute.png",X=114,Y=42,DefaultCommand="MUTE"},
new WebRcuButtonInfo{ImageName="images/record.png",X=25,Y=82,DefaultCommand="RECORD"},
new WebRcuButtonInfo{ImageName="images/rewind.png",X=58,Y=82,DefaultCommand="REWIND"},
new WebRcuButtonInfo{ImageName="images/playpause.png",X=90,Y=82,DefaultCommand="PLAY"},
new WebRcuButtonInfo{ImageName="images/fastfwd.png",X=123,Y=82,DefaultCommand="FASTFORWARD"},
new WebRcuButtonInfo{ImageName="images/ok.png",X=60,Y=152,DefaultCommand="OK"},
new WebRcuButtonInfo{ImageName="images/up.png",X=40,Y=113,DefaultCommand="UP"},
new WebRcuButtonInfo{ImageName="images/left.png",X=22,Y=131,DefaultCommand="LEFT"},
new WebRcuButtonInfo{ImageName="images/right.png",X=103,Y=131,DefaultCommand="RIGHT"},
new WebRcuButtonInfo{ImageName="images/down.png",X=40,Y=194,DefaultCommand="DOWN"},
new WebRcuButtonInfo{ImageName="images/back.png",X=25,Y=249,DefaultCommand="BACK"},
new WebRcuButtonInfo{ImageName="images/wind.png",X=68,Y=248,DefaultCommand="MENU"},
new WebRcuButtonInfo{ImageName="images/home.png",X=116,Y=250,DefaultCommand="HOME"},
new WebRcuButtonInfo{ImageName="images/volup.png",X=25,Y=286,DefaultCommand="VOLUP"},
new WebRcuButtonInfo{ImageName="images/voldown.png",X=25,Y=335,DefaultCommand="VOLDOWN"},
new WebRcuButtonInfo{ImageName="images/apps.png",X=71,Y=291,DefaultCommand="APPS"},
new WebRcuButtonInfo{ImageName="images/voice.png",X=68,Y=329,DefaultCommand="VOICE"},
new WebRcuButtonInfo{ImageName="images/chanup.png",X=116,Y=286,DefaultCommand="CHANUP"},
new WebRcuButtonInfo{ImageName="images/chandown.png",X=116,Y=329,DefaultCommand="CHANDOWN"},
new WebRcuButtonInfo{ImageName="images/netflix.png",X=23,Y=373,DefaultCommand="NETFLIX"},
new WebRcuButtonInfo{ImageName="images/youtube.png",X=88,Y=373,DefaultCommand="YOUTUBE"},
new WebRcuButtonInfo{ImageName="images/one.png",X=25,Y=406,DefaultCommand="1"},
new WebRcuButtonInfo{ImageName="images/two.png",X=71,Y=406,DefaultCommand="2"},
new WebRcuButtonInfo{ImageName="images/three.png",X=116,Y=406,DefaultCommand="3"},
new WebRcuButtonInfo{ImageName="images/four.png",X=25,Y=441,DefaultCommand="4"},
new WebRcuButtonInfo{ImageName="images/five.png",X=71,Y=441,DefaultCommand="5"},
new WebRcuButtonInfo{ImageName="images/six.png",X=116,Y=441,DefaultCommand="6"},
new WebRcuButtonInfo{ImageName="images/seven.png",X=25,Y=476,DefaultCommand="7"},
new WebRcuButtonInfo{ImageName="images/eight.png",X=71,Y=476,DefaultCommand="8"},
new WebRcuButtonInfo{ImageName="images/nine.png",X=116,Y=476,DefaultCommand="9"},
new WebRcuButtonInfo{ImageName="images/opt.png",X=25,Y=511,DefaultCommand="OPT"},
new WebRcuButtonInfo{ImageName="images/zero.png",X=70,Y=511,DefaultCommand="0"},
new WebRcuButtonInfo{ImageName="images/exit.png",X=116,Y=511,DefaultCommand="EXIT"},
                };
            }
        }
    }


    /// <summary>
    /// Interaction logic for WindRemote.xaml
    /// </summary>
    [Remote("Wind", "Wind")]
    public partial class WindRemote : WpfRemoteControlBase {
        private bool pressed = false;

        /// <summary>
        /// InitializeComponent creates the XAML-defined elements, such as activityIndicator and
        /// closeButton, that the overrides below use. It must run before they are touched.
        /// </summary>
        public WindRemote() : base(typeof(WindRemote)) {
            this.InitializeComponent();
        }

        public override void ActivityIndicatorOn() {
            // Invoke runs the change on the UI thread and blocks the caller until it has been
            // applied.
            base.Dispatcher.Invoke(delegate { activityIndicator.Visibility = Visibility.Visible; });
        }

        public override void ActivityIndicatorOff() {
            // Hidden keeps the indicator's layout space reserved, so the other elements do not
            // shift when it turns off.
            base.Dispatcher.Invoke(delegate { activityIndicator.Visibility = Visibility.Hidden; });
        }

        public override bool CloseButtonVisible {
            // Only Visible counts as shown, so both Hidden and Collapsed read back as false.
            get { return (closeButton.Visibility == System.Windows.Visibility.Visible); }
            set { closeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }
    }
}
