/*
 * Editable combo box used for filter input: the user types into its text, which is bound like a
 * text box's.
 */
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls
{
	/// <summary>
	/// An editable combo box for filter input.
	/// </summary>
	public class HintedEditableComboBox : ComboBox
	{
		public HintedEditableComboBox()
		{
			IsEditable = true;
		}
	}
}
