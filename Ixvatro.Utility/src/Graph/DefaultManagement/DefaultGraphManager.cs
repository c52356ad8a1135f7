/*
 * Graph manager that makes plain graph nodes.
 */
namespace Ixvatro.Utility.Graph.DefaultManagement
{
    /// <summary>
    /// Makes a plain GraphNode for each item.
    /// </summary>
    /// <typeparam name="T">Type of the items held by the nodes</typeparam>
    public class DefaultGraphManager<T> : IGraphManager<T>
    {
        /// <summary>
        /// Makes a plain node holding item.
        /// </summary>
        public GraphNode<T> CreateNode(Graph<T> graph, T item)
        {
            return new GraphNode<T>(graph, item);
        }
    }
}
