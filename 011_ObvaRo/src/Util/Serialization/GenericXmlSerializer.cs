/*
 * Converts objects of the type parameter to and from XML with XmlSerializer, writing to strings or
 * indented files and reading from strings, local files or downloaded data. Every load passes
 * through Deserialize, which first reads the root element name and deserializes only when it
 * matches the name expected for the type. A type mismatch or a failed download is reported in the
 * result object, while a missing local file throws.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace ObvaRo.Util.Serialization
{
    public static class GenericXmlSerializer<T>
    {
        private static void Serialize(T entity, TextWriter textWriter)
        {
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(textWriter, entity);
        }

        private static void Serialize(T entity, XmlWriter xmlWriter)
        {
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(xmlWriter, entity);
        }


        /// <summary>
        /// Returns the first element name reached, which is the document's root, skipping any
        /// declaration or comments before it. Returns null when no element is found. Reading
        /// consumes the wrapped text reader.
        /// </summary>
        private static string GetObjectType(TextReader textReader)
        {
            using (var reader = XmlReader.Create(textReader))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        return reader.Name;
                    }
                }
                return null; // empty xml file
            }
        }

        /// <summary>
        /// Takes a factory because the input is read twice, once for the root name and once to
        /// deserialize, and each read needs a fresh reader.
        /// </summary>
        private static XmlDeserializationResult<T> Deserialize(Func<TextReader> textReaderFactory)
        {
            var retVal = new XmlDeserializationResult<T>();
            using (TextReader textReader = textReaderFactory())
            {
                // The expected root name is "IRPacket" for T = IRPacket and "ArrayOfIRPacket" for
                // T = IRPacket[]. On a mismatch, Object keeps its default while EncounteredType
                // keeps the name that was found.
                retVal.EncounteredType = GetObjectType(textReader);
                // an array is written as ArrayOf<element type>
                if (retVal.EncounteredType != (typeof(T).IsArray ? "ArrayOf" + typeof(T).GetElementType().Name : typeof(T).Name)) // object type matching not succcessful
                {
                    retVal.Successful = false;
                    return retVal;
                }
            }
            var serializer = new XmlSerializer(typeof(T));
            using (TextReader textReader = textReaderFactory())
            {
                using (var reader = XmlReader.Create(textReader))
                {
                    retVal.Successful = true;
                    // Exceptions thrown while deserializing propagate to the caller and are not
                    // recorded in the result.
                    retVal.Object = (T)serializer.Deserialize(reader);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Serialize entity object to string.
        /// </summary>
        public static string ToString(T entity)
        {
            using (var stringWriter = new StringWriter())
            {
                Serialize(entity, stringWriter);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Serialize entity object to file.  Indent set to true for more readable files.
        /// </summary>
        public static void ToFile(T entity, string filePath)
        {
            var xmlSet = new XmlWriterSettings { Indent = true };
            using (var writer = XmlWriter.Create(filePath, xmlSet))
            {
                Serialize(entity, writer);
            }
        }

        /// <summary>
        /// Deserialize xml-formatted string to entity object.
        /// </summary>
        public static XmlDeserializationResult<T> FromString(string entity)
        {
            return Deserialize(() => new StringReader(entity));
        }



        /// <summary>
        /// Deserialize xml-file to entity object.  filePath may be a file or a URL.
        /// </summary>
        public static XmlDeserializationResult<T> FromFile(string filePath)
        {
            // Detect whether its a URL or a local file
            if (Regex.IsMatch(filePath, @"^[a-zA-Z]{2,}://"))
            {
                // The pattern needs two or more letters before ://, so a scheme such as http takes
                // this branch. C:\data\codes.xml has a one-letter drive, so it is read as a file.
                return FromUrl(filePath);
            }
            
            var fileToRead = new FileInfo(filePath);
            if (fileToRead.Exists)
                return Deserialize(() => new StreamReader(filePath));
            throw new Exception("File " + filePath + " doesn't exist.");
        }

        private static XmlDeserializationResult<T> FromUrl(string url)
        {
            byte[] data = null;
            var wc = new WebClient();
            try
            {
                data = wc.DownloadData(url);
            }
            catch
            {
                // A failed download gives Successful false and a null EncounteredType, and the
                // exception is dropped.
                return new XmlDeserializationResult<T> { Successful = false };
            }
            finally
            {
                wc.Dispose();
            }
            // Each factory call wraps the bytes in a new stream, so both reads in Deserialize
            // start from the beginning.
            return Deserialize(() => new StreamReader(new MemoryStream(data)));
        }
    }
}
