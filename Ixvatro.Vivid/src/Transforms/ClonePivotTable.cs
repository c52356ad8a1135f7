/*
 * Clones the layout of the pivot table in the current context into a newly created pivot table in
 * the active workbook, and is started from a context menu item. CloneClick gathers the source and
 * builds the destination, then DoClone copies the layout and syncs it to Excel.
 */
namespace Ixvatro.Vivid.Transforms
{
    using Ixvatro.ReportInterface;
    using Ixvatro.Vivid.Transformations;

    public static class ClonePivotTable
    {

        public static ContextMenuItem CreateContextMenuItems(object clickedItem, string glyph)
        {
            return new ContextMenuItem("Vivid Clone Pivot Table", "Vivid Clone Pivot Table", "Vivid Clone Pivot Table", new ButtonClickedEventHandler(CloneClick));
        }

        internal static void CloneClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            Workbook workbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;

            PivotTableManager sourcePivotTable = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable;
            var destination = new DestinationPivotTable(workbook, null, null, null);
            PivotTableManager destinationPivotTable = destination.CreatePivotTableAndManager(sourcePivotTable);

            DoClone(sourcePivotTable, destinationPivotTable, ctrl.Caption, ctrl.Tag);
        }

        internal static bool DoClone(PivotTableManager sourcePivotTable, PivotTableManager destinationPivotTable, string caption, string tag)
        {
            // Returns false and changes nothing when either manager is null, for instance when the
            // current context holds no pivot table.
            if (destinationPivotTable == null || sourcePivotTable == null)
            {
                return false;
            }

            // The layout is copied into the destination's model first, and Sync then pushes that
            // model onto the Excel pivot table; in the reverse order Excel would show the layout
            // from before the copy.
            destinationPivotTable.CurrentLayout.CloneLayout(sourcePivotTable);
            destinationPivotTable.CurrentLayout.Sync(destinationPivotTable.PivotTableExcel, PresentationEngine.PivotTableUpdatee.PivotTable);

            return true;
        }

    }

}
