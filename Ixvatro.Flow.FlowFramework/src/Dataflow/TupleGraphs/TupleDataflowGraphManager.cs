/*
 * Makes the nodes of a tuple dataflow graph as TupleDataflowGraphNode, which bind uses to
 * definitions across blocks.
 */
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
using Ixvatro.Utility.Graph;

namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs
{
    public class TupleDataflowGraphManager : IGraphManager<BasicBlock<TupleSequence>>
    {
        public GraphNode<BasicBlock<TupleSequence>> CreateNode(Graph<BasicBlock<TupleSequence>> graph, BasicBlock<TupleSequence> item)
        {
            return new TupleDataflowGraphNode(graph, item);
        }
    }
}
