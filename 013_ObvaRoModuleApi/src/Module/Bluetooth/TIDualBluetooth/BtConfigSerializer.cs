/*
 * Converts a Bluetooth configuration to and from plain structs of strings, numbers and lists, and
 * back again. The two top-level methods pass the advertising info, the GATT service table and the
 * key reports to matching overloads. Every byte array goes through BytesToString on the way out
 * and ParseByteString on the way back. When rebuilding a service table, each characteristic value
 * attribute is linked to a declaration already added earlier in the same service, so a declaration
 * must come before its value in the list. On the way back, the address is set only when its string
 * is non-empty.
 */
using System.Collections.Generic;
using System.Linq;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable;
using Attribute = ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Attribute;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth
{
    //Class to serialize/deserialize data structures to/from JSON
    public class BtConfigSerializer
    {
        //Serialize - convert data structures to JSON serializable structs
        public BtConfigData Serialize(Address address, BluetoothTiDualConfigInfo btConfigInfo)
        {
            // Byte arrays become space-separated two-digit uppercase hex, e.g. {0x0A, 0xFF} gives
            // "0A FF". Key reports are written too, so they survive a round trip through this
            // pair of methods.
            return new BtConfigData
            {
                AutoDisconnect = btConfigInfo.AutoDisconnect,
                Address = BytesToString(address.AddressBytes),
                Name = btConfigInfo.Name,
                Description = btConfigInfo.Description,
                TargetModels = btConfigInfo.TargetModels,
                ControllerModels = btConfigInfo.ControllerModels,
                VirtualRcuClass = btConfigInfo.VirtualRcuClass,
                ControllerClass = btConfigInfo.ControllerClass,
                BluetoothType = btConfigInfo.BluetoothType,
                Descriptor = BytesToString(btConfigInfo.Descriptor),
                ServiceName = btConfigInfo.ServiceName,
                DeviceName = btConfigInfo.DeviceName,
                SdpRecord = BytesToString(btConfigInfo.SdpRecord),
                AdvertisingData = Serialize(btConfigInfo.AdvertisingInfo),
                ServiceTable = Serialize(btConfigInfo.ServiceTable),
                KeyReports = btConfigInfo.KeyReports?.Select(k => new KeyReportDataSer
                {
                    KeyName = k.KeyName,
                    Handle = k.Handle,
                    KeyDownReport = BytesToString(k.KeyDownReport),
                    KeyUpReport = BytesToString(k.KeyUpReport)
                }).ToList()
            };
        }

        /// <summary>
        /// Walks each service in order and copies StartHandle, Size and every non-null attribute
        /// into a ServiceData. Every attribute gets type, handle, type UUID and hex value. The
        /// switch below adds only the fields that belong to that attribute type, so the others stay
        /// null in the output.
        /// </summary>
        public List<ServiceData> Serialize(ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.ServiceTable serviceTable)
        {
            var serviceTableData = new List<ServiceData>();
            foreach (var service in serviceTable.Services)
            {
                var serviceData = new ServiceData { StartHandle = service.StartHandle, Size = service.Size, Attributes = new List<AttributeData>()};
                serviceTableData.Add(serviceData);
                // Null entries in a service's attribute list are skipped, so the output can hold
                // fewer attributes than the service has slots.
                foreach (var attribute in service.Attributes.Where(a => a != null))
                {
                    var attributeData = new AttributeData
                    {
                        AttributeType = attribute.AttributeType,
                        Handle = attribute.Handle,
                        TypeUuid = attribute.TypeUuid.ToString(),
                        Value = BytesToString(attribute.Value.ToArray())
                    };
                    
                    // Type-specific extras: service declarations carry ServiceTypeUuid, includes
                    // carry a UUID and two handles, and characteristic values carry Properties.
                    // Descriptor types and any other type fall through with only the common
                    // fields.
                    switch(attribute.AttributeType)
                    {
                        case Attribute.AttributeTypeEnum.PrimaryService16:
                        case Attribute.AttributeTypeEnum.PrimaryService128:
                        case Attribute.AttributeTypeEnum.SecondaryService16:
                        case Attribute.AttributeTypeEnum.SecondaryService128:
                            // A direct cast, so any object tagged with a service declaration type
                            // must be a ServiceDeclarationAttribute, or this throws
                            // InvalidCastException.
                            attributeData.ServiceTypeUuid = ((ServiceDeclarationAttribute) attribute).ServiceTypeUuid.ToString();
                            break;
                        // Declarations store nothing extra, because Deserialize rebuilds their
                        // link to the value attribute by matching handles.
                        case Attribute.AttributeTypeEnum.CharacteristicDeclaration16:
                        case Attribute.AttributeTypeEnum.CharacteristicDeclaration128:
                            break;
                        case Attribute.AttributeTypeEnum.IncludeDefinition:
                            // Unlike the cast above, 'as' is used here, so an object of another
                            // class leaves the include fields null instead of throwing.
                            var includeAttribute = attribute as ServiceIncludeAttribute;
                            if (includeAttribute != null)
                            {
                                attributeData.ServiceTypeUuid = includeAttribute.ServiceTypeUuid.ToString();
                                attributeData.IncludedServiceStartHandle = includeAttribute.ServiceHandle;
                                attributeData.IncludedServiceEndHanlde = includeAttribute.EndGroupHandle;
                            }
                            break;
                        case Attribute.AttributeTypeEnum.CharacteristicValue16:
                        case Attribute.AttributeTypeEnum.CharacteristicValue128:
                            // The properties flags are stored as their integer value, and
                            // Deserialize casts that integer back to the enum.
                            attributeData.Properties = (int) ((CharacteristicValueAttribute) attribute).Properties;
                            break; 
                    }

                    serviceData.Attributes.Add(attributeData);
                }
            }
            return serviceTableData;
        }
        
        /// <summary>
        /// A null or empty buffer becomes "", for example AdvertData {0x02, 0x01} gives "02 01"
        /// while ScanData null gives "".
        /// </summary>
        public AdvertisingData Serialize(Structs.AdvertisingInfo advertisingInfo)
        {
            return new AdvertisingData
            {
                AdvertData = BytesToString(advertisingInfo.AdvertData),
                ScanData = BytesToString(advertisingInfo.ScanData)
            };
        }
        
        //Deserialize - convert JSON deserialized data to data structure
        public BluetoothTiDualConfigInfo Deserialize(BtConfigData btConfigData)
        {
            var btConfigInfo = new BluetoothTiDualConfigInfo
            {
                AutoDisconnect = btConfigData.AutoDisconnect, 
                Name = btConfigData.Name,
                Description = btConfigData.Description,
                TargetModels = btConfigData.TargetModels,
                ControllerModels = btConfigData.ControllerModels,
                VirtualRcuClass = btConfigData.VirtualRcuClass,
                ControllerClass = btConfigData.ControllerClass,
                BluetoothType = btConfigData.BluetoothType,
                Descriptor = ParseByteString(btConfigData.Descriptor),
                ServiceName = btConfigData.ServiceName,
                DeviceName = btConfigData.DeviceName,
                SdpRecord = ParseByteString(btConfigData.SdpRecord),
                AdvertisingInfo = Deserialize(btConfigData.AdvertisingData),
                ServiceTable = Deserialize(btConfigData.ServiceTable),
                KeyReports = Deserialize(btConfigData.KeyReports)
            };
            // An empty or missing address string leaves Address unassigned here, rather than
            // building an Address from an empty byte array.
            if (!string.IsNullOrEmpty(btConfigData.Address))
            {
                btConfigInfo.Address = new Address(ParseByteString(btConfigData.Address));
            }
            return btConfigInfo;
        }
        
        /// <summary>
        /// ParseByteString returns an empty array for a null or empty string, so neither buffer
        /// comes back null.
        /// </summary>
        public Structs.AdvertisingInfo Deserialize(AdvertisingData advertisingData)
        {
            return new Structs.AdvertisingInfo
            {
                AdvertData = ParseByteString(advertisingData.AdvertData),
                ScanData = ParseByteString(advertisingData.ScanData)
            };
        }
        
        /// <summary>
        /// Rebuilds services in list order, each constructed with its stored Size and StartHandle.
        /// Each attribute is created as the class that matches its type, given the common fields,
        /// and added through AddAttribute.
        /// </summary>
        public ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.ServiceTable Deserialize(List<ServiceData> serviceTableData)
        {
            var services = new List<ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Service>();
            foreach (var serviceData in serviceTableData)
            {
                var service = new ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Service(serviceData.Size) { StartHandle = serviceData.StartHandle };
                foreach (var attributeData in serviceData.Attributes)
                {
                    // Stays null for an unrecognised type, and such attributes are traced and then
                    // dropped.
                    Attribute attribute = null;
                    switch(attributeData.AttributeType)
                    {
                        case Attribute.AttributeTypeEnum.PrimaryService16:
                        case Attribute.AttributeTypeEnum.PrimaryService128:
                        case Attribute.AttributeTypeEnum.SecondaryService16:
                        case Attribute.AttributeTypeEnum.SecondaryService128:
                            // The service UUID comes back from the string form that Serialize
                            // wrote with ToString.
                            attribute = new ServiceDeclarationAttribute(attributeData.AttributeType) {ServiceTypeUuid = Uuid.CreateFromHexString(attributeData.ServiceTypeUuid)};
                            break;
                        case Attribute.AttributeTypeEnum.IncludeDefinition:
                            var includeAttribute = new ServiceIncludeAttribute {ServiceTypeUuid = Uuid.CreateFromHexString(attributeData.ServiceTypeUuid)};
                            // The include handles are nullable in the data and are copied only
                            // when present.
                            if (attributeData.IncludedServiceStartHandle != null)
                            {
                                includeAttribute.ServiceHandle = attributeData.IncludedServiceStartHandle.Value;
                            }
                            if (attributeData.IncludedServiceEndHanlde != null)
                            {
                                includeAttribute.EndGroupHandle = attributeData.IncludedServiceEndHanlde.Value;
                            }
                            attribute = includeAttribute;
                            break;
                        case Attribute.AttributeTypeEnum.CharacteristicDeclaration16:
                        case Attribute.AttributeTypeEnum.CharacteristicDeclaration128:
                            attribute = new CharacteristicDeclarationAttribute(attributeData.AttributeType);
                            break;
                        case Attribute.AttributeTypeEnum.CharacteristicValue16:
                        case Attribute.AttributeTypeEnum.CharacteristicValue128:
                            // Properties must be present for characteristic value types, because
                            // .Value is read without a check.
                            var characteristicValueAttribute = new CharacteristicValueAttribute(attributeData.AttributeType)
                                {Properties = (CharacteristicValueAttribute.GattCharacteristicProperties) attributeData.Properties.Value};
                            // Searches only the attributes already added to this service for a
                            // declaration whose value handle equals this attribute's Handle. For
                            // example, a declaration that reports value handle 17 pairs with a
                            // value attribute whose Handle is 17. A value listed before its
                            // declaration, or with no matching handle, stays unlinked.
                            var characteristicDeclarationAttribute = service.Attributes.OfType<CharacteristicDeclarationAttribute>().FirstOrDefault(a => a.GetCharacteristicValueHandle() == attributeData.Handle);
                            if (characteristicDeclarationAttribute != null)
                            {
                                characteristicDeclarationAttribute.CharacteristicValue = characteristicValueAttribute;
                            }
                            attribute = characteristicValueAttribute;
                            break;
                        case Attribute.AttributeTypeEnum.CharacteristicDescriptor16:
                        case Attribute.AttributeTypeEnum.CharacteristicDescriptor128:
                            attribute = new CharacteristicDescriptorAttribute(attributeData.AttributeType);
                            break;
                        default:
                            // The attribute is written to the Bluetooth trace at error level and
                            // skipped, and the rest of the service still loads.
                            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, $"Unable to deserialize attribute of type {attributeData.AttributeType}.", "BLUETOOTH");
                            break;
                    }

                    // The common fields are filled after the switch so that they are set the same
                    // way for every constructed type.
                    if (attribute != null)
                    {
                        attribute.Handle = attributeData.Handle;
                        attribute.TypeUuid = Uuid.CreateFromHexString(attributeData.TypeUuid);
                        // Value is kept as a List<byte>, which is why Serialize calls ToArray on
                        // it.
                        attribute.Value = ParseByteString(attributeData.Value).ToList();
                        service.AddAttribute(attribute);
                    }
                }
                services.Add(service);
            }

            return new ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.ServiceTable{ Services = services};
        }
        
        /// <summary>
        /// A null list yields an empty array rather than null.
        /// </summary>
        public Structs.KeyReportData[] Deserialize(List<KeyReportDataSer> keyReports)
        {
            var keyReportsList = new List<Structs.KeyReportData>();
            if (keyReports == null) return keyReportsList.ToArray();
            foreach (var keyReportData in keyReports)
            {
                keyReportsList.Add(new Structs.KeyReportData
                {
                    KeyName = keyReportData.KeyName,
                    Handle = keyReportData.Handle,
                    KeyDownReport = ParseByteString(keyReportData.KeyDownReport),
                    KeyUpReport = ParseByteString(keyReportData.KeyUpReport)
                });
            }
            return keyReportsList.ToArray();
        }

        /// <summary>
        /// Mirror structs holding only strings, numbers and lists, with every byte buffer held as a
        /// hex string.
        /// </summary>
        public struct BtConfigData
        {
            public int AutoDisconnect { get; set; }
            public string Address { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public List<string> TargetModels { get; set; }
            public List<string> ControllerModels { get; set; }
            public string VirtualRcuClass { get; set; }
            public string ControllerClass { get; set; }
            public BluetoothTiDualConfigInfo.BluetoothTypeEnum BluetoothType { get; set; }
            public string Descriptor  { get; set; }
            public string ServiceName  { get; set; }
            public string DeviceName  { get; set; }
            public string SdpRecord { get; set; }
            public AdvertisingData AdvertisingData { get; set; }
            public List<ServiceData> ServiceTable { get; set; }
            public List<KeyReportDataSer> KeyReports { get; set; }
        }

        public struct ServiceData
        {
            public ushort StartHandle { get; set; }
            public ushort Size { get; set; }
            public List<AttributeData> Attributes { get; set; }
        }

        /// <summary>
        /// The nullable members apply only to some attribute types, and null means the field does
        /// not apply.
        /// </summary>
        public struct AttributeData
        {
            public Attribute.AttributeTypeEnum AttributeType { get; set; }
            public ushort Handle { get; set; }
            public string TypeUuid { get; set; }
            public string Value { get; set; }
            public int? Properties { get; set; }
            public string ServiceTypeUuid { get; set; }
            public ushort? IncludedServiceStartHandle { get; set; }
            /// <summary>
            /// Named IncludedServiceEndHanlde, and Serialize and Deserialize both use this exact
            /// name.
            /// </summary>
            public ushort? IncludedServiceEndHanlde { get; set; }
        }

        public struct AdvertisingData
        {
            public string AdvertData { get; set; }
            public string ScanData { get; set; }
        }
        
        /// <summary>
        /// Key report with both reports held as hex strings.
        /// </summary>
        public struct KeyReportDataSer
        {
            public string KeyName { get; set; }
            public ushort Handle { get; set; }
            public string KeyDownReport { get; set; }
            public string KeyUpReport { get; set; }
        }
        
        //Utility functions
        public static string BytesToString(byte[] byteData)
        {
            // Null and empty both become "", so a null array comes back from ParseByteString as an
            // empty array.
            if (byteData == null || byteData.Length == 0) return "";
            return string.Join(" ", byteData.Select(b => b.ToString("X2")));            
        }

        public static byte[] ParseByteString(string hexStr)
        {
            // Splits on single spaces and parses each token as a hex byte, so "0A FF" gives {0x0A,
            // 0xFF}. A double or trailing space yields an empty token, and byte.Parse throws
            // FormatException on it.
            return string.IsNullOrEmpty(hexStr) ? new byte[0] : hexStr.Split(' ').Select(s => byte.Parse(s, System.Globalization.NumberStyles.HexNumber)).ToArray();
        }
    }
}
