/*
 * Abstract sheet collection bound by Initialize. One Add overload takes placement, count and type
 * and returns object, while the other creates a named Worksheet; sheets are indexed by string or
 * position and can be enumerated.
 */
using System.Runtime.InteropServices;
using System.Collections;

namespace Ixvatro.ReportInterface
{
	public abstract class Sheets : IEnumerable
    {
		public abstract Sheets Initialize(object sheets);

		public abstract object Add
		(
            [Optional, In] Worksheet before,
            [Optional, In] Worksheet after,
            [Optional, In] int count,
            [Optional, In] SheetType type
		);


		public abstract Worksheet Add(string name);
		public abstract Worksheet this[string index]
		{ get; }
		public abstract Worksheet this[int index]
		{ get; }
		public abstract IEnumerator GetEnumerator();
	}
}
