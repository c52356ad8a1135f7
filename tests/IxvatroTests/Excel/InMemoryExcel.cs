/*
 * Starts the in-memory Excel with one workbook and joins the report interface over Excel to it the
 * way the add-in does: the Excel factory's application, initialized on the host application.
 */
using OfficeStandIn;
using R = Ixvatro.ReportInterface;
using X = Ixvatro.Excel.ExcelReportInterface;

namespace IxvatroTests.Excel
{
    /// <summary>
    /// The host's Excel and the report interface over it.
    /// </summary>
    internal sealed class InMemoryExcel
    {
        public InMemoryExcel()
        {
            Host = new ExcelApplication();
            Workbooks.Add();
            Application = new X.Factory().GetApplication().Initialize(Host);
        }

        public ExcelApplication Host { get; private set; }

        public ExcelWorkbooks Workbooks
        {
            get { return (ExcelWorkbooks)Host.Workbooks; }
        }

        public R.Application Application { get; private set; }
    }
}
