/*
 * Turns a key name into a ZRC command code. GetZrcCommand first accepts an exact ZrcCommand member
 * name, then searches the static alias table below, and returns ZRC_UNKNOWN when neither matches.
 * The table is filled once at static initialisation and is only read afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using ObvaRo.Module.RF4CE.TIRF4CE.Profiles.ZRC;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Profiles.ZRC {
    public class ZRCKeyNameMap {
        /// <summary>
        /// Each command lists its lowercase aliases, and several commands accept more than one
        /// spelling. For example, "ok" and "select" both give ZRC_SELECT, and "play" and "pause"
        /// both give ZRC_PAUSE_PLAY_FUNCTION. Aliases must be lowercase and must appear under only
        /// one command; a duplicate would resolve to whichever entry the dictionary enumerates
        /// first. Commands with no entry here can only be reached by their exact enum name.
        /// </summary>
        private static readonly Dictionary<ZRCProfile.ZrcCommand, IList<string>> zrcCommandLookup = new Dictionary<ZRCProfile.ZrcCommand, IList<string>> {
			{
				ZRCProfile.ZrcCommand.ZRC_POWER,
				new[] { "power" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_NUM_1,
				new[] { "1", "one" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_NUM_2,
				new[] { "2", "two" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_NUM_3,
				new[] { "3", "three" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_NUM_4,
				new[] { "4", "four" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_NUM_5,
				new[] { "5", "five" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_NUM_6,
				new[] { "6", "six" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_NUM_7,
				new[] { "7", "seven" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_NUM_8,
				new[] { "8", "eight" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_NUM_9,
				new[] { "9", "nine" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_NUM_0,
				new[] { "0", "zero" }
			},

			{
				ZRCProfile.ZrcCommand.ZRC_ROOT_MENU,
				new[] { "menu" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_SETUP_MENU,
				new[] { "setup" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_SELECT,
				new[] { "ok", "select" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_EXIT,
				new[] { "back", "exit" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_UP,
				new[] { "up" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_DOWN,
				new[] { "down" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_LEFT,
				new[] { "left" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_RIGHT,
				new[] { "right" }
			},

			{
				ZRCProfile.ZrcCommand.ZRC_CHANNEL_UP,
				new[] { "channelup", "chanup", "chan+", "channel+" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_CHANNEL_DOWN,
				new[] { "channeldown", "chan-", "channel-" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_VOLUME_UP,
				new[] { "volumeup", "volup", "volume+", "vol+" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_VOLUME_DOWN,
				new[] { "volumedown", "voldown", "volume-", "vol-" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_MUTE,
				new[] { "mute" }
			},

			{
				ZRCProfile.ZrcCommand.ZRC_VIDEO_ON_DEMAND,
				new[] { "ondemand" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_ELECTRONIC_PROGRAM_GUIDE,
				new[] { "guide", "epg" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_HELP,
				new[] { "help" }
			},

			{
				ZRCProfile.ZrcCommand.ZRC_PAUSE_PLAY_FUNCTION,
				new[] { "play", "pause" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_STOP,
				new[] { "stop" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_RECORD,
				new[] { "record" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_REWIND,
				new[] { "rewind" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_FAST_FORWARD,
				new[] { "fastforward" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_DISPLAY_INFORMATION,
				new[] { "info" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_PAGE_UP,
				new[] { "pageup" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_PAGE_DOWN,
				new[] { "pagedown" }
			},

			{
				ZRCProfile.ZrcCommand.ZRC_F1_BLUE,
				new[] { "blue" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_F2_RED,
				new[] { "red" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_F3_GREEN,
				new[] { "green" }
			},
			{
				ZRCProfile.ZrcCommand.ZRC_F4_YELLOW,
				new[] { "yellow" }
			}

		};

        /// <summary>
        /// Never throws for an unknown name, but a null name throws ArgumentNullException from
        /// Enum.IsDefined. For example, "ZRC_MUTE" parses directly, "Chan+" is lowercased to
        /// "chan+" and gives ZRC_CHANNEL_UP, and "zrc_mute" or "jump" gives ZRC_UNKNOWN.
        /// </summary>
        public static ZRCProfile.ZrcCommand GetZrcCommand(string name) {
            // The enum-name check is case-sensitive and ignores numeric strings. Because of this,
            // "5" is not parsed as a raw value here; it falls through to the alias "5" and maps to
            // ZRC_NUM_5.
            if (System.Enum.IsDefined(typeof (ZRCProfile.ZrcCommand), name))
                return (ZRCProfile.ZrcCommand)System.Enum.Parse(typeof(ZRCProfile.ZrcCommand), name);

            // This check and the First call below each scan the whole table. A name that is not
            // found therefore costs one full pass.
            if (!zrcCommandLookup.Any(c => c.Value.Contains(name.ToLower()))) 
                return ZRCProfile.ZrcCommand.ZRC_UNKNOWN;

            // The Any check above guarantees a match, so First will not throw here.
            return zrcCommandLookup.First(c => c.Value.Contains(name.ToLower())).Key;
        }
    }
}
