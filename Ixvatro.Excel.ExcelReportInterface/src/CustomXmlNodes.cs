/*
 * Wraps an Office custom XML node list, reporting its count and returning the node at a given
 * position as a new CustomXmlNode adapter. Neither member checks for a missing list.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class CustomXmlNodes : Ixvatro.ReportInterface.CustomXmlNodes
    {
        private Microsoft.Office.Core.CustomXMLNodes _customXmlNodes;

        public CustomXmlNodes(Microsoft.Office.Core.CustomXMLNodes customXmlNodes)
        {
            _customXmlNodes = customXmlNodes;
        }

        public override int Count
        {
            get
            {
                return _customXmlNodes.Count;
            }
        }

        public override ReportInterface.CustomXmlNode Item(int index)
        {
            return new CustomXmlNode(_customXmlNodes[index]);
        }
    }
}
