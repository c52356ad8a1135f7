/*
 * A concrete phase model item, for workflows built in code by the tests.
 */
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Model;

namespace IxvatroTests.FlowFramework
{
    /// <summary>
    /// Phase item with no behaviour of its own.
    /// </summary>
    public class StepPhase : Phase
    {
        public StepPhase(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }
    }
}
