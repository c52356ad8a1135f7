/*
 * Adapts an Office custom XML part collection: add a part, select a part by id, filter by
 * namespace, index by name or position, and count. SelectByNamespace wraps its filtered result in
 * another CustomXmlParts, so further lookups can be chained on it. None of the members guard
 * against a missing collection.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class CustomXmlParts : Ixvatro.ReportInterface.CustomXmlParts
    {
        private Microsoft.Office.Core.CustomXMLParts _customXmlParts;

        public CustomXmlParts(Microsoft.Office.Core.CustomXMLParts customXmlParts)
        {
            _customXmlParts = customXmlParts;
        }

        public override Ixvatro.ReportInterface.CustomXmlPart Add(string xml)
        {
            return new CustomXmlPart(_customXmlParts.Add(xml, System.Type.Missing));
        }

        public override Ixvatro.ReportInterface.CustomXmlPart SelectById(string id)
        {
            // The interop result is wrapped as returned, so a lookup that finds nothing still
            // yields a CustomXmlPart wrapper.
            return new CustomXmlPart(_customXmlParts.SelectByID(id));
        }

        public override Ixvatro.ReportInterface.CustomXmlParts SelectByNamespace(string namespaceUri)
        {
            return new CustomXmlParts(_customXmlParts.SelectByNamespace(namespaceUri));
        }

        public override Ixvatro.ReportInterface.CustomXmlPart this[string index]
        {
            get { return new CustomXmlPart(_customXmlParts[index]); }
        }

        public override Ixvatro.ReportInterface.CustomXmlPart this[int index]
        {
            get { return new CustomXmlPart(_customXmlParts[index]); }
        }

        public override int Count
        {
            get { return _customXmlParts.Count; }
        }
    }
}
