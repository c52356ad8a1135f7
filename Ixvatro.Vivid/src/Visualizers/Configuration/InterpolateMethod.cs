/*
 * Produces a target between the minimum and maximum targets, using a decimal scaler.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration
{
    public delegate TTarget InterpolateMethod<TTarget>(TTarget minTarget, TTarget maxTarget, decimal scaler);
}
