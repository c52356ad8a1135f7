/*
 * Decides how a graph makes the node that holds an item, so a graph of a special kind can use its
 * own node type.
 */
namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// Makes the nodes of a graph.
    /// </summary>
    /// <typeparam name="T">Type of the items held by the nodes</typeparam>
    public interface IGraphManager<T>
    {
        /// <summary>
        /// Makes the node that holds item in graph; the graph adds it.
        /// </summary>
        GraphNode<T> CreateNode(Graph<T> graph, T item);
    }
}
