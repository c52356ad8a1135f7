/*
 * Supplies new Excel-backed Application adapters, and Worksheet adapters from the parameterless
 * constructor, to host-neutral report code.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class Factory : Ixvatro.ReportInterface.Factory
    {
        public override ReportInterface.Application GetApplication()
        {
            return new Application();
        }

        public override ReportInterface.Worksheet GetWorksheet()
        {
            return new Worksheet();
        }
    }
}
