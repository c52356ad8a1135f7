/*
 * Holds a pivot layout as five regions (measures, rows, columns, filters and slicers) and turns it
 * into MDX text for an OLAP cube. GenerateMdxQueryFromLayout first builds the SELECT axes from the
 * column and row items by nesting DrillDownLevel, DrillDownMember, Hierarchize and CrossJoin
 * calls. It then turns the member selections of rows, columns and filters into a subselect in the
 * FROM clause. GenerateMdxQuerySingleItemFromLayoutAndClick instead takes the axis set for one
 * clicked cell from the PivotTableManager and applies filter selections as a WHERE tuple. Both
 * read the cube name from PivotTableManager.CubeDef.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.PresentationEngine
{
    public class PivotTableLayoutBase
    {
        /// <summary>
        /// The templates are filled with string.Format, where doubled braces give literal braces.
        /// Example: DimensionLevelTemplate with [Product].[Color] gives "{DrillDownLevel({
        /// [Product].[Color] })}", which DimensionTemplate wraps as
        /// "Hierarchize(AddCalculatedMembers({DrillDownLevel({ [Product].[Color] })}))".
        /// </summary>
        private const string DimensionTemplate = "Hierarchize(AddCalculatedMembers({0}))";
        private const string DimensionLevelTemplate = "{{DrillDownLevel({{ {0} }})}}";
        private const string DimensionMemberTemplate = "DrillDownMember({{ {0} }}, {{ {1} }})";
        private const string CrossJoinTemplate = "CrossJoin({0}, {1})";

        #region Public Properties
        public MeasureRegion MeasuresRegion { get; set; }
        public RowColumnRegion RowsRegion { get; set; }
        public RowColumnRegion ColumnsRegion { get; set; }
        public FilterRegion FiltersRegion { get; set; }
        public SlicerRegion SlicersRegion { get; set; }
        public PivotTableManager PivotTableManager { get; set; }

        #endregion

        #region IsFieldIn(..)
        public bool IsFieldInLayout(string fieldName)
        {
            // Slicers are not consulted, so a field present only in SlicersRegion counts as not in
            // the layout.
            return this.IsFieldInMeasures(fieldName) || IsFieldInFilters(fieldName) || IsFieldInRows(fieldName) || IsFieldInColumns(fieldName);
        }
        public bool IsFieldInMeasures(string fieldName)
        {
            return MeasuresRegion.Items.Any(item => item.Name == fieldName);
        }
        public bool IsImplicitMeasureInMeasures(string fieldName)
        {
            // Implicit measures are matched by the dimension item they were created for, not by
            // their own name.
            return MeasuresRegion.Items.Where(item => item.IsImplicit).Any(item => item.AssociatedImplicitDimensionItem == fieldName);
        }

        public bool IsFieldInFilters(string fieldName)
        {
            return FiltersRegion.Items.Any(item => item.Name == fieldName);
        }
        public bool IsFieldInSlicers(string fieldName)
        {
            return SlicersRegion.Items.Any(item => item.Name == fieldName);
        }
        public bool IsFieldInRows(string fieldName)
        {
            return RowsRegion.Items.Any(item => item.Name == fieldName);
        }
        public bool IsFieldInColumns(string fieldName)
        {
            return ColumnsRegion.Items.Any(item => item.Name == fieldName);
        }
        #endregion

        /// <summary>
        /// Returns the index of the first item whose Name matches, or -1 when none does.
        /// </summary>
        public static int FieldPositionInDimensionItemRegion(string fieldName, PivotTableRegion<DimensionItemCacheViewModel> region)
        {
            var item = region.Items.FirstOrDefault(tableItem => tableItem.Name == fieldName);
            if (item != null)
            {
                return region.Items.IndexOf(item);
            }
              return -1;
        }
        public int FieldPositionInMeasureRegion(string fieldName)
        {
            var item = MeasuresRegion.Items.FirstOrDefault(measureItem => measureItem.Name == fieldName);
            if (item != null)
            {
                return MeasuresRegion.Items.IndexOf(item);
            }
              return -1;
        }

        /// <summary>
        /// Checks filters, then rows, then columns, and returns the first region holding the name.
        /// Measures and slicers are never returned, and null means none of the three regions holds
        /// the field.
        /// </summary>
        public DimensionItemRegion WhereInLayout(DimensionItemCache item)
        {
            var fieldName = item.Name;

            if (IsFieldInFilters(fieldName))
            {
                return FiltersRegion;
            }
            if (IsFieldInRows(fieldName))
            {
                return RowsRegion;
            }
            if (IsFieldInColumns(fieldName))
            {
                return ColumnsRegion;
            }

            return null;
        }


        // no pivot table manager.  Used for singles etc
        public PivotTableLayoutBase()
            : this(null)
        {
        }

        // with pivottablemanager
        public PivotTableLayoutBase(PivotTableManager pivotTableManager)
        {
            MeasuresRegion = new MeasureRegion(this);
            RowsRegion = new RowColumnRegion(this, RegionType.Row);
            ColumnsRegion = new RowColumnRegion(this, RegionType.Column);
            FiltersRegion = new FilterRegion(this);
            SlicersRegion = new SlicerRegion(this);
            // The MDX builders below dereference PivotTableManager, so a layout built without one
            // cannot generate queries.
            this.PivotTableManager = pivotTableManager;
        }


        public PivotTableLayoutBase Clone()
        {
            // The clone holds the same PivotTableManager reference as this layout; its regions
            // start empty and are filled by CopyOverlayCollections.
            var clone = new PivotTableLayoutBase(this.PivotTableManager);

            this.CopyOverlayCollections(clone);

            return clone;
        }

        internal void CopyOverlayCollections(PivotTableLayoutBase clone)
        {
            // Items are appended region by region in the order filters, slicers, rows, columns,
            // measures.
            clone.FiltersRegion.AddRange(this.FiltersRegion);
            clone.SlicersRegion.AddRange(this.SlicersRegion);
            clone.RowsRegion.AddRange(this.RowsRegion);
            clone.ColumnsRegion.AddRange(this.ColumnsRegion);
            clone.MeasuresRegion.AddRange(this.MeasuresRegion);

        }

        /// <summary>
        /// Generates MDX text from the rows, columns, measures and filters of the layout
        /// </summary>
        public string GenerateMdxQueryFromLayout()
        {

            // Passing false lets the first row item carry its drilled-down members. The first
            // column item never does, because GetQueryString is always called for columns with
            // getSingleCell true.
            var runningQuery = this.GenerateColumnsRowsMdx(false);

            // Each string is a comma-separated list of member sets. It is empty when the region
            // selects nothing and never null, which the Length checks in GenerateFilterStringMdx
            // rely on.
            var rowFilters = GetFilterQueryString(RowsRegion.Items);
            var columnFilters = GetFilterQueryString(ColumnsRegion.Items);
            var pageFilters = GetFilterQueryString(FiltersRegion.Items);


            // Example: a single column filter {[Product].[Color].&[Red]} on cube [Sales] appends
            // "FROM ( SELECT  ({ {[Product].[Color].&[Red]} }) ON COLUMNS FROM  [Sales])" after
            // the SELECT axes.
            this.GenerateFilterStringMdx(rowFilters, columnFilters, pageFilters, runningQuery);

            return runningQuery.ToString();
        }

        /// <summary>
        /// Generates MDX text from single member set with optional ability set single cell
        /// </summary>
        public string GenerateMdxQuerySingleItemFromLayoutAndClick(PivotCell cell)
        {
            var runningQuery = new StringBuilder();

            // CubeDef is created here on first use. The full-layout path does not do this and
            // expects CubeDef to be set already.
            if (this.PivotTableManager.CubeDef == null)
            {
                this.PivotTableManager.CubeDef = this.PivotTableManager.InitializeCubeDef(true);
            }

            // The cell's set from GetMdx is the only axis; the rows and columns regions are not
            // used.
            runningQuery.AppendFormat("SELECT NON EMPTY {0} FROM [{1}] ", PivotTableManager.GetMdx(cell), PivotTableManager.CubeDef.Name);

            var pageFilters = GetFilterQueryString(FiltersRegion.Items);

            // Only FiltersRegion narrows this query. Row and column member selections are ignored.
            GenerateFilterStringMdxForClick(pageFilters, runningQuery);

            return runningQuery.ToString();
        }

        private static void GenerateFilterStringMdxForClick(string pageFilters, StringBuilder runningQuery)
        {
            // Example: page filters "{[Product].[Color].&[Red]},{[Store].[City].&[Oslo]}" produce
            // "WHERE  ( {[Product].[Color].&[Red]},{[Store].[City].&[Oslo]} )  ".
            if (!string.IsNullOrEmpty(pageFilters))
            {
                var filterString = new StringBuilder();
                filterString.Append("WHERE ");
                
                if (pageFilters.Length > 0)
                {
                    filterString.AppendFormat(" ( {0} )  ", pageFilters);
                }

                runningQuery.Append(filterString);
            }
        }
        /// <summary>
        /// Column filters go on COLUMNS. Row filters go on ROWS, or on COLUMNS when there is no
        /// column filter. Page filters take the next free subselect axis: COLUMNS when alone, ROWS
        /// after one other axis, axis 2 after both. Axes shift down this way because MDX numbers
        /// axes from 0 without gaps. hasColumnFilter records that a column filter was written and
        /// hasRowFilter that a row filter was written.
        /// </summary>
        private void GenerateFilterStringMdx(string rowFilters, string columnFilters, string pageFilters, StringBuilder runningQuery)
        {
            if (!string.IsNullOrEmpty(rowFilters) || !string.IsNullOrEmpty(columnFilters) || !string.IsNullOrEmpty(pageFilters))
            {
                var filterString = new StringBuilder();
                filterString.Append("FROM ( SELECT ");

                bool hasColumnFilter = false;
                bool hasRowFilter = false;
                bool finished = false;
                if (columnFilters.Length > 0)
                {
                    filterString.AppendFormat(" ({{ {0} }}) ON COLUMNS ", columnFilters);
                    hasColumnFilter = true;
                }
                if (rowFilters.Length > 0)
                {
                    string axis = "ROWS";
                    if (hasColumnFilter)
                    {
                        filterString.Append(",");
                    }
                    else
                    {
                        axis = "COLUMNS";
                    }
                    filterString.AppendFormat("({{ {0} }}) ON {1} ", rowFilters, axis);
                    hasRowFilter = true;
                }
                // if page filters are defined, add them as a "Page" axis filter
                if (pageFilters.Length > 0)
                {
                    if (!hasRowFilter && !hasColumnFilter)
                    {
                        filterString.AppendFormat(" ( {0} ) ON COLUMNS ", pageFilters);
                        filterString.AppendFormat(" FROM  [{0}]", this.PivotTableManager.CubeDef.Name);
                    }
                    else if ((hasRowFilter && hasColumnFilter) || (!hasRowFilter && hasColumnFilter) || (hasRowFilter && !hasColumnFilter))
                    {
                        if (!hasRowFilter || !hasColumnFilter)
                        {
                            filterString.AppendFormat(", ( {0} ) ON ROWS ", pageFilters);
                            filterString.AppendFormat(" FROM  [{0}]", this.PivotTableManager.CubeDef.Name);

                        }
                        else
                        {
                            // Example with all three filters: "FROM ( SELECT  ({ c }) ON COLUMNS
                            // ,({ r }) ON ROWS , ( p ) ON 2  FROM  [Cube])".
                            filterString.AppendFormat(", ( {0} ) ON 2 ", pageFilters);
                            filterString.AppendFormat(" FROM  [{0}]", this.PivotTableManager.CubeDef.Name);
                        }

                    }

                    finished = true;
                }
                else if (hasColumnFilter || finished || hasRowFilter)
                {
                    // This branch is reached only without page filters, and then at least one axis
                    // filter has been written, so it closes the subselect with the cube name.
                    filterString.AppendFormat("FROM  [{0}]", this.PivotTableManager.CubeDef.Name);
                }

                if (filterString.Length == 0)
                {
                    filterString.AppendFormat("[{0}]", this.PivotTableManager.CubeDef.Name);
                }

                runningQuery.Append(filterString);
                runningQuery.Append(")");
            }
            else
            {
                // With no filter anywhere, the query reads straight from the cube.
                runningQuery.AppendFormat(" FROM [{0}]", this.PivotTableManager.CubeDef.Name);
            }

        }

        /// <summary>
        /// The columns set is written first. When columns produce nothing, the rows set moves to
        /// COLUMNS so that axis 0 is always used before axis 1. If both are empty, only "SELECT "
        /// is returned.
        /// </summary>
        private StringBuilder GenerateColumnsRowsMdx(bool forSingleCell)
        {
            // With exactly one measure, the columns set always starts with that measure
            // cross-joined in front. Example: columns holding a SigmaCacheViewModel and
            // [Product].[Color], with measure [Measures].[Sales], give
            // "CrossJoin({[Measures].[Sales]}, Hierarchize(AddCalculatedMembers({DrillDownLevel({
            // [Product].[Color] })})))".
            var colQueryString = GetQueryString(ColumnsRegion.Items, MeasuresRegion.Items.Count == 1, true);

            var runningQuery = new StringBuilder("SELECT ");
            if (!string.IsNullOrEmpty(colQueryString))
            {
                runningQuery.AppendFormat("NON EMPTY {0} ON COLUMNS ", colQueryString);
            }

            var rowQueryString = GetQueryString(RowsRegion.Items, false, forSingleCell);
            if (!string.IsNullOrEmpty(rowQueryString))
            {
                var axis = "ROWS";
                if (!string.IsNullOrEmpty(colQueryString))
                {
                    runningQuery.Append(",");
                }
                else
                {
                    axis = "COLUMNS";
                }
                runningQuery.AppendFormat("NON EMPTY {0} ON {1} ", rowQueryString, axis);
            }
            return runningQuery;
        }

        /// <summary>
        /// One shared first flag separates every set with commas across all items. A hierarchy
        /// contributes its levels' visible items, and then GenerateFilterQueryString adds the
        /// item's own set. Example: item A with visible x and y, and item B with z, give
        /// "{x,y},{z}".
        /// </summary>
        static string GetFilterQueryString(ObservableCollection<DimensionItemCacheViewModel> dimensions)
        {
            var builder = new StringBuilder();
            var first = true;
            foreach (var dim in dimensions)
            {
                var item = dim.DimensionItemCache;

                var hierarchy = item as HierarchyCache;
                if (hierarchy != null)
                {
                    foreach (var level in hierarchy.Levels)
                    {
                        GenerateFilterQueryStringForLevels(level, ref first, builder);
                    }
                }

                GenerateFilterQueryString(item, ref first, builder);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Appends the level's visible items without braces, prefixed by a comma when something was
        /// written earlier. It returns false and writes nothing for null arguments or an empty
        /// list, and true otherwise.
        /// </summary>
        public static bool GenerateFilterQueryStringForLevels(LevelCache level, ref bool first, StringBuilder filterMdx)
        {
            if (level == null || level.VisibleLevelItems == null || filterMdx == null)
            {
                return false;
            }

            if (level.VisibleLevelItems.Count == 0)
            {
                return false;
            }

            if (!first)
            {
                filterMdx.Append(",");
            }
            else
            {
                first = false;

            }
            filterMdx.Append(level.VisibleLevelItems[0]);

            for (var i = 1; i < level.VisibleLevelItems.Count; i++)
            {
                filterMdx.Append(",");
                filterMdx.Append(level.VisibleLevelItems[i]);
            }
            return true;
        }

        /// <summary>
        /// There are three cases. With all items visible there is no restriction, except that a
        /// single-selection page field with CurrentPageName set emits {CurrentPageName}. A
        /// hierarchy with a partial selection emits nothing, since its levels were written already.
        /// Any other item emits its visible items as one braced set, which expects VisibleItems to
        /// hold at least one entry.
        /// </summary>
        static void GenerateFilterQueryString(DimensionItemCache dimension, ref bool first, StringBuilder filterString)
        {
            if (dimension.AllItemsVisible)
            {

                if (!dimension.EnableMultiplePageItems && !string.IsNullOrEmpty(dimension.CurrentPageName))
                {
                    if (!first)
                    {
                        filterString.Append(",");
                    }

                    filterString.Append("{");

                    filterString.Append(dimension.CurrentPageName);

                    first = false;

                    filterString.Append("}");
                }

                return;
            }

            if(dimension is HierarchyCache)
            {
                return;
            }

            if (!first)
            {
                filterString.Append(",");
            }

            filterString.Append("{");

            filterString.Append(dimension.VisibleItems[0]);

            first = false;

            for (var i = 1; i < dimension.VisibleItems.Count; i++)
            {
                filterString.Append(",");
                filterString.Append(dimension.VisibleItems[i]);
            }

            filterString.Append("}");
            
        }


        /// <summary>
        /// The first non-SigmaCacheViewModel item gets DrillDownLevel, its drilled members when
        /// getSingleCell is false, and the Hierarchize wrap, with measures cross-joined in front
        /// when requested. Later items are cross-joined on the right in order, and a later
        /// SigmaCacheViewModel appends the measures set at that position.
        /// </summary>
        private string GetQueryString(ObservableCollection<DimensionItemCacheViewModel> rowsOrCols, bool doMeasuresFirst, bool getSingleCell)
        {
            int pos = 0;
            string runningQuery = null;
            string measuresString = null;

            if (doMeasuresFirst || (rowsOrCols.Count > 0 && rowsOrCols[0] is SigmaCacheViewModel))
            {
                measuresString = this.GetMeasuresQuery();
            }

            if (rowsOrCols.Count > 0 && rowsOrCols[0] is SigmaCacheViewModel)
            {
                pos++;
            }
            if (rowsOrCols.Count > pos)
            {
                runningQuery = string.Format(CultureInfo.CurrentCulture, DimensionLevelTemplate, rowsOrCols[pos].NameInCube);
                // pos++ moves past the item just used, so the loop starts after it.
                var rowOrColumn = rowsOrCols[pos++] as HierarchyCacheViewModel;
                if (rowOrColumn != null && !getSingleCell)
                {
                    runningQuery = GenerateMdxForHierarchy(rowOrColumn.HierarchyCache, runningQuery);
                }
                runningQuery = string.Format(CultureInfo.CurrentCulture, DimensionTemplate, runningQuery);

                if (measuresString != null)
                {
                    runningQuery = string.Format(CultureInfo.CurrentCulture, CrossJoinTemplate, measuresString, runningQuery);
                }

                for (var i = pos; i < rowsOrCols.Count; i++)
                {
                    var next = rowsOrCols[i];

                    if (next is SigmaCacheViewModel)
                    {
                        measuresString = this.GetMeasuresQuery();
                        runningQuery = string.Format(CultureInfo.CurrentCulture, CrossJoinTemplate, runningQuery, measuresString);
                    }
                    else
                    {
                        rowOrColumn = rowsOrCols[i] as HierarchyCacheViewModel;
                        // Items after the first that are not HierarchyCacheViewModel are added
                        // without drilled members.
                        runningQuery = GetDrillDownLevelAndDrillDownMemberMdx(rowOrColumn != null ? rowOrColumn.HierarchyCache : null, runningQuery, next.DimensionItemCache);
                    }
                }
            }
            // Example: rows holding only a SigmaCacheViewModel, with measures [Measures].[Sales]
            // and [Measures].[Cost], return "{[Measures].[Sales],[Measures].[Cost]}". With no
            // items and no measures the result is null.
            if (string.IsNullOrEmpty(runningQuery) && !string.IsNullOrEmpty(measuresString))
            {
                return measuresString;
            }
            return runningQuery;
        }

        /// <summary>
        /// Builds the same shape as an axis's first item, but drilled members always apply when the
        /// hierarchy is non-null, and the result is cross-joined onto the right of queryString.
        /// </summary>
        private static string GetDrillDownLevelAndDrillDownMemberMdx(HierarchyCache hierarchy, string queryString, DimensionItemCache rowOrColumn)
        {
            var dimFragment = string.Format(CultureInfo.CurrentCulture, DimensionLevelTemplate, rowOrColumn.NameInCube);
            if (hierarchy != null)
            {
                dimFragment = GenerateMdxForHierarchy(hierarchy, dimFragment);
            }

            dimFragment = string.Format(CultureInfo.CurrentCulture, DimensionTemplate, dimFragment);

            queryString = string.Format(CultureInfo.CurrentCulture, CrossJoinTemplate, queryString, dimFragment);
            return queryString;
        }

        /// <summary>
        /// Levels are walked in order, and each level with drilled members wraps the query once.
        /// Example: query q, level 1 drilled [A] and [B], level 2 drilled [C], gives
        /// "DrillDownMember({ DrillDownMember({ q }, { [A],[B] }) }, { [C] })". Levels with null or
        /// empty member lists leave it unchanged.
        /// </summary>
        internal static string GenerateMdxForHierarchy(HierarchyCache hierarchy, string queryString)
        {
            if (hierarchy == null || hierarchy.Levels == null)
            {
                return queryString ?? string.Empty;
            }
            
            var drilledMembers = new StringBuilder();
            foreach (var level in hierarchy.Levels)
            {
                var noDrillDown = true;
                if (level.DrilledDownMembers != null)
                {
                    foreach (var member in level.DrilledDownMembers)
                    {
                        if (!noDrillDown)
                        {
                            drilledMembers.Append(",");
                        }
                        drilledMembers.Append(member);
                        noDrillDown = false;
                    }
                }
                if (!noDrillDown)
                {
                    queryString = string.Format(CultureInfo.CurrentCulture, DimensionMemberTemplate, queryString, drilledMembers);
                    // Clearing the buffer keeps one level's members out of the next level's
                    // DrillDownMember call.
                    drilledMembers.Length = 0;
                }
            }
            
            return queryString ?? string.Empty;
        }

        /// <summary>
        /// Returns "{m1,m2,...}" from the measures' NameInCube in region order, or null when there
        /// are no measures. Null makes GetQueryString skip the measures CrossJoin.
        /// </summary>
        private string GetMeasuresQuery()
        {
            string measuresString = null;
            if (MeasuresRegion.Items.Count > 0)
            {
                var measuresBuilder = new StringBuilder("{");

                measuresBuilder.Append(MeasuresRegion.Items[0].NameInCube);

                for (var i = 1; i < MeasuresRegion.Items.Count; i++)
                {
                    measuresBuilder.Append(",");

                    measuresBuilder.Append(MeasuresRegion.Items[i].NameInCube);
                }

                measuresBuilder.Append("}");

                measuresString = measuresBuilder.ToString();
            }
            return measuresString;
        }

    }
}
