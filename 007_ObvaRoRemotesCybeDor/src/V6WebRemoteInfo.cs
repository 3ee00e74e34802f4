/*
 * Describes the V6 remote for a web front end as fixed data: an identifier and label, a background
 * image with its pixel size, the rectangle that blinks on activity, and the clickable buttons. All
 * values are set once in the constructor or built inline, and nothing here reads state or has side
 * effects. Image paths are relative strings under v6images/ and are resolved by whatever consumes
 * this interface.
 */
using System.Collections.Generic;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.CybeDor
{
    /// <summary>
    /// Each instance carries identical data, so one instance can be created per use without
    /// coordination.
    /// </summary>
    public class V6WebRemoteInfo : IWebRemoteInfo
    {
        public V6WebRemoteInfo()
        {
            // Uses the same string as the Remote attribute on V6Remote.
            Name = "VirginV6";
            DisplayName = "Virgin V6";
            // The background image sets the coordinate space that the blink shape and button
            // positions are placed in.
            BackgroundImage = "v6images/virgin-v6-remote.png";
            // The 184 by 620 size bounds those positions: the widest button X is 144 and the
            // deepest Y is 505, both inside it.
            Width = 184;
            Height = 620;
            // The blink rectangle spans X 87 to 101 and Y 9 to 17, near the horizontal centre of
            // the 184-wide image. A corner radius of 6 against a height of 8 rounds the ends
            // almost fully into a pill shape, and Opacity 1.0 draws it fully opaque.
            WebBlinkShape = new WebBlinkShapeModel {X = 87, Y = 9, Height = 8, Width = 14, CornerRadius = 6, Opacity = 1.0 };
        }
        
        /// <summary>
        /// These properties are get-only and are assigned only in the constructor, so they cannot
        /// change after construction.
        /// </summary>
        public string Name { get; }
        public string DisplayName { get; }
        public string BackgroundImage { get; }
        public int Width { get; }
        public int Height { get; }
        public WebBlinkShapeModel WebBlinkShape { get; }
        /// <summary>
        /// The expression body builds a new list of 46 buttons on every read. A caller that adds,
        /// removes or edits entries changes only its own copy, and repeated reads allocate each
        /// time. Entries are not ordered by position, so STOP at Y 314 comes before PAUSE at Y 277.
        /// Consumers must rely on X and Y, not list order, for layout. DefaultCommand is a plain
        /// string per button, with digits given as "0" to "9". Each ImageName follows the same
        /// v6images/ relative form as BackgroundImage.
        /// </summary>
        public IList<WebRcuButtonInfo> RcuButtonInfo => new List<WebRcuButtonInfo>
        {
            new WebRcuButtonInfo { X = 74, Y = 24, DefaultCommand = "HOME", ImageName = "v6images/home.png" },
            new WebRcuButtonInfo { X = 39, Y = 40, DefaultCommand = "POWER", ImageName = "v6images/power.png" },
            new WebRcuButtonInfo { X = 124, Y = 39, DefaultCommand = "TV", ImageName = "v6images/tv.png" },
            new WebRcuButtonInfo { X = 22, Y = 74, DefaultCommand = "TVGUIDE", ImageName = "v6images/guide.png" },
            new WebRcuButtonInfo { X = 61, Y = 70, DefaultCommand = "UP", ImageName = "v6images/up.png" },
            new WebRcuButtonInfo { X = 49, Y = 90, DefaultCommand = "LEFT", ImageName = "v6images/left.png" },
            new WebRcuButtonInfo { X = 109, Y = 89, DefaultCommand = "RIGHT", ImageName = "v6images/right.png" },
            new WebRcuButtonInfo { X = 62, Y = 137, DefaultCommand = "DOWN", ImageName = "v6images/down.png" },
            new WebRcuButtonInfo { X = 75, Y = 103, DefaultCommand = "OK", ImageName = "v6images/ok.png" },
            new WebRcuButtonInfo { X = 141, Y = 73, DefaultCommand = "INFO", ImageName = "v6images/info.png" },
            new WebRcuButtonInfo { X = 19, Y = 113, DefaultCommand = "BACK", ImageName = "v6images/back.png" },
            new WebRcuButtonInfo { X = 144, Y = 112, DefaultCommand = "SUBTITLE", ImageName = "v6images/subtitles.png" },
            new WebRcuButtonInfo { X = 24, Y = 152, DefaultCommand = "VOLUP", ImageName = "v6images/volplus.png" },
            new WebRcuButtonInfo { X = 28, Y = 182, DefaultCommand = "VOLDOWN", ImageName = "v6images/volminus.png" },
            new WebRcuButtonInfo { X = 137, Y = 152, DefaultCommand = "CHANNELUP", ImageName = "v6images/chanplus.png" },
            new WebRcuButtonInfo { X = 132, Y = 182, DefaultCommand = "CHANNELDOWN", ImageName = "v6images/chanminus.png" },
            new WebRcuButtonInfo { X = 73, Y = 181, DefaultCommand = "MYSHOWS", ImageName = "v6images/myshows.png" },
            new WebRcuButtonInfo { X = 66, Y = 214, DefaultCommand = "MUTE", ImageName = "v6images/mute.png" },
            new WebRcuButtonInfo { X = 100, Y = 214, DefaultCommand = "REC", ImageName = "v6images/record.png" },
            new WebRcuButtonInfo { X = 37, Y = 225, DefaultCommand = "THUMBDOWN", ImageName = "v6images/thumbdown.png" },
            new WebRcuButtonInfo { X = 126, Y = 225, DefaultCommand = "THUMBUP", ImageName = "v6images/thumbup.png" },
            new WebRcuButtonInfo { X = 56, Y = 246, DefaultCommand = "PLAY", ImageName = "v6images/play.png" },
            new WebRcuButtonInfo { X = 111, Y = 261, DefaultCommand = "FASTFORWARD", ImageName = "v6images/fast-forward.png" },
            new WebRcuButtonInfo { X = 39, Y = 261, DefaultCommand = "REWIND", ImageName = "v6images/rewind.png" },
            new WebRcuButtonInfo { X = 56, Y = 314, DefaultCommand = "STOP", ImageName = "v6images/stop.png" },
            new WebRcuButtonInfo { X = 74, Y = 277, DefaultCommand = "PAUSE", ImageName = "v6images/pause.png" },
            new WebRcuButtonInfo { X = 39, Y = 344, DefaultCommand = "STEPBACK", ImageName = "v6images/step-back.png" },
            new WebRcuButtonInfo { X = 68, Y = 358, DefaultCommand = "PLAYPAUSE", ImageName = "v6images/play-pause.png" },
            new WebRcuButtonInfo { X = 100, Y = 359, DefaultCommand = "ZOOM", ImageName = "v6images/zoom.png" },
            new WebRcuButtonInfo { X = 128, Y = 344, DefaultCommand = "STEPFORWARD", ImageName = "v6images/step-forward.png" },
            new WebRcuButtonInfo { X = 33, Y = 379, DefaultCommand = "RED", ImageName = "v6images/red.png" },
            new WebRcuButtonInfo { X = 66, Y = 390, DefaultCommand = "GREEN", ImageName = "v6images/green.png" },
            new WebRcuButtonInfo { X = 100, Y = 390, DefaultCommand = "YELLOW", ImageName = "v6images/yellow.png" },
            new WebRcuButtonInfo { X = 132, Y = 379, DefaultCommand = "BLUE", ImageName = "v6images/blue.png" },
            new WebRcuButtonInfo { X = 30, Y = 412, DefaultCommand = "1", ImageName = "v6images/1.png" },
            new WebRcuButtonInfo { X = 75, Y = 421, DefaultCommand = "2", ImageName = "v6images/2.png" },
            new WebRcuButtonInfo { X = 121, Y = 411, DefaultCommand = "3", ImageName = "v6images/3.png" },
            new WebRcuButtonInfo { X = 26, Y = 440, DefaultCommand = "4", ImageName = "v6images/4.png" },
            new WebRcuButtonInfo { X = 77, Y = 448, DefaultCommand = "5", ImageName = "v6images/5.png" },
            new WebRcuButtonInfo { X = 124, Y = 440, DefaultCommand = "6", ImageName = "v6images/6.png" },
            new WebRcuButtonInfo { X = 22, Y = 468, DefaultCommand = "7", ImageName = "v6images/7.png" },
            new WebRcuButtonInfo { X = 75, Y = 477, DefaultCommand = "8", ImageName = "v6images/8.png" },
            new WebRcuButtonInfo { X = 128, Y = 468, DefaultCommand = "9", ImageName = "v6images/9.png" },
            new WebRcuButtonInfo { X = 22, Y = 497, DefaultCommand = "CLEAR", ImageName = "v6images/clear.png" },
            new WebRcuButtonInfo { X = 76, Y = 505, DefaultCommand = "0", ImageName = "v6images/0.png" },
            new WebRcuButtonInfo { X = 129, Y = 497, DefaultCommand = "LASTCH", ImageName = "v6images/last-ch.png" }
        };
    }

}
