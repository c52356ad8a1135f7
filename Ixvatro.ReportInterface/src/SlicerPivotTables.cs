/*
 * Abstract, enumerable collection of the pivot tables linked to a slicer cache. AddPivotTable adds
 * one, RemovePivotTable accepts the table itself, a string or an integer, and Parent gives the
 * SlicerCache.
 */
using System;
using System.Collections;

namespace Ixvatro.ReportInterface
{
	public abstract class SlicerPivotTables : IEnumerable
	{
		public abstract void AddPivotTable(PivotTable pivotTable);

		public abstract void RemovePivotTable(PivotTable pivotTable);

		public abstract void RemovePivotTable(string pivotTable);

		public abstract void RemovePivotTable(Int32 pivotTable);

		public abstract PivotTable this[int index]
		{ get; }

		public abstract PivotTable this[string index]
		{ get; }

		public abstract int Count
		{ get; }

		public abstract SlicerCache Parent
		{ get; }

		public abstract IEnumerator GetEnumerator();
	}
}
