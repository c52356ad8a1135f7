/*
 * Scopes where something is permitted: anywhere, self, self and ancestors, ancestors only, or
 * root; symbol table filters also name all, current, parent, and current and parents.
 */
namespace Ixvatro.Flow.FlowFramework.Engine
{
    public enum PermittedScope
    {
        Any,
        Self,
        SelfAndAncestor,
        Ancestor,
        Root,
        All,
        Current,
        Parent,
        CurrentAndParents
    }
}
