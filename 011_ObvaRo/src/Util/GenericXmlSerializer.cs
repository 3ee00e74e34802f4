/*
 * Round-trips one type T through XML with XmlSerializer, writing to a string or a file. Before
 * reading, it checks that the document's root element name equals T's simple class name. Because
 * the first reader is used up by that check, the source is opened again through a factory.
 * FromFile sends scheme-prefixed paths to a download, which then goes through the same check.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace ObvaRo.Util {
    public static class GenericXmlSerializer<T> {
        private static void Serialize(T entity, TextWriter textWriter) {
            var serializer = new XmlSerializer(typeof (T));
            serializer.Serialize(textWriter, entity);
        }

        /// <summary>
        /// Returns the name of the first element, which is the root, including any prefix. Returns
        /// null when the document has no element.
        /// </summary>
        private static string GetObjectType(TextReader textReader) {
            using (var reader = XmlReader.Create(textReader)) {
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.Element) {
                        return reader.Name;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The factory is called twice: once for the root check and once for the deserialization. A
        /// mismatch returns Successful false with the name that was found and a default Object. For
        /// example, root "Config" with T named Settings gives EncounteredType "Config". Malformed
        /// XML throws instead of giving a result.
        /// </summary>
        private static DeserializationResult<T> Deserialize(Func<TextReader> textReaderFactory) {
            var result = new DeserializationResult<T>();
            using (var textReader = textReaderFactory()) {
                result.EncounteredType = GetObjectType(textReader);

                var expectedType = typeof (T).Name;
                if (result.EncounteredType != expectedType) {
                    result.Successful = false;
                    return result;
                }
            }

            var deserializer = new XmlSerializer(typeof (T));
            using (var textReader = textReaderFactory()) {
                using (var reader = XmlReader.Create(textReader)) {
                    result.Successful = true;
                    result.Object = (T) deserializer.Deserialize(reader);
                }
            }
            return result;
        }

        public static string ToString(T entity) {
            using (var textWriter = new StringWriter()) {
                Serialize(entity, textWriter);
                return textWriter.ToString();
            }
        }

        public static void ToFile(T entity, string filePath) {
            using (var textWriter = new StreamWriter(filePath)) {
                Serialize(entity, textWriter);
            }
        }

        public static DeserializationResult<T> FromString(string entity) {
            return Deserialize(() => new StringReader(entity));
        }

        public static DeserializationResult<T> FromFile(string filePath) {
            if (Regex.IsMatch(filePath, "^[a-zA-Z]{2,}://")) {
                return FromUrl(filePath);
            }
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists) {
                return Deserialize(() => new StreamReader(filePath));
            }
            return new DeserializationResult<T>{ Successful = false };
        }

        /// <summary>
        /// Any exception during the download becomes Successful false. The client is disposed in
        /// finally on both paths, and the bytes are then checked and read like a file.
        /// </summary>
        private static DeserializationResult<T> FromUrl(string url) {
            byte[] data = null;
            WebClient webClient = new WebClient();
            try {
                data = webClient.DownloadData(url);
            } catch {
                return new DeserializationResult<T> { Successful = false };
            } finally {
                webClient.Dispose();    
            }
            return Deserialize(() => new StreamReader(new MemoryStream(data)));
        }
    }
}
