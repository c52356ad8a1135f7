/*
 * A tree item whose children can be filtered; it stays visible while any child matches.
 */
namespace Ixvatro.Windows.Controls.AstFramework.ViewModels
{
    /// <summary>
    /// An item with filterable children.
    /// </summary>
    public interface IFilterableChildrenViewModel
    {
        /// <summary>
        /// Filters the children with the text and returns whether all of them are hidden.
        /// </summary>
        bool AreAllChildrenFiltered(string filterText);
    }
}
