/*
 * Ties a model item or collection to the XML object that stands for it in its markup file, and to
 * the name of the property of the parent under which it is held. The line and column of that XML
 * object come from its line information when the document was loaded with it, else 0.
 */
using System.Xml;
using System.Xml.Linq;

namespace Ixvatro.Utility.Xml
{
    /// <summary>
    /// The XML object bound to an item, with the parent property name it is held under.
    /// </summary>
    public class XObjectMapping
    {
        /// <summary>
        /// Binds the given XML object with no property name.
        /// </summary>
        public XObjectMapping(XObject xObject)
            : this(xObject, null)
        {
        }

        /// <summary>
        /// Binds the given XML object under the given parent property name.
        /// </summary>
        public XObjectMapping(XObject xObject, string propertyName)
        {
            XObject = xObject;
            PropertyName = propertyName;
        }

        /// <summary>
        /// The bound XML object; may be null while nothing has been emitted.
        /// </summary>
        public XObject XObject { get; set; }

        /// <summary>
        /// Name of the parent property holding the item, or null.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Line of the bound XML object in its file, or 0 without line information.
        /// </summary>
        public int LineNumber
        {
            get
            {
                var lineInfo = XObject as IXmlLineInfo;
                return lineInfo != null && lineInfo.HasLineInfo() ? lineInfo.LineNumber : 0;
            }
        }

        /// <summary>
        /// Column of the bound XML object in its line, or 0 without line information.
        /// </summary>
        public int LinePosition
        {
            get
            {
                var lineInfo = XObject as IXmlLineInfo;
                return lineInfo != null && lineInfo.HasLineInfo() ? lineInfo.LinePosition : 0;
            }
        }
    }
}
