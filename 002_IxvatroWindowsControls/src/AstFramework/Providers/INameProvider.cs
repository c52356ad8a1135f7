/*
 * Supplies the display name of a framework item, for the framework-item-to-name converter.
 */
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Providers
{
    /// <summary>
    /// Names framework items.
    /// </summary>
    public interface INameProvider
    {
        /// <summary>
        /// Returns the name to show for the item.
        /// </summary>
        string GetName(IFrameworkItem item);
    }
}
