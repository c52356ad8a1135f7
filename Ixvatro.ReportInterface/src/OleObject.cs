/*
 * Abstract wrapper for an OLE object on a sheet: its Left, Top, Width, Height, placement and print
 * flag are read and set, and Delete and Select both return object.
 */
namespace Ixvatro.ReportInterface
{
	public abstract class OleObject
	{
		#region Public Methods

		public abstract object Delete();

		public abstract object Select(bool replace);

		#endregion

		#region Properties

		public abstract double Left
		{get; set;}

		public abstract double Width
		{get;set;}

		public abstract double Top
		{get;set;}

		public abstract double Height
		{get;set;}

		public abstract object Placement
		{get;set;}

		public abstract bool PrintObject
		{get;set;}

		#endregion
	}
}
