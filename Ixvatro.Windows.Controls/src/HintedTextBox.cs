/*
 * Text box used for filter input in the add-in's panes; it edits and reports its text as a plain
 * TextBox does.
 */
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls
{
	/// <summary>
	/// A text box for filter input.
	/// </summary>
	public class HintedTextBox : TextBox
	{
	}
}
