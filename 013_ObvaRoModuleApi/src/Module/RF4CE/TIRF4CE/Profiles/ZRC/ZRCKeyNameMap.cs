/*
 * Resolves a text key name to a ZrcCommand. It first tries an exact enum member name and then
 * looks the name up in a table of lower-case aliases. If neither matches, it returns ZRC_UNKNOWN.
 */
using System.Collections.Generic;
using System.Linq;
using static ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZRC.ZRCProfile;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZRC
{
    public class ZRCKeyNameMap
    {
        /// <summary>
        /// Every alias is stored in lower case because the lookup lowers the input first. Both
        /// "play" and "pause" map to ZRC_PAUSE_PLAY_FUNCTION, not to ZRC_PLAY or ZRC_PAUSE.
        /// </summary>
        private static readonly Dictionary<ZrcCommand, IList<string>> zrcCommandLookup = new Dictionary<ZrcCommand, IList<string>>
        {
            {ZrcCommand.ZRC_POWER, new [] { "power" }},
            {ZrcCommand.ZRC_NUM_1, new [] { "1", "one" }},
            {ZrcCommand.ZRC_NUM_2, new [] { "2", "two" }},
            {ZrcCommand.ZRC_NUM_3, new [] { "3", "three" }},
            {ZrcCommand.ZRC_NUM_4, new [] { "4", "four" }},
            {ZrcCommand.ZRC_NUM_5, new [] { "5", "five" }},
            {ZrcCommand.ZRC_NUM_6, new [] { "6", "six" }},
            {ZrcCommand.ZRC_NUM_7, new [] { "7", "seven" }},
            {ZrcCommand.ZRC_NUM_8, new [] { "8", "eight" }},
            {ZrcCommand.ZRC_NUM_9, new [] { "9", "nine" }},
            {ZrcCommand.ZRC_NUM_0, new [] { "0", "zero" }},
            {ZrcCommand.ZRC_ROOT_MENU, new [] { "menu" }},
            {ZrcCommand.ZRC_SETUP_MENU, new [] { "setup" }},
            {ZrcCommand.ZRC_SELECT, new [] { "ok", "select" }},
            {ZrcCommand.ZRC_EXIT, new [] { "back", "exit" }},
            {ZrcCommand.ZRC_UP, new [] { "up" }},
            {ZrcCommand.ZRC_DOWN, new [] { "down" }},
            {ZrcCommand.ZRC_LEFT, new []  { "left" }},
            {ZrcCommand.ZRC_RIGHT, new [] { "right" }},
            {ZrcCommand.ZRC_CHANNEL_UP, new [] { "channelup", "chanup", "chan+", "channel+" }},
            {ZrcCommand.ZRC_CHANNEL_DOWN, new [] { "channeldown", "chan-", "channel-" }},
            {ZrcCommand.ZRC_VOLUME_UP, new [] { "volumeup", "volup", "volume+", "vol+" }},
            {ZrcCommand.ZRC_VOLUME_DOWN, new [] { "volumedown", "voldown", "volume-", "vol-" }},
            {ZrcCommand.ZRC_MUTE, new [] { "mute" }},
            {ZrcCommand.ZRC_VIDEO_ON_DEMAND, new [] { "ondemand" }},
            {ZrcCommand.ZRC_ELECTRONIC_PROGRAM_GUIDE, new [] { "guide", "epg" }},
            {ZrcCommand.ZRC_HELP, new [] { "help" }},
            {ZrcCommand.ZRC_PAUSE_PLAY_FUNCTION, new [] { "play", "pause" }},
            {ZrcCommand.ZRC_STOP, new [] { "stop" }},
            {ZrcCommand.ZRC_RECORD, new [] { "record" }},
            {ZrcCommand.ZRC_REWIND, new [] { "rewind" }},
            {ZrcCommand.ZRC_FAST_FORWARD, new [] { "fastforward" }},
            {ZrcCommand.ZRC_DISPLAY_INFORMATION, new [] { "info" }},
            {ZrcCommand.ZRC_PAGE_UP, new [] { "pageup" }},
            {ZrcCommand.ZRC_PAGE_DOWN, new [] { "pagedown" }},
            {ZrcCommand.ZRC_F1_BLUE, new [] { "blue" }},
            {ZrcCommand.ZRC_F2_RED, new [] { "red" }},
            {ZrcCommand.ZRC_F3_GREEN, new [] { "green" }},
            {ZrcCommand.ZRC_F4_YELLOW, new [] { "yellow" }}
        };
        /// <summary>
        /// Enum.IsDefined with a string matches member names case-sensitively and never numeric
        /// values. "ZRC_MUTE" parses directly. "zrc_mute" fails that check and is not an alias, so
        /// it yields ZRC_UNKNOWN. "1" skips the enum check and becomes ZRC_NUM_1 through the alias
        /// table, which is value 33, not 1. "Vol+" is lowered to "vol+" and gives ZRC_VOLUME_UP. A
        /// null name throws inside Enum.IsDefined.
        /// </summary>
        public static ZrcCommand GetZrcCommand(string name)
        {
            // try and map a zrc command enum - name
            if (System.Enum.IsDefined(typeof(ZrcCommand), name)) {
                return (ZrcCommand) System.Enum.Parse(typeof(ZrcCommand), name);
            }
            // try and find an alternative  name
            if (zrcCommandLookup.Any(c => c.Value.Contains(name.ToLower())))
            {
                return zrcCommandLookup.First(c => c.Value.Contains(name.ToLower())).Key;
            }

            // if we can't map any name, then return unknown
            return ZrcCommand.ZRC_UNKNOWN;
        }
    }
}
