/*
 * Holds one raw attribute row from a service table (handle, type UUID bytes and value bytes) and
 * turns it into the typed GattAttribute the dual module expects. ConvertToDualBTModuleFormat
 * classifies the row by its two UUID bytes, read low byte first, and by the data length. For any
 * row that is not a declaration, it looks at the previously converted attribute to tell a
 * characteristic value from a descriptor. Callers must therefore convert a service's rows in table
 * order and pass each result into the next call. Include declarations are not classified here,
 * because ServiceTable builds IncludeService for them itself. Three static tables map 16-bit
 * numbers to readable names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    /// <summary>
    /// One attribute row before conversion. Data starts empty but Uuid has no default, so Uuid must
    /// be assigned before ConvertToDualBTModuleFormat runs, because its first test reads
    /// Uuid.Count.
    /// </summary>
    public class Attribute
    {
        private readonly Encoding enc = Encoding.ASCII;

        public Attribute()
        {
            // A freshly built attribute has zero data bytes, so a service declaration converts to
            // an empty 128-bit UUID and a value or descriptor converts to an empty value array
            // rather than null.
            Data = new List<byte>();
        }

        /// <summary>
        /// Value bytes of the row. For service declarations they are the service's UUID. For
        /// characteristic declarations they are the properties byte, a two-byte value handle and
        /// the characteristic UUID. Otherwise they are the stored value.
        /// </summary>
        public List<byte> Data { get; set; }
        public byte Permission { get; set; }
        /// <summary>
        /// Two bytes, low byte first, for 16-bit types; the conversion treats any other length as a
        /// 128-bit UUID.
        /// </summary>
        public List<byte> Uuid { get; set; } // Converted to 16 or 128 depending on type.
        /// <summary>
        /// Copied unchanged into whichever GattAttribute the conversion returns.
        /// </summary>
        public ushort Handle { get; set; }

        /// <summary>
        /// Chooses a GattAttribute constructor by matching Uuid against three declaration types,
        /// and otherwise by the type of previousAttribute. The chosen constructor checks the type
        /// again and throws if it does not fit. previousAttribute is the converted form of the row
        /// just before this one in the same service, or null for the first row.
        /// </summary>
        public GattAttribute ConvertToDualBTModuleFormat(GattAttribute previousAttribute)
        {
            // Bytes 0x00,0x28 read low byte first are type 0x2800, the primary service declaration
            // in the descriptions table; here Data holds the service's own UUID.
            if (Uuid.Count == 2 && Uuid[0] == 0x00 && Uuid[1] == 0x28)
            {
                // Two data bytes give a 16-bit service UUID. For example, Data {0x0F, 0x18}
                // becomes 0x180F on a little-endian host, which is Battery Service in the services
                // table.
                if (Data.Count == 2)
                    return new GattAttribute(Handle, GattAttribute.AttributeType.PrimaryService16, BitConverter.ToUInt16(Data.ToArray(), 0));
                // Any other data length is passed through whole as the 128-bit UUID, so a length
                // that is neither 2 nor 16 also lands here.
                return new GattAttribute(Handle, GattAttribute.AttributeType.PrimaryService128, Data.ToArray());
            }
            // 0x2801 is the secondary service declaration; the length test mirrors the primary
            // case.
            if (Uuid.Count == 2 && Uuid[0] == 0x01 && Uuid[1] == 0x28)
            {
                if (Data.Count == 2)
                    return new GattAttribute(Handle, GattAttribute.AttributeType.SecondaryService16, BitConverter.ToUInt16(Data.ToArray(), 0));
                return new GattAttribute(Handle, GattAttribute.AttributeType.SecondaryService128, Data.ToArray());
            }
            // 0x2803 is the characteristic declaration, whose data starts with a properties byte,
            // then a two-byte value handle, then the characteristic UUID.
            if (Uuid.Count == 2 && Uuid[0] == 0x03 && Uuid[1] == 0x28)
            {
                // Five bytes means a 16-bit characteristic UUID at offset 3. For example, Data
                // {0x12, 0x05, 0x00, 0x19, 0x2A} gives properties 0x12 and UUID 0x2A19 on a
                // little-endian host. The value handle in bytes 1 and 2 is not carried over.
                if (Data.Count == 5)
                    return new GattAttribute(Handle, GattAttribute.AttributeType.CharacteristicDeclaration16, BitConverter.ToUInt16(Data.ToArray(), 3), Data[0]);
                // Otherwise everything after the first three bytes becomes the 128-bit UUID, with
                // Data[0] again as the properties byte; Data must hold at least one byte or
                // Data[0] throws.
                return new GattAttribute(Handle, GattAttribute.AttributeType.CharacteristicDeclaration128, Data.Skip(3).ToArray(), Data[0]);
            }

            // A row directly after a characteristic declaration is that characteristic's value.
            // This depends on previousAttribute being the immediately preceding converted entry;
            // passing any other entry would turn values into descriptors or descriptors into
            // values.
            if (previousAttribute != null &&
                (previousAttribute.AttType == GattAttribute.AttributeType.CharacteristicDeclaration128 ||
                previousAttribute.AttType == GattAttribute.AttributeType.CharacteristicDeclaration16))
            {
                // Here the row's own Uuid is the type, read as 16 bits when two bytes long, and
                // Data becomes the stored value.
                if (Uuid.Count == 2)
                    return new GattAttribute(Handle, GattAttribute.AttributeType.CharacteristicValue16, BitConverter.ToUInt16(Uuid.ToArray(), 0), Data.ToArray());
                return new GattAttribute(Handle, GattAttribute.AttributeType.CharacteristicValue128, Uuid.ToArray(), Data.ToArray());
            }

            // Any other row, such as a 0x2902 Client Characteristic Configuration after a value,
            // is a descriptor with the same 16- or 128-bit choice by Uuid length.
            if (Uuid.Count == 2)
                return new GattAttribute(Handle, GattAttribute.AttributeType.CharacteristicDescriptor16, BitConverter.ToUInt16(Uuid.ToArray(), 0), Data.ToArray());
            return new GattAttribute(Handle, GattAttribute.AttributeType.CharacteristicDescriptor128, Uuid.ToArray(), Data.ToArray());
        }


        /// <summary>
        /// Names for 16-bit declaration, descriptor and characteristic types. Most names carry
        /// leading spaces, so declarations, characteristic declarations and the items under them
        /// read as an indented tree. Keys must be distinct, because a repeated key in the
        /// initializer makes initialization of the Attribute type fail with a
        /// TypeInitializationException.
        /// </summary>
        private static Dictionary<ushort, string> descriptions = new Dictionary<ushort, string>()
                                                                     {
                                                                                    { 0x2800, "GATT Primary Service Declaration" },
                                                                                    { 0x2801, "GATT Secondary Service Declaration" },
                                                                                    { 0x2802, "  1GATT Include Declaration" },
                                                                                    { 0x2803, "  GATT Characteristic Declaration" },
                                                                                    { 0x2901, "    Characteristic User Description" },
                                                                                    { 0x2902, "    Client Characteristic Configuration" },
                                                                                    { 0x2907, "    External Report Reference" },
                                                                                    { 0x2908, "    Report Reference" },
                                                                                    { 0x2a00, "    Device Name" },
                                                                                    { 0x2a01, "    Appearance" },
                                                                                    { 0x2a02, "    Peripheral Privacy Flag" },
                                                                                    { 0x2a03, "    Reconnection Address" },
                                                                                    { 0x2a04, "    Peripheral Preferred Connection Parameters" },
                                                                                    { 0x2a05, "    Service Changed" },
                                                                                    { 0x2a19, "    Battery Level" },
                                                                                    { 0x2a23, "    System ID" },
                                                                                    { 0x2a24, "    Model Number String" },
                                                                                    { 0x2a25, "    Serial Number String" },
                                                                                    { 0x2a26, "    Firmware Revision String" },
                                                                                    { 0x2a27, "    Hardware Revision String" },
                                                                                    { 0x2a28, "    Software Revision String" },
                                                                                    { 0x2a29, "    Manufacturer Name String" },
                                                                                    { 0x2a2a, "    IEEE 11073-20601 Regulatory Certification Data List" },
                                                                                    { 0x2a31, "    Scan Refresh" },
                                                                                    { 0x2a4a, "    HID Information" },
                                                                                    { 0x2a4b, "    Report Map" },
                                                                                    { 0x2a4c, "    HID Control Point" },
                                                                                    { 0x2a4D, "    Report" },
                                                                                    { 0x2a4e, "    Protocol Mode" },
                                                                                    { 0x2a4f, "    Scan Interval Window" },
                                                                                    { 0x2a50, "    PnP ID" },
                                                                                    { 0x2aa4, "    Bond Management Control Point" },
                                                                                    { 0x2aa5, "    Bond Management Features" }
                                                                             };

        /// <summary>
        /// Names for values of the Appearance characteristic (0x2A01 in the descriptions table).
        /// Category values are multiples of 0x40, and a category's sub-types follow it; for
        /// example, 0x00C0 is Generic Watch and 0x00C1 is Sports Watch. 0x0000 is Unknown.
        /// </summary>
        private static Dictionary<ushort, string> appearance = new Dictionary<ushort, string>()
                                                                   {
                                                                                    { 0x0000, "Unknown" },
                                                                                    { 0x0040, "Generic Phone" },
                                                                                    { 0x0080, "Generic Computer" },
                                                                                    { 0x00C0, "Generic Watch" },
                                                                                    { 0x00C1, "Watch: Sports Watch" },
                                                                                    { 0x0100, "Generic Clock" },
                                                                                    { 0x0140, "Generic Display" },
                                                                                    { 0x0180, "Generic Remote Control" },
                                                                                    { 0x01c0, "Generic Eye-glasses" },
                                                                                    { 0x0200, "Generic Tag" },
                                                                                    { 0x0240, "Generic Keyring" },
                                                                                    { 0x0280, "Generic Media Player" },
                                                                                    { 0x02c0, "Generic Barcode Scanner" },
                                                                                    { 0x0300, "Generic Thermometer" },
                                                                                    { 0x0301, "Thermometer: Ear" },
                                                                                    { 0x0340, "Generic Heart rate Sensor" },
                                                                                    { 0x0341, "Heart Rate Sensor: Heart Rate Belt" },
                                                                                    { 0x0380, "Generic Blood Pressure" },
                                                                                    { 0x0381, "Blood Pressure: Arm" },
                                                                                    { 0x0382, "Blood Pressure: Wrist" },
                                                                                    { 0x03c0, "Human Interface Device (HID)" },
                                                                                    { 0x03c1, "Keyboard" },
                                                                                    { 0x03c2, "Mouse" },
                                                                                    { 0x03c3, "Joystick" },
                                                                                    { 0x03c4, "Gamepad" },
                                                                                    { 0x03c5, "Digitizer Tablet" },
                                                                                    { 0x03c6, "Card Reader" },
                                                                                    { 0x03c7, "Digital Pen" },
                                                                                    { 0x03c8, "Barcode Scanner" },
                                                                                    { 0x0400, "Generic Glucose Meter" },
                                                                                    { 0x0440, "Generic: Running Walking Sensor" },
                                                                                    { 0x0441, "Running Walking Sensor: In-Shoe" },
                                                                                    { 0x0442, "Running Walking Sensor: On-Shoe" },
                                                                                    { 0x0443, "Running Walking Sensor: On-Hip" },
                                                                                    { 0x0480, "Generic: Cycling" },
                                                                                    { 0x0481, "Cycling: Cycling Computer" },
                                                                                    { 0x0482, "Cycling: Speed Sensor" },
                                                                                    { 0x0483, "Cycling: Cadence Sensor" },
                                                                                    { 0x0484, "Cycling: Power Sensor" },
                                                                                    { 0x0485, "Cycling: Speed and Cadence Sensor" },
                                                                                    { 0x0C40, "Generic: Pulse Oximeter" },
                                                                                    { 0x0C41, "Fingertip: Pulse Oximeter" },
                                                                                    { 0x0C42, "Wrist Worn" },
                                                                                    { 0x0C80, "Generic: Weight Scale" },
                                                                                    { 0x1440, "Generic: Outdoor Sports Activity" },
                                                                                    { 0x1441, "Location Display Device" },
                                                                                    { 0x1442, "Location and Navigation Display Device" },
                                                                                    { 0x1443, "Location Pod" },
                                                                                    { 0x1444, "Location and Navigation Pod" }
                                                                   };

        /// <summary>
        /// Names for 16-bit service UUIDs, the values a 16-bit primary or secondary service
        /// declaration carries in Data. Entries are not in numeric order, which does not matter for
        /// Dictionary lookups.
        /// </summary>
        private static Dictionary<ushort, string> services = new Dictionary<ushort, string>
                                                                 {
                                                                                   { 0x1809, "Health Thermometer" },
                                                                                   { 0x180d, "Heart Rate" },
                                                                                   { 0x180f, "Battery Service" },
                                                                                   { 0x1810, "Blood Pressure" },
                                                                                   { 0x180a, "Device Information" },
                                                                                   { 0x1802, "Immediate Alert" },
                                                                                   { 0x1805, "Current Time Service" },
                                                                                   { 0x1804, "Tx Power" },
                                                                                   { 0x1803, "Link Loss" },
                                                                                   { 0x1811, "Alert Notification Service" },
                                                                                   { 0x1808, "Glucose" },
                                                                                   { 0x1801, "Generic Attribute" },
                                                                                   { 0x1800, "Generic Access" },
                                                                                   { 0x1813, "Scan Parameters" },
                                                                                   { 0x1812, "Human Interface Device" },
                                                                                   { 0x1806, "Reference Time Update Service" },
                                                                                   { 0x180e, "Phone Alert Status Service" },
                                                                                   { 0x1807, "Next DST Change Service" },
                                                                                   { 0x1816, "Cycling Speed and Cadence" },
                                                                                   { 0x1814, "Running Speed and Cadence" },
                                                                                   { 0x1818, "Cycling Power" },
                                                                                   { 0x1819, "Location and Navigation" },
                                                                                   { 0x181a, "Environmental Sensing" },
                                                                                   { 0x181b, "Body Composition" },
                                                                                   { 0x181c, "User Data" },
                                                                                   { 0x181d, "Weight Scale" },
                                                                                   { 0x181e, "Bond Management" },
                                                                                   { 0x181F, "Continuous Glucose Monitoring" },
                                                                                   { 0x1820, "Internet Protocol Support" },
                                                                                   { 0x1821, "Indoor Positioning" },
                                                                                   { 0x1822, "Pulse Oximeter" },
                                                                                   { 0x1815, "Automation IO" }
                                                                 };
    }
}
