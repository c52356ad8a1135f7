/*
 * Adds a context menu command that drills into the row or column item under the cursor in the
 * active pivot table: its hierarchy keeps only that member, filtering out all the others. The work is done either in place or in a
 * newly created pivot table, depending on the transformation setting. The click handler reads the
 * current pivot table from the shared context and loads its labels before the layout drills.
 */
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Transformations;

namespace Ixvatro.Vivid.Transforms
{
    public static class DrillInto
    {
        public static ContextMenuItem CreateContextMenuItems(object clickedItem, string glyph)
        {
            const string caption = "Vivid DrillInto";
            var item = new ContextMenuItem(caption, glyph + caption, DrillIntoClick);

            return item;
        }

        internal static void DrillIntoClick(CommandBarButton ctrl, ref bool cancelDefault)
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
                DoDrillInto(pivotTableManager, pivotTableManager, caption, tag);
            }
            else
            {
                // Adding the new table's sheet activates it, and the layout drills into the member
                // under the active cell: the clicked cell is made active again for the drill, and
                // the new sheet after it.
                Range clickedCell = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell;
                var destinationPivotTable = new DestinationPivotTable(workbook, null, null, null);
                PivotTableManager destination = destinationPivotTable.CreatePivotTableAndManager(pivotTableManager);
                VividGlobals.VividAddIn.ApplicationInterface.GotoLocation(clickedCell, false);
                DoDrillInto(pivotTableManager, destination, caption, tag);
                destination.Worksheet.Activate();
            }
        }

        internal static bool DoDrillInto(PivotTableManager sourcePivotTable, PivotTableManager destinationPivotTable, string caption, string tag)
        {
            // The destination's layout drills with the source table as its reference; in place,
            // both arguments are the same manager. Always returns true.
            destinationPivotTable.CurrentLayout.DrillInto(sourcePivotTable);
            return true;
        }
    }
}
