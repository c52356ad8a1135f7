/*
 * Abstract, enumerable worksheet collection bound by Initialize, whose single Add takes placement,
 * count and sheet type and returns object.
 */
using System.Runtime.InteropServices;
using System.Collections;

namespace Ixvatro.ReportInterface
{
	public abstract class Worksheets : IEnumerable
	{
		public abstract Worksheets Initialize(object worksheets);

		public abstract object Add
		(
            [Optional, In] Worksheet before,
            [Optional, In] Worksheet after,
            [Optional, In] int count,
            [Optional, In] SheetType type
		);

		public abstract IEnumerator GetEnumerator();
	}
}
