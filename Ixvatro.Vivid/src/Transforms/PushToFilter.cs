/*
 * Adds a "Vivid Push To Filter" context-menu command that works on the current pivot table. When
 * clicked, it reads the active workbook and the context's current pivot table and loads that
 * table's labels. It then checks TransformationsManager.DoInPlaceTransform: if true, the push is
 * applied to the source table itself; otherwise a new destination pivot table is created from the
 * source and receives the push.
 */
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Vivid.Transformations;
using Ixvatro.ReportInterface;

namespace Ixvatro.Vivid.Transforms
{
    public static class PushToFilter
    {
        public static ContextMenuItem CreateContextMenuItems(object clickedItem, string glyph)
        {
            string tag = "Vivid Push To Filter";            
            // The caption is the glyph text followed by the same tag string, and PushToFilterClick
            // is passed in as the click handler.
            ContextMenuItem button = new ContextMenuItem(tag, glyph + tag, PushToFilterClick);
            return button;
        }


        internal static void PushToFilterClick(CommandBarButton ctrl, ref bool cancelDefault)
        {                        
            Workbook workbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;
            PivotTableManager sourcePivotTable = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable;
            // Runs before the branch, so the source labels are loaded on both the in-place path
            // and the new-table path.
            sourcePivotTable.GetPivotLabels();

            if (!Ixvatro.Vivid.Transformations.TransformationsManager.DoInPlaceTransform())
            {
                DestinationPivotTable destination =
                    new DestinationPivotTable(workbook, null, null, null);

                // CreatePivotTableAndManager builds the new table from the source, and the source
                // layout is then pushed into the new table's layout.
                DoPushToFilter(sourcePivotTable, destination.CreatePivotTableAndManager(sourcePivotTable));
            }
            else
            {
                DoPushToFilter(sourcePivotTable, sourcePivotTable);
            }
        }

        internal static bool DoPushToFilter(PivotTableManager sourcePivotTable, PivotTableManager destinationPivotTable)
        {
            destinationPivotTable.CurrentLayout.PushToFilter(sourcePivotTable);
            // Always returns true, and PushToFilterClick ignores the result.
            return true;
        }
    }
}
