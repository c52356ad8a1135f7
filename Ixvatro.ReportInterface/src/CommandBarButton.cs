/*
 * Abstract command bar button that adds visibility, tooltip text, Execute, a Delete overload with
 * a temporary flag, and a Click event to CommandBarControl. Initialize binds the native button,
 * and Click fires only when a derived class calls OnClicked.
 */
namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// 
	/// </summary>
	public abstract class CommandBarButton : CommandBarControl
	{
		#region Public Methods

		/// <summary>
		/// Deletes a Button from the application.
		/// </summary>
		/// <param name="temporary">Support the optional <paramref name="temporary"/> parameter of the native call.</param>
		public abstract void Delete(bool temporary);

		/// <summary>
		/// Causes the specified controls action to occur as if the user clicked the control.
		/// </summary>
		public abstract void Execute();

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value that indicates whether the command bar button is Visible or not Visible.
		/// </summary>
		public abstract bool Visible
		{ get; set; }

		/// <summary>
		/// Gets or sets the tooltip text that appears for the command bar button.
		/// </summary>
		public abstract string TooltipText
		{ get; set; }

		#endregion

		#region Initialization

		/// <summary>
		/// Initializes the specified band using a native object.
		/// </summary>
		/// <param name="commandBarButton">The native object.</param>
		/// <returns></returns>
		public abstract CommandBarButton Initialize(object commandBarButton);

		#endregion

		#region Events

		/// <summary>
		/// Occurs after a command bar button has been pressed.
		/// </summary>
		public event ButtonClickedEventHandler Click;

		/// <summary>
		/// Calls the event of the same name if it is not null.
		/// </summary>
		protected virtual void OnClicked(ref bool cancel)
		{
			// The null check avoids a NullReferenceException when nothing is subscribed, and the
			// button itself is passed as the sender. OnClicked is protected and virtual, so only
			// derived classes can raise Click, and they can override the method to change how it
			// is raised.
			if (Click != null)
				Click(this, ref cancel);
		}

		#endregion
	}
}
