// Stand-in for WSE 3.0's SoapEnvelope, SoapFilter and SoapFilterResult (the package is not served
// here): a SOAP 1.1 message as a document that filters read and change.
using System.Xml;

namespace Microsoft.Web.Services3
{
    /// <summary>
    /// The message as an XmlDocument; white space is kept, so a signature over it stays valid.
    /// </summary>
    public class SoapEnvelope : XmlDocument
    {
        public const string Namespace = "http://schemas.xmlsoap.org/soap/envelope/";

        public SoapEnvelope()
        {
            PreserveWhitespace = true;
        }

        /// <summary>
        /// The Header element, created before the Body when the message has none.
        /// </summary>
        public XmlElement Header
        {
            get
            {
                var header = Child("Header");
                if (header == null)
                {
                    header = CreateElement(DocumentElement.Prefix, "Header", Namespace);
                    DocumentElement.InsertBefore(header, Body);
                }
                return header;
            }
        }

        public XmlElement Body
        {
            get { return Child("Body"); }
        }

        private XmlElement Child(string name)
        {
            foreach (XmlNode node in DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.LocalName == name && node.NamespaceURI == Namespace)
                    return (XmlElement)node;
            }
            return null;
        }
    }

    public enum SoapFilterResult
    {
        Continue,
        Terminate
    }

    /// <summary>
    /// One step that a message passes through on its way out or in.
    /// </summary>
    public abstract class SoapFilter
    {
        public abstract SoapFilterResult ProcessMessage(SoapEnvelope envelope);
    }
}
