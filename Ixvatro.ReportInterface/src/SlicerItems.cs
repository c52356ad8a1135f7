/*
 * Abstract, enumerable collection of SlicerItem objects indexed by position or string, with Parent
 * giving the SlicerCache.
 */
using System.Collections;

namespace Ixvatro.ReportInterface
{
	public abstract class SlicerItems : IEnumerable
	{
		public abstract SlicerItem this[int index]
		{ get; }

		public abstract SlicerItem this[string index]
		{ get; }

		public abstract int Count
		{ get; }

		public abstract SlicerCache Parent
		{ get; }

		public abstract IEnumerator GetEnumerator();
	}
}
