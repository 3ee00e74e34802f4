/*
 * Describes the web version of the HP MCE remote as fixed data: a background image with its pixel
 * size, a small blink marker and a table of buttons. Each button is placed by X and Y and tied to
 * a default command string and an image. Every value is set in the constructor or built inside a
 * getter, so nothing changes after construction and no state is shared between instances.
 */
using System.Collections.Generic;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.HpMce
{
    public class WebRemoteInfo : IWebRemoteInfo
    {
        /// <summary>
        /// All scalar properties are get-only and assigned once here, so their values are fixed for
        /// the life of the instance.
        /// </summary>
        public WebRemoteInfo()
        {
            // Name and DisplayName equal the first and second arguments of the RemoteAttribute on
            // HpMceRemote.
            Name = "HpMceRemote";
            DisplayName = "HP MCE";
            BackgroundImage = "Images/HpMceRemote.png";
            // Width and height are 145 by 600. Every button X below lies between 18 and 106 and
            // every Y between 27 and 504, so all anchors fall inside this area.
            Width = 145;
            Height = 600;
            // The blink marker is a 7 by 7 square at (69, 58) with corners rounded by 2 and full
            // opacity. It sits just below the POWER entry's anchor at (60, 27) and above the
            // colour-key row at Y 74 to 75.
            WebBlinkShape = new WebBlinkShapeModel {X = 69, Y = 58, Height = 7, Width = 7, CornerRadius = 2, Opacity = 1};
        }

        public string Name { get; }
        public string DisplayName { get; }
        public string BackgroundImage { get; }
        public int Width { get; }
        public int Height { get; }
        public WebBlinkShapeModel WebBlinkShape { get; }
        /// <summary>
        /// The getter builds a new list on every read. Callers may add, remove or reorder entries
        /// without affecting other callers, but each access allocates 46 fresh entries, so keep the
        /// result if it is read repeatedly.
        /// </summary>
        public IList<WebRcuButtonInfo> RcuButtonInfo
        {
            // Entries are grouped roughly by rows, but list order is not strictly by Y: OK at (49,
            // 223) comes after DOWN at (44, 261), and MCE at Y 319 comes after MUTE at Y 358.
            // Every command string appears once, so one can identify a button.
            get => new List<WebRcuButtonInfo>
            {
                new WebRcuButtonInfo { X = 22, Y = 36, DefaultCommand = "DVD", ImageName = "images/dvd.png" },
                new WebRcuButtonInfo { X = 60, Y = 27, DefaultCommand = "POWER", ImageName = "images/power.png" },
                new WebRcuButtonInfo { X = 106, Y = 36, DefaultCommand = "TV", ImageName = "images/tv.png" },
                new WebRcuButtonInfo { X = 21, Y = 75, DefaultCommand = "RED", ImageName = "images/red.png" },
                new WebRcuButtonInfo { X = 50, Y = 75, DefaultCommand = "GREEN", ImageName = "images/green.png" },
                new WebRcuButtonInfo { X = 78, Y = 75, DefaultCommand = "YELLOW", ImageName = "images/yellow.png" },
                new WebRcuButtonInfo { X = 106, Y = 74, DefaultCommand = "BLUE", ImageName = "images/blue.png" },
                new WebRcuButtonInfo { X = 22, Y = 108, DefaultCommand = "RECORD", ImageName = "images/rec.png" },
                new WebRcuButtonInfo { X = 60, Y = 107, DefaultCommand = "PLAY", ImageName = "images/play.png" },
                new WebRcuButtonInfo { X = 100, Y = 107, DefaultCommand = "STOP", ImageName = "images/stop.png" },
                new WebRcuButtonInfo { X = 20, Y = 130, DefaultCommand = "REWIND", ImageName = "images/rewind.png" },
                new WebRcuButtonInfo { X = 100, Y = 130, DefaultCommand = "FASTFORWARD", ImageName = "images/fwd.png" },
                new WebRcuButtonInfo { X = 20, Y = 154, DefaultCommand = "STEPBACK", ImageName = "images/skipback.png" },
                new WebRcuButtonInfo { X = 59, Y = 144, DefaultCommand = "PAUSE", ImageName = "images/pause.png" },
                new WebRcuButtonInfo { X = 98, Y = 154, DefaultCommand = "STEPFORWARD", ImageName = "images/skipforward.png" },
                new WebRcuButtonInfo { X = 20, Y = 176, DefaultCommand = "BACK", ImageName = "images/back.png" },
                new WebRcuButtonInfo { X = 105, Y = 175, DefaultCommand = "MORE", ImageName = "images/info.png" },
                new WebRcuButtonInfo { X = 44, Y = 196, DefaultCommand = "UP", ImageName = "images/up.png" },
                new WebRcuButtonInfo { X = 22, Y = 219, DefaultCommand = "LEFT", ImageName = "images/left.png" },
                new WebRcuButtonInfo { X = 86, Y = 218, DefaultCommand = "RIGHT", ImageName = "images/right.png" },
                new WebRcuButtonInfo { X = 44, Y = 261, DefaultCommand = "DOWN", ImageName = "images/down.png" },
                new WebRcuButtonInfo { X = 49, Y = 223, DefaultCommand = "OK", ImageName = "images/OK.png" },
                new WebRcuButtonInfo { X = 18, Y = 311, DefaultCommand = "VOLUP", ImageName = "images/volup.png" },
                new WebRcuButtonInfo { X = 19, Y = 343, DefaultCommand = "VOLDOWN", ImageName = "images/voldown.png" },
                new WebRcuButtonInfo { X = 101, Y = 310, DefaultCommand = "CHANNELUP", ImageName = "images/chanup.png" },
                new WebRcuButtonInfo { X = 101, Y = 343, DefaultCommand = "CHANNELDOWN", ImageName = "images/chandown.png" },
                new WebRcuButtonInfo { X = 58, Y = 358, DefaultCommand = "MUTE", ImageName = "images/mute.png" },
                new WebRcuButtonInfo { X = 55, Y = 319, DefaultCommand = "MCE", ImageName = "images/MCE.png" },
                new WebRcuButtonInfo { X = 20, Y = 391, DefaultCommand = "LIVETV", ImageName = "images/liveTV.png" },
                new WebRcuButtonInfo { X = 57, Y = 392, DefaultCommand = "GUIDE", ImageName = "images/guide.png" },
                new WebRcuButtonInfo { X = 97, Y = 392, DefaultCommand = "RECORDEDTV", ImageName = "images/live_rec.png" },
                new WebRcuButtonInfo { X = 20, Y = 414, DefaultCommand = "1", ImageName = "images/1.png" },
                new WebRcuButtonInfo { X = 57, Y = 414, DefaultCommand = "2", ImageName = "images/2.png" },
                new WebRcuButtonInfo { X = 96, Y = 414, DefaultCommand = "3", ImageName = "images/3.png" },
                new WebRcuButtonInfo { X = 20, Y = 436, DefaultCommand = "4", ImageName = "images/4.png" },
                new WebRcuButtonInfo { X = 58, Y = 435, DefaultCommand = "5", ImageName = "images/5.png" },
                new WebRcuButtonInfo { X = 97, Y = 437, DefaultCommand = "6", ImageName = "images/6.png" },
                new WebRcuButtonInfo { X = 21, Y = 460, DefaultCommand = "7", ImageName = "images/7.png" },
                new WebRcuButtonInfo { X = 58, Y = 459, DefaultCommand = "8", ImageName = "images/8.png" },
                new WebRcuButtonInfo { X = 96, Y = 458, DefaultCommand = "9", ImageName = "images/9.png" },
                new WebRcuButtonInfo { X = 20, Y = 480, DefaultCommand = "STAR", ImageName = "images/star.png" },
                new WebRcuButtonInfo { X = 57, Y = 481, DefaultCommand = "0", ImageName = "images/0.png" },
                new WebRcuButtonInfo { X = 96, Y = 482, DefaultCommand = "HASH", ImageName = "images/hash.png" },
                new WebRcuButtonInfo { X = 20, Y = 504, DefaultCommand = "CLEAR", ImageName = "images/clear.png" },
                new WebRcuButtonInfo { X = 58, Y = 503, DefaultCommand = "PRINT", ImageName = "images/print.png" },
                new WebRcuButtonInfo { X = 97, Y = 504, DefaultCommand = "ENTER", ImageName = "images/enter.png" },
            };
        }
    }
}
