/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): whether an
 * update creates or changes the object; the stand-in has only the default.
 */
namespace Microsoft.AnalysisServices
{
    /// <summary>
    /// Whether an update creates or changes the object.
    /// </summary>
    public enum UpdateMode
    {
        Default
    }
}
