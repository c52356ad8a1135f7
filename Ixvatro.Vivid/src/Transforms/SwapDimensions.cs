/*
 * Adds a context-menu command that swaps the row and column dimensions of the active pivot table.
 * The click handler takes the current pivot table from the add-in's context. Depending on
 * TransformationsManager, it either swaps that table in place or first builds a new destination
 * pivot table from it. Both tables then go to DoSwapDimensions, which has the destination's layout
 * perform the swap against the source.
 */
namespace Ixvatro.Vivid.Transforms
{
    using Ixvatro.ReportInterface;
    using Ixvatro.Vivid.Transformations;

    public static class SwapDimensions
    {
        public static ContextMenuItem CreateContextMenuItems(object clickedItem, string glyph)
        {
            // The caption and the glyph-prefixed key bind this item to SwapDimensionsClick.
            var newMenu = new ContextMenuItem("Vivid Swap Row/Column", glyph + "Vivid Swap Row/Column", SwapDimensionsClick);

            return newMenu;
        }

        internal static void SwapDimensionsClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            var cmdTitle = ctrl.Caption;
            var cmdTag = ctrl.Tag;

            var workbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;
            PivotTableManager sourcePivotTable = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable;
            sourcePivotTable.GetPivotLabels();

            if (!TransformationsManager.DoInPlaceTransform())
            {
                var destination = new DestinationPivotTable(workbook, null, null, null);

                var destinationPivotTable = destination.CreatePivotTableAndManager(sourcePivotTable);
                DoSwapDimensions(sourcePivotTable, destinationPivotTable, cmdTitle, cmdTag);
            }
            else
            {
                // In-place mode makes the source and destination the same manager, so the layout
                // swaps against itself.
                var destinationPivotTable = sourcePivotTable;

                DoSwapDimensions(sourcePivotTable, destinationPivotTable, cmdTitle, cmdTag);
            }
        }

        internal static bool DoSwapDimensions(PivotTableManager sourcePivotTable, PivotTableManager destinationPivotTable, string caption, string tag)
        {
            // Always returns true.
            destinationPivotTable.CurrentLayout.SwapDimensions(sourcePivotTable);

            return true;
        }
    }
}
