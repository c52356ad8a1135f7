/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): one command of
 * an MDX script.
 */
namespace Microsoft.AnalysisServices
{
    /// <summary>
    /// A command of an MDX script.
    /// </summary>
    public sealed class Command
    {
        /// <summary>
        /// The command's MDX text.
        /// </summary>
        public string Text { get; set; }
    }
}
