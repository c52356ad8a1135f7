/*
 * Creates spreadsheet tables from report-level arguments. Add translates the neutral enums through
 * EnumMapper, unwraps the destination range, and returns the new table wrapped again.
 */
using System;
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class ListObjects : Ixvatro.ReportInterface.ListObjects
    {
        private readonly Microsoft.Office.Interop.Excel.ListObjects _listObjects;

        public ListObjects(Microsoft.Office.Interop.Excel.ListObjects listObjects)
        {
            _listObjects = listObjects;
        }

        public override Ixvatro.ReportInterface.ListObjects Initialize(object listObjects)
        {
            throw new NotSupportedException();
        }

        public override Ixvatro.ReportInterface.ListObject Add(ListObjectSourceType sourceType, object source, bool? linkSource, YesNoGuess hasHeaders, Ixvatro.ReportInterface.Range destination)
        {
            if (_listObjects == null) return null;

            // Only a destination built by this adapter's Range wrapper can be unwrapped. Any other
            // Range implementation, or null, returns null without creating a table.
            Range excelRange = destination as Range;
            if (excelRange == null) return null;

            // A null linkSource is passed as Type.Missing, so the automation call treats that
            // argument as omitted.
            Microsoft.Office.Interop.Excel.ListObject listObject = _listObjects.Add(
                EnumMapper.ListObjectSourceTypeToXlListObjectSourceType(sourceType),
                source,
                linkSource ?? Type.Missing,
                EnumMapper.YesNoGuessToXlYesNoGuess(hasHeaders),
                excelRange.ExcelRange);

            return new ListObject(listObject);
        }
    }
}
