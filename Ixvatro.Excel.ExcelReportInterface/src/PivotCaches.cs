/*
 * Creates pivot caches from a workbook connection source. The report-level source type and version
 * are mapped to their interop values before the interop Create is called, and the result is
 * wrapped as a PivotCache.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class PivotCaches : Ixvatro.ReportInterface.PivotCaches
    {
        // PivotCache PivotCaches

        private readonly Microsoft.Office.Interop.Excel.PivotCaches _pivotCaches;

        public PivotCaches(Microsoft.Office.Interop.Excel.PivotCaches pivotCaches)
        {
            _pivotCaches = pivotCaches;
        }

        public override Ixvatro.ReportInterface.PivotCache Create(
            Ixvatro.ReportInterface.PivotTableSourceType pivotTableSourceType, object sourceData,
            Ixvatro.ReportInterface.PivotTableVersionList version
            )
        {
            if (_pivotCaches == null) return null;

            // The sourceData must be this layer's WorkbookConnection. Any other object makes the
            // as-cast null, and ExcelWorkbookConnection then throws NullReferenceException.
            var workbookConnection = sourceData is WorkbookConnection ? ((WorkbookConnection)sourceData).ExcelWorkbookConnection : null;
            return
                new PivotCache(_pivotCaches.Create(EnumMapper.SourceTypeToXlSourceType(pivotTableSourceType),
                    workbookConnection, EnumMapper.VersionListToXlVersionList(version)));
        }
    }
}
