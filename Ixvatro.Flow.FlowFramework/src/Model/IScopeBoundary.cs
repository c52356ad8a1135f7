/*
 * An item that opens a naming scope: names of referenceable items below it are qualified with its
 * scoped name.
 */
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface IScopeBoundary : IFrameworkItem
    {
        /// <summary>
        /// Dotted name of the boundary, e.g. Outer.Inner.
        /// </summary>
        string ScopedName { get; }
    }
}
