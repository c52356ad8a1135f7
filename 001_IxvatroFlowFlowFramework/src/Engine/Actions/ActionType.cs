/*
 * Kinds of recorded edit: property change, five collection operations, or a group of actions.
 */
namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    public enum ActionType
    {
        PropertyChange,
        CollectionAdd,
        CollectionRemove,
        CollectionClear,
        CollectionReplace,
        CollectionMove,
        ActionGroup,
        Add,
        Remove,
        Clear,
        Move,
        Replace,
        Insert,
        AddRange,
        RemoveRange
    }
}
