/*
 * Summaries an implicit measure can use. CountA is kept apart from plain Count, and Sum at zero is
 * the default.
 */
namespace Ixvatro.Vivid.Model
{
    using Ixvatro.Utility;
    using Ixvatro.Utility.Collections;

    /// <summary>
    /// The way in which implicit measures are supported.
    /// </summary>
    public enum ImplicitMeasureSummarizationType
    {
        Sum,
        Count,
        Average,
        Min,
        Max,
        CountA
    }
}
