/*
 * Holds one static, settable validator that is shared by all code reading this property.
 */
namespace Ixvatro.Flow.FlowFramework.Validation
{
    public static class AstValidatorProvider
    {
        public static IAstValidator AstValidator { get; set; }
    }
}
