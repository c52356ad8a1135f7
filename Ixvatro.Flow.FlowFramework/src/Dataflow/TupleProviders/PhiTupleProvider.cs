/*
 * Holds the phi tuples at the head of a dataflow block: they join the definitions that reach the
 * block from its predecessors, so their uses are bound by the block rather than by the sequence.
 */
using Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;

namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders
{
    public class PhiTupleProvider : TupleProvider
    {
        public PhiTupleProvider(TupleDataflowGraphNode tupleDataflowGraphNode)
            : base(new PhiTupleSequence())
        {
            TupleDataflowGraphNode = tupleDataflowGraphNode;
        }

        public TupleDataflowGraphNode TupleDataflowGraphNode { get; private set; }
    }
}
