/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): how an update
 * treats dependent objects; the stand-in has only the default.
 */
namespace Microsoft.AnalysisServices
{
    /// <summary>
    /// How an update treats dependent objects.
    /// </summary>
    public enum UpdateOptions
    {
        Default
    }
}
