/*
 * Builds the cross-drill context menu from the current pivot table's cube dimensions and performs
 * the drill when a menu item is clicked. Each leaf item's tag is eight characters of a new GUID
 * followed by the item's name in the cube, and DoCrossDrill strips those eight characters again. A
 * click drills either in place or into a new pivot table on a new sheet, named from a static
 * counter shared by all calls.
 */
using System;
using System.Linq;
using System.Text;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.Vivid.Properties;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.Transformations;
using Ixvatro.Vivid.ViewModel;
using Ixvatro.Vivid.PresentationEngine;

namespace Ixvatro.Vivid.Transforms
{
    public static class CrossDrill
    {
        /// <summary>
        /// Top-level dimensions are added only when VisibilityWithChildren reports them visible.
        /// Any exception is shown in a message box, and the root item is still returned, possibly
        /// only partly filled.
        /// </summary>
        public static ContextMenuItem CreateCrossDrillMenuItems(object notUsed, string glyph)
        {
            var dimensions = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache.Dimensions;

            string caption = "Vivid Cross Drill";
            ContextMenuItem cmi = new ContextMenuItem(caption, glyph + caption);

            try
            {
                foreach (var dimension in dimensions)
                {
                    var visibility = VisibilityWithChildren(dimension);
                    
                    if (visibility == System.Windows.Visibility.Visible)
                    {
                        CreateCrossDrillMenuItems(cmi, dimension, cmi);
                    }
                }
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("Problem creating context menu:\r\n" + exception.Message + "\r\n" + exception.StackTrace, "Vivid");
            }

            return cmi;
        }

        /// <summary>
        /// An item with a null or empty Children list becomes a clickable item unless IsInOverlay
        /// is set. An item with children becomes a submenu only when it and at least one direct
        /// child pass the visibility check.
        /// </summary>
        public static void CreateCrossDrillMenuItems(ContextMenuItem parentItem, CubeItemCacheViewModel nestedMenu, ContextMenuItem rootItem)
        {
            try
            {
                if (nestedMenu.Children == null || nestedMenu.Children.Count == 0)
                {
                    if (nestedMenu.IsInOverlay)
                    {
                        return;
                    }

                    // A GUID's default string form starts with eight hex digits, so the prefix is
                    // always eight characters long. For example, "3f2a9c1b" plus NameInCube gives
                    // a tag from which Substring(8) returns NameInCube unchanged.
                    ContextMenuItem newItem = 
                        new ContextMenuItem(
                            nestedMenu.Name,
                            nestedMenu.Caption,
                            (Guid.NewGuid().ToString()).Substring(0, 8) + nestedMenu.NameInCube,
                            new ButtonClickedEventHandler(CrossDrillClick));

                    parentItem.Children.Add(newItem);
                }
                else
                {
                    var visibility = VisibilityWithChildren(nestedMenu);
                    
                    if (visibility == System.Windows.Visibility.Visible)
                    {
                        ContextMenuItem cmi = new ContextMenuItem(nestedMenu.Name, nestedMenu.Caption, nestedMenu.NameInCube);
                        parentItem.Children.Add(cmi);

                        foreach (var child in nestedMenu.Children)
                        {
                            CreateCrossDrillMenuItems(cmi, child, rootItem);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("Problem creating context menu:\r\n" + exception.Message + "\r\n" + exception.StackTrace, "Vivid");
            }
        }

        #region Drillthrough

        /// <summary>
        /// When DoInPlaceTransform returns false, a new pivot table is created on a new PTSheet
        /// sheet and becomes the destination. Otherwise the source pivot table is also the
        /// destination.
        /// </summary>
        internal static void CrossDrillClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            Workbook workbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;
            PivotTableManager ptt = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable;
            PivotTableLabels pivotLabels = ptt.GetPivotLabels();
            string newPivotName = CreateCrossDrillPivotTableName(pivotLabels);

            bool drilled;
            if (!TransformationsManager.DoInPlaceTransform())
            {
                DestinationPivotTable dpt = new DestinationPivotTable(workbook, newPivotName, NewCrossDrillSheetName(workbook), null);
                drilled = DoCrossDrill(ptt, dpt.CreatePivotTableAndManager(ptt), ctrl.Caption, ctrl.Tag);
            }
            else
            {
                drilled = DoCrossDrill(ptt, ptt, ctrl.Caption, ctrl.Tag);
            }

            if (!drilled)
            {
                System.Windows.Forms.MessageBox.Show("The cross drill to " + ctrl.Caption + " could not be completed.", "Vivid");
            }
        }

        /// <summary>
        /// Every failure, including a tag shorter than eight characters, is logged and returned as
        /// false instead of being thrown.
        /// </summary>
        internal static bool DoCrossDrill(PivotTableManager sourcePivotTable, PivotTableManager destinationPivotTable, string caption, string tag)
        {
            try
            {
                destinationPivotTable.CurrentLayout.CrossDrill(sourcePivotTable, tag.Substring(8));
                return true;
            }
            catch (Exception exception)
            {
                Helper.LogMessage (Helper.ExceptionToMessage(exception));
                return false;
            }

        }

        /// <summary>
        /// Starts with "DrillInTo", then appends at most ten characters of each column label key
        /// and then of each row label key. For example, column keys "Geography" and
        /// "ProductCategory" give "DrillInToGeographyProductCat".
        /// </summary>
        private static string CreateCrossDrillPivotTableName(PivotTableLabels pivotLabels)
        {
            StringBuilder name = new StringBuilder();

            name.Append("DrillInTo");

            if (pivotLabels.IsColumnHeader)
            {
                foreach (string s in pivotLabels.ColumnLabels.Keys)
                {
                    name.Append(s.Substring(0, Math.Min(10, s.Length)));
                }
            }

            if (pivotLabels.IsRowHeader)
            {
                foreach (string s in pivotLabels.RowLabels.Keys)
                {
                    name.Append(s.Substring(0, Math.Min(10, s.Length)));
                }
            }

            return name.ToString();
        }

        /// <summary>
        /// The counter is raised to one past the highest number in any sheet named PTSheet followed
        /// by an integer, and it is never lowered. For example, with PTSheet1 and PTSheet4 present
        /// and the counter at 1, the result is "PTSheet5". The counter is not advanced after
        /// returning.
        /// </summary>
        private static string NewCrossDrillSheetName(Workbook workbook)
        {
            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                if (worksheet.Name.StartsWith("PTSheet", StringComparison.CurrentCulture))
                {
                    string currentSheetName = worksheet.Name.Substring(7);
                    int intCurrentSheetNumber;
                    if (int.TryParse(currentSheetName, out intCurrentSheetNumber) && (intCurrentSheetNumber >= _sheetNumber))
                    {
                        _sheetNumber = intCurrentSheetNumber + 1;
                    }
                }
            }

            return "PTSheet" + _sheetNumber;
        }

        /// <summary>
        /// An item hidden by its own check stays hidden. A visible item with a non-null Children
        /// list is collapsed unless at least one direct child is visible, so an empty list also
        /// gives Collapsed.
        /// </summary>
        private static System.Windows.Visibility VisibilityWithChildren(CubeItemCacheViewModel nestedMenu)
        {
            var visibility = nestedMenu.ShouldBeVisibleCheck();

            if (visibility == System.Windows.Visibility.Visible)
            {
                if (nestedMenu.Children != null)
                {
                    // If even one child is visible, then the caller is visible, otherwise collapsed
                    bool anyChildVisible = false;
                    foreach (var childMenu in nestedMenu.Children)
                    {
                        var childVisilibity = childMenu.ShouldBeVisibleCheck();
                        if (childVisilibity == System.Windows.Visibility.Visible)
                        {
                            anyChildVisible = true;
                            break;
                        }
                    }

                    if (anyChildVisible == false)
                    {
                        return System.Windows.Visibility.Collapsed;
                    }
                }
            }

            return visibility;
        }

        /// <summary>
        /// Starts at 1 and keeps its value for as long as the class is loaded, across workbooks.
        /// </summary>
        private static int _sheetNumber = 1;
        #endregion

   }
}
