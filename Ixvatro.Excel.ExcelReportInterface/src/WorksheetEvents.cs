/*
 * The other half of the Worksheet adapter: binding to the interop worksheet, with its activate,
 * double-click and pivot-table update events routed to the report-level events, range lookup, the
 * host worksheet from the add-in runtime's factory, and the Add...EventHandler overrides that
 * subscribe.
 */
using M = Microsoft.Office.Interop.Excel;
using R = Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public partial class Worksheet
    {
        /// <summary>
        /// An argument that is not an interop worksheet leaves the field null. Otherwise the
        /// worksheet's events are routed to this wrapper's OnActivate, OnBeforeDoubleClick and
        /// OnPivotTableUpdate: an interop worksheet's events are routed once, to its first wrapper,
        /// and a later wrapper takes them from the first one's events. Returns this for chaining.
        /// </summary>
        public override R.Worksheet Initialize(object worksheet)
        {
            _worksheet = worksheet as M.Worksheet;
            Worksheet first;

            if (_worksheet != null && _worksheets.TryGetValue(_worksheet, out first))
            {
                first.ActivateEvent += WorksheetActivate;
                first.BeforeDoubleClick += delegate(R.Worksheet sender, R.Range target, ref bool cancel) { OnBeforeDoubleClick(target, ref cancel); };
                first.PivotTableUpdate += WorksheetPivotTableUpdate;
            }
            else if (_worksheet != null)
            {
                _worksheets.Add(_worksheet, this);
                ((M.DocEvents_Event)_worksheet).Activate += WorksheetActivate;
                _worksheet.BeforeDoubleClick += WorksheetBeforeDoubleClick;
                AddPivotTableUpdateEventHandler(WorksheetPivotTableUpdate);
            }

            return this;
        }

        /// <summary>
        /// A cell argument that is a Range adapter is unwrapped; anything else, such as an address
        /// like "A1" or "A:C", goes to Excel as given.
        /// </summary>
        public override R.Range GetRange(object cell1, object cell2)
        {
            if (_worksheet == null)
                return null;

            Range range1 = cell1 as Range;
            Range range2 = cell2 as Range;
            return new Range(_worksheet.get_Range(range1 != null ? range1.ExcelRange : cell1,
                range2 != null ? range2.ExcelRange : cell2 ?? System.Type.Missing));
        }

        /// <summary>
        /// Asks the add-in runtime's factory for the host worksheet over this sheet and stores it
        /// through MakeVstoObject.
        /// </summary>
        public override R.Worksheet GetVstoObject(object factory)
        {
            if (_worksheet == null)
                return this;

            return MakeVstoObject(((dynamic)factory).GetVstoObject(_worksheet));
        }

        /// <summary>
        /// The sheet's first wrapper holds the handlers, each once however many wrappers add it,
        /// and is the sender they are given.
        /// </summary>
        public override void AddBeforeDoubleClickEventHandler(R.SheetBeforeDoubleClickEventHandler handler)
        {
            if (_worksheet == null)
                return;

            Worksheet first = _worksheets[_worksheet];
            if (first._doubleClickHandler == null)
                _worksheet.BeforeDoubleClick += first.SheetBeforeDoubleClickHandler;
            first._doubleClickHandler -= handler;
            first._doubleClickHandler += handler;
        }

        public override void AddPivotTableUpdateEventHandler(R.SheetPivotTableUpdateEventHandler handler)
        {
            if (_worksheet == null)
                return;

            Worksheet first = _worksheets[_worksheet];
            if (first._pivotTableUpdateHandler == null)
                _worksheet.PivotTableUpdate += first.SheetPivotTableUpdateHandler;
            first._pivotTableUpdateHandler -= handler;
            first._pivotTableUpdateHandler += handler;
        }
    }
}
