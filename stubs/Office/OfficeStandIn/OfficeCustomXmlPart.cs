/*
 * Stand-in for Office interop: a custom XML part of an in-memory workbook: its id, its XML and the
 * namespace of its root element.
 */
using System.Xml;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// A custom XML part.
    /// </summary>
    public class OfficeCustomXmlPart : CustomXMLPart
    {
        private readonly OfficeCustomXmlParts _owner;
        private readonly XmlDocument _document = new XmlDocument();

        public OfficeCustomXmlPart(OfficeCustomXmlParts owner, string id, string xml)
        {
            _owner = owner;
            Id = id;
            _document.XmlResolver = null;
            _document.LoadXml(xml);
        }

        public string Id { get; private set; }

        public string NamespaceURI
        {
            get { return _document.DocumentElement.NamespaceURI; }
        }

        public string XML
        {
            get { return _document.OuterXml; }
        }

        public CustomXMLNode DocumentElement
        {
            get { return new OfficeCustomXmlNode(_document.DocumentElement); }
        }

        public void Delete()
        {
            _owner.Remove(this);
        }
    }
}
