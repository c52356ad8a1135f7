/*
 * Holds an icon-criteria object supplied at construction and gives its criteria by position or
 * name, each wrapped in a new IconCriterion.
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

        public override Ixvatro.ReportInterface.IconCriterion this[int index]
        {
            get { return _iconCriteria == null ? null : new IconCriterion(_iconCriteria[index]); }
        }

        public override Ixvatro.ReportInterface.IconCriterion this[string index]
        {
            get { return _iconCriteria == null ? null : new IconCriterion(_iconCriteria[index]); }
        }
    }
}
