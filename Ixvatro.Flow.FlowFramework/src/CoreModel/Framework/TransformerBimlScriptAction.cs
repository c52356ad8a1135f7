/*
 * Names where a transformer's output goes: root add or merge, local merge or replace.
 */
namespace Ixvatro.Flow.FlowFramework.CoreModel.Framework
{
    public enum TransformerBimlScriptAction
    {
        RootAdd,
        RootMerge,
        LocalMerge,
        LocalReplace
    }
}
