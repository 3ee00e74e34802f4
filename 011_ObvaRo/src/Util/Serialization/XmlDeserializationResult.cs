/*
 * Holds an XML load's success flag, object and root element name.
 */
namespace ObvaRo.Util.Serialization
{
    public class XmlDeserializationResult<T>
    {
        public bool Successful { get; set; }
        public T Object { get; set; }
        public string EncounteredType { get; set; }
    }
}
