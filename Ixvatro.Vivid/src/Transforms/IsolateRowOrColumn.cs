/*
 * Adds a context menu command that isolates a row or column of the active pivot table. The work is
 * done either in place or in a newly created pivot table, depending on the transformation setting.
 * The click handler reads the current pivot table from the shared context and loads its labels
 * before the layout does the isolating.
 */
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.Transformations;

namespace Ixvatro.Vivid.Transforms
{
    public static class IsolateRowOrColumn
    {
        public static ContextMenuItem CreateContextMenuItems(object clickedItem, string glyph)
        {
            const string caption = "Vivid Isolate Row/Column";
            var item = new ContextMenuItem(caption, glyph + caption, IsolateRowOrColumnClick);

            return item;
        }

        internal static void IsolateRowOrColumnClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            string caption = (ctrl).Caption;
            string tag = (ctrl).Tag;
            Workbook workbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;
            PivotTableManager pivotTableManager = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable;
            // Labels are read before either branch, so the layout has the source pivot's labels
            // whichever destination is used.
            pivotTableManager.GetPivotLabels();
            if (TransformationsManager.DoInPlaceTransform())
            {
                DoIsolateRowOrColumn(pivotTableManager, pivotTableManager, caption, tag);
            }
            else
            {
                var destinationPivotTable = new DestinationPivotTable(workbook, null, null, null);
                // When the transform is not in place, a new pivot table and manager are built from
                // the source, and the isolation runs on the new table's layout.
                DoIsolateRowOrColumn(pivotTableManager, destinationPivotTable.CreatePivotTableAndManager(pivotTableManager), caption, tag);
            }
        }

        internal static bool DoIsolateRowOrColumn(PivotTableManager sourcePivotTable, PivotTableManager destinationPivotTable, string caption, string tag)
        {
            // The destination's layout performs the isolation with the source table as its
            // reference; in place, both arguments are the same manager. Always returns true.
            destinationPivotTable.CurrentLayout.IsolateRowOrColumn(sourcePivotTable);
            return true;
        }

    }
}
