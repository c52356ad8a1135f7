/*
 * Adapts an Excel interop worksheet to the reporting interface's Worksheet, and a slicer-item
 * collection to its SlicerItems. Almost every Worksheet member first checks the wrapped worksheet
 * and, when there is none, returns a default or does nothing; otherwise it forwards the call and
 * wraps any interop result in this assembly's matching wrapper. A separate host worksheet is held
 * only for Controls, so MakeVstoObject has to run before Controls is read. Private handlers turn
 * interop event arguments into wrappers before invoking the report-level handlers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using M = Microsoft.Office.Interop.Excel;
using R = Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public partial class Worksheet : R.Worksheet
    {
        /// <summary>
        /// Leaves _worksheet null, so every guarded member below returns its default or does
        /// nothing.
        /// </summary>
        public Worksheet()
        {
        }

        /// <summary>
        /// Wraps an existing interop worksheet, with the setup done through Initialize.
        /// </summary>
        public Worksheet(M.Worksheet worksheet)
        {
            Initialize(worksheet);
        }

        /// <summary>
        /// This and the other Add...EventHandler overrides that throw mean callers cannot subscribe
        /// to these sheet events through this wrapper.
        /// </summary>
        public override void AddBeforeRightClickEventHandler(R.SheetBeforeRightClickEventHandler handler)
        {
            throw new NotImplementedException();
        }

        public override void AddActivateEventHandler(R.SheetActivateEventHandler handler)
        {
            throw new NotImplementedException();
        }

        public override void AddChangeEventHandler(R.SheetChangeEventHandler handler)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Wraps the interop range and passes cancel by reference, so a value the report handler
        /// sets is seen by the caller of this method.
        /// </summary>
        private void SheetBeforeDoubleClickHandler(M.Range range, ref bool cancel)
        {
            _doubleClickHandler(this, new Range(range), ref cancel);
        }

        public override void AddSelectionChangeEventHandler(R.SheetSelectionChangeEventHandler handler)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Wraps the interop pivot table and forwards it with this wrapper as the sender.
        /// </summary>
        private void SheetPivotTableUpdateHandler(M.PivotTable pivotTable)
        {
            _pivotTableUpdateHandler(this,new PivotTable(pivotTable));
        }

        /// <summary>
        /// Stores the host worksheet and returns this for chaining; Controls reads the stored
        /// object, so this must be called first.
        /// </summary>
        public Worksheet MakeVstoObject(Microsoft.Office.Tools.Excel.Worksheet worksheet)
        {
            _worksheetVsto = worksheet;

            return this;
        }

        /// <summary>
        /// Raw interop worksheet for other wrappers in this assembly; null when nothing is wrapped.
        /// </summary>
        internal M.Worksheet ExcelWorksheet
        {
            get { return _worksheet; }
        }

        private void WorksheetBeforeDoubleClick(M.Range target, ref bool cancel)
        {
            OnBeforeDoubleClick(new Range(target), ref cancel);
        }

        private void WorksheetActivate()
        {
            OnActivate();
        }

        /// <summary>
        /// Only the target is forwarded; the sender argument is ignored and the base event is
        /// raised for this worksheet.
        /// </summary>
        private void WorksheetPivotTableUpdate(R.Worksheet sender, R.PivotTable target)
        {
            OnPivotTableUpdate(target);
        }

        public override void Activate()
        {
            if (_worksheet == null)
                return;

            _worksheet.Activate();
        }

        /// <summary>
        /// The interop call returns an untyped object; the "as" cast gives null if it is not a
        /// ChartObject, and the wrapper then holds null.
        /// </summary>
        public override R.ChartObject ChartObjects(Int32 index)
        {
            if (_worksheet == null)
                return null;

            return new ChartObject(_worksheet.ChartObjects(index) as M.ChartObject);
        }

        public override R.ChartObjects ChartObjects()
        {
            if (_worksheet == null)
                return null;

            return new ChartObjects(_worksheet.ChartObjects() as M.ChartObjects);
        }

        public override void Delete()
        {
            if (_worksheet == null)
                return;

            _worksheet.Delete();
        }

        /// <summary>
        /// A new wrapper is built on every read, so two reads do not return the same instance.
        /// </summary>
        public override R.ListObjects ListObjects
        {
            get
            {
                if (_worksheet == null)
                    return null;

                return new ListObjects(_worksheet.ListObjects);
            }
        }

        public override string Name
        {
            get
            {
                if (_worksheet == null)
                    return null;

                return _worksheet.Name;
            }
            set
            {
                if (_worksheet == null)
                    return;

                _worksheet.Name = value;
            }
        }

        /// <summary>
        /// Unlike the other members, this throws ArgumentException when no worksheet is wrapped; a
        /// parent that is not a Workbook becomes a wrapper over null.
        /// </summary>
        public override object Parent
        {
            get
            {
                if (_worksheet == null)
                    throw new ArgumentException("Worksheet");

                return new Workbook(_worksheet.Parent as M.Workbook);
            }
        }

        public override R.PivotTables PivotTables
        {
            get
            {
                if (_worksheet == null)
                    return null;

                return new PivotTables(_worksheet.PivotTables() as M.PivotTables);
            }
        }

        /// <summary>
        /// Looks the pivot table up by position; the overload below does the same by name.
        /// </summary>
        public override R.PivotTable PivotTable(Int32 index)
        {
            if (_worksheet == null)
                return null;

            return new PivotTable(_worksheet.PivotTables(index) as M.PivotTable);
        }

        public override R.PivotTable PivotTable(String index)
        {
            if (_worksheet == null)
                return null;

            return new PivotTable(_worksheet.PivotTables(index) as M.PivotTable);
        }

        /// <summary>
        /// Each null argument is replaced by Missing.Value so Excel applies its own default for
        /// that option. For example, Protect("pw", null, true, …) sends "pw", then Missing.Value,
        /// then true.
        /// </summary>
        public override void Protect(string password, bool? drawingObjects, bool? contents, bool? scenarios, bool? userInterfaceOnly, bool? allowFormattingCells, bool? allowFormattingColumns, bool? allowFormattingRows, bool? allowInsertingColumns, bool? allowInsertingRows, bool? allowInsertingHyperlinks, bool? allowDeletingColumns, bool? allowDeletingRows, bool? allowSorting, bool? allowFiltering, bool? allowUsingPivotTables)
        {
            if (_worksheet == null)
                return;

            _worksheet.Protect((object)password ?? Missing.Value, (object)drawingObjects ?? Missing.Value, (object)contents ?? Missing.Value, (object)scenarios ?? Missing.Value, (object)userInterfaceOnly ?? Missing.Value, (object)allowFormattingCells ?? Missing.Value, (object)allowFormattingColumns ?? Missing.Value, (object)allowFormattingRows ?? Missing.Value, (object)allowInsertingColumns ?? Missing.Value, (object)allowInsertingRows ?? Missing.Value, (object)allowInsertingHyperlinks ?? Missing.Value, (object)allowDeletingColumns ?? Missing.Value, (object)allowDeletingRows ?? Missing.Value, (object)allowSorting ?? Missing.Value, (object)allowFiltering ?? Missing.Value, (object)allowUsingPivotTables ?? Missing.Value);
        }

        /// <summary>
        /// fileName is passed as given, while every other null argument becomes Missing.Value so
        /// Excel uses its default for it.
        /// </summary>
        public override void SaveAs(string fileName, R.FileFormat? fileFormat, string password, string writeResPassword, bool? readOnlyRecommended, bool? createBackup, bool? addToMru, object textCodePage, object textVisualLayout, object local)
        {
            if (_worksheet == null)
                return;

            _worksheet.SaveAs(fileName, (object)fileFormat ?? Missing.Value, (object)password ?? Missing.Value, (object)writeResPassword ?? Missing.Value, (object)readOnlyRecommended ?? Missing.Value, (object)createBackup ?? Missing.Value, (object)addToMru ?? Missing.Value, textCodePage ?? Missing.Value, textVisualLayout ?? Missing.Value, local ?? Missing.Value);
        }

        public override void SetBackgroundPicture(string fileName)
        {
            if (_worksheet == null)
                return;

            _worksheet.SetBackgroundPicture(fileName);
        }

        /// <summary>
        /// The getter reports Visible when nothing is wrapped. The setter swallows any exception
        /// from Excel, so a refused change leaves the sheet's visibility as it was without notice.
        /// </summary>
        public override R.SheetVisibility Visible
        {
            get
            {
                if (_worksheet == null)
                    return R.SheetVisibility.SheetVisible;

                return EnumMapper.XlSheetVisibilityToSheetVisibility(_worksheet.Visible);
            }
            set
            {
                if (_worksheet == null)
                    return;
                try
                {
                    _worksheet.Visible = EnumMapper.SheetVisibilityToXlSheetVisibility(value);
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// There is no null check: this reads the host worksheet stored by MakeVstoObject.
        /// </summary>
        public override R.ControlCollection Controls
        {
            get
            {
                return new ControlCollection(_worksheetVsto.Controls);
            }
        }

        public override void Unprotect(string password)
        {
            if (_worksheet == null)
                return;

            _worksheet.Unprotect((object)password ?? Missing.Value);
        }

        /// <summary>
        /// Two wrappers over the same interop worksheet object compare equal. A wrapper that holds
        /// no worksheet is equal only to itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            Worksheet other = obj as Worksheet;
            if (_worksheet == null || other == null)
                return false;

            return ReferenceEquals(_worksheet, other._worksheet);
        }

        /// <summary>
        /// Uses the wrapped worksheet's hash so it matches the comparison in Equals, and falls back
        /// to object identity when nothing is wrapped.
        /// </summary>
        public override int GetHashCode()
        {
            if (_worksheet == null)
                return base.GetHashCode();

            return _worksheet.GetHashCode();
        }

        /// <summary>
        /// Each interop worksheet whose events are routed, with the wrapper they are routed to.
        /// </summary>
        private static Dictionary<M.Worksheet, Worksheet> _worksheets = new Dictionary<M.Worksheet, Worksheet>();

        private M.Worksheet _worksheet;
        /// <summary>
        /// Set only by MakeVstoObject and read only by Controls.
        /// </summary>
        private Microsoft.Office.Tools.Excel.Worksheet _worksheetVsto;
        /// <summary>
        /// Invoked by SheetBeforeDoubleClickHandler with the wrapped range.
        /// </summary>
        private R.SheetBeforeDoubleClickEventHandler _doubleClickHandler;
        /// <summary>
        /// Invoked by SheetPivotTableUpdateHandler with the wrapped pivot table.
        /// </summary>
        private R.SheetPivotTableUpdateEventHandler _pivotTableUpdateHandler;
    }

    public class SlicerItems : R.SlicerItems
    {
        public SlicerItems(M.SlicerItems slicerItems)
        {
            _slicerItems = slicerItems;
        }

        /// <summary>
        /// With nothing wrapped, this yields an empty sequence. Otherwise each interop item is
        /// wrapped afresh.
        /// </summary>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            if (_slicerItems == null)
            {
                yield break;
            }

            foreach (M.SlicerItem item in _slicerItems)
                yield return new SlicerItem(item);
        }

        /// <summary>
        /// Has no null guard, unlike the enumerator; the name indexer, Count and Parent below
        /// likewise read _slicerItems directly.
        /// </summary>
        public override R.SlicerItem this[int index]
        {
            get
            {
                return new SlicerItem(_slicerItems[index]);
            }
        }

        public override R.SlicerItem this[string index]
        {
            get
            {
                return new SlicerItem(_slicerItems[index]);
            }
        }

        public override int Count
        {
            get
            {
                return _slicerItems.Count;
            }
        }

        public override R.SlicerCache Parent
        {
            get
            {
                return new SlicerCache(_slicerItems.Parent);
            }
        }

        private M.SlicerItems _slicerItems;
    }
}
