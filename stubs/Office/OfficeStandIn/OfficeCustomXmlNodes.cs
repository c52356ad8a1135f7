/*
 * Stand-in for Office interop: the child nodes of a node of an in-memory custom XML part.
 */
using System.Collections;
using System.Xml;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// Child nodes by 1-based position.
    /// </summary>
    public class OfficeCustomXmlNodes : CustomXMLNodes
    {
        private readonly XmlNodeList _nodes;

        public OfficeCustomXmlNodes(XmlNodeList nodes)
        {
            _nodes = nodes;
        }

        public int Count
        {
            get { return _nodes.Count; }
        }

        public CustomXMLNode this[int Index]
        {
            get
            {
                if (Index < 1 || Index > _nodes.Count) throw Arguments.BadIndex(Index);
                return new OfficeCustomXmlNode(_nodes[Index - 1]);
            }
        }

        public IEnumerator GetEnumerator()
        {
            ArrayList nodes = new ArrayList();
            foreach (XmlNode node in _nodes) nodes.Add(new OfficeCustomXmlNode(node));
            return nodes.GetEnumerator();
        }
    }
}
