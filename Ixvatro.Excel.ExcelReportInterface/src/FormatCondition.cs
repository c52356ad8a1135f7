/*
 * Wraps a host conditional-format rule so that SetFirstPriority can move it to the top of its
 * range's evaluation order. An adapter made with the parameterless constructor holds no rule and
 * ignores the call; the icon-set adapter holds its own rule and overrides it.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class FormatCondition : Ixvatro.ReportInterface.IFormatCondition
    {
        public FormatCondition()
        {
        }

        private readonly Excel.FormatCondition _formatCondition;

        public FormatCondition(Excel.FormatCondition formatCondition)
        {
            _formatCondition = formatCondition;
        }

        public virtual void SetFirstPriority()
        {
            if (_formatCondition != null)
            {
                _formatCondition.SetFirstPriority();
            }
        }
    }
}
