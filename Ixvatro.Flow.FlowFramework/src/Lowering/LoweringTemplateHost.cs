/*
 * Template host used when markup scripts are expanded against a model: the templating host of the
 * utility library, plus the reporter that the expansion's findings go to, the compiler settings of
 * the run and the run's context, which template code can read through the host.
 */
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Flow.FlowFramework.Lowering
{
    public class LoweringTemplateHost : DefaultTemplateHost
    {
        public ValidationReporter ValidationReporter { get; set; }

        public IDictionary<string, object> CompilerSettings { get; set; }

        public RunnableContext RunnableContext { get; set; }
    }
}
