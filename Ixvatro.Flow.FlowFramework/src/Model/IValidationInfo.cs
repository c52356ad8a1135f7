/*
 * Finding totals an item carries for display.
 */
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface IValidationInfo
    {
        int ErrorCount { get; }

        int WarningCount { get; }

        int MessageCount { get; }
    }
}
