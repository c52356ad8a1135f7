/*
 * Stand-in for Excel interop: an icon set of the in-memory Excel; the digit in its name is the
 * number of icons.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A built-in icon set.
    /// </summary>
    public class ExcelIconSet : IconSet
    {
        public ExcelIconSet(XlIconSet id)
        {
            Id = id;
        }

        public XlIconSet Id { get; private set; }

        /// <summary>
        /// The number of icons: 3, 4 or 5, read from the name (xl3Arrows has three).
        /// </summary>
        public int Count
        {
            get { return Id.ToString()[2] - '0'; }
        }
    }
}
