/*
 * Wraps an Excel FormatConditions collection so callers can add and fetch icon-set rules as
 * IconSetCondition wrappers; a null collection makes both return null.
 */
using Ixvatro.ReportInterface;
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class FormatConditions : ReportInterface.FormatConditions
    {
        private readonly Microsoft.Office.Interop.Excel.FormatConditions _formatConditions;

        public FormatConditions(Microsoft.Office.Interop.Excel.FormatConditions formatConditions)
        {
            _formatConditions = formatConditions;
        }

        public override IIconSetCondition AddIconSetCondition()
        {
            return _formatConditions == null ? null : new IconSetCondition(_formatConditions.AddIconSetCondition());
        }

        public override IIconSetCondition this[int index]
        {
            get
            {
                // The index is passed unchanged to Excel's one-based Item, and the result is cast
                // with as, so a condition there that is not an icon set reaches IconSetCondition
                // as null.
                return _formatConditions == null
                           ? null
                           : new IconSetCondition(_formatConditions.Item(index) as Microsoft.Office.Interop.Excel.IconSetCondition);
            }
        }
    }
}
