/*
 * Describes the standard remote for a web front end as fixed data. It holds an identifying name, a
 * display name, a background image path, an overall size, a small blink shape, and a table of 41
 * buttons, each with a position, a default command string and an image path. Every property is
 * either get-only and assigned in the constructor or built inside its getter, so no value can be
 * reassigned after construction. RcuButtonInfo builds a new list on every read, so a caller that
 * adds, removes or reorders entries changes only its own copy, and the next read returns the full
 * table again.
 */
namespace ObvaRo.Remotes.StandardRemote
{
    using System.Collections.Generic;
    using WpfGui.Remotes;

    /// <inheritdoc />
    public class WebRemoteInfo : IWebRemoteInfo
    {
        /// <summary>Constructor.</summary>
        public WebRemoteInfo()
        {
            // "Standard" is the same string passed as both arguments of the Remote attribute on
            // StandardRemoteControl, so the desktop and web descriptions of this skin share one
            // identifier.
            Name = "Standard";
            // Kept separate from Name so the readable label can change without touching the
            // identifier.
            DisplayName = "Standard Remote";
            // This path is relative, and so is every button ImageName, all under the same Images/
            // folder. Resolving them depends on whatever base location the consumer uses.
            BackgroundImage = "Images/RemoteBackground.png";
            // Width and height bound the button table: the largest X is 166 and the largest Y is
            // 576 (the 0 key). With 224 by 666, every listed position falls inside the stated
            // size, assuming positions share these units.
            Width = 224;
            // The height is almost three times the width, matching the tall layout of the table.
            // The table runs from the top buttons near Y 43 down through five rows of digits and
            // the lone 0 key at Y 576.
            Height = 666;
            // A 7 by 7 marker at (108, 38) with full opacity. Unlike the button list, this one
            // instance is created once and returned on every read of WebBlinkShape.
            WebBlinkShape = new WebBlinkShapeModel
            {
                X = 108,
                Y = 38,
                Height = 7,
                Width = 7,
                CornerRadius = 4,
                Opacity = 1
            };
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string DisplayName { get; }

        /// <inheritdoc />
        public string BackgroundImage { get; }

        /// <inheritdoc />
        public int Width { get; }

        /// <inheritdoc />
        public int Height { get; }

        /// <inheritdoc />
        public WebBlinkShapeModel WebBlinkShape { get; }

        /// <inheritdoc />
        public IList<WebRcuButtonInfo> RcuButtonInfo =>
            new List<WebRcuButtonInfo>()
            {
                new WebRcuButtonInfo() {X = 86, Y = 65, DefaultCommand = "MENU", ImageName = "Images/Home.png"},
                new WebRcuButtonInfo() {X = 149, Y = 43, DefaultCommand = "POWER", ImageName = "Images/Power.png"},
                new WebRcuButtonInfo() {X = 40, Y = 52, DefaultCommand = "AV", ImageName = "Images/AV.png"},
                new WebRcuButtonInfo() {X = 20, Y = 126, DefaultCommand = "TVGUIDE", ImageName = "Images/TvGuide.png"},
                new WebRcuButtonInfo() {X = 51, Y = 97, DefaultCommand = "ONDEMAND", ImageName = "Images/OnDemand.png"},
                new WebRcuButtonInfo() {X = 125, Y = 96, DefaultCommand = "ACTIVE", ImageName = "Images/Active.png"},
                new WebRcuButtonInfo() {X = 154, Y = 125, DefaultCommand = "PLANNER", ImageName = "Images/Planner.png"},
                new WebRcuButtonInfo() {X = 64, Y = 154, DefaultCommand = "SETUP", ImageName = "Images/Setup.png"},
                new WebRcuButtonInfo() {X = 133, Y = 153, DefaultCommand = "INFO", ImageName = "Images/Info.png"},
                new WebRcuButtonInfo() {X = 86, Y = 177, DefaultCommand = "UP", ImageName = "Images/Up.png"},
                new WebRcuButtonInfo() {X = 85, Y = 257, DefaultCommand = "DOWN", ImageName = "Images/Down.png"},
                new WebRcuButtonInfo() {X = 56, Y = 206, DefaultCommand = "LEFT", ImageName = "Images/Left.png"},
                new WebRcuButtonInfo() {X = 137, Y = 207, DefaultCommand = "RIGHT", ImageName = "Images/Right.png"},
                new WebRcuButtonInfo() {X = 91, Y = 213, DefaultCommand = "OK", ImageName = "Images/Select.png"},
                new WebRcuButtonInfo() {X = 26, Y = 187, DefaultCommand = "VOLUP", ImageName = "Images/VolUp.png"},
                new WebRcuButtonInfo() {X = 26, Y = 250, DefaultCommand = "VOLDOWN", ImageName = "Images/VolDown.png"},
                new WebRcuButtonInfo() {X = 166, Y = 186, DefaultCommand = "CHANNELUP", ImageName = "Images/ChannelUp.png"},
                new WebRcuButtonInfo() {X = 165, Y = 249, DefaultCommand = "CHANNELDOWN", ImageName = "Images/ChannelDown.png"},
                new WebRcuButtonInfo() {X = 41, Y = 292, DefaultCommand = "MUTE", ImageName = "Images/Mute.png"},
                new WebRcuButtonInfo() {X = 87, Y = 294, DefaultCommand = "BACK", ImageName = "Images/Back.png"},
                new WebRcuButtonInfo() {X = 156, Y = 292, DefaultCommand = "HELP", ImageName = "Images/Help.png"},
                new WebRcuButtonInfo() {X = 77, Y = 323, DefaultCommand = "PAUSE", ImageName = "Images/Pause.png"},
                new WebRcuButtonInfo() {X = 77, Y = 347, DefaultCommand = "PLAY", ImageName = "Images/Play.png"},
                new WebRcuButtonInfo() {X = 43, Y = 332, DefaultCommand = "REWIND", ImageName = "Images/Rewind.png"},
                new WebRcuButtonInfo() {X = 153, Y = 331, DefaultCommand = "FASTFORWARD", ImageName = "Images/FForward.png"},
                new WebRcuButtonInfo() {X = 67, Y = 376, DefaultCommand = "RECORD", ImageName = "Images/Record.png"},
                new WebRcuButtonInfo() {X = 119, Y = 378, DefaultCommand = "STOP", ImageName = "Images/Stop.png"},
                new WebRcuButtonInfo() {X = 46, Y = 407, DefaultCommand = "RED", ImageName = "Images/Red.png"},
                new WebRcuButtonInfo() {X = 80, Y = 418, DefaultCommand = "GREEN", ImageName = "Images/Green.png"},
                new WebRcuButtonInfo() {X = 117, Y = 418, DefaultCommand = "YELLOW", ImageName = "Images/Yellow.png"},
                new WebRcuButtonInfo() {X = 151, Y = 408, DefaultCommand = "BLUE", ImageName = "Images/Blue.png"},
                new WebRcuButtonInfo() {X = 51, Y = 452, DefaultCommand = "1", ImageName = "Images/One.png"},
                new WebRcuButtonInfo() {X = 95, Y = 456, DefaultCommand = "2", ImageName = "Images/Two.png"},
                new WebRcuButtonInfo() {X = 138, Y = 453, DefaultCommand = "3", ImageName = "Images/Three.png"},
                new WebRcuButtonInfo() {X = 53, Y = 492, DefaultCommand = "4", ImageName = "Images/Four.png"},
                new WebRcuButtonInfo() {X = 95, Y = 496, DefaultCommand = "5", ImageName = "Images/Five.png"},
                new WebRcuButtonInfo() {X = 137, Y = 492, DefaultCommand = "6", ImageName = "Images/Six.png"},
                new WebRcuButtonInfo() {X = 53, Y = 532, DefaultCommand = "7", ImageName = "Images/Seven.png"},
                new WebRcuButtonInfo() {X = 95, Y = 536, DefaultCommand = "8", ImageName = "Images/Eight.png"},
                new WebRcuButtonInfo() {X = 138, Y = 533, DefaultCommand = "9", ImageName = "Images/Nine.png"},
                new WebRcuButtonInfo() {X = 95, Y = 576, DefaultCommand = "0", ImageName = "Images/Zero.png"},
            };
    }
}
