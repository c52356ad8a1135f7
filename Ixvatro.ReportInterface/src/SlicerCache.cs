/*
 * Abstract wrapper for a slicer cache that owns a Slicers collection. It links to its parent
 * SlicerCaches, the SlicerPivotTables it filters, its levels and its WorkbookConnection. Its name,
 * cross-filter type, sorting, item display and visible-item list are set here, and
 * ClearManualFilter and Delete act on the cache.
 */
using System;

namespace Ixvatro.ReportInterface
{
	public abstract class SlicerCache
	{
		#region Public Methods

		public abstract void ClearManualFilter();

		public abstract void Delete();

		#endregion

		#region Properties

		public abstract int Index
		{ get; }

		public abstract SlicerCrossFilterType CrossFilterType
		{ get; set; }

		public abstract string Name
		{ get; set; }

		public abstract SlicerCaches Parent
		{ get; }

		public abstract SlicerPivotTables PivotTables
		{ get; }

		public abstract bool ShowAllItems
		{ get; set; }

		public abstract SlicerCacheLevels SlicerCacheLevels
		{ get; }

		public abstract Slicers Slicers
		{ get; }

		public abstract SlicerSort SortItems
		{ get; set; }

		public abstract bool SortUsingCustomLists
		{ get; set; }

		public abstract string SourceName
		{ get; }

		public abstract PivotTableSourceType SourceType
		{ get; }

		public abstract object VisibleSlicerItemsList
		{ get; set; }

		public abstract WorkbookConnection WorkbookConnection
		{ get; }

		#endregion
	}
}
