/*
 * Describes a fixed Zaldaren remote for a web view. It sets the remote's name, background image,
 * 189 by 600 size and a small blink marker, and lists every button with its position, command
 * string and image path. Every value is set in the constructor or written into the button list,
 * and nothing changes it afterwards.
 */
using ObvaRo.WpfGui.Remotes;
using System.Collections.Generic;

namespace ObvaRo.Remotes.Zaldaren
{
    /// <summary>
    /// Has no settable members, so an instance carries the same values for its whole life; only the
    /// objects it hands out can be changed by callers.
    /// </summary>
    public class WebRemoteInfo : IWebRemoteInfo
    {
        public WebRemoteInfo()
        {
            // Both match the strings given in the Remote attribute on ZaldarenRemote.
            Name = "Zaldaren";
            DisplayName = "Zaldaren";
            // This is a relative path string, not a pack URI. Its folder segment is capitalized,
            // while the button image paths use lowercase "images/".
            BackgroundImage = "Images/ZaldarenRemote.png";
            // The button origins stay inside this size: the largest X is 141 and the largest Y is
            // 472, both below 189 and 600.
            Width = 189;
            Height = 600;
            // CornerRadius 4 is half of the 8-pixel side, so the marker draws as a circle. At Y 27
            // it sits above the top button row, which starts at Y 66. Opacity 1.0 makes it fully
            // opaque.
            WebBlinkShape = new WebBlinkShapeModel
            {
                X = 90,
                Y = 27,
                Height = 8,
                Width = 8,
                CornerRadius = 4,
                Opacity = 1.0d
            };
        }

        /// <summary>
        /// The properties from here to WebBlinkShape are get-only auto-properties, so they can be
        /// assigned only in the constructor.
        /// </summary>
        public string Name { get; }
        public string DisplayName { get; }
        public string BackgroundImage { get; }
        public int Width { get; }
        public int Height { get; }
        /// <summary>
        /// Unlike RcuButtonInfo, every read returns the same instance, and its properties are
        /// settable. A change made by one caller is therefore seen by all later readers.
        /// </summary>
        public WebBlinkShapeModel WebBlinkShape { get; }


        /// <summary>
        /// The expression body builds a new list on every read, so a caller's changes never reach
        /// other callers or later reads. DefaultCommand and ImageName differ in places, such as OK
        /// with select.png and MENU with zaldaren.png, so each must be renamed separately. Digit
        /// commands are strings.
        /// </summary>
        public IList<WebRcuButtonInfo> RcuButtonInfo => new List<WebRcuButtonInfo>
        {
            new WebRcuButtonInfo {X = 122, Y = 68, DefaultCommand = "POWER", ImageName = "images/power.png"},
            new WebRcuButtonInfo {X = 74, Y = 66, DefaultCommand = "MENU", ImageName = "images/zaldaren.png"},
            new WebRcuButtonInfo {X = 36, Y = 70, DefaultCommand = "MUSIC", ImageName = "images/music.png"},

            new WebRcuButtonInfo {X = 127, Y = 129, DefaultCommand = "PLANNER", ImageName = "images/planner.png"},
            new WebRcuButtonInfo {X = 100, Y = 103, DefaultCommand = "ACTIVE", ImageName = "images/active.png"},
            new WebRcuButtonInfo {X = 49, Y = 103, DefaultCommand = "BOXOFFICE", ImageName = "images/boxoffice.png"},
            new WebRcuButtonInfo {X = 19, Y = 130, DefaultCommand = "TVGUIDE", ImageName = "images/tvguide.png"},
            new WebRcuButtonInfo {X = 105, Y = 154, DefaultCommand = "INFO", ImageName = "images/info.png"},
            new WebRcuButtonInfo {X = 62, Y = 153, DefaultCommand = "SETUP", ImageName = "images/setup.png"},


            new WebRcuButtonInfo {X = 37, Y = 278, DefaultCommand = "MUTE", ImageName = "images/mute.png"},
            new WebRcuButtonInfo {X = 73, Y = 279, DefaultCommand = "BACK", ImageName = "images/back.png"},
            new WebRcuButtonInfo {X = 131, Y = 277, DefaultCommand = "HELP", ImageName = "images/help.png"},

            new WebRcuButtonInfo {X = 74, Y = 179, DefaultCommand = "UP", ImageName = "images/up.png"},
            new WebRcuButtonInfo {X = 75, Y = 249, DefaultCommand = "DOWN", ImageName = "images/down.png"},
            new WebRcuButtonInfo {X = 120, Y = 204, DefaultCommand = "RIGHT", ImageName = "images/right.png"},
            new WebRcuButtonInfo {X = 48, Y = 205, DefaultCommand = "LEFT", ImageName = "images/left.png"},
            new WebRcuButtonInfo {X = 79, Y = 209, DefaultCommand = "OK", ImageName = "images/select.png"},

            new WebRcuButtonInfo {X = 141, Y = 185, DefaultCommand = "CHANNELUP", ImageName = "images/channelup.png"},
            new WebRcuButtonInfo
                {X = 141, Y = 239, DefaultCommand = "CHANNELDOWN", ImageName = "images/channeldown.png"},
            new WebRcuButtonInfo {X = 21, Y = 185, DefaultCommand = "VOLUMEUP", ImageName = "images/volup.png"},
            new WebRcuButtonInfo {X = 21, Y = 239, DefaultCommand = "VOLUMEDOWN", ImageName = "images/voldown.png"},

            new WebRcuButtonInfo {X = 26, Y = 317, DefaultCommand = "RED", ImageName = "images/red.png"},
            new WebRcuButtonInfo {X = 61, Y = 325, DefaultCommand = "GREEN", ImageName = "images/green.png"},
            new WebRcuButtonInfo {X = 105, Y = 324, DefaultCommand = "YELLOW", ImageName = "images/yellow.png"},
            new WebRcuButtonInfo {X = 140, Y = 318, DefaultCommand = "BLUE", ImageName = "images/blue.png"},

            new WebRcuButtonInfo {X = 41, Y = 361, DefaultCommand = "1", ImageName = "images/1.png"},
            new WebRcuButtonInfo {X = 80, Y = 363, DefaultCommand = "2", ImageName = "images/2.png"},
            new WebRcuButtonInfo {X = 120, Y = 361, DefaultCommand = "3", ImageName = "images/3.png"},

            new WebRcuButtonInfo {X = 40, Y = 397, DefaultCommand = "4", ImageName = "images/4.png"},
            new WebRcuButtonInfo {X = 80, Y = 400, DefaultCommand = "5", ImageName = "images/5.png"},
            new WebRcuButtonInfo {X = 120, Y = 397, DefaultCommand = "6", ImageName = "images/6.png"},

            new WebRcuButtonInfo {X = 41, Y = 432, DefaultCommand = "7", ImageName = "images/7.png"},
            new WebRcuButtonInfo {X = 80, Y = 435, DefaultCommand = "8", ImageName = "images/8.png"},
            new WebRcuButtonInfo {X = 120, Y = 433, DefaultCommand = "9", ImageName = "images/9.png"},

            new WebRcuButtonInfo {X = 80, Y = 472, DefaultCommand = "0", ImageName = "images/0.png"}
        };
    }
}
