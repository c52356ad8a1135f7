/*
 * Abstract, enumerable slicer collection indexed by position or string. The two Add overloads
 * differ only in whether the destination sheet is named by a string or passed as a Worksheet.
 */
using System.Collections;

namespace Ixvatro.ReportInterface
{
	public abstract class Slicers : IEnumerable
	{
		public abstract Slicer this[int index]
		{ get; }

		public abstract Slicer this[string index]
		{ get; }

		public abstract int Count
		{ get; }

		public abstract Slicer Add(string slicerDestinationSheet, object level, string name, string caption, object top, object left, object width, object height);

        public abstract Slicer Add(Worksheet slicerDestinationSheet, object level, string name, string caption, object top, object left, object width, object height);

		public abstract IEnumerator GetEnumerator();
	}
}
