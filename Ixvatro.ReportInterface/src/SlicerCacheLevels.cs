/*
 * Abstract, generically enumerable collection of a slicer cache's levels, indexed by position or
 * string, with Parent pointing back to the SlicerCache.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ixvatro.ReportInterface
{
	public abstract class SlicerCacheLevels : IEnumerable<SlicerCacheLevel>
	{
		#region Properties

		public abstract SlicerCacheLevel this[int index]
		{ get; }

		public abstract SlicerCacheLevel this[string index]
		{ get; }

		public abstract int Count
		{ get; }

		public abstract SlicerCache Parent
		{ get; }

		#endregion

		#region Public Methods

		//Have to implement GetEnumerator due to inheritance from IEnumerable's
		//abstract method.
		public abstract IEnumerator<SlicerCacheLevel> GetEnumerator();

		/// <summary>
		/// The non-generic enumeration forwards to the abstract generic GetEnumerator, so both
		/// interfaces yield the same sequence.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
