/*
 * A tree item that has a name and a scoped name and can be hidden by a group's filter.
 */
namespace Ixvatro.Windows.Controls.AstFramework.ViewModels
{
    /// <summary>
    /// A named, filterable tree item.
    /// </summary>
    public interface IReferenceableViewModel
    {
        /// <summary>
        /// Gets or sets the item's name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the item's name qualified by its scope.
        /// </summary>
        string ScopedName { get; }

        /// <summary>
        /// Gets or sets whether the item is hidden by the filter.
        /// </summary>
        bool IsFiltered { get; set; }
    }
}
