/*
 * Whether a mapping uses the actual value or a percentage.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration
{
    public enum VisualPropertyMappingSourceType
    {
        Actual,
        Percent
    }
}
