/*
 * Command bar control that holds its own child CommandBarControls collection.
 */
namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// 
	/// </summary>
	public abstract class CommandBarPopup : CommandBarControl
	{
		public abstract CommandBarControls Controls
		{ get; }
	}
}
