/*
 * Stand-in for Office interop: the built-in document properties of an in-memory workbook, found
 * by name or 1-based position. An unknown name is an error, as in Office.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// The built-in document properties.
    /// </summary>
    public class OfficeDocumentProperties : DocumentProperties
    {
        /// <summary>
        /// This stub knows only these 21 names, so Office built-ins it lacks, such as Total Editing
        /// Time or Number of Pages, are unknown here and raise the error.
        /// </summary>
        private static readonly string[] Names =
        {
            "Title", "Subject", "Author", "Keywords", "Comments", "Template", "Last Author", "Revision Number",
            "Application Name", "Last Print Date", "Creation Date", "Last Save Time", "Category", "Format",
            "Manager", "Company", "Hyperlink Base", "Content Type", "Content Status", "Language", "Document Version"
        };

        private readonly List<OfficeDocumentProperty> _properties = new List<OfficeDocumentProperty>();

        public OfficeDocumentProperties()
        {
            foreach (string name in Names) _properties.Add(new OfficeDocumentProperty(name));
        }

        public DocumentProperty this[object Index]
        {
            get
            {
                OfficeDocumentProperty property = Index is string ? _properties.Find(p => string.Equals(p.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _properties.Count ? _properties[Arguments.ToInt(Index, 0) - 1] : null;
                if (property == null) throw new ArgumentException("Invalid procedure call or argument: " + Index);
                return property;
            }
        }

        internal void Set(string name, object value)
        {
            this[name].Value = value;
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.ToArray().GetEnumerator();
        }
    }
}
