/*
 * Stand-in for Office interop: the custom XML parts of an in-memory workbook, or a selection of
 * them by namespace. Add parses the XML and keeps it with a new id; a part is found by 1-based
 * position or by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// Custom XML parts.
    /// </summary>
    public class OfficeCustomXmlParts : CustomXMLParts
    {
        private readonly ExcelWorkbook _workbook;
        private readonly List<OfficeCustomXmlPart> _parts;

        public OfficeCustomXmlParts(ExcelWorkbook workbook)
            : this(workbook, new List<OfficeCustomXmlPart>())
        {
        }

        private OfficeCustomXmlParts(ExcelWorkbook workbook, List<OfficeCustomXmlPart> parts)
        {
            _workbook = workbook;
            _parts = parts;
        }

        public int Count
        {
            get { return _parts.Count; }
        }

        public CustomXMLPart this[object Index]
        {
            get
            {
                OfficeCustomXmlPart part = Index is string ? (OfficeCustomXmlPart)SelectByID((string)Index)
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _parts.Count ? _parts[Arguments.ToInt(Index, 0) - 1] : null;
                if (part == null) throw Arguments.BadIndex(Index);
                return part;
            }
        }

        /// <summary>
        /// Adds a part; XML that does not parse is refused.
        /// </summary>
        public CustomXMLPart Add(string XML = "", object SchemaCollection = null)
        {
            OfficeCustomXmlPart part = new OfficeCustomXmlPart(this, "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}", XML);
            _parts.Add(part);
            _workbook.Saved = false;
            return part;
        }

        public CustomXMLPart SelectByID(string Id)
        {
            return _parts.Find(p => p.Id == Id);
        }

        /// <summary>
        /// The parts whose root element is in the namespace; deleting one of them removes it from
        /// the workbook.
        /// </summary>
        public CustomXMLParts SelectByNamespace(string NamespaceURI)
        {
            return new OfficeCustomXmlParts(_workbook, _parts.FindAll(p => p.NamespaceURI == NamespaceURI));
        }

        internal void Remove(OfficeCustomXmlPart part)
        {
            ((OfficeCustomXmlParts)_workbook.CustomXMLParts)._parts.Remove(part);
            _parts.Remove(part);
            _workbook.Saved = false;
        }

        public IEnumerator GetEnumerator()
        {
            return _parts.ToArray().GetEnumerator();
        }
    }
}
