/*
 * A tree item backed by a markup file; group filters can hide items by how their file was emitted
 * and whether it has a template.
 */
using Ixvatro.Flow.FlowFramework;

namespace Ixvatro.Windows.Controls.AstFramework.ViewModels
{
    /// <summary>
    /// An item with a markup file.
    /// </summary>
    public interface IBimlFileViewModel
    {
        /// <summary>
        /// Gets the item's file, or null.
        /// </summary>
        BimlFile BimlFile { get; }
    }
}
