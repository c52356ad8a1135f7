using System.Collections;

namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// Implements a collection of workbooks.
	/// </summary>
	public abstract class Workbooks : IEnumerable
	{
		/// <summary>
		/// Initializes the specified workbooks.
		/// </summary>
		/// <param name="workbooks">The workbooks.</param>
		/// <returns></returns>
		public abstract Workbooks Initialize(object workbooks);

		/// <summary>
		/// Gets an enumerator that can iterate through the workbooks.
		/// </summary>
		/// <returns>An enumerator that iterates through the collection of workbooks.
		/// </returns>
		public abstract IEnumerator GetEnumerator();

		/// <summary>
		/// Opens the specified file name.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns></returns>
		public abstract Workbook Open(string fileName);

		/// <summary>
		/// Opens the specified file name.
		/// </summary>
		/// <returns></returns>
		public abstract Workbook Open(
			string fileName,
			object updateLinks,
			bool readOnly,
			object format,
			string password,
			string writeResPassword,
			bool ignoreReadOnlyRecommended,
			object origin,
			object delimiter,
			bool alwaysFalse,
			bool notify,
			int? converter,
			bool addToMru,
			bool local,
			bool corruptLoad
		);   
	}
}
