/*
 * Abstract wrapper for a workbook data connection, bound by Initialize, with settable Name and
 * Description, its OleDBConnection, and Refresh. PivotCache and SlicerCache each expose one of
 * these.
 */
namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// Implements a workbook connection.
	/// </summary>
	public abstract class WorkbookConnection
	{
		#region Initialization

		/// <summary>
		/// Initializes the specified workbook connection.
		/// </summary>
		/// <param name="workbookConnection">The workbook connection.</param>
		/// <returns></returns>
		public abstract WorkbookConnection Initialize(object workbookConnection);

		#endregion

		#region Public properties

		public abstract string Description
		{ get; set; }

		public abstract string Name
		{ get; set; }

		public abstract OleDBConnection OleDBConnection
		{ get; }

		#endregion

		#region Public methods

		public abstract void Refresh();

		#endregion
	}
}
