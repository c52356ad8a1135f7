/*
 * Stand-in for Excel interop: a defined name of an in-memory workbook and the range it refers to.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A defined name.
    /// </summary>
    public class ExcelName : Name
    {
        private ExcelRange _range;

        public ExcelName(string name, ExcelRange range)
        {
            Name = name;
            _range = range;
        }

        public string Name { get; set; }

        public Range RefersToRange
        {
            get { return _range; }
            internal set { _range = (ExcelRange)value; }
        }

        /// <summary>
        /// The reference as Excel writes it, such as "=Sheet1!$A$1".
        /// </summary>
        public string RefersTo
        {
            get { return "=" + _range.Sheet.Name + "!" + _range.get_Address(true, true, XlReferenceStyle.xlA1, false, null); }
        }
    }
}
