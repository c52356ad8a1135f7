using System.Collections;

namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// Implements the chart service.
	/// </summary>
	public abstract class ChartObjects : IEnumerable
	{
		#region Initialization

		/// <summary>
		/// Initializes the specified band using a native object.
		/// </summary>
		/// <param name="chartObjects">The chart objects.</param>
		/// <returns></returns>
		public abstract ChartObjects Initialize(object chartObjects);

		#endregion

		#region Public properties

		/// <summary>
		/// Gets an enumerator that can iterate through the chart objects.
		/// </summary>
		/// <returns>An enumerator that iterates through the collection of chart objects.
		/// </returns>
		public abstract IEnumerator GetEnumerator();

		#endregion
	}
}
