/*
 * Codes that classify a validation finding.
 */
namespace Ixvatro.Flow.FlowFramework.Validation
{
    public enum ValidationCode
    {
        ErrorGeneric,
        WarningGeneric
    }
}
