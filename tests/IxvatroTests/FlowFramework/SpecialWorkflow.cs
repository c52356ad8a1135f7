/*
 * A second workflow type, for changing a workflow node's type in the tests.
 */
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Model;

namespace IxvatroTests.FlowFramework
{
    /// <summary>
    /// Workflow subtype with no behaviour of its own.
    /// </summary>
    public class SpecialWorkflow : PhaseWorkflow
    {
        public SpecialWorkflow(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }
    }
}
