/*
 * Supplies the fixed layout that a browser page needs to draw the LorviLor remote: the bitmap name
 * and size, the blink shape's rectangle, and one entry per button pairing a command string with an
 * image and a position. The constructor fills the scalar properties and the blink shape from
 * literals, while the button list is rebuilt on each read of RcuButtonInfo. Nothing here reads
 * files, settings or other objects, so every instance describes the same remote. The command
 * strings are plain text, and eight of them (POWER, UP, DOWN, LEFT, RIGHT, MENU, INFO, EXIT) are
 * the same strings that GetCatsCommand returns for keyboard input.
 */
using System.Collections.Generic;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.LorviLor
{
    /// <summary>
    /// Describes the browser version of the LorviLor remote: a background bitmap, one image per
    /// button placed on it, and a blink shape. Every property except RcuButtonInfo is get-only and
    /// set once in the constructor.
    /// </summary>
    public class WebRemoteInfo : IWebRemoteInfo
    {
        /// <summary>
        /// Name of remote.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Name of save remotes dialog.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Name of background image to use.
        /// </summary>
        public string BackgroundImage { get; }

        /// <summary>
        /// Width of remote bitmap.
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// Height of remote bitmap.
        /// </summary>
        public int Height { get; }

        /// <summary>
        /// Location and dimensions of web blink shape.
        /// </summary>
        public WebBlinkShapeModel WebBlinkShape { get; }

        /// <summary>
        /// List of RCU buttons.
        /// </summary>
        public IList<WebRcuButtonInfo> RcuButtonInfo => new List<WebRcuButtonInfo>
        {
            new WebRcuButtonInfo
            {
                // The list holds 39 buttons in this order: power and volume, channel, transport,
                // menu and guide keys, the direction pad with OK, colour keys, the digits 1 to 9,
                // then 0 and SETUP. Because RcuButtonInfo is an expression-bodied property, each
                // read builds a new list with new entries, so a caller that edits or reorders the
                // list it got changes nothing for the next caller, and two reads never return the
                // same objects. TVPOWER and POWER are separate entries with separate images, each
                // sending its own command.
                DefaultCommand = "TVPOWER",
                ImageName = "images/TvPower.png",
                X = 35,
                Y = 48
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "POWER",
                ImageName = "images/BoxPower.png",
                X = 74,
                Y = 46
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "VOLUP",
                ImageName = "images/VolPlus.png",
                X = 25,
                Y = 83
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "VOLDOWN",
                ImageName = "images/VolMinus.png",
                X = 25,
                Y = 114
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "MUTE",
                ImageName = "images/Mute.png",
                X = 74,
                Y = 90
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "REPLAY",
                ImageName = "images/Replay.png",
                X = 73,
                Y = 125
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "CHANNELUP",
                ImageName = "images/ChPlus.png",
                X = 106,
                Y = 83
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "CHANNELDOWN",
                ImageName = "images/ChMinus.png",
                X = 106,
                Y = 114
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "REWIND",
                ImageName = "images/Rew.png",
                X = 32,
                Y = 158
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "FASTFORWARD",
                ImageName = "images/FF.png",
                X = 113,
                Y= 157
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "PLAY",
                ImageName = "images/PlayPause.png",
                X = 62,
                Y = 158
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "EXIT",
                ImageName = "images/Exit.png",
                X = 33,
                Y = 192
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "MENU",
                ImageName = "images/Menu.png",
                X = 63,
                Y = 192
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "RECORD",
                ImageName = "images/Rec.png",
                X = 113,
                Y = 192
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "TVGUIDE",
                ImageName = "images/Guide.png",
                X = 25,
                Y = 223
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "PAGEUP",
                ImageName = "images/PgUp.png",
                X = 109,
                Y = 224
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "PAGEDOWN",
                ImageName = "images/PgDown.png",
                X = 109,
                Y = 306
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "UP", 
                ImageName = "images/UP.png", 
                X = 52, 
                Y = 240
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "DOWN",
                ImageName = "images/Down.png",
                X = 53,
                Y = 303
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "LEFT",
                ImageName = "images/Left.png",
                X = 41,
                Y = 251
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "RIGHT",
                ImageName = "images/Right.png",
                X = 104,
                Y = 251
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "OK",
                ImageName = "images/OK.png",
                X = 72,
                Y = 270
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "LAST",
                ImageName = "images/Last.png",
                X = 26,
                Y = 306
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "INFO",
                ImageName = "images/Info.png",
                X = 69,
                Y = 335
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "YELLOW",
                ImageName = "images/A.png",
                X = 38,
                Y = 355
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "BLUE",
                ImageName = "images/B.png",
                X = 67,
                Y = 356
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "RED",
                ImageName = "images/C.png",
                X = 93,
                Y = 356
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "GREEN",
                ImageName = "images/D.png",
                X = 121,
                Y = 354
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "1",
                ImageName = "images/1.png",
                X = 33,
                Y = 379
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "2",
                ImageName = "images/2.png",
                X = 72,
                Y = 378
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "3",
                ImageName = "images/3.png",
                X = 113,
                Y = 379
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "4",
                ImageName = "images/4.png",
                X = 32,
                Y = 411
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "5",
                ImageName = "images/5.png",
                X = 72,
                Y = 411
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "6",
                ImageName = "images/6.png",
                X = 112,
                Y = 411
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "7",
                ImageName = "images/7.png",
                X = 32,
                Y = 444
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "8",
                ImageName = "images/8.png",
                X = 73,
                Y = 444
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "9",
                ImageName = "images/9.png",
                X = 113,
                Y = 444
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "0",
                ImageName = "images/0.png",
                X = 72,
                Y = 476
            },
            new WebRcuButtonInfo
            {
                DefaultCommand = "SETUP",
                ImageName = "images/setup.png",
                X = 40,
                Y = 480
            }
        };

        /// <summary>
        /// Takes no arguments, so every instance gets the same values. RcuButtonInfo is not set
        /// here, since its getter builds the list itself.
        /// </summary>
        public WebRemoteInfo()
        {
            // These are the same two strings as the Remote attribute on LorviLorRemote, so the WPF
            // and web descriptions carry one name.
            Name = "LorviLor";
            // DisplayName is set to the same text as Name, so both properties return identical
            // strings.
            DisplayName = "LorviLor";
            // The background is a relative path under an Images folder; the button images use
            // paths under an images folder.
            BackgroundImage = "Images/LorviLor.png";
            // Width and Height give the bitmap's size in the same units as the button positions.
            // The widest X in the list is 121 and the largest Y is 480, so every button origin
            // falls inside this 170 by 618 area, leaving the lower part of the bitmap without
            // buttons.
            Width = 170;
            Height = 618;
            // The blink shape covers X 76 to 99 and Y 48 to 71, starting two units right of and
            // below the POWER image origin at 74, 46, so it sits over the box power button. A
            // corner radius of 6 on a 23 by 23 square rounds the corners but stays below half the
            // side (11.5), so the shape is a rounded square, not a circle. An opacity of 0.5
            // leaves the button image half visible through it.
            WebBlinkShape = new WebBlinkShapeModel
            {
                X = 76,
                Y = 48,
                Height = 23,
                Width = 23,
                CornerRadius = 6,
                Opacity = 0.5
            };
        }

    }
}
