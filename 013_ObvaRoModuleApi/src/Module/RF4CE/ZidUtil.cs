using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ObvaRo.ModuleApi.Module.RF4CE {
	/// <summary>
	/// Builds ZID keyboard packets in three layers: keyboard data, a report record around it, and a
	/// command byte in front.
	/// </summary>
	public class ZidUtil {

		/// <summary>
		/// Only characters outside the ranges in AsciiCharToZidHidCode. '0' is here because its HID
		/// code 39 comes after 9, not before 1.
		/// </summary>
		private static readonly IDictionary<char, ZidHidCode> asciiZidHidCodeMap =
			new Dictionary<char, ZidHidCode>() {
				{'0', ZidHidCode.HID_KEYBOARD_0},
				{'\r', ZidHidCode.HID_KEYBOARD_RETURN},
				{'\b', ZidHidCode.HID_KEYBOARD_BACKSPACE},
				{' ', ZidHidCode.HID_KEYBOARD_SPACEBAR},
			};

		public static ZidHidCode AsciiCharToZidHidCode(char keyChar) {
			// Upper and lower case give the same code and no shift modifier is set; e.g. 'c' gives
			// 2 + 4 = 6.
			if ((keyChar >= 'a') && (keyChar <= 'z'))
				return (ZidHidCode) (keyChar - 'a' + ZidHidCode.HID_KEYBOARD_A);
			if ((keyChar >= 'A') && (keyChar <= 'Z'))
				return (ZidHidCode) (keyChar - 'A' + ZidHidCode.HID_KEYBOARD_A);
			// '1' to '9' map to 30 to 38 by offset.
			if ((keyChar >= '1') && (keyChar <= '9'))
				return (ZidHidCode) (keyChar - '1' + ZidHidCode.HID_KEYBOARD_1);
			// Any other character gives HID_NONE (-1), which becomes 0xFF when written into the
			// key byte.
			return asciiZidHidCodeMap.ContainsKey(keyChar) ? asciiZidHidCodeMap[keyChar] : ZidHidCode.HID_NONE;
		}

		/// <summary>
		/// The result is 12 bytes: command 2, length 10, type 1, report id 2, then the 8 keyboard
		/// bytes.
		/// </summary>
		public static byte[] BuildZidKeyboardReportData(ZidHidCode zidHidCode) {
			byte[] zidKeyboardData = CreateZidKeyboardData(zidHidCode);
			byte[] zidReportData =
				CreateZidReportData(ZidReportType.ZID_REPORT_TYPE_IN, ZidReportId.ZID_STD_REPORT_KEYBOARD,
					zidKeyboardData);
			return CreateZidReportCommand(ZidCommandCode.ZID_CMD_REPORT_DATA, zidReportData);
		}

		/// <summary>
		/// Values follow USB HID keyboard usage IDs. Letters A-Z and digits 1-9 must stay
		/// contiguous because AsciiCharToZidHidCode computes them by offset.
		/// </summary>
		public enum ZidHidCode {
			HID_KEYBOARD_RESERVED = 0,
			HID_KEYBOARD_A = 4,
			HID_KEYBOARD_B = 5,
			HID_KEYBOARD_C = 6,
			HID_KEYBOARD_D = 7,
			HID_KEYBOARD_E = 8,
			HID_KEYBOARD_F = 9,
			HID_KEYBOARD_G = 10,
			HID_KEYBOARD_H = 11,
			HID_KEYBOARD_I = 12,
			HID_KEYBOARD_J = 13,
			HID_KEYBOARD_K = 14,
			HID_KEYBOARD_L = 15,
			HID_KEYBOARD_M = 16,
			HID_KEYBOARD_N = 17,
			HID_KEYBOARD_O = 18,
			HID_KEYBOARD_P = 19,
			HID_KEYBOARD_Q = 20,
			HID_KEYBOARD_R = 21,
			HID_KEYBOARD_S = 22,
			HID_KEYBOARD_T = 23,
			HID_KEYBOARD_U = 24,
			HID_KEYBOARD_V = 25,
			HID_KEYBOARD_W = 26,
			HID_KEYBOARD_X = 27,
			HID_KEYBOARD_Y = 28,
			HID_KEYBOARD_Z = 29,

			HID_KEYBOARD_1 = 30,
			HID_KEYBOARD_2 = 31,
			HID_KEYBOARD_3 = 32,
			HID_KEYBOARD_4 = 33,
			HID_KEYBOARD_5 = 34,
			HID_KEYBOARD_6 = 35,
			HID_KEYBOARD_7 = 36,
			HID_KEYBOARD_8 = 37,
			HID_KEYBOARD_9 = 38,
			HID_KEYBOARD_0 = 39,

			HID_KEYBOARD_RETURN = 40,

			HID_KEYBOARD_BACKSPACE = 42,
			HID_KEYBOARD_TAB = 43,
			HID_KEYBOARD_SPACEBAR = 44,
			HID_KEYBOARD_CAPS_LOCK = 57,
			HID_KEYBOARD_DELETE = 76,
			HID_KEYBOARD_RIGHT_ARROW = 79,
			HID_KEYBOARD_LEFT_ARROW = 80,
			HID_KEYBOARD_DOWN_ARROW = 81,
			HID_KEYBOARD_UP_ARROW = 82,

			HID_KEYBOARD_LEFT_SHIFT = 225,
			HID_KEYBOARD_LEFT_ALT = 226,

			HID_MOUSE_BUTTON_LEFT = 253,
			HID_MOUSE_BUTTON_MIDDLE = 254,
			HID_MOUSE_BUTTON_RIGHT = 255,

			HID_NONE = -1,
		}

		public enum ZidReportId : byte { //The report_id if R2-10 is byte!!
			ZID_STD_REPORT_NONE = 0,
			ZID_STD_REPORT_MOUSE,
			ZID_STD_REPORT_KEYBOARD,
			ZID_STD_REPORT_CONTACT_DATA,
			ZID_STD_REPORT_GESTURE_TAP,
			ZID_STD_REPORT_GESTURE_SCROLL,
			ZID_STD_REPORT_GESTURE_PINCH,
			ZID_STD_REPORT_GESTURE_ROTATE,
			ZID_STD_REPORT_GESTURE_SYNC,
			ZID_STD_REPORT_TOUCH_SENSOR_PROPERTIES,
			ZID_STD_REPORT_TAP_SUPPORT_PROPERTIES
		}

		public enum ZidReportType : byte {
			ZID_REPORT_TYPE_IN = 1,
			ZID_REPORT_TYPE_OUT = 2,
			ZID_REPORT_TYPE_FEATURE = 3
		}

		/// <summary>
		/// The R10 report record consists of the very common type and id fields
		/// followed by the actual HID report data. The length field is omitted
		/// because it depends on the HID report data which is of varying length.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct R10ZidReportData {
			public byte type;
			public byte id;
			public byte[] data;
		}

		/// <summary>
		/// The byte[] field is a reference, so this struct is not the wire image;
		/// CreateZidReportData copies each field into the array by hand.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ZidReportData {
			/// <summary>
			/// Counts type, id and data but not itself.
			/// </summary>
			public byte length;
			public byte type;
			public byte id;
			public byte[] data;
		}

		public enum ZidCommandCode :
			byte //For ZRC1.1 this is 3 bits; but for R2-10 it's the whole byte
        {
			ZID_CMD_GET_REPORT = 1,
			ZID_CMD_REPORT_DATA = 2,
			ZID_CMD_SET_REPORT = 3,
			ZID_CMD_R10_REPORT_DATA = 5 // Report record follows the command (e.g. ZID_CMD_R10_REPORT_DATA)
		}


		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct R10ZidKeyboardData {
			public byte modifiers; /*!< For hold/transform in the future */

			/*! NB: D4: currently discarded somewhere (see more/)! */
			[StructLayout(LayoutKind.Sequential, Size = 6)]
			[System.Runtime.CompilerServices.UnsafeValueType]
			public struct cu {
				/// <summary>
				/// Size = 6 reserves six key slots but names only the first; the other five stay
				/// zero here.
				/// </summary>
				public byte FixedElementField;
			}

			// You cannot define a C# array like in C (eg byte data[3])
			// To declare a buffer in a struct you must use unmanaged access
			public cu keys;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ZidKeyboardData {
			public byte modifiers; /*!< For hold/transform in the future */
			public byte reserved; /*! NB: D4: currently discarded somewhere (see more/)! */

			/*! NB: D4: currently discarded somewhere (see more/)! */
			[StructLayout(LayoutKind.Sequential, Size = 6)]
			[System.Runtime.CompilerServices.UnsafeValueType]
			public struct ct {
				public byte FixedElementField;
			}

			// You cannot define a C# array like in C (eg byte data[3])
			// To declare a buffer in a struct you must use unmanaged access
			public ct keys;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ZidReportCommand {
			public byte commandCode;
			public byte[] reportRecord;
		}


		/// <summary>
		/// The result is 10 bytes: command 5, type 1, report id 2, then the 7 keyboard bytes, with
		/// no length byte.
		/// </summary>
		public static byte[] BuildR10ZidKeyboardReportData(ZidHidCode zidHidCode) {
			byte[] r10ZidKeyboardData = CreateR10ZidKeyboardData(zidHidCode);
			byte[] r10ZidReportData =
				CreateR10ZidReportData(ZidReportType.ZID_REPORT_TYPE_IN, ZidReportId.ZID_STD_REPORT_KEYBOARD,
					r10ZidKeyboardData);
			return CreateZidReportCommand(ZidCommandCode.ZID_CMD_R10_REPORT_DATA, r10ZidReportData);
		}

		/// <summary>
		/// Returns 8 bytes: modifiers, reserved, key, then five zero key slots; e.g. 'a' gives 00
		/// 00 04 00 00 00 00 00.
		/// </summary>
		public static unsafe byte[] CreateZidKeyboardData(ZidHidCode zidHidCode) {
			byte[] buffer = new byte[sizeof(ZidKeyboardData)];
			// Pins the array so the pointer stays valid if the garbage collector moves objects.
			fixed (byte* b = buffer) {
				var kbdData = (ZidKeyboardData*) b;
				kbdData->modifiers = 0;
				kbdData->reserved = 0;
				kbdData->keys.FixedElementField = (byte) zidHidCode;
			}

			return buffer;
		}

		/// <summary>
		/// Returns 7 bytes: modifiers, key, then five zero key slots; this layout has no reserved
		/// byte.
		/// </summary>
		public static unsafe byte[] CreateR10ZidKeyboardData(ZidHidCode zidHidCode) {
			byte[] buffer = new byte[sizeof(R10ZidKeyboardData)];
			fixed (byte* b = buffer) {
				var kbdData = (R10ZidKeyboardData*) b;
				kbdData->modifiers = 0;
				kbdData->keys.FixedElementField = (byte) zidHidCode;
			}

			return buffer;
		}

		public static byte[] CreateZidReportData(ZidReportType reportType, ZidReportId reportId, byte[] data) {
			ZidReportData zidReportData = new ZidReportData {
				length = (byte) (data.Length + 2),
				type = (byte) reportType,
				id = (byte) reportId,
				data = data
			};

			// One more byte for the length field itself; 8 data bytes give length 10 and an
			// 11-byte array.
			byte[] r = new byte[zidReportData.length + 1];
			r[0] = zidReportData.length;
			r[1] = zidReportData.type;
			r[2] = zidReportData.id;
			Array.Copy(zidReportData.data, 0, r, 3, zidReportData.data.Length);

			return r;
		}

		/// <summary>
		/// The R10 report record does not contain the length field found in ZID or ZRC because
		/// the length is not known until the report type has created and verified. 
		/// </summary>
		/// <param name="reportType">HID report type</param>
		/// <param name="reportId">HID report ID</param>
		/// <param name="data">HID report data</param>
		/// <returns>Report record</returns>
		public static byte[] CreateR10ZidReportData(ZidReportType reportType, ZidReportId reportId, byte[] data) {
			R10ZidReportData r10ZidReportData = new R10ZidReportData {
				type = (byte) reportType,
				id = (byte) reportId,
				data = data,
			};

			// Allocate array for the report
			byte[] r = new byte[data.Length + 2];

			// Fill in fields of required report
			r[0] = r10ZidReportData.type;
			r[1] = r10ZidReportData.id;
			Array.Copy(r10ZidReportData.data, 0, r, 2, r10ZidReportData.data.Length);

			// Return the completed report
			return r;
		}

		public static byte[] CreateZidReportCommand(ZidCommandCode commandCode, byte[] reportRecord) {
			ZidReportCommand zidReportCommand = new ZidReportCommand {
				commandCode = (byte) commandCode,
				reportRecord = reportRecord
			};

			byte[] r = new byte[1 + reportRecord.Length];
			r[0] = zidReportCommand.commandCode;
			Array.Copy(zidReportCommand.reportRecord, 0, r, 1, zidReportCommand.reportRecord.Length);

			return r;
		}
	}
}
