/*
 * Turns single ASCII characters into HID key codes and packs keyboard reports into byte frames for
 * sending. The build methods chain three steps: a keyboard payload is wrapped in a report record
 * carrying report type and id, and that record gets a leading command code. The standard path puts
 * a length byte at the head of the record and uses command code 0x02. The R10 path drops the
 * length byte and uses 0x05. The report structs only name the fields; each frame is copied byte by
 * byte into a fresh array.
 */
namespace ObvaRo.Module.RF4CE
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	public partial class ZidUtil
	{
		#region ZID stuff
		public enum ZidCommandCode : byte
		{
			ZID_CMD_GET_REPORT = 0x01,
			ZID_CMD_REPORT_DATA = 0x02,
			ZID_CMD_SET_REPORT = 0x03,
			ZID_CMD_R10_REPORT_DATA = 0x05
		}

		/// <summary>
		/// Values are HID usage codes. HID_NONE is -1, outside the byte range, so it can be told
		/// apart from every real code, including HID_KEYBOARD_RESERVED.
		/// </summary>
		public enum ZidHidCode
		{
			HID_KEYBOARD_RESERVED = 0x00,
			HID_KEYBOARD_A = 0x04,
			HID_KEYBOARD_B = 0x05,
			HID_KEYBOARD_C = 0x06,
			HID_KEYBOARD_D = 0x07,
			HID_KEYBOARD_E = 0x08,
			HID_KEYBOARD_F = 0x09,
			HID_KEYBOARD_G = 0x0A,
			HID_KEYBOARD_H = 0x0B,
			HID_KEYBOARD_I = 0x0C,
			HID_KEYBOARD_J = 0x0D,
			HID_KEYBOARD_K = 0x0E,
			HID_KEYBOARD_L = 0x0F,
			HID_KEYBOARD_M = 0x10,
			HID_KEYBOARD_N = 0x11,
			HID_KEYBOARD_O = 0x12,
			HID_KEYBOARD_P = 0x13,
			HID_KEYBOARD_Q = 0x14,
			HID_KEYBOARD_R = 0x15,
			HID_KEYBOARD_S = 0x16,
			HID_KEYBOARD_T = 0x17,
			HID_KEYBOARD_U = 0x18,
			HID_KEYBOARD_V = 0x19,
			HID_KEYBOARD_W = 0x1A,
			HID_KEYBOARD_X = 0x1B,
			HID_KEYBOARD_Y = 0x1C,
			HID_KEYBOARD_Z = 0x1D,
			HID_KEYBOARD_1 = 0x1E,
			HID_KEYBOARD_2 = 0x1F,
			HID_KEYBOARD_3 = 0x20,
			HID_KEYBOARD_4 = 0x21,
			HID_KEYBOARD_5 = 0x22,
			HID_KEYBOARD_6 = 0x23,
			HID_KEYBOARD_7 = 0x24,
			HID_KEYBOARD_8 = 0x25,
			HID_KEYBOARD_9 = 0x26,
			HID_KEYBOARD_0 = 0x27,
			HID_KEYBOARD_RETURN = 0x28,
			HID_KEYBOARD_BACKSPACE = 0x2A,
			HID_KEYBOARD_TAB = 0x2B,
			HID_KEYBOARD_SPACEBAR = 0x2C,
			HID_KEYBOARD_CAPS_LOCK = 0x39,
			HID_KEYBOARD_DELETE = 0x4C,
			HID_KEYBOARD_RIGHT_ARROW = 0x4F,
			HID_KEYBOARD_LEFT_ARROW = 0x50,
			HID_KEYBOARD_DOWN_ARROW = 0x51,
			HID_KEYBOARD_UP_ARROW = 0x52,
			HID_KEYBOARD_LEFT_SHIFT = 0xE1,
			HID_KEYBOARD_LEFT_ALT = 0xE2,
			HID_MOUSE_BUTTON_LEFT = 0xFD,
			HID_MOUSE_BUTTON_MIDDLE = 0xFE,
			HID_MOUSE_BUTTON_RIGHT = 0xFF,
			HID_NONE = -1
		}

		// Create a map of ascii characters to HID codes
		private static readonly IDictionary<char, ZidHidCode> asciiZidHidCodeMap =
				new Dictionary<char, ZidHidCode>
				{
					{'0', ZidHidCode.HID_KEYBOARD_0},
					{'\r', ZidHidCode.HID_KEYBOARD_RETURN},
					{'\b', ZidHidCode.HID_KEYBOARD_BACKSPACE},
					{' ', ZidHidCode.HID_KEYBOARD_SPACEBAR}
				};

		/// <summary>
		/// Letters map by offset from 4, so case is lost: 'c' and 'C' both give 2 + 4 = 6,
		/// HID_KEYBOARD_C. Digits '1' to '9' give 30 to 38, so '5' gives 4 + 30 = 34,
		/// HID_KEYBOARD_5. Carriage return, backspace and space come from the map, and any other
		/// character gives HID_NONE.
		/// </summary>
		public static ZidHidCode AsciiCharToZidHidCode(char keyChar)
		{
			if (keyChar >= 'a' && keyChar <= 'z')
			{
				return (ZidHidCode) (keyChar - 'a' + 4);
			}
			if (keyChar >= 'A' && keyChar <= 'Z')
			{
				return (ZidHidCode) (keyChar - 'A' + 4);
			}
			if (keyChar >= '1' && keyChar <= '9') // 0 needs handling seperately as it is not contiguous with 1-9
			{
				return (ZidHidCode) (keyChar - '1' + 30);
			}

			return asciiZidHidCodeMap.ContainsKey(keyChar) ? asciiZidHidCodeMap[keyChar] : ZidHidCode.HID_NONE;
		}

		public enum ZidReportId : byte
		{
			ZID_STD_REPORT_NONE = 0x00,
			ZID_STD_REPORT_MOUSE = 0x01,
			ZID_STD_REPORT_KEYBOARD = 0x02,
			ZID_STD_REPORT_CONTACT_DATA = 0x03,
			ZID_STD_REPORT_GESTURE_TAP = 0x04,
			ZID_STD_REPORT_GESTURE_SCROLL = 0x05,
			ZID_STD_REPORT_GESTURE_PINCH = 0x06,
			ZID_STD_REPORT_GESTURE_ROTATE = 0x07,
			ZID_STD_REPORT_GESTURE_SYNC = 0x08,
			ZID_STD_REPORT_TOUCH_SENSOR_PROPERTIES = 0x09,
			ZID_STD_REPORT_TAP_SUPPORT_PROPERTIES = 0x0A
		}

		public enum ZidReportType : byte
		{
			ZID_REPORT_TYPE_IN = 0x01,
			ZID_REPORT_TYPE_OUT = 0x02,
			ZID_REPORT_TYPE_FEATURE = 0x03
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ZidReportCommand
		{
			public byte commandCode;
			public byte[] reportRecord;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ZidReportData
		{
			public byte length;
			public byte type;
			public byte id;
			public byte[] data;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct R10ZidReportData
		{
			public byte type;
			public byte id;
			public byte[] data;
		}

		/// <summary>
		/// Eight bytes with no padding: modifiers, a reserved byte and six key slots.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public unsafe struct ZidKeyboardData
		{
			public byte modifiers;
			public byte reserved;
			public fixed byte keys[6];
		}

		/// <summary>
		/// Same as the standard keyboard payload without the reserved byte, so seven bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public unsafe struct R10ZidKeyboardData
		{
			public byte modifiers;
			public fixed byte keys[6];
		}

		/// <summary>
		/// Builds an input report with the keyboard id, so the frame reads command 0x02, length,
		/// type 0x01, id 0x02, then the keyboard payload.
		/// </summary>
		public static byte[] BuildZidKeyboardReportData(ZidHidCode zidHidCode)
		{
			var zidKeyboardData = CreateZidKeyboardData(zidHidCode);
			var zidReportData = CreateZidReportData(ZidReportType.ZID_REPORT_TYPE_IN,
																							ZidReportId.ZID_STD_REPORT_KEYBOARD,
																							zidKeyboardData);
			return CreateZidReportCommand(ZidCommandCode.ZID_CMD_REPORT_DATA, zidReportData);
		}

		public static byte[] BuildR10ZidKeyboardReportData(ZidHidCode zidHidCode)
		{
			var zidKeyboardData = CreateR10ZidKeyboardData(zidHidCode);
			var zidReportData = CreateR10ZidReportData(ZidReportType.ZID_REPORT_TYPE_IN,
					ZidReportId.ZID_STD_REPORT_KEYBOARD,
					zidKeyboardData);
			return CreateZidReportCommand(ZidCommandCode.ZID_CMD_R10_REPORT_DATA, zidReportData);
		}

		/// <summary>
		/// The length byte counts type, id and data but not itself, so the array is one byte
		/// longer. For example, 8 data bytes give length 10 and an 11-byte array [10, type, id,
		/// d0..d7]. With more than 253 data bytes the byte length wraps, the array comes out too
		/// short and Array.Copy throws.
		/// </summary>
		public static byte[] CreateZidReportData(ZidReportType reportType, ZidReportId reportId, byte[] data)
		{
			var zidReportData = new ZidReportData {length = (byte) (data.Length + 2), type = (byte) reportType, id = (byte) reportId, data = data};

			var reportBytes = new byte[zidReportData.length + 1];

			reportBytes[0] = zidReportData.length;
			reportBytes[1] = zidReportData.type;
			reportBytes[2] = zidReportData.id;
			Array.Copy(zidReportData.data, 0, reportBytes, 3, zidReportData.data.Length);

			return reportBytes;
		}

		/// <summary>
		/// Carries no length byte, so 7 data bytes give a 9-byte array [type, id, d0..d6].
		/// </summary>
		public static byte[] CreateR10ZidReportData(ZidReportType reportType, ZidReportId reportId, byte[] data)
		{
			var zidReportData = new R10ZidReportData {type = (byte)reportType, id = (byte)reportId, data = data};

			var reportBytes = new byte[data.Length + 2];
			reportBytes[0] = zidReportData.type;
			reportBytes[1] = zidReportData.id;
			Array.Copy(zidReportData.data, 0, reportBytes, 2, zidReportData.data.Length);

			return reportBytes;
		}

		/// <summary>
		/// Prepends the command code, so a record of n bytes becomes a frame of n + 1 bytes whose
		/// first byte is the code.
		/// </summary>
		public static byte[] CreateZidReportCommand(ZidCommandCode commandCode, byte[] reportRecord)
		{
			var zidReportCommand = new ZidReportCommand {commandCode = (byte) commandCode, reportRecord = reportRecord};

			var cmdBytes = new byte[1 + reportRecord.Length];

			cmdBytes[0] = zidReportCommand.commandCode;

			Array.Copy(zidReportCommand.reportRecord, 0, cmdBytes, 1, zidReportCommand.reportRecord.Length);

			return cmdBytes;
		}

		#endregion
	}
}
