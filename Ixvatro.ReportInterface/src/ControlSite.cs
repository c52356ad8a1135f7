/*
 * Abstract wrapper for a control's site on a sheet, with the same position, size, placement, print
 * flag, Delete and Select members as OleObject.
 */
namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// 
	/// </summary>
	public abstract class ControlSite
	{
		#region Public Methods

		public abstract object Delete();

		public abstract object Select(bool replace);

		#endregion

		#region Properties

		public abstract double Left
		{ get; set; }

		public abstract double Width
		{ get; set; }

		public abstract double Top
		{ get; set; }

		public abstract double Height
		{ get; set; }

		public abstract object Placement
		{ get; set; }

		public abstract bool PrintObject
		{ get; set; }

		#endregion
	}
}
