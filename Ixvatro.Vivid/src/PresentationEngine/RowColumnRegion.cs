/*
 * Keeps an Excel pivot table's row or column area in step with a region's dimension items.
 * GetPivotFields returns the pivot table's row or column field list according to RegionType.
 * FullSync walks the region's Items and moves the sigma field or each matching cube field into the
 * region's orientation, and for hierarchies it also replays drilled-down members and visible
 * items. GetDimensionItemsOfType filters the items by the type of their parent DimensionCache, and
 * any RegionType other than Row or Column throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.PresentationEngine
{
    public class RowColumnRegion : DimensionItemRegion
    {
        public RowColumnRegion(PivotTableLayoutBase layout, RegionType regionType)
            : base(layout, regionType)
        { }

        public override PivotFields GetPivotFields()
        {
            PivotTable pivotTable = Layout.PivotTableManager.PivotTableExcel;

            switch (this.RegionType)
            {
                case RegionType.Row:
                    return pivotTable.GetRowFields;

                case RegionType.Column:
                    return pivotTable.GetColumnFields;

                default:
                    throw new ArgumentException("Region type is wrong");
            }
        }

        /// <summary>
        /// Errors for a single item are mostly swallowed so the remaining items still sync.
        /// ManualUpdate is set back to true several times because
        /// SyncDrillDownOverlayItemsInPivotTable begins by setting it false.
        /// </summary>
        public override void FullSync()
        {
            base.FullSync();

            PivotTable pivotTable = Layout.PivotTableManager.PivotTableExcel;

            SigmaCacheViewModel sigmaToDelete = null;
            List<DimensionItemCacheViewModel> namedSetsToDelete = new List<DimensionItemCacheViewModel>();

            foreach (DimensionItemCacheViewModel dicViewModel in this.Items)
            {
                DimensionItemCache dimensionItemCache      = dicViewModel.DimensionItemCache;
                SigmaCache         sigmaDimensionItemCache = dimensionItemCache as SigmaCache;

                PivotFieldOrientation targetFieldOrientation;
                // The orientation is chosen inside the loop, so a bad RegionType throws only when
                // Items is not empty.
                switch (this.RegionType)
                {
                    case RegionType.Row:
                        targetFieldOrientation = PivotFieldOrientation.RowField;
                        break;
                    case RegionType.Column:
                        targetFieldOrientation = PivotFieldOrientation.ColumnField;
                        break;
                    default:
                        throw new ArgumentException("Region type is incorrect");
                }

                // The sigma item is still moved this pass, and with fewer than two measures it is
                // removed from Items once the loop ends. For example, with one measure the sigma
                // item is moved and then dropped.
                if (sigmaDimensionItemCache != null)
                {
                    if ((Layout.MeasuresRegion.Items.Count < 2))
                    {
                        sigmaToDelete = dicViewModel as SigmaCacheViewModel;
                    }

                    PivotField sigmaField = Helper.GetSigmaField(pivotTable);
                    if (sigmaField != null)
                    {
                        try
                        {
                            sigmaField.Orientation = targetFieldOrientation;
                        }
                        catch (System.Exception) { }
                    }
                }
                else
                {
                    try
                    {
                        pivotTable.ManualUpdate = true;

                        // Falls back to the non-unique name in brackets, so a NonUniqueName of
                        // "Date" becomes "[Date]".
                        string nameInCube          = dimensionItemCache.NameInCube != null ? dimensionItemCache.NameInCube : "[" + dimensionItemCache.NonUniqueName + "]";
                        CubeField matchingCubeField;

                        // When the lookup throws or finds nothing, the item is skipped in the
                        // pivot table but stays in Items.
                        try
                        {
                            matchingCubeField      = pivotTable.CubeFields[nameInCube];
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        if (matchingCubeField == null)
                            continue;

                        pivotTable.ManualUpdate        = true;
                        matchingCubeField.Orientation  = targetFieldOrientation;

                        pivotTable.ManualUpdate        = true;

                        // Only the PivotHierarchy subtype gets the drill-down and visible-item
                        // sync; other subtypes just get their orientation.
                        if (matchingCubeField.CubeFieldSubtype == CubeFieldSubtype.CubeHierarchy)
                        {
                            SyncDrillDownOverlayItemsInPivotTable(pivotTable, dimensionItemCache, matchingCubeField);
                            DimensionItemRegion.PopulateVisibleItemsIntoPivotTable(dimensionItemCache, matchingCubeField);
                            pivotTable.ManualUpdate = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only a named set whose exception message contains this code triggers a
                        // message and removal from Items; every other exception is ignored and the
                        // item stays.
                        if (ex.Message.Contains("0x800A03EC") && dimensionItemCache is NamedDimensionSet)
                        {
                            System.Windows.Forms.MessageBox.Show("Can not add two named sets of the same field.  Please ensure that the correct one is in the pivot table.", "Error Adding Named Set");
                            namedSetsToDelete.Add(dicViewModel);
                        }
                    }
                }
            }

            foreach (DimensionItemCacheViewModel namedSetToDelete in namedSetsToDelete)
                Items.Remove(namedSetToDelete);

            if (sigmaToDelete != null)
                Items.Remove(sigmaToDelete);
        }

        #region Get DimensionCacheTypes
        /// <summary>
        /// Named sets are left out of this overload.
        /// </summary>
        public IList<DimensionItemCache> GetDimensionItemsOfType(DimensionCacheType dimensionType) { return GetDimensionItemsOfType(dimensionType, false); }

        /// <summary>
        /// Skips items with no cache or with no DimensionCache ancestor, drops repeated caches, and
        /// keeps the order in which items first appear.
        /// </summary>
        public IList<DimensionItemCache> GetDimensionItemsOfType(DimensionCacheType dimensionType, bool includeNamedSets)
        {
            List<DimensionItemCache> dimensionItemCaches = new List<DimensionItemCache>();

            foreach (DimensionItemCacheViewModel dicViewModel in this.Items)
            {
                DimensionItemCache dimensionItemCache = dicViewModel.DimensionItemCache;

                if (dimensionItemCache == null)
                    continue;

                DimensionCache dimensionCache         = dimensionItemCache.FirstParent<DimensionCache>();

                if (dimensionCache != null && dimensionType == dimensionCache.DimensionType && !dimensionItemCaches.Contains(dimensionItemCache))
                {
                    if (includeNamedSets || !(dimensionItemCache is NamedDimensionSet))
                        dimensionItemCaches.Add(dimensionItemCache);
                }
            }

            return dimensionItemCaches;
        }
        #endregion

        /// <summary>
        /// ManualUpdate is set false on entry and set back to true only for a hierarchy, so for any
        /// other cache it returns false and FullSync turns it on again. Levels with no drilled
        /// members, levels without a matching pivot field, and member names that are missing or
        /// fail are skipped one by one.
        /// </summary>
        private static void SyncDrillDownOverlayItemsInPivotTable(PivotTable targetTable, DimensionItemCache dimensionItemCache, CubeField cubeField)
        {
            targetTable.ManualUpdate = false;

            HierarchyCache hierarchyCache = dimensionItemCache as HierarchyCache;
            if (hierarchyCache != null)
            {
                targetTable.ManualUpdate = true;
                foreach (LevelCache levelCache in hierarchyCache.Levels)
                {
                    if (levelCache.DrilledDownMembers.Count == 0)
                        continue;

                    PivotField pivotField;
                    try
                    {
                        pivotField = cubeField.PivotFields[levelCache.Name];
                    }
                    catch (System.Exception)
                    {
                        continue;
                    }

                    foreach (string memberName in levelCache.DrilledDownMembers)
                    {
                        try
                        {
                            PivotItem pivotItem        = pivotField.PivotItems(memberName);
                            if (pivotItem == null)
                                continue;

                            pivotItem.DrilledDown      = true;
                        }
                        catch (System.Exception) { }
                    }
                }
            }
        }
    }
}
