/*
 * Receives validation findings to print them, one as it is reported or all of a reporter at once.
 */
namespace Ixvatro.Flow.FlowFramework.Validation
{
    public interface IValidatorTracer
    {
        void Trace(ValidationItem validationItem);

        void TraceAll(ValidationReporter validationReporter);
    }
}
