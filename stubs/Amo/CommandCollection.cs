/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): the commands
 * of an MDX script.
 */
namespace Microsoft.AnalysisServices
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// A list of script commands.
    /// </summary>
    public sealed class CommandCollection : Collection<Command>
    {
    }
}
