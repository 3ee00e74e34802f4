/*
 * Describes a DirecTV remote for a web view as fixed data: a name, a background image, the layout
 * size, a small blink shape, and one entry per button with its position, default command and
 * image. The constructor assigns every scalar value once, and the get-only properties expose them
 * unchanged. The button list is built anew on each read rather than stored, so no state is shared
 * between readers. Nothing here sends commands; a consumer reads these values to draw the remote
 * and map each button to its command.
 */
using System.Collections.Generic;
using ObvaRo.WpfGui.Remotes;

namespace ObvaRo.Remotes.Directv {
   /// <summary>
   /// All values are constants, so every instance describes the same remote.
   /// </summary>
   public class WebRemoteInfo : IWebRemoteInfo {
      /// <summary>
      /// Get-only auto-properties can only be assigned here, so these values are fixed once
      /// construction ends.
      /// </summary>
      public WebRemoteInfo() {
         Name = "DirecTV";
         DisplayName = "DirecTV";
         BackgroundImage = "Images/DirectvRemote.png";
         // Every button coordinate lies inside this 161 by 600 frame: the largest X is 123
         // (POWEROFF) and the largest Y is 537 (the bottom keypad row).
         Width = 161;
         Height = 600;
         // A 9 by 9 box at (58, 9), near the top of the 161-wide layout. Its corner radius of 5
         // exceeds half the side (4.5), so it is rounded as far as it can go. Opacity 0.9 lets a
         // little of the background show through.
         WebBlinkShape = new WebBlinkShapeModel {
                                               X = 58,
                                               Y = 9,
                                               Height = 9,
                                               Width = 9,
                                               CornerRadius = 5,
                                               Opacity = 0.9
                                            };
      }
      /// <summary>
      /// Name and DisplayName both hold "DirecTV", but they are separate properties, so either can
      /// change without affecting the other.
      /// </summary>
      public string Name { get; }
      public string DisplayName { get; }
      public string BackgroundImage { get; }
      public int Width { get; }
      public int Height { get; }
      public WebBlinkShapeModel WebBlinkShape { get; }

      /// <summary>
      /// The expression body builds a new list on every read, so two reads return different
      /// instances. A caller may add or remove entries without affecting later reads, but a change
      /// will not persist either. Each DefaultCommand appears only once. The entries are grouped by
      /// area, not sorted by Y. The number pad forms a grid with columns near X 26, 63 and 100 and
      /// rows about 28 apart: 452, 480, 508 and 537. DASH and ENTER flank 0 in the last row. Around
      /// SELECT at (62, 228), UP sits at Y 202, DOWN at Y 266, and LEFT and RIGHT at X 34 and 98.
      /// </summary>
      public IList<WebRcuButtonInfo> RcuButtonInfo => new List<WebRcuButtonInfo> {
         new WebRcuButtonInfo { X=18, Y=39, DefaultCommand="TVINPUT", ImageName="images/tvinput.png" },
         new WebRcuButtonInfo { X=120, Y=40, DefaultCommand="POWERON", ImageName="images/poweron.png" },
         new WebRcuButtonInfo { X=123, Y=69, DefaultCommand="POWEROFF", ImageName="images/poweroff.png" },

         new WebRcuButtonInfo { X= 62, Y=51, DefaultCommand="POWER", ImageName="images/power.png" },

         new WebRcuButtonInfo { X=18, Y=70, DefaultCommand="FORMAT", ImageName="images/format.png" },

         new WebRcuButtonInfo { X=70, Y=80, DefaultCommand="STOP", ImageName="images/stop.png" },

         new WebRcuButtonInfo { X=39, Y=91, DefaultCommand="REPEAT", ImageName="images/repeat.png" },

         new WebRcuButtonInfo { X=94, Y=92, DefaultCommand="END", ImageName="images/end.png" },

         new WebRcuButtonInfo { X=19, Y=122, DefaultCommand="REWIND", ImageName="images/rewind.png" },

         new WebRcuButtonInfo { X=109, Y=123, DefaultCommand="FASTFORWARD", ImageName="images/fastforward.png" },

         new WebRcuButtonInfo { X=61, Y=115, DefaultCommand="PLAY", ImageName="images/play.png" },

         new WebRcuButtonInfo { X=40, Y=149, DefaultCommand="PAUSE", ImageName="images/pause.png" },

         new WebRcuButtonInfo { X=94, Y=149, DefaultCommand="RECORD", ImageName="images/record.png" },

         new WebRcuButtonInfo { X=19, Y=193, DefaultCommand="GUIDE", ImageName="images/guide.png" },

         new WebRcuButtonInfo { X=46, Y=177, DefaultCommand="ACTIVE", ImageName="images/active.png" },

         new WebRcuButtonInfo { X=82, Y=177, DefaultCommand="LIST", ImageName="images/list.png" },

         new WebRcuButtonInfo { X=112, Y=194, DefaultCommand="EXIT", ImageName="images/exit.png" },

         new WebRcuButtonInfo { X=50, Y=202, DefaultCommand="UP", ImageName="images/up.png" },

         new WebRcuButtonInfo { X=34, Y=217, DefaultCommand="LEFT", ImageName="images/left.png" },

         new WebRcuButtonInfo { X=98, Y=217, DefaultCommand="RIGHT", ImageName="images/right.png" },

         new WebRcuButtonInfo { X=49, Y=266, DefaultCommand="DOWN", ImageName="images/down.png" },

         new WebRcuButtonInfo { X=62, Y=228, DefaultCommand="SELECT", ImageName="images/select.png" },

         new WebRcuButtonInfo { X=20, Y=272, DefaultCommand="BACK", ImageName="images/back.png" },

         new WebRcuButtonInfo { X=110, Y=273, DefaultCommand="INFO", ImageName="images/info.png" },

         new WebRcuButtonInfo { X=59, Y=297, DefaultCommand="MENU", ImageName="images/menu.png" },

         new WebRcuButtonInfo { X=29, Y=310, DefaultCommand="RED", ImageName="images/red.png" },

         new WebRcuButtonInfo { X=53, Y=326, DefaultCommand="GREEN", ImageName="images/green.png" },

         new WebRcuButtonInfo { X=82, Y=326, DefaultCommand="YELLOW", ImageName="images/yellow.png" },

         new WebRcuButtonInfo { X=107, Y=311, DefaultCommand="BLUE", ImageName="images/blue.png" },

         new WebRcuButtonInfo { X=24, Y=348, DefaultCommand="VOLUMEUP", ImageName="images/volup.png" },

         new WebRcuButtonInfo { X=30, Y=393, DefaultCommand="VOLUMEDOWN", ImageName="images/voldown.png" },

         new WebRcuButtonInfo { X=107, Y=348, DefaultCommand="CHANNELUP", ImageName="images/chanup.png" },

         new WebRcuButtonInfo { X=106, Y=392, DefaultCommand="CHANNELDOWN", ImageName="images/chandown.png" },

         new WebRcuButtonInfo { X=28, Y=421, DefaultCommand="MUTE", ImageName="images/mute.png" },

         new WebRcuButtonInfo { X=105, Y=421, DefaultCommand="PREV", ImageName="images/prev.png" },

         new WebRcuButtonInfo { X=26, Y=452, DefaultCommand="1", ImageName="images/one.png" },

         new WebRcuButtonInfo { X=63, Y=452, DefaultCommand="2", ImageName="images/two.png" },

         new WebRcuButtonInfo { X=100, Y=452, DefaultCommand="3", ImageName="images/three.png" },

         new WebRcuButtonInfo { X=26, Y=480, DefaultCommand="4", ImageName="images/four.png" },

         new WebRcuButtonInfo { X=63, Y=480, DefaultCommand="5", ImageName="images/five.png" },

         new WebRcuButtonInfo { X=101, Y=481, DefaultCommand="6", ImageName="images/six.png" },

         new WebRcuButtonInfo { X=26, Y=508, DefaultCommand="7", ImageName="images/seven.png" },

         new WebRcuButtonInfo { X=63, Y=509, DefaultCommand="8", ImageName="images/eight.png" },

         new WebRcuButtonInfo { X=101, Y=509, DefaultCommand="9", ImageName="images/nine.png" },

         new WebRcuButtonInfo { X=26, Y=537, DefaultCommand="DASH", ImageName="images/dash.png" },

         new WebRcuButtonInfo { X=63, Y=537, DefaultCommand="0", ImageName="images/zero.png" },

         new WebRcuButtonInfo { X=100, Y=537, DefaultCommand="ENTER", ImageName="images/enter.png" },
      };

   }
}
