/*
 * How a visual property is mapped: constant, direct, continuous, discrete or manual.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration
{
    public enum VisualPropertyMappingType
    {
        Constant,
        Direct,
        Continuous,
        Discrete,
        Manual
    }
}
