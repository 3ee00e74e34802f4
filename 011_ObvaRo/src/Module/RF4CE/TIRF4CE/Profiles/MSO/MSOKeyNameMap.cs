/*
 * Turns a key name typed by a user or a script into an MSO key code. GetMsoCode first accepts the
 * exact enum member name, then falls back to the static alias table below, and finally yields
 * MSO_UNKNOWN. The table is shared, read-only after static initialisation, and is only read
 * through GetMsoCode.
 */
using System.Collections.Generic;
using System.Linq;
using ObvaRo.Module.RF4CE.TIRF4CE.Profiles.MSO;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Profiles.MSO
{
	public class MSOKeyNameMap
	{

		/// <summary>
		/// Maps each key code to its lowercase aliases. GetMsoCode lowercases its input before
		/// searching, so any alias added here must be lowercase or it can never match. Each alias
		/// should appear under one key only; otherwise whichever entry the dictionary enumerates
		/// first wins. Keys missing from this table stay reachable only by their exact enum name.
		/// </summary>
		private static readonly Dictionary<MSOProfile.MSOKeyCodes, IList<string>> msoCommandLookup = new Dictionary<MSOProfile.MSOKeyCodes, IList<string>>
		{
			{
				MSOProfile.MSOKeyCodes.MSO_POWER,
				new[] { "power" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_NUM_1,
				new[] { "1", "one" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_NUM_2,
				new[] { "2", "two" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_NUM_3,
				new[] { "3", "three" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_NUM_4,
				new[] { "4", "four" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_NUM_5,
				new[] { "5", "five" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_NUM_6,
				new[] { "6", "six" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_NUM_7,
				new[] { "7", "seven" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_NUM_8,
				new[] { "8", "eight" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_NUM_9,
				new[] { "9", "nine" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_NUM_0,
				new[] { "0", "zero" }
			},

			{
				MSOProfile.MSOKeyCodes.MSO_UP,
				new[] { "up" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_DOWN,
				new[] { "down" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_LEFT,
				new[] { "left" }
			},
			{
				MSOProfile.MSOKeyCodes.MSO_RIGHT,
				new[] { "right" }
			},

            {
                MSOProfile.MSOKeyCodes.MSO_VOLUME_UP,
                new[] { "vol+" }
            },
            {
                MSOProfile.MSOKeyCodes.MSO_VOLUME_DOWN,
                new[] { "vol-" }
            },
            {
                MSOProfile.MSOKeyCodes.MSO_MUTE,
                new[] { "mute" }
            },


            {
                MSOProfile.MSOKeyCodes.MSO_ROOT_MENU,
                new[] { "menu" }
            },

            {
                MSOProfile.MSOKeyCodes.MSO_CHANNEL_UP,
                new[] { "chan+" }
            },
            {
                MSOProfile.MSOKeyCodes.MSO_CHANNEL_DOWN,
                new[] { "chan-" }
            },

            {
                MSOProfile.MSOKeyCodes.MSO_INSTANT_REPLAY,
                new[] { "replay" }
            },
            {
                MSOProfile.MSOKeyCodes.MSO_RECORD,
                new[] { "record" }
            },
            {
                MSOProfile.MSOKeyCodes.MSO_PLAY,
                new[] { "play" }
            },
            {
                MSOProfile.MSOKeyCodes.MSO_FAST_FORWARD,
                new[] { "fastforward" }
            },

            {
                MSOProfile.MSOKeyCodes.MSO_PAGE_UP,
                new[] { "pageup" }
            },
            {
                MSOProfile.MSOKeyCodes.MSO_PAGE_DOWN,
                new[] { "pagedown" }
            },

            {
                MSOProfile.MSOKeyCodes.MSO_FUNCTION_YELLOW,
                new[] { "yellow" }
            },
            {
                MSOProfile.MSOKeyCodes.MSO_FUNCTION_BLUE,
                new[] { "blue" }
            },
            {
                MSOProfile.MSOKeyCodes.MSO_FUNCTION_RED,
                new[] { "red" }
            },
            {
                MSOProfile.MSOKeyCodes.MSO_FUNCTION_GREEN,
                new[] { "green" }
            }
		};

		/// <summary>
		/// Resolves a name in three steps: exact enum name, then lowercase alias, then MSO_UNKNOWN.
		/// Unknown names never throw, but a null name makes Enum.IsDefined throw
		/// ArgumentNullException. For example, "MSO_POWER" parses directly, "Vol+" becomes "vol+"
		/// and maps to MSO_VOLUME_UP, and "mso_power" returns MSO_UNKNOWN.
		/// </summary>
		public static MSOProfile.MSOKeyCodes GetMsoCode(string name)
		{

		    // This check is case-sensitive and matches member names only, not numeric strings. So
		    // "1" fails here and is resolved through the alias table to MSO_NUM_1, while
		    // "MSO_NUM_1" is parsed here.
		    if (System.Enum.IsDefined(typeof (MSOProfile.MSOKeyCodes), name))
		        return (MSOProfile.MSOKeyCodes) System.Enum.Parse(typeof (MSOProfile.MSOKeyCodes), name);

		    // Scans every alias list for the lowercased name. The scan runs again below, so a miss
		    // costs one pass and a hit costs up to two.
		    if (!msoCommandLookup.Any(c => c.Value.Contains(name.ToLower())))
		        return MSOProfile.MSOKeyCodes.MSO_UNKNOWN;
		    
            // The preceding Any check guarantees a match here, so First cannot throw.
            return msoCommandLookup.First(c => c.Value.Contains(name.ToLower())).Key;
		}
	}
}
