/*
 * Abstract pivot table wrapper bound to a host object through Initialize. Fields are reached three
 * ways: by area (data, row, column, page) as a collection or by name, through PivotFields, or by
 * PivotField with a name or a position. Cube-based tables add cube fields, calculated members and
 * MDX text, and the table also exposes its ranges, axes, slicers and owning worksheet. Tag is a
 * settable string that callers can attach to the table.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class PivotTable
    {
        public abstract PivotTable Initialize(object pivotTable);
        public abstract CubeFields CubeFields
        {
            get;
        }

        /// <summary>
        /// Settable, so a caller can point the table at another cache by its index.
        /// </summary>
        public abstract int CacheIndex { get; set; }
        public abstract bool ViewCalculatedMembers { get; set; }
        public abstract bool CalculatedMembersInFilters { get; set; }
        public abstract CalculatedMembers CalculatedMembers
        {
            get;
        }

        public abstract Range DataBodyRange
        {
            get;
        }

        public abstract string Mdx
        {
            get;
        }

        public abstract string Name
        {
            get;
        }

        public abstract PivotAxis PivotRowAxis
        {
            get;
        }

        public abstract PivotAxis PivotColumnAxis
        {
            get;
        }

        public abstract PivotFields GetDataFields
        {
            get;
        }
        /// <summary>
        /// Each area has both a collection getter and a by-name lookup whose string index is the
        /// field name.
        /// </summary>
        public abstract PivotField GetDataField(string index);
        public abstract PivotFields GetRowFields
        {
            get;
        }
        public abstract PivotField GetRowField(string index);
        public abstract PivotFields GetColumnFields
        {
            get;
        }
        public abstract PivotField GetColumnField(string index);
        public abstract PivotFields GetPageFields
        {
            get;
        }
        public abstract PivotField GetPageField(string index);
        public abstract PivotTableVersionList Version
        {
            get;
        }

        /// <summary>
        /// PivotCache is a method, not a property, unlike most accessors here.
        /// </summary>
        public abstract PivotCache PivotCache();
        public abstract bool RefreshTable();

        /// <summary>
        /// Paired with Update: a caller can set ManualUpdate, make several field changes, then call
        /// Update.
        /// </summary>
        public abstract bool ManualUpdate { get; set; }

        public abstract void Update();
        public abstract PivotFields PivotFields
        {
            get;
        }

        /// <summary>
        /// Two variants of the table range: one excludes the page-field area and the other includes
        /// it.
        /// </summary>
        public abstract Range TableRangeWithoutPageFields
        {
            get;
        }

        public abstract Range TableRangeWithPageFields
        {
            get;
        }

        /// <summary>
        /// Overloads look a field up by name or by integer position.
        /// </summary>
        public abstract PivotField PivotField(string index);
        public abstract PivotField PivotField(int index);
        public abstract PivotField AddDataField(CubeField cubeField, string caption);
        public abstract Slicers Slicers
        {
            get;
        }

        /// <summary>
        /// Compares this table with another wrapper and returns whether they match, instead of
        /// relying on reference equality of the wrappers.
        /// </summary>
        public abstract bool Same(PivotTable pivotTable);
        public abstract Worksheet Parent
        {
            get;
        }

        public abstract string Tag { get; set; }
    }
}
