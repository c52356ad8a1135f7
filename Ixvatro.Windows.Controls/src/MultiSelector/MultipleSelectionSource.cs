/*
 * The source side of a multiple-selection binding, paired with a path by MultipleSelectionTarget.
 */
namespace Ixvatro.Windows.Controls.MultiSelector
{
    /// <summary>
    /// A source of a multiple selection.
    /// </summary>
    public class MultipleSelectionSource
    {
    }
}
