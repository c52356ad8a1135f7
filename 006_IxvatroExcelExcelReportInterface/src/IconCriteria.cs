/*
 * Holds an icon-criteria object supplied at construction; no member of its own reads or changes
 * it.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class IconCriteria : Ixvatro.ReportInterface.IconCriteria
    {
        private readonly Microsoft.Office.Interop.Excel.IconCriteria _iconCriteria;

        public IconCriteria(Microsoft.Office.Interop.Excel.IconCriteria iconCriteria)
        {
            _iconCriteria = iconCriteria;
        }
    }
}
