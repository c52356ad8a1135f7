/*
 * Basic block of a control-flow graph: an ordered, observable run of items that execute one after
 * the other.
 */
using System.Collections.ObjectModel;

namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// Ordered, observable sequence of items held by one graph node.
    /// </summary>
    /// <typeparam name="T">Type of the items</typeparam>
    public class BasicBlock<T> : ObservableCollection<T>
    {
    }
}
