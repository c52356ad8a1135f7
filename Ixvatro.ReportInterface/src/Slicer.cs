/*
 * Abstract wrapper for one slicer on a worksheet. Its caption, name, position, size, column count,
 * row height and header display are read and set, it links to its SlicerCache, cache level and
 * parent Worksheet, and Delete removes it.
 */
namespace Ixvatro.ReportInterface
{
	public abstract class Slicer
	{
		#region Public Methods

		public abstract void Delete();

		#endregion

		#region Properties

		public abstract string Caption
		{ get; set; }

		public abstract double ColumnWidth
		{ get; set; }

		public abstract bool DisplayHeader
		{ get; set; }

		public abstract double Height
		{ get; set; }

		public abstract double Left
		{ get; set; }

		public abstract string Name
		{ get; set; }

		public abstract int NumberOfColumns
		{ get; set; }

		public abstract Ixvatro.ReportInterface.Worksheet Parent
		{ get; }

		public abstract double RowHeight
		{ get; set; }

		public abstract SlicerCache SlicerCache
		{ get; }

		public abstract SlicerCacheLevel SlicerCacheLevel
		{ get; }

		public abstract double Top
		{ get; set; }

		public abstract double Width
		{ get; set; }

		#endregion
	}
}
