/*
 * Exposes a menu bar's controls wrapped in CommandBarControls, or null when no bar is wrapped.
 */
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class CommandBar : Ixvatro.ReportInterface.CommandBar
    {
        private readonly Microsoft.Office.Core.CommandBar _commandBar;

        public CommandBar(Microsoft.Office.Core.CommandBar commandBar)
        {
            _commandBar = commandBar;
        }

        public override Ixvatro.ReportInterface.CommandBarControls Controls
        {
            get 
            { 
                if (_commandBar == null) return null;

                return new CommandBarControls(_commandBar.Controls);
            }
            // Assignments are accepted and discarded. The bar's controls change only through the
            // wrapped collection itself.
            set { }
        }
    }
}
