/*
 * A concrete dataflow graph of model items, for dataflow analysis built in code by the tests; with
 * no root container it also serves as a plain item inside another graph.
 */
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Utility.Graph.DefaultManagement;

namespace IxvatroTests.FlowFramework
{
    /// <summary>
    /// Dataflow graph with no behaviour of its own.
    /// </summary>
    public class ItemGraph : DataflowGraph
    {
        public ItemGraph()
            : base(new DefaultGraphManager<IDataflowItem>())
        {
        }
    }
}
