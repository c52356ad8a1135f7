/*
 * Wraps an interop table list so the report interface can refresh it. Refresh does nothing when no
 * table was supplied.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class ListObject : Ixvatro.ReportInterface.ListObject
    {
        private readonly Microsoft.Office.Interop.Excel.ListObject _listObject;

        public ListObject(Microsoft.Office.Interop.Excel.ListObject listObject)
        {
            _listObject = listObject;
        }

        public override void Refresh()
        {
            if (_listObject != null) _listObject.Refresh();
        }
    }
}
