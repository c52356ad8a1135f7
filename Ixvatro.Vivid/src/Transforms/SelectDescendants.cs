/*
 * Builds a pivot table context menu that lists the levels of the clicked member's hierarchy.
 * Choosing a level selects that member's descendants down to it, either in the current pivot table
 * or in a newly created destination one. SelectDescendantsClick stores the active cell's item name
 * in the static CellName and then calls DoSelectDescendants, which copies the layout when needed
 * and hands off to DoSelectDescendantsCore. The core step reads CellName instead of taking a
 * parameter, so CellName must be set first. It then resolves the hierarchy and base member, drills
 * through DrillForSelectDescendants and syncs the layout back to Excel.
 */
using System;
using System.Globalization;
using System.Windows;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.Transformations;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Transforms
{
    /// <summary>
    /// Selects the descendants of a clicked pivot table member down to a chosen level.
    /// </summary>
    internal static class SelectDescendants
    {
        #region Properties

        #region Cell name to drill on

        /// <summary>
        /// Gets or sets the name of the cell to drill on.
        /// </summary>
        /// <value>
        /// The name of the cell.
        /// </value>
        public static string CellName { get; set; }

        #endregion

        #endregion

        #region Methods
        #region Generates ContextMenuItem

        ///<summary>
        /// Creates the ContextMenuItem.
        /// </summary>
        /// <param name="clickedObject">Clicked Object</param>
        /// <param name="glyph">Vivid Glyph</param>
        /// <returns>Created ContextMenuItem</returns>
        public static ContextMenuItem CreateContextMenuItemsForSelectDescendants(object clickedObject,
                                                                                 string glyph)
        {
            // Both names stay empty until the pivot item is read successfully; if that read fails,
            // the method returns before either is used.
            var cellName        = string.Empty;
            var clickedLevelName = string.Empty;

            // Only a worksheet Range can carry a pivot item, so any other clicked object gets no
            // menu and the caller receives null.
            var range = clickedObject as Range;

            if (range == null)
                return null;

            // Reading PivotCell or PivotItem throws when the cell has no pivot item, for example
            // outside any pivot table. The catch turns that into a null result, so no menu is
            // shown.
            try
            {
                var pivotCell = range.PivotCell;

                cellName = pivotCell.PivotItem.Name;
                clickedLevelName = Helper.GetLevelNameOnly(cellName);
            }
            catch (Exception )
            {
                return null;
            }

            const string headerText = "Vivid Hierarchy Descendants";

            // The glyph string is prefixed to the header text to form the second argument. The
            // children added next become the submenu entries.
            ContextMenuItem descendantsItem = new ContextMenuItem(headerText, glyph+headerText);
            EnumerateLevelNamesForContextMenuItemList(cellName, clickedLevelName, descendantsItem);
            return descendantsItem;
        }

        /// <summary>
        /// Enumerates the level names for the context menu item list.
        /// </summary>
        /// <param name="cellName">Name of the cell.</param>
        /// <param name="clickedLevelName">Name of the clicked level.</param>
        /// <param name="contextMenuItem">The parent context menu item.</param>
        private static void EnumerateLevelNamesForContextMenuItemList(string cellName, string clickedLevelName,
                                                                     ContextMenuItem contextMenuItem)
        {
            // The hierarchy key is derived from the item name. It is looked up by type and name in
            // the symbol table of the current pivot table's cube cache, so the levels come from
            // the pivot table the user is working in.
            string hierarchyName = cellName.GetHierarchyPath();

            var hierarchyCache =
                VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable
                    .CubeCache.CubeCache.SymbolTable[typeof (HierarchyCache),
                                                     hierarchyName] as HierarchyCache;

            // When the hierarchy is not in the cache, no level entries are added, but the All
            // Descendants entry below is still appended.
            if (hierarchyCache != null)
            {
                foreach (LevelCache levelCache in hierarchyCache.Levels)
                {
                    // The "(All)" level is skipped because it holds no members to drill to. The
                    // level the clicked member belongs to is added disabled, so for a member on
                    // the Month level the Month entry is greyed out.
                    if (levelCache.NonUniqueName != "(All)")
                    {
                        contextMenuItem.Children.Add(GetContextMenuItemForLevel(
                            levelCache.NonUniqueName,
                            SelectDescendantsClick,
                            levelCache.NonUniqueName != clickedLevelName,
                            false)
                            );
                    }
                }
            }
            // This entry is always added last, is always enabled and is flagged as a separator
            // header. Its text must match the caption test in DrillForSelectDescendants, which
            // drills every level.
            contextMenuItem.Children.Add(GetContextMenuItemForLevel(
                "All Descendants",
                SelectDescendantsClick,
                true,
                true)
                );
        }

        /// <summary>
        /// Gets the context menu item for level.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="clickDelegate">The click delegate.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        /// <param name="isSeperatorHeader">if set to <c>true</c> [is seperator header].</param>
        /// <returns>Context Menu Item</returns>
        public static ContextMenuItem GetContextMenuItemForLevel(string name, ButtonClickedEventHandler clickDelegate,
                                                                 bool isEnabled, bool isSeperatorHeader)
        {
            // The first eight characters of a new Guid string are hex digits placed before the
            // name, for example "3f9a1c07Month". This makes the third argument differ between
            // items even when two levels share a name.
            ContextMenuItem item = new ContextMenuItem("name", name,
                                                       Guid.NewGuid().ToString().
                                                           Substring(0, 8) + name, clickDelegate, isEnabled,
                                                       isSeperatorHeader);
            return item;
        }

        #endregion
        #region Drilling codez

        /// <summary>
        /// Returns false only when there is no source pivot table; otherwise it returns the result
        /// of the core drill. The tag is passed in by the click handler.
        /// </summary>
        internal static bool DoSelectDescendants(
            PivotTableManager sourcePivotTable,
            PivotTableManager destinationPivotTable,
            string caption,
            string tag)
        {
            // Change the destination layout to be the same as the source pivot table layout.
            // We don't want to do it if it's the same layout because then we get a lot of buggage popping up
            if (sourcePivotTable == null)
                return false;

            
            // The layout is cloned only when the two managers hold different layout objects. In
            // the in-place case the same manager is passed twice, so the layouts are one object
            // and cloning is skipped.
            if (!ReferenceEquals(sourcePivotTable.CurrentLayout,
                                 destinationPivotTable.CurrentLayout))
            {
                // this layout the same as the pivot table that we are cloning from
                destinationPivotTable.CurrentLayout.CloneLayout(sourcePivotTable);
            }

            // drill on the destination
            return DoSelectDescendantsCore(destinationPivotTable, caption);
        }

        /// <summary>
        /// Works on the pivot table passed in, but takes the member from the static CellName, so
        /// SelectDescendantsClick must have set it beforehand.
        /// </summary>
        internal static bool DoSelectDescendantsCore(PivotTableManager pivotTable, string caption)
        {
            string hierarchyName = CellName.GetHierarchyPath();
            var hierarchy =
                pivotTable.CubeCache.
                           CubeCache.SymbolTable[typeof(HierarchyCache),
                                                 hierarchyName] as HierarchyCache;

            // Returns false without touching the layout when the hierarchy is not in this pivot
            // table's cache, for example in a destination pivot table whose cache lacks it.
            if (hierarchy == null)
            {
                return false;
            }

            // Resolves the cached member that the drill starts from, using its level or, failing
            // that, the active cell's field.
            var baseMember = GetLevelCacheMemberFromActiveCellAndHierarchy(CellName, hierarchy);

            DrillForSelectDescendants(hierarchy, hierarchyName, baseMember, caption);

            // The drill changes only cached members; Sync then pushes the layout to the Excel
            // pivot table so the result appears on the sheet.
            pivotTable.CurrentLayout.Sync(
                pivotTable.PivotTableExcel, PivotTableUpdatee.PivotTable
            );
                
            return true;
        }

        public static void DrillForSelectDescendants(HierarchyCache hierarchy, string hierarchyName, LevelMemberCache baseMember, string caption)
        {
            // An empty hierarchy name falls back to the cache's own Name, so the level path built
            // below always has a prefix.
            if (string.IsNullOrEmpty(hierarchyName))
            {
                hierarchyName = hierarchy.Name;
            }
            
            // this drills on all members.  there should be an easier way to do this but this works
            if (caption == "All Descendants")
            {
                // Passing null drills through every level below the member instead of stopping at
                // a named one.
                baseMember.DrillDownToLevel(null);
                return;
            }

            // otherwise we take the last caption which is the Member name and refine on that
            string lastMember = String.Format(CultureInfo.CurrentCulture, "{0}.[{1}]",
                                              hierarchyName, caption);

            // The level path is built from the hierarchy and the chosen caption. For example, a
            // hierarchy "[Date].[Calendar]" and caption "Month" give "[Date].[Calendar].[Month]",
            // which is then looked up in the hierarchy's level cache.
            LevelCache levelCacheToDrillOn = hierarchy.GetLevelCache(lastMember);

            baseMember.SelectDescendantsCore(levelCacheToDrillOn);
        }

        #region The final method called on click

        /// <summary>
        /// Selects the descendants click.
        /// </summary>
        /// <param name="ctrl">The control.</param>
        private static void SelectDescendantsClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            // The name is read from the active cell at click time, not from the cell used when the
            // menu was built. It must be stored before DoSelectDescendants, because the core drill
            // reads it from here.
            SelectDescendants.CellName = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell.PivotCell.PivotItem.Name;
            
            var pivotTable = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable;
            var workbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;
            // create if necessary a destination pivot table if we are not looking at the
            // source pivot table right now
            if (!TransformationsManager.DoInPlaceTransform())
            {
                // When the transform is not done in place, every click creates a new destination
                // pivot table from the source. DoSelectDescendants then clones the source layout
                // into it before drilling. Adding the new table's sheet activates it, and the
                // member's level may be read from the active cell: the clicked cell is made active
                // again for the drill, and the new sheet after it.
                Range clickedCell = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell;
                DestinationPivotTable destination = new DestinationPivotTable(workbook, null, null, null);
                PivotTableManager destinationPivotTable = destination.CreatePivotTableAndManager(pivotTable);
                VividGlobals.VividAddIn.ApplicationInterface.GotoLocation(clickedCell, false);
                SelectDescendants.DoSelectDescendants(pivotTable, destinationPivotTable, ctrl.Caption, ctrl.Tag);
                destinationPivotTable.Worksheet.Activate();
            }
            else
            {
                // In the in-place case the source is also the destination, so the layout copy is
                // skipped and the drill changes the current pivot table.
                SelectDescendants.DoSelectDescendants(pivotTable, pivotTable, ctrl.Caption, ctrl.Tag);
            }
        }
        #endregion

        static LevelMemberCache GetLevelCacheMemberFromActiveCellAndHierarchy(string cellName, HierarchyCache hierarchy)
        {
            // The level is first found from the level path in the item name. If that fails, the
            // name of the pivot item's parent field on the active cell is tried, and the member is
            // then fetched from whichever level was found.
            LevelCache levelCache = hierarchy.GetLevelCache(cellName.GetLevelWithHierarchyName());
            if (levelCache == null)
            {
                levelCache = hierarchy.GetLevelCache(VividGlobals.VividAddIn.ApplicationInterface.ActiveCell.PivotCell.PivotItem.Parent.Name);
            }

            return hierarchy.GetLevelMemberCache(cellName, levelCache);
        }

        #endregion
        #endregion
    }
}
