/*
 * Stand-in for Excel interop: the window of the in-memory Excel, which shows the active sheet and
 * its selection.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The active window of the in-memory Excel.
    /// </summary>
    public class ExcelWindow : Window
    {
        private readonly ExcelApplication _application;

        public ExcelWindow(ExcelApplication application)
        {
            _application = application;
        }

        public Range RangeSelection
        {
            get
            {
                ExcelWorksheet sheet = _application.ActiveSheet as ExcelWorksheet;
                return sheet == null ? null : sheet.Selection;
            }
        }
    }
}
