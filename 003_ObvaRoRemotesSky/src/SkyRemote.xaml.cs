/*
 * Describes one Sky remote in two forms: a WPF control and a fixed web layout. SkyRemote is a
 * partial class whose XAML half supplies the activityIndicator and closeButton elements, and its
 * overrides only switch their Visibility. WebRemoteInfo holds constant layout data: a 186 by 600
 * background image, a small blink marker, and 35 buttons, each with an X/Y position, a command
 * string and an image. The two types share nothing in this file except the "Sky" name.
 */
using System.Windows;
using System.Collections.Generic;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.Sky {
    [Remote("Sky", "Sky")]
    public partial class SkyRemote : WpfRemoteControlBase {

        /// <summary>
        /// Passes its own type to the base constructor. InitializeComponent loads the XAML half,
        /// which creates the named elements used below, so it has to run before any of the
        /// overrides touch them.
        /// </summary>
        public SkyRemote() : base(typeof(SkyRemote)) => InitializeComponent();

        /// <summary>
        /// Dispatcher.Invoke runs the change on the control's UI thread and blocks until it is
        /// done, so this can be called from a worker thread.
        /// </summary>
        public override void ActivityIndicatorOn() => Dispatcher.Invoke(() => activityIndicator.Visibility = Visibility.Visible);
        /// <summary>
        /// Hidden rather than Collapsed keeps the indicator's layout space, so the surrounding
        /// elements do not shift when it turns off.
        /// </summary>
        public override void ActivityIndicatorOff() => Dispatcher.Invoke(() => activityIndicator.Visibility = Visibility.Hidden);
        /// <summary>
        /// Unlike the indicator methods, this getter and setter touch closeButton directly without
        /// the Dispatcher, so they must be called on the UI thread.
        /// </summary>
        public override bool CloseButtonVisible { get => closeButton.Visibility == Visibility.Visible;
            // Setting false hides the button but keeps its space, the same as the indicator.
            set => closeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
    }

    /// <summary>
    /// Only the constructor sets values here. The button list is the one part that is built on each
    /// read.
    /// </summary>
    public class WebRemoteInfo : IWebRemoteInfo {
        public WebRemoteInfo() {
            Name = "Sky";
            DisplayName = "Sky";
            BackgroundImage = "SkyImages/SkyRemote.png";
            Width = 186;
            Height = 600;
            // The marker is 8 by 8 with a CornerRadius of 4, which is half its size, so it draws
            // as a circle at (83, 27) at 80% opacity.
            WebBlinkShape = new WebBlinkShapeModel { X=83, Y = 27, Height = 8, Width = 8, CornerRadius = 4, Opacity = 0.8};
        }

        /// <summary>
        /// These get-only auto-properties can be assigned only in the constructor, so each instance
        /// keeps the values set above.
        /// </summary>
        public string Name { get; }
        public string DisplayName { get; }
        public string BackgroundImage { get; }
        public int Width { get; }
        public int Height { get; }
        public WebBlinkShapeModel WebBlinkShape { get; }
        /// <summary>
        /// Because this is expression-bodied, each read returns a new list of new button objects.
        /// Any change a caller makes to the returned list or its items is lost on the next read.
        /// </summary>
        public IList<WebRcuButtonInfo> RcuButtonInfo => new List<WebRcuButtonInfo> {
            new WebRcuButtonInfo { X = 121, Y = 68, DefaultCommand = "POWER", ImageName = "SkyImages/power.png"},
            new WebRcuButtonInfo { X = 70, Y = 64, DefaultCommand = "SKY", ImageName = "SkyImages/sky.png"},
            new WebRcuButtonInfo { X = 33, Y = 70, DefaultCommand = "TV", ImageName = "SkyImages/tv.png"},
            new WebRcuButtonInfo { X = 125, Y = 128, DefaultCommand = "INTERACTIVE", ImageName = "SkyImages/interactive.png"},
            new WebRcuButtonInfo { X = 96, Y = 102, DefaultCommand = "SERVICES", ImageName = "SkyImages/services.png"},
            new WebRcuButtonInfo { X = 44, Y = 103, DefaultCommand = "BOXOFFICE", ImageName = "SkyImages/boxoffice.png"},
            new WebRcuButtonInfo { X = 17, Y = 129, DefaultCommand = "TVGUIDE", ImageName = "SkyImages/tvguide.png"},
            new WebRcuButtonInfo { X = 102, Y = 152, DefaultCommand = "INFO", ImageName = "SkyImages/info.png"},
            new WebRcuButtonInfo { X = 33, Y = 276, DefaultCommand = "TEXT", ImageName = "SkyImages/text.png"},
            new WebRcuButtonInfo { X = 59, Y = 153, DefaultCommand = "MUTE", ImageName = "SkyImages/mute.png"},
            new WebRcuButtonInfo { X = 71, Y = 278, DefaultCommand = "BACKUP", ImageName = "SkyImages/backup.png"},
            new WebRcuButtonInfo { X = 130, Y = 275, DefaultCommand = "HELP", ImageName = "SkyImages/help.png"},
            new WebRcuButtonInfo { X = 72, Y = 177, DefaultCommand = "UP", ImageName = "SkyImages/up.png"},
            new WebRcuButtonInfo { X = 71, Y = 248, DefaultCommand = "DOWN", ImageName = "SkyImages/down.png"},
            new WebRcuButtonInfo { X = 118, Y = 203, DefaultCommand = "RIGHT", ImageName = "SkyImages/right.png"},
            new WebRcuButtonInfo { X = 45, Y = 201, DefaultCommand = "LEFT", ImageName = "SkyImages/left.png"},
            new WebRcuButtonInfo { X = 76, Y = 208, DefaultCommand = "OK", ImageName = "SkyImages/select.png"},
            new WebRcuButtonInfo { X = 137, Y = 183, DefaultCommand = "CHANNELUP", ImageName = "SkyImages/channelup.png"},
            new WebRcuButtonInfo { X = 139, Y = 242, DefaultCommand = "CHANNELDOWN", ImageName = "SkyImages/channeldown.png"},
            new WebRcuButtonInfo { X = 24, Y = 185, DefaultCommand = "VOLUP", ImageName = "SkyImages/volup.png"},
            new WebRcuButtonInfo { X = 23, Y = 240, DefaultCommand = "VOLDOWN", ImageName = "SkyImages/voldown.png"},
            new WebRcuButtonInfo { X = 24, Y = 317, DefaultCommand = "RED", ImageName = "SkyImages/red.png"},
            new WebRcuButtonInfo { X = 58, Y = 324, DefaultCommand = "GREEN", ImageName = "SkyImages/green.png"},
            new WebRcuButtonInfo { X = 103, Y = 324, DefaultCommand = "YELLOW", ImageName = "SkyImages/yellow.png"},
            new WebRcuButtonInfo { X = 138, Y = 315, DefaultCommand = "BLUE", ImageName = "SkyImages/blue.png"},
            new WebRcuButtonInfo { X = 39, Y = 360, DefaultCommand = "1", ImageName = "SkyImages/1.png"},
            new WebRcuButtonInfo { X = 78, Y = 364, DefaultCommand = "2", ImageName = "SkyImages/2.png"},
            new WebRcuButtonInfo { X = 118, Y = 361, DefaultCommand = "3", ImageName = "SkyImages/3.png"},
            new WebRcuButtonInfo { X = 38, Y = 396, DefaultCommand = "4", ImageName = "SkyImages/4.png"},
            new WebRcuButtonInfo { X = 79, Y = 400, DefaultCommand = "5", ImageName = "SkyImages/5.png"},
            new WebRcuButtonInfo { X = 118, Y = 397, DefaultCommand = "6", ImageName = "SkyImages/6.png"},
            new WebRcuButtonInfo { X = 39, Y = 433, DefaultCommand = "7", ImageName = "SkyImages/7.png"},
            new WebRcuButtonInfo { X = 79, Y = 436, DefaultCommand = "8", ImageName = "SkyImages/8.png"},
            new WebRcuButtonInfo { X = 119, Y = 433, DefaultCommand = "9", ImageName = "SkyImages/9.png"},
            new WebRcuButtonInfo { X = 79, Y = 472, DefaultCommand = "0", ImageName = "SkyImages/0.png"}
        };
    }
}
