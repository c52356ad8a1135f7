/*
 * Adds a context menu command that isolates the value cell under the cursor in the active pivot
 * table: the row and column items of that cell move to the filters, so only the cell's value stays.
 * The work is done either in place or in a newly created pivot table, depending on the
 * transformation setting. The click handler reads the current pivot table from the shared context
 * and loads its labels before the layout does the isolating.
 */
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Transformations;

namespace Ixvatro.Vivid.Transforms
{
    public static class IsolateCell
    {
        public static ContextMenuItem CreateContextMenuItems(object clickedItem, string glyph)
        {
            const string caption = "Vivid Isolate Cell";
            var item = new ContextMenuItem(caption, glyph + caption, IsolateCellClick);

            return item;
        }

        internal static void IsolateCellClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            string caption = ctrl.Caption;
            string tag = ctrl.Tag;
            Workbook workbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;
            PivotTableManager pivotTableManager = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable;
            // Labels are read before either branch, so the layout has the source pivot's labels
            // whichever destination is used.
            pivotTableManager.GetPivotLabels();
            if (TransformationsManager.DoInPlaceTransform())
            {
                DoIsolateCell(pivotTableManager, pivotTableManager, caption, tag);
            }
            else
            {
                var destinationPivotTable = new DestinationPivotTable(workbook, null, null, null);
                DoIsolateCell(pivotTableManager, destinationPivotTable.CreatePivotTableAndManager(pivotTableManager), caption, tag);
            }
        }

        internal static bool DoIsolateCell(PivotTableManager sourcePivotTable, PivotTableManager destinationPivotTable, string caption, string tag)
        {
            // The destination's layout performs the isolation with the source table as its
            // reference; in place, both arguments are the same manager. Always returns true.
            destinationPivotTable.CurrentLayout.IsolateCell(sourcePivotTable);
            return true;
        }
    }
}
