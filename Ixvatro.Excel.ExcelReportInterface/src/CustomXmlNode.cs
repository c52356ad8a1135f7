/*
 * Presents an Office custom XML node to report code, exposing its text and its children. The
 * children are wrapped as this layer's CustomXmlNodes, so a caller can walk the tree through the
 * reporting interface alone.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    /// <summary>
    /// Represents the CustomXmlNode.
    /// </summary>
    public class CustomXmlNode : Ixvatro.ReportInterface.CustomXmlNode
    {
        private readonly Microsoft.Office.Core.CustomXMLNode _customXmlNode;

        /// <summary>
        /// Initializes a new instance of the CustomXmlNode class with the specified 
        /// Microsoft.Office.Core.CustomXMLNode object.
        /// </summary>
        /// <param name="customXmlNode">A Microsoft.Office.Core.CustomXMLNode object used to create a new instance.</param>
        public CustomXmlNode(Microsoft.Office.Core.CustomXMLNode customXmlNode)
        {
            // No null check is made here or in the getters, so the node passed in must be non-null
            // for Text and ChildNodes to work.
            _customXmlNode = customXmlNode;
        }

        /// <summary>
        /// Gets a System.String value indicating the Text property in a CustomXmlNode.
        /// </summary>
        /// <value>
        /// The Text property in a CustomXmlNode.
        /// </value>
        public override string Text
        {
            get
            {
                return _customXmlNode.Text;
            }
        }

        /// <summary>
        /// Gets a Microsoft.Office.Core.CustomXMLNodes value indicating the ChildNodes property in a CustomXmlNode.
        /// </summary>
        /// <value>
        /// The ChildNodes property in a CustomXmlNode.
        /// </value>
        public override Ixvatro.ReportInterface.CustomXmlNodes ChildNodes
        {
            get
            {
                // A new child collection wrapper is built on every read of this property.
                return new CustomXmlNodes(_customXmlNode.ChildNodes);
            }
        }
    }
}
