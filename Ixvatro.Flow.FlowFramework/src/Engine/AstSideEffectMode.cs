/*
 * Chooses whether an operation on nodes applies consistency side effects or none.
 */
namespace Ixvatro.Flow.FlowFramework.Engine
{
    public enum AstSideEffectMode
    {
        NoSideEffects,
        ConsistencySideEffects
    }
}
