/*
 * Line information of XML nodes and attributes. LINQ to XML implements IXmlLineInfo explicitly, so
 * these members make the position of an XObject readable without a cast; without line information
 * the line and column are 0.
 */
using System.Xml;
using System.Xml.Linq;

namespace Ixvatro.Utility.Extensions
{
    /// <summary>
    /// Line information members on XML objects.
    /// </summary>
    public static class XObjectExtensions
    {
        extension(XObject xObject)
        {
            /// <summary>
            /// True when the object was loaded with line information.
            /// </summary>
            public bool HasLineInfo()
            {
                return ((IXmlLineInfo)xObject).HasLineInfo();
            }

            /// <summary>
            /// Line of the object in its document.
            /// </summary>
            public int LineNumber
            {
                get { return ((IXmlLineInfo)xObject).LineNumber; }
            }

            /// <summary>
            /// Column of the object in its line.
            /// </summary>
            public int LinePosition
            {
                get { return ((IXmlLineInfo)xObject).LinePosition; }
            }
        }
    }
}
