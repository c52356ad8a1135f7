/*
 * Observable list of the nodes of one graph, which it names so a handler of its changes can tell
 * which graph changed.
 */
using System.Collections.ObjectModel;

namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// Observable node list that knows its graph.
    /// </summary>
    /// <typeparam name="T">Type of the items held by the nodes</typeparam>
    public class GraphNodeCollection<T> : ObservableCollection<GraphNode<T>>
    {
        /// <summary>
        /// Creates an empty list for the given graph.
        /// </summary>
        public GraphNodeCollection(Graph<T> graph)
        {
            Graph = graph;
        }

        /// <summary>
        /// The graph whose nodes are listed.
        /// </summary>
        public Graph<T> Graph { get; private set; }
    }
}
