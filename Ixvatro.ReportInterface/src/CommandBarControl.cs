/*
 * Abstract base shared by CommandBarButton and CommandBarPopup that holds enabled state, tag,
 * caption, the group-start flag and Delete. Unlike CommandBarButton, it declares no Initialize.
 */
namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// 
	/// </summary>
	public abstract class CommandBarControl
    {
		#region Public Methods

		/// <summary>
		/// Deletes the command bar control from the application.
		/// </summary>
		public abstract void Delete();

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value that indicates whether the command bar control is available or dimmed.
		/// </summary>
		public abstract bool Enabled
		{ get; set; }

		/// <summary>
		/// CommandBars.FindControl takes a tag argument to search by, so this value can serve as a
		/// lookup key for a control.
		/// </summary>
		public abstract string Tag
		{ get; set; }

		public abstract string Caption
		{ get; set; }

		#endregion

		#region Item properties

		/// <summary>
		/// Gets or sets a bool if a group begins before the command bar control.
		/// </summary>
		/// <value>
		/// Bool if a group begins before the command bar control.
		/// </value>
		public abstract bool BeginGroup
		{
			get;
			set;
		}

		#endregion
	}
}
