/*
 * Paired start and end markers for script expansion, compile, merge and project update, plus a
 * fatal-error event, and the start of a template expansion.
 */
namespace Ixvatro.Flow.FlowFramework.Engine
{
    public enum BimlFileEventType
    {
        StartBimlScriptExpansion,
        EndBimlScriptExpansion,
        StartCompile,
        EndCompile,
        StartMerge,
        EndMerge,
        FatalError,
        StartProjectUpdate,
        EndProjectUpdate,
        StartTemplateExpansion
    }
}
