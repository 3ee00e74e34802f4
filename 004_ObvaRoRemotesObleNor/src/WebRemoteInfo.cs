/*
 * Describes one remote layout for a web view as a data object behind IWebRemoteInfo: identity
 * strings, a background image, the canvas size, a small blink marker and the list of clickable
 * buttons. The constructor fixes each scalar value once, and RcuButtonInfo builds its button list
 * from literals on each read. Each button entry pairs an X/Y position with an image path and the
 * command string it carries by default, so moving a button or renaming a command means editing
 * only that entry.
 */
using System.Collections.Generic;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.ObleNor
{
    public class WebRemoteInfo : IWebRemoteInfo
    {
        /// <summary>
        /// Getter-only auto-properties can be assigned only here, so each value must be set in this
        /// constructor; one left out stays null or zero for the life of the object.
        /// </summary>
        public WebRemoteInfo()
        {
            // Both strings match the two arguments of the Remote attribute on ObleNorRemote.
            Name       = "ObleNor";
            DisplayName       = "ObleNor";
            BackgroundImage = "Images/Background.png";
            // The canvas is 161 wide and 800 tall; every button origin in RcuButtonInfo falls
            // inside it, with X between 18 and 121 and Y between 23 and 583.
            Width      = 161;
            Height     = 800;
            // The marker is an 8 by 8 box at (39, 36) with full opacity; a corner radius of 4,
            // half its side, rounds it fully into a circle.
            WebBlinkShape = new WebBlinkShapeModel{X=39,Y=36,Height=8,Width=8,CornerRadius=4,Opacity=1 };
        }

        public string Name { get; }
        public string DisplayName { get; }
        public string BackgroundImage { get; }
        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// Assigned once in the constructor, so every read returns the same model instance.
        /// </summary>
        public WebBlinkShapeModel WebBlinkShape { get; }

        /// <summary>
        /// There is no backing field: the getter builds a new list of 45 entries on each read, so
        /// changes a caller makes to the returned list are lost on the next read, and two reads
        /// never return the same list object.
        /// </summary>
        public IList<WebRcuButtonInfo> RcuButtonInfo
        {
            // Entries are grouped in rows by Y, and this order is the order callers see.
            // Coordinates follow no fixed grid: the keypad columns sit at X 18, 65 and 114 (steps
            // of 47 and 49) and its rows at Y 62, 99, 137 and 174 (steps of 37, 38, 37), with
            // neighbours in one row off by a pixel or so, so a new button should take its position
            // from nearby entries rather than a computed step.
            get => new List<WebRcuButtonInfo>
                {
                    new WebRcuButtonInfo{X = 112, Y = 23, DefaultCommand ="POWER", ImageName="images/power.png"},
                    new WebRcuButtonInfo{X = 18, Y = 62, DefaultCommand ="1", ImageName="images/1.png"},
                    new WebRcuButtonInfo{X = 65, Y = 62, DefaultCommand ="2", ImageName="images/2.png"},
                    new WebRcuButtonInfo{X = 114, Y = 63, DefaultCommand ="3", ImageName="images/3.png"},
                    new WebRcuButtonInfo{X = 18, Y = 99, DefaultCommand ="4", ImageName="images/4.png"},
 	                new WebRcuButtonInfo{X = 66, Y = 100, DefaultCommand ="5", ImageName="images/5.png"},
 	 		        new WebRcuButtonInfo{X = 115, Y = 99, DefaultCommand ="6", ImageName="images/6.png"},
 			        new WebRcuButtonInfo{X = 18, Y = 137, DefaultCommand ="7", ImageName="images/7.png"},
 			        new WebRcuButtonInfo{X = 67, Y = 137, DefaultCommand ="8", ImageName="images/8.png"},
 			        new WebRcuButtonInfo{X = 114, Y = 136, DefaultCommand ="9", ImageName="images/9.png"},
 			        new WebRcuButtonInfo{X = 19, Y = 174, DefaultCommand ="SUPPR", ImageName="images/suppr.png"},
 			        new WebRcuButtonInfo{X = 66, Y = 174, DefaultCommand ="0", ImageName="images/0.png"},
 			        new WebRcuButtonInfo{X = 114, Y = 175, DefaultCommand ="ENTREE", ImageName="images/entree.png"},
                    new WebRcuButtonInfo{X = 18, Y = 227, DefaultCommand ="VOLUP", ImageName="images/volup.png"},
 	                new WebRcuButtonInfo{X = 18, Y = 323, DefaultCommand ="VOLDOWN", ImageName="images/voldown.png"},
 	                new WebRcuButtonInfo{X = 113, Y = 227, DefaultCommand ="CHANNELUP", ImageName="images/programup.png"},
 			        new WebRcuButtonInfo{X = 114, Y = 324, DefaultCommand ="CHANNELDOWN", ImageName="images/programdown.png"},
                    new WebRcuButtonInfo{X = 56, Y = 267, DefaultCommand ="OK", ImageName="images/OK.png"},

 			        new WebRcuButtonInfo{X = 60, Y = 359, DefaultCommand ="MENU", ImageName="images/menu.png"},
                    new WebRcuButtonInfo{X = 52, Y = 232, DefaultCommand ="UP", ImageName="images/up.png"},
 	                new WebRcuButtonInfo{X = 23, Y = 264, DefaultCommand ="LEFT", ImageName="images/left.png"},
 	                new WebRcuButtonInfo{X = 115, Y = 264, DefaultCommand ="RIGHT", ImageName="images/right.png"},
 	                new WebRcuButtonInfo{X = 53, Y = 329, DefaultCommand ="DOWN", ImageName="images/down.png"},
 			        new WebRcuButtonInfo{X = 18, Y = 385, DefaultCommand ="BACK", ImageName="images/retour.png"},
 			        new WebRcuButtonInfo{X = 53, Y = 386, DefaultCommand ="EXIT", ImageName="images/sortie.png"},
 			        new WebRcuButtonInfo{X = 87, Y = 386, DefaultCommand ="GUIDE", ImageName="images/guide.png"},
 			        new WebRcuButtonInfo{X = 121, Y = 386, DefaultCommand ="VIDEO", ImageName="images/video.png"},
 			        new WebRcuButtonInfo{X = 18, Y = 426, DefaultCommand ="INFO", ImageName="images/info.png"},
 			        new WebRcuButtonInfo{X = 66, Y = 426, DefaultCommand ="RECENT", ImageName="images/recent.png"},
 			        new WebRcuButtonInfo{X = 114, Y = 427, DefaultCommand ="DVR", ImageName="images/DVR.png"},
 	                new WebRcuButtonInfo{X = 18, Y = 464, DefaultCommand ="STOP", ImageName="images/stop.png"},
 	                new WebRcuButtonInfo{X = 66, Y = 464, DefaultCommand ="PLAY", ImageName="images/play.png"},
 	                new WebRcuButtonInfo{X = 113, Y = 464, DefaultCommand ="RECORD", ImageName="images/rec.png"},
 			        new WebRcuButtonInfo{X = 18, Y = 512, DefaultCommand ="STEPBACK", ImageName="images/skipback.png"},
 	                new WebRcuButtonInfo{X = 52, Y = 511, DefaultCommand ="REWIND", ImageName="images/rewind.png"},
 	                 new WebRcuButtonInfo{X = 86, Y = 511, DefaultCommand ="FASTFORWARD", ImageName="images/Ffwd.png"},
 			       new WebRcuButtonInfo{X = 121, Y = 511, DefaultCommand ="STEPFORWARD", ImageName="images/skipforward.png"},
 			       new WebRcuButtonInfo{X = 18, Y = 547, DefaultCommand ="RED", ImageName="images/red.png"},
 			       new WebRcuButtonInfo{X = 52, Y = 547, DefaultCommand ="GREEN", ImageName="images/green.png"},
 	                new WebRcuButtonInfo{X = 87, Y = 548, DefaultCommand ="YELLOW", ImageName="images/yellow.png"},
 	                new WebRcuButtonInfo{X = 121, Y = 548, DefaultCommand ="BLUE", ImageName="images/blue.png"},
 			       new WebRcuButtonInfo{X = 18, Y = 582, DefaultCommand ="MUTE", ImageName="images/mute.png"},
                    new WebRcuButtonInfo{X = 52, Y = 582, DefaultCommand ="MUSIC", ImageName="images/Music.png"},
 	                new WebRcuButtonInfo{X = 87, Y = 583, DefaultCommand ="OPTION", ImageName="images/Option.png"},
 	               	new WebRcuButtonInfo{X = 121, Y = 583, DefaultCommand ="TV", ImageName="images/TV.png"}
 			    };
        }
    }
}
