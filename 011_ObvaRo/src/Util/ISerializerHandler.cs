/*
 * Declares handlers whose signatures match XmlSerializer's UnknownNode and UnknownAttribute
 * events, hidden from COM.
 */
using System.Xml.Serialization;

namespace ObvaRo.Util
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ISerializerHandler
    {
        void UnknownNode(object sender, XmlNodeEventArgs e);
        void UnknownAttribute(object sender, XmlAttributeEventArgs e);
    }
}
