/*
 * Abstract wrapper for a sheet table whose only operation is Refresh.
 */
namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// 
	/// </summary>
	public abstract class ListObject
    {
		#region Public Methods

		public abstract void Refresh();

		#endregion
	}
}
