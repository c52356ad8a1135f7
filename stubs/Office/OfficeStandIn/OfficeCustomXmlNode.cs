/*
 * Stand-in for Office interop: a node of an in-memory custom XML part.
 */
using System.Xml;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// A node of a custom XML part.
    /// </summary>
    public class OfficeCustomXmlNode : CustomXMLNode
    {
        private readonly XmlNode _node;

        public OfficeCustomXmlNode(XmlNode node)
        {
            _node = node;
        }

        public string Text
        {
            get { return _node.InnerText; }
        }

        public CustomXMLNodes ChildNodes
        {
            get { return new OfficeCustomXmlNodes(_node.ChildNodes); }
        }
    }
}
