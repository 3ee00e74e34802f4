using System.Xml.Serialization;

namespace ObvaRo.Util.Serialization
{
    /// <summary>
    /// A class that handles events raised when an XmlSerialised object comes across unknown nodes and attributes when deserialisation its state.
    /// </summary>

    public interface IXmlSerializerHandler
    {
        /// <summary>
        /// These signatures match XmlSerializer's UnknownNode and UnknownAttribute handlers, so
        /// both methods can be subscribed directly.
        /// </summary>
        void UnknownNode(object sender, XmlNodeEventArgs e);
        void UnknownAttribute(object sender, XmlAttributeEventArgs e);
    }
}
