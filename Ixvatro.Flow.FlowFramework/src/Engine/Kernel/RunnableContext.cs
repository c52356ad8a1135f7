/*
 * Carries the ValidationReporter that running code reports validation results to; it is set once
 * by the constructor and can't be replaced from outside.
 */
#region Using Directives

using Ixvatro.Flow.FlowFramework.Validation;

#endregion

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    public class RunnableContext
    {
        public ValidationReporter ValidationReporter { get; private set; }

        public RunnableContext(ValidationReporter validationReporter)
        {
            ValidationReporter = validationReporter;
        }
    }
}
