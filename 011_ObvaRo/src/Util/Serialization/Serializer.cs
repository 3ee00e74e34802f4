/*
 * Converts IRPacket objects to and from JSON, XML and binary files, and loads and saves AVDeviceDB
 * objects as XML. JSON goes through a separate data object and uses shared camel-case, indented
 * settings. XML is handed to the generic XML serializer after older signal names are renamed.
 * Binary loading resolves each stored type through a binder that accepts only a fixed set of type
 * shapes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.Json;
using ObvaRo.AvDeviceDb;
using ObvaRo.IR;
using ObvaRo.Util.Serialization.DataObjects;

namespace ObvaRo.Util.Serialization
{
    /// <summary>
    /// Serializes the RR database file format.
    /// </summary>    
    public class Serializer
    {
        /// <summary>
        /// Both JSON directions share these options, so names match on write and read. For example,
        /// a property named SomeValue appears as someValue.
        /// </summary>
        private static readonly JsonSerializerOptions serializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };

        /// <summary>
        /// Serializes an irpacket to a json string.
        /// </summary>
        public static string IrPacketToJson(IRPacket irPacket)
        {
            if (irPacket == null)
            {
                throw new ArgumentNullException("irPacket");
            }
            // The packet is copied into a data object, and the data object's properties, not the
            // packet's, define the JSON layout.
            var dataObject = IrPacketDataObject.FromIrPacket(irPacket);
            return JsonSerializer.Serialize(dataObject, serializerOptions);
        }

        /// <summary>
        /// Deserializes a json string to an irpacket
        /// </summary>        
        public static IRPacket IrPacketFromJson(string json)
        {
            var dataObject = JsonSerializer.Deserialize<IrPacketDataObject>(json, serializerOptions);
            return dataObject.ToIrPacket();
        }

        public static IRPacket IrPacketFromJsonFile(string filename)
        {
            return IrPacketFromJson(File.ReadAllText(filename));
        }

        public static void IrPacketToJsonFile(IRPacket irPacket, string filename)
        {
            var json = IrPacketToJson(irPacket);
            File.WriteAllText(filename, json);
        }


        // XML Files :
        public static string IrPacketToXml(IRPacket irPacket)
        {
            return GenericXmlSerializer<IRPacket>.ToString(irPacket);
        }

        public static IRPacket IrPacketFromXml(string xmlData)
        {
            // Text containing FlashCodeSignal anywhere, not only as an element name, gives null
            // without any parse.
            if (xmlData.Contains("FlashCodeSignal"))
            {
                return null;
            }

            xmlData = MapOldSignalObjectsToNew(xmlData);
            
            // If the root element is not IRPacket, the result is unsuccessful and this returns
            // null instead of throwing.
            return GenericXmlSerializer<IRPacket>.FromString(xmlData).Object;
        }

        /// <summary>
        /// Follows the same flow as IrPacketFromXml, applied to the whole text of the file.
        /// </summary>
        public static IRPacket IrPacketFromXmlFile(string filename)
        {
            string xmlData = File.ReadAllText(filename);
            if (xmlData.Contains("FlashCodeSignal"))
            {
                return null;
            }
            xmlData = MapOldSignalObjectsToNew(xmlData);
            return GenericXmlSerializer<IRPacket>.FromString(xmlData).Object;
        }        

        /// <summary>
        /// Serializes an irpacket to a xml file.
        /// </summary>        
        public static void IrPacketToXmlFile(IRPacket irPacket, string filename)
        {
            GenericXmlSerializer<IRPacket>.ToFile(irPacket, filename);
        }

        public static XmlDeserializationResult<AVDeviceDB> AvDeviceDbFromXmlFile(string filename)
        {
            string file = File.ReadAllText(filename);
            // Unlike the IRPacket loaders, this returns the whole result, so callers must check
            // Successful. No FlashCodeSignal check is made here.
            return GenericXmlSerializer<AVDeviceDB>.FromString(MapOldSignalObjectsToNew(file));
        }

        public static void AvDeviceDbToXmlFile(AVDeviceDB avDeviceDb, string filename)
        {
            GenericXmlSerializer<AVDeviceDB>.ToFile(avDeviceDb, filename);
        }

        /// <summary>
        /// In the first XML files to be created, only three ModSignalType objects were present: FlashCodeSignal, ModulatedSignal and
        /// KeyboardModulatedSignal.  This did not give true Object-Orientation as it should have.  For direct IR files, the 
        /// object name was further reduced to 'ObvaRo3ModulatedSignal' and so on.  To preserve compatability, but map these older
        /// names to the new ones, this method is used.
        /// </summary>
        public static string MapOldSignalObjectsToNew(string xmlData)
        {
            // This is a plain text replacement over the whole document, so attribute values and
            // text change as well as element names. For example, an element named
            // ObvaRo3ModulatedSignal becomes ModulatedSignal.
            xmlData = xmlData.Replace("ObvaRo3ModulatedKeyboardSignal", "KeyboardModulatedSignal");
            xmlData = xmlData.Replace("ObvaRo3ModulatedSignal", "ModulatedSignal");
            return xmlData;
        }

        public static void IrPacketToBinaryFile(IRPacket irPacket, string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            var serializer = new BinaryFormatter();
            // FileMode.Create replaces any existing file, and FileShare.None keeps other openers
            // out until writing finishes.
            using (var fileStream = new FileStream(fileInfo.FullName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                serializer.Serialize(fileStream, irPacket);
            }
        }

        public static IRPacket IrPacketFromBinaryFile(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            var serializer = new BinaryFormatter();
            // The binder is consulted for each type named in the stream before that type is used,
            // so a stream naming any type it rejects fails with SerializationException.
            serializer.Binder = new IrPacketBinder();
            using (var fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read))
            {
                return (IRPacket)serializer.Deserialize(fileStream);
            }
        }

        private sealed class IrPacketBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The lookup combines the type and assembly names. Passing false makes an
                // unresolvable name return null, which then fails with the same exception as a
                // disallowed type.
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Type not allowed: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Checks recursively. Arrays are judged by their element type, and generics pass only
            /// when they are List or Nullable over allowed arguments, so List&lt;int&gt; passes and
            /// Dictionary&lt;string,int&gt; fails. Any other type must be a primitive, an enum,
            /// string, one of the listed value types, or a type from IRPacket's own assembly.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    var definition = type.GetGenericTypeDefinition();
                    if (definition != typeof(List<>) && definition != typeof(Nullable<>))
                    {
                        return false;
                    }
                    foreach (var argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
                    || type.Assembly == typeof(IRPacket).Assembly;
            }
        }

    }
}
