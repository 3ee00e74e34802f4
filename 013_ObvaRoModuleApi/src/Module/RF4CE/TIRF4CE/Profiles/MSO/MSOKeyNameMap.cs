/*
 * Resolves a text key name to an MSO key code. An exact, case-sensitive match on an MSOKeyCodes
 * member name is tried first. Otherwise the name is lowercased and searched for among the alias
 * lists in the static table. MSO_UNKNOWN is returned when neither search finds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.MSO
{
    public class MSOKeyNameMap
    {
        /// <summary>
        /// Aliases are stored in lowercase because GetMsoCode compares them against the lowercased
        /// input, so "Vol+" becomes "vol+" and resolves to VOL_UP. No alias is listed under two
        /// codes, so the first match is the only match. "power" maps to ALL_POWER_OFF, while
        /// TV_POWER has its own aliases.
        /// </summary>
        private static readonly Dictionary<MSOProfile.MSOKeyCodes, IList<string>> msoCommandLookup = new Dictionary<MSOProfile.MSOKeyCodes, IList<string>>()
        {
            { MSOProfile.MSOKeyCodes.ALL_POWER_OFF, new [] { "power" } },
            { MSOProfile.MSOKeyCodes.Digit_1, new [] { "1", "one" } },
            { MSOProfile.MSOKeyCodes.Digit_2, new [] { "2", "two" } },
            { MSOProfile.MSOKeyCodes.Digit_3, new [] { "3", "three" } },
            { MSOProfile.MSOKeyCodes.Digit_4, new [] { "4", "four" } },
            { MSOProfile.MSOKeyCodes.Digit_5, new [] { "5", "five" } },
            { MSOProfile.MSOKeyCodes.Digit_6, new [] { "6", "six" } },
            { MSOProfile.MSOKeyCodes.Digit_7, new [] { "7", "seven" } },
            { MSOProfile.MSOKeyCodes.Digit_8, new [] { "8", "eight" } },
            { MSOProfile.MSOKeyCodes.Digit_9, new [] { "9", "nine" } },
            { MSOProfile.MSOKeyCodes.Digit_0, new [] { "0", "zero" } },
            { MSOProfile.MSOKeyCodes.UP_ARROW, new [] { "up" } },
            { MSOProfile.MSOKeyCodes.DOWN_ARROW, new [] { "down" } },
            { MSOProfile.MSOKeyCodes.LEFT_ARROW, new [] { "left" } },
            { MSOProfile.MSOKeyCodes.RIGHT_ARROW, new [] { "right" } },
            { MSOProfile.MSOKeyCodes.OK, new [] { "ok" } },
            { MSOProfile.MSOKeyCodes.VOL_UP, new [] { "volumeup", "volup", "vol+", "volume+" } },
            { MSOProfile.MSOKeyCodes.VOL_DOWN, new [] { "volumedown", "voldown", "vol-", "volume-" } },
            { MSOProfile.MSOKeyCodes.MUTE, new [] { "mute" } },
            { MSOProfile.MSOKeyCodes.MENU, new [] { "menu" } },
            { MSOProfile.MSOKeyCodes.EXIT, new [] { "exit" } },
            { MSOProfile.MSOKeyCodes.GUIDE, new [] { "tvguide", "guide" } },
            { MSOProfile.MSOKeyCodes.CH_PLUS, new [] { "channelup", "chanup", "chan+", "channel+" } },
            { MSOProfile.MSOKeyCodes.CH_MINUS, new [] { "channeldown", "chandown", "chan-", "channel-" } },
            { MSOProfile.MSOKeyCodes.REPLAY, new [] { "replay" } },
            { MSOProfile.MSOKeyCodes.RECORD, new [] { "record" } },
            { MSOProfile.MSOKeyCodes.PLAY_PAUSE, new [] { "play" } },
            { MSOProfile.MSOKeyCodes.FAST_FORWARD, new [] { "fastforward" } },
            { MSOProfile.MSOKeyCodes.REWIND, new [] { "rewind" } },
            { MSOProfile.MSOKeyCodes.PAGE_UP, new [] { "pageup" } },
            { MSOProfile.MSOKeyCodes.PAGE_DOWN, new [] { "pagedown" } },
            { MSOProfile.MSOKeyCodes.OCAP_A, new [] { "keya", "yellow" } },
            { MSOProfile.MSOKeyCodes.OCAP_B, new [] { "keyb", "blue" } },
            { MSOProfile.MSOKeyCodes.OCAP_C, new [] { "keyc", "red" } },
            { MSOProfile.MSOKeyCodes.OCAP_D, new [] { "keyd", "green" } },
            { MSOProfile.MSOKeyCodes.LAST, new [] { "last" } },
            { MSOProfile.MSOKeyCodes.INFO, new [] { "info" } },
            { MSOProfile.MSOKeyCodes.TV_POWER, new [] { "tv_power", "tvpower" } },
            { MSOProfile.MSOKeyCodes.INPUT_SELECT, new [] { "source" } },
            { MSOProfile.MSOKeyCodes.CC_SEARCH, new [] { "search" } },
        };

        /// <summary>
        /// Returns MSO_UNKNOWN rather than throwing when a name is not recognised.
        /// </summary>
        public static MSOProfile.MSOKeyCodes GetMsoCode(string name)
        {
            // Enum names are matched exactly, so "A" resolves to the letter key A (0xb0), not
            // OCAP_A. Numeric strings such as "1" are not member names, so they fall through to
            // the alias table, which gives Digit_1.
            if (Enum.IsDefined(typeof(MSOProfile.MSOKeyCodes), name))
            {
                return (MSOProfile.MSOKeyCodes)Enum.Parse(typeof(MSOProfile.MSOKeyCodes), name);
            }
            else if (msoCommandLookup.Any(c => c.Value.Contains(name.ToLower())))
            {
                return msoCommandLookup.First(c => c.Value.Contains(name.ToLower())).Key;
            }
            else
            {
                return MSOProfile.MSOKeyCodes.MSO_UNKNOWN;
            }
        }
    }
}
