/*
 * Stand-in for Office interop: a document property of an in-memory workbook and its value.
 */
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// A document property.
    /// </summary>
    public class OfficeDocumentProperty : DocumentProperty
    {
        public OfficeDocumentProperty(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }
}
