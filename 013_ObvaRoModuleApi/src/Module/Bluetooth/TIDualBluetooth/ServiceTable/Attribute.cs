/*
 * Models one GATT attribute of a service table and converts it between a raw byte form and
 * readable text. FromRaw reads a type byte followed by a payload and builds the matching subclass.
 * It fills in the UUID and handle, then links the result into the given Service or to an attribute
 * parsed earlier. GetRaw and its overrides write a header of handle, type byte and a fixed byte 3,
 * and each subclass appends its own fields after it. Description, Interpretation and ValueStr use
 * the 16-bit type UUID, the value and three static tables to produce display text. FromRaw keeps
 * the properties byte of the last characteristic declaration in a static field, so a declaration
 * must be parsed before the value that belongs to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    /// <summary>
    /// Base for every attribute kind. AttributeType has no setter, so the parameterless constructor
    /// leaves it at its default value, PrimaryService16.
    /// </summary>
    public class Attribute
    {
        /// <summary>
        /// Names for attribute type UUIDs, keyed by the 16-bit value written in decimal. For
        /// example, 10240 is 0x2800, the key that the Interpretation switch tests for a primary
        /// service declaration. Leading spaces indent each name by nesting level: service
        /// declarations have none, include and characteristic declarations have two, and
        /// characteristic-level entries have four. Only Description uses this table.
        /// </summary>
        private static readonly Dictionary<ushort, string> descriptions = new Dictionary<ushort, string>
        {
            {10240, "GATT Primary Service Declaration"},
            {10241, "GATT Secondary Service Declaration"},
            {10242, "  GATT Include Declaration"},
            {10243, "  GATT Characteristic Declaration"},
            {10497, "    Characteristic User Description"},
            {10498, "    Client Characteristic Configuration"},
            {10503, "    External Report Reference"},
            {10504, "    Report Reference"},
            {10752, "    Device Name"},
            {10753, "    Appearance"},
            {10754, "    Peripheral Privacy Flag"},
            {10755, "    Reconnection Address"},
            {10756, "    Peripheral Preferred Connection Parameters"},
            {10757, "    Service Changed"},
            {10777, "    Battery Level"},
            {10787, "    System ID"},
            {10788, "    Model Number String"},
            {10789, "    Serial Number String"},
            {10790, "    Firmware Revision String"},
            {10791, "    Hardware Revision String"},
            {10792, "    Software Revision String"},
            {10793, "    Manufacturer Name String"},
            {10794, "    IEEE 11073-20601 Regulatory Certification Data List"},
            {10801, "    Scan Refresh"},
            {10826, "    HID Information"},
            {10827, "    Report Map"},
            {10828, "    HID Control Point"},
            {10829, "    Report"},
            {10830, "    Protocol Mode"},
            {10831, "    Scan Interval Window"},
            {10832, "    PnP ID"},
            {10916, "    Bond Management Control Point"},
            {10917, "    Bond Management Features"},
        };

        /// <summary>
        /// Appearance names keyed by the little-endian 16-bit value that Interpretation reads from
        /// an Appearance attribute's first two bytes. A value not in the table gives a null
        /// interpretation.
        /// </summary>
        private static readonly Dictionary<ushort, string> appearance = new Dictionary<ushort, string>
        {
            {0, "Unknown"},
            {64, "Generic Phone"},
            {128, "Generic Computer"},
            {192, "Generic Watch"},
            {193, "Watch: Sports Watch"},
            {256, "Generic Clock"},
            {320, "Generic Display"},
            {384, "Generic Remote Control"},
            {448, "Generic Eye-glasses"},
            {512, "Generic Tag"},
            {576, "Generic Keyring"},
            {640, "Generic Media Player"},
            {704, "Generic Barcode Scanner"},
            {768, "Generic Thermometer"},
            {769, "Thermometer: Ear"},
            {832, "Generic Heart rate Sensor"},
            {833, "Heart Rate Sensor: Heart Rate Belt"},
            {896, "Generic Blood Pressure"},
            {897, "Blood Pressure: Arm"},
            {898, "Blood Pressure: Wrist"},
            {960, "Human Interface Device (HID)"},
            {961, "Keyboard"},
            {962, "Mouse"},
            {963, "Joystick"},
            {964, "Gamepad"},
            {965, "Digitizer Tablet"},
            {966, "Card Reader"},
            {967, "Digital Pen"},
            {968, "Barcode Scanner"},
            {1024, "Generic Glucose Meter"},
            {1088, "Generic: Running Walking Sensor"},
            {1089, "Running Walking Sensor: In-Shoe"},
            {1090, "Running Walking Sensor: On-Shoe"},
            {1091, "Running Walking Sensor: On-Hip"},
            {1152, "Generic: Cycling"},
            {1153, "Cycling: Cycling Computer"},
            {1154, "Cycling: Speed Sensor"},
            {1155, "Cycling: Cadence Sensor"},
            {1156, "Cycling: Power Sensor"},
            {1157, "Cycling: Speed and Cadence Sensor"},
            {3136, "Generic: Pulse Oximeter"},
            {3137, "Fingertip: Pulse Oximeter"},
            {3138, "Wrist Worn"},
            {3200, "Generic: Weight Scale"},
            {5184, "Generic: Outdoor Sports Activity"},
            {5185, "Location Display Device"},
            {5186, "Location and Navigation Display Device"},
            {5187, "Location Pod"},
            {5188, "Location and Navigation Pod"},
        };

        /// <summary>
        /// Service names keyed by 16-bit service UUID, for example 6144 is 0x1800. Interpretation
        /// looks up the ServiceTypeUuid of service declarations and include attributes here.
        /// </summary>
        private static readonly Dictionary<ushort, string> services = new Dictionary<ushort, string>
        {
            {6161, "Alert Notification Service"},
            {6165, "Automation IO"},
            {6159, "Battery Service"},
            {6160, "Blood Pressure"},
            {6171, "Body Composition"},
            {6174, "Bond Management"},
            {6175, "Continuous Glucose Monitoring"},
            {6149, "Current Time Service"},
            {6168, "Cycling Power"},
            {6166, "Cycling Speed and Cadence"},
            {6154, "Device Information"},
            {6170, "Environmental Sensing"},
            {6144, "Generic Access"},
            {6145, "Generic Attribute"},
            {6152, "Glucose"},
            {6153, "Health Thermometer"},
            {6157, "Heart Rate"},
            {6162, "Human Interface Device"},
            {6146, "Immediate Alert"},
            {6177, "Indoor Positioning"},
            {6176, "Internet Protocol Support"},
            {6147, "Link Loss"},
            {6169, "Location and Navigation"},
            {6151, "Next DST Change Service"},
            {6158, "Phone Alert Status Service"},
            {6178, "Pulse Oximeter"},
            {6150, "Reference Time Update Service"},
            {6164, "Running Speed and Cadence"},
            {6163, "Scan Parameters"},
            {6148, "Tx Power"},
            {6172, "User Data"},
            {6173, "Weight Scale"},
        };

        /// <summary>
        /// Properties byte of the most recently parsed characteristic declaration. It is static, so
        /// every FromRaw call across all service tables shares it, and FromRaw applies it to
        /// whichever characteristic value comes next. A value parsed before any declaration gets 0,
        /// meaning no properties.
        /// </summary>
        private static byte cvaProps;

        /// <summary>
        /// ASCII decoding for string-valued characteristics in Interpretation. Bytes above 0x7F
        /// come out as '?'.
        /// </summary>
        private readonly Encoding enc = Encoding.ASCII;

        private List<byte> valueBytes;

        public Attribute()
        {
        }

        public Attribute(AttributeTypeEnum attributeType)
        {
            AttributeType = attributeType;
        }

        public AttributeTypeEnum AttributeType { get; }

        public ushort Handle { get; set; }

        public Uuid TypeUuid { get; set; }

        public List<byte> XmlUuid { get; set; }

        public byte Permission { get; set; }

        /// <summary>
        /// Never returns null. The first read creates and stores an empty list, so callers can add
        /// to it directly. Assigning null drops the list, and the next read makes a fresh one.
        /// </summary>
        public virtual List<byte> Value
        {
            get => valueBytes ?? (valueBytes = new List<byte>());
            set => valueBytes = value;
        }

        /// <summary>
        /// Hex dump of Value, with each byte as two upper-case digits followed by a space. For
        /// example, {0x01, 0xAB} gives "01 AB " with a trailing space, and an empty Value gives an
        /// empty string.
        /// </summary>
        public virtual string ValueStr
        {
            get
            {
                var sb = new StringBuilder();
                Value.ForEach(b => { sb.Append($"{b:X2} "); });
                return sb.ToString();
            }
        }

        /// <summary>
        /// Name of the attribute type, taken from the descriptions table. TypeUuid must be set. A
        /// UUID longer than two bytes is 128-bit and has no table entry.
        /// </summary>
        public string Description
        {
            get
            {
                if (TypeUuid.Value.Length > 2)
                {
                    return "Unknown";
                }

                // The two bytes are little-endian: {0x03, 0x28} gives 0x03 + 0x2800 = 0x2803 =
                // 10243, which maps to "  GATT Characteristic Declaration".
                var uuid = (ushort)(TypeUuid.Value[0] + (TypeUuid.Value[1] << 8));
                if (descriptions.TryGetValue(uuid, out var description))
                {
                    return description;
                }

                return "Unknown";
            }
        }

        /// <summary>
        /// Common header of the raw form: the handle as two bytes in the machine's byte order from
        /// BitConverter, then the type byte, then a fixed byte 3. The base attribute writes nothing
        /// else; each subclass calls this and appends its own payload.
        /// </summary>
        public virtual List<byte> GetRaw()
        {
            var buffer = new List<byte>();
            buffer.AddRange(BitConverter.GetBytes(Handle));
            buffer.Add((byte)AttributeType);
            buffer.Add(3);
            return buffer;
        }

        /// <summary>
        /// Builds an attribute from data whose first byte is an AttributeTypeEnum value and whose
        /// remaining bytes are the type-specific payload. Returns null for null or empty data, and
        /// for any type byte without a case here, including both descriptor types. Side effects: a
        /// service declaration becomes service.ServiceDeclaration, a characteristic declaration
        /// overwrites cvaProps, and a characteristic value is linked to the declaration one handle
        /// below it.
        /// </summary>
        public static Attribute FromRaw(ServiceTable serviceTable, Service service, ushort handle, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            Attribute att = null;
            // The cast does not check the range, so the enum's member order is the wire format.
            var type = (AttributeTypeEnum)data[0];
            switch (type)
            {
                // Primary or secondary service definition
                case AttributeTypeEnum.PrimaryService16:
                case AttributeTypeEnum.PrimaryService128:
                case AttributeTypeEnum.SecondaryService16:
                case AttributeTypeEnum.SecondaryService128:
                    // The whole remainder of data is taken as the service UUID, so its length, 2
                    // or 16 bytes, is whatever the caller sent.
                    var serviceDecl = new ServiceDeclarationAttribute(type)
                    {
                        ServiceTypeUuid = new Uuid(data.Skip(1).ToArray())
                    };
                    service.ServiceDeclaration = serviceDecl;
                    att = serviceDecl;
                    break;

                // Service Include Definition
                case AttributeTypeEnum.IncludeDefinition:
                    var includeAttribute = new ServiceIncludeAttribute();
                    // Bytes 1-4 hold the Id of the included service in machine byte order, the
                    // same bytes that ServiceIncludeAttribute.GetRaw writes. Data shorter than
                    // five bytes makes ToInt32 throw.
                    var includeServiceId = BitConverter.ToInt32(data, 1);
                    var includeService =
                        serviceTable.Services.FirstOrDefault(s => s.Id == includeServiceId);
                    // The included service must already be in serviceTable. If no Id matches, the
                    // attribute keeps zero handles and a null UUID and service.
                    if (includeService != null)
                    {
                        includeAttribute.IncludeService = includeService;
                        includeAttribute.ServiceTypeUuid = includeService.ServiceDeclaration.ServiceTypeUuid;
                        includeAttribute.ServiceHandle = includeService.StartHandle;
                        includeAttribute.EndGroupHandle = includeService.EndHandle;
                    }

                    att = includeAttribute;
                    break;

                // Characteristic Declaration
                case AttributeTypeEnum.CharacteristicDeclaration16:
                case AttributeTypeEnum.CharacteristicDeclaration128:
                    att = new CharacteristicDeclarationAttribute(type);
                    // Byte 1 is the properties bit field, kept for the characteristic value parsed
                    // next.
                    cvaProps = data[1];
                    break;

                // Characteristic Value
                case AttributeTypeEnum.CharacteristicValue16:
                case AttributeTypeEnum.CharacteristicValue128:
                    var valueAtt = new CharacteristicValueAttribute(type)
                    {
                        Properties = (CharacteristicValueAttribute.GattCharacteristicProperties)cvaProps
                    };
                    // The type byte fixes the UUID length. For example, data {7, 0x00, 0x2A, 0x41,
                    // 0x42} is CharacteristicValue16, so len is 2, TypeUuid is {0x00, 0x2A} and
                    // Value is {0x41, 0x42}.
                    var len = type == AttributeTypeEnum.CharacteristicValue16 ? 2 : 16;
                    valueAtt.TypeUuid = new Uuid(data.Skip(1).Take(len).ToArray());
                    valueAtt.Value = data.Skip(len + 1).ToList();

                    // find the Characteristic Declaration that goes with this value
                    var charDeclAtt = service.Attributes.OfType<CharacteristicDeclarationAttribute>()
                        .FirstOrDefault(a => a.Handle == handle - 1);
                    if (charDeclAtt != null)
                    {
                        // tell the Characteristic Declaration about us
                        charDeclAtt.CharacteristicValue = valueAtt;
                    }

                    att = valueAtt;
                    break;
            }

            if (att != null)
            {
                // The handle is applied here for every kind after construction, so the subclass
                // constructors do not need to take it.
                att.Handle = handle;
                if (att.Value == null)
                {
                    att.Value = data.Skip(1).ToList();
                }
            }

            return att;
        }

        /// <summary>
        /// Readable meaning of Value for a few well-known 16-bit type UUIDs. 128-bit types and
        /// unlisted types give an empty string. For service, include and appearance lookups, a
        /// missing table entry sets interp to null through TryGetValue, so the result can be null,
        /// or just "=&gt; " for includes.
        /// </summary>
        public string Interpretation
        {
            get
            {
                var interp = "";

                if (!TypeUuid.IsUuid16)
                {
                    return interp;
                }

                switch (TypeUuid.UShortValue)
                {
                    // Only primary service declarations are looked up. A secondary declaration,
                    // 0x2801, falls through to the empty result.
                    case 0x2800: // Primary Service Declaration
                        if (this is ServiceDeclarationAttribute serviceDeclaration)
                        {
                            services.TryGetValue(serviceDeclaration.ServiceTypeUuid.UShortValue, out interp);
                        }

                        break;

                    case 0x2802: // Include Declaration
                        if (this is ServiceIncludeAttribute attribute)
                        {
                            services.TryGetValue(attribute.ServiceTypeUuid.UShortValue, out interp);
                            interp = "=> " + interp;
                        }

                        break;

                    // The report map is not decoded; a fixed hint text is returned instead.
                    case 0x2A4B: // Report Map
                        interp = "Use http://eleccelerator.com/usbdescreqparser/";
                        break;

                    case 0x2901: // Characteristic User Description
                    case 0x2A00: // Device Name
                    case 0x2A24: // Model Number String
                    case 0x2A25: // Serial Number String
                    case 0x2A26: // Firmware Revision String
                    case 0x2A27: // Hardware Revision String
                    case 0x2A28: // Software Revision String
                    case 0x2A29: // Manufacturer Name String
                        interp = enc.GetString(Value.ToArray());
                        break;

                    case 0x2A01: // Appearance:
                        if (Value.Count >= 2)
                        {
                            // Little-endian: {0xC1, 0x00} gives 193, which maps to "Watch: Sports
                            // Watch". A Value with fewer than two bytes leaves the empty string.
                            var appVal = (ushort)(Value[0] + (Value[1] << 8));
                            appearance.TryGetValue(appVal, out interp);
                        }

                        break;

                    case 0x2803: // Characteristic Declaration
                        if (Value.Count > 0)
                        {
                            // Value[0] is the properties byte. Each set bit adds its abbreviation
                            // in bit order, and the raw byte follows in hex, so 0x12 gives "Rd Nfy
                            // 0x12". The masks are the same as the GattCharacteristicProperties
                            // values.
                            var charProps = Value[0];
                            if ((charProps & 0x01) == 0x01)
                            {
                                interp += "BCst ";
                            }

                            if ((charProps & 0x02) == 0x02)
                            {
                                interp += "Rd ";
                            }

                            if ((charProps & 0x04) == 0x04)
                            {
                                interp += "Wwr ";
                            }

                            if ((charProps & 0x08) == 0x08)
                            {
                                interp += "Wr ";
                            }

                            if ((charProps & 0x10) == 0x10)
                            {
                                interp += "Nfy ";
                            }

                            if ((charProps & 0x20) == 0x20)
                            {
                                interp += "Ind ";
                            }

                            if ((charProps & 0x40) == 0x40)
                            {
                                interp += "AuthWr ";
                            }

                            if ((charProps & 0x80) == 0x80)
                            {
                                interp += "ExProp ";
                            }

                            interp += "0x" + charProps.ToString("X2");
                        }

                        break;
                }

                return interp;
            }
        }

        /// <summary>
        /// These tests read AttributeType, not TypeUuid, so they reflect the type given at
        /// construction.
        /// </summary>
        public bool IsPrimaryService => AttributeType == AttributeTypeEnum.PrimaryService16 ||
                                        AttributeType == AttributeTypeEnum.PrimaryService128;

        public bool IsInclude => AttributeType == AttributeTypeEnum.IncludeDefinition;

        public bool IsCharacteristicDeclaration => AttributeType == AttributeTypeEnum.CharacteristicDeclaration16 ||
                                                   AttributeType ==
                                                   AttributeTypeEnum.CharacteristicDeclaration128;

        public bool IsCharacteristicValue =>
            AttributeType == AttributeTypeEnum.CharacteristicValue16 ||
            AttributeType == AttributeTypeEnum.CharacteristicValue128;

        public bool IsCharacteristicDescriptor => AttributeType == AttributeTypeEnum.CharacteristicDescriptor16 ||
                                                  AttributeType ==
                                                  AttributeTypeEnum.CharacteristicDescriptor128;

        public override string ToString()
        {
            return $"Attribute: Handle=0x{Handle:X4}, Type Uuid={TypeUuid} ({AttributeType})";
        }

        /// <summary>
        /// Member order sets the numeric values 0-10 that FromRaw reads from the type byte and
        /// GetRaw writes to it. Reordering or inserting members changes the raw format.
        /// </summary>
        public enum AttributeTypeEnum
        {
            PrimaryService16,
            PrimaryService128,
            SecondaryService16,
            SecondaryService128,
            IncludeDefinition,
            CharacteristicDeclaration16,
            CharacteristicDeclaration128,
            CharacteristicValue16,
            CharacteristicValue128,
            CharacteristicDescriptor16,
            CharacteristicDescriptor128,
        }
    }
}
