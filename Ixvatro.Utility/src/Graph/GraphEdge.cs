/*
 * Directed edge of a graph from a source node to a sink node, with a label and data for each end.
 */
namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// Directed edge between two nodes of a graph.
    /// </summary>
    /// <typeparam name="T">Type of the items held by the nodes</typeparam>
    public class GraphEdge<T>
    {
        /// <summary>
        /// Creates an edge from source to sink.
        /// </summary>
        public GraphEdge(GraphNode<T> source, GraphNode<T> sink, string label, object sourceData, object sinkData)
        {
            Source = source;
            Sink = sink;
            Label = label;
            SourceData = sourceData;
            SinkData = sinkData;
        }

        /// <summary>
        /// Node the edge leaves.
        /// </summary>
        public GraphNode<T> Source { get; private set; }

        /// <summary>
        /// Node the edge enters.
        /// </summary>
        public GraphNode<T> Sink { get; private set; }

        /// <summary>
        /// Label of the edge, or null.
        /// </summary>
        public string Label { get; private set; }

        /// <summary>
        /// Data attached to the source end, or null.
        /// </summary>
        public object SourceData { get; private set; }

        /// <summary>
        /// Data attached to the sink end, or null.
        /// </summary>
        public object SinkData { get; private set; }
    }
}
