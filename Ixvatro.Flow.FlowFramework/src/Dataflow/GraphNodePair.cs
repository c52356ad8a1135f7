/*
 * Pairs the first and last graph nodes of one dataflow section; both are fixed at construction and
 * can only be set from inside the class, so callers can read them to link sections but never
 * rewire a pair.
 */
namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    /// <summary>
    /// Represents a pair of root node into a section of the dataflow graph.
    /// </summary>
    public class GraphNodePair
    {
        /// <summary>
        /// Gets the source node of the dataflow section.
        /// </summary>
        /// <value>The node at the start of the dataflow section.</value>
        public Ixvatro.Utility.Graph.GraphNode<IDataflowItem> Source { get; private set; }

        /// <summary>
        /// Gets the sink node of the dataflow section.
        /// </summary>
        /// <value>The node at the end of the dataflow section</value>
        public Ixvatro.Utility.Graph.GraphNode<IDataflowItem> Sink { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphNodePair"/> class.
        /// </summary>
        /// <param name="source">The node at the start of the dataflow section.</param>
        /// <param name="sink">The node at the end of the dataflow section.</param>
        public GraphNodePair(Ixvatro.Utility.Graph.GraphNode<IDataflowItem> source, Ixvatro.Utility.Graph.GraphNode<IDataflowItem> sink)
        {
            // Neither argument is checked, so a null node is stored as given and only shows up
            // when a caller reads the property.
            Source = source;
            // Nothing requires the sink to differ from the source, so one node can serve as both
            // ends of a section.
            Sink = sink;
        }
    }
}
