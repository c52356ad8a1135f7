/*
 * Kinds of recorded edit: property change, five collection operations, or a group of actions,
 * plus the list operations (add, remove, clear, move, replace, insert, ranges) that model items
 * name when they emit their collections.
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
