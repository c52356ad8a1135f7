/*
 * Contract a dataflow item implements to answer drag-and-drop and auto-layout questions: whether a
 * dragged tool type may be dropped onto it, and whether automatic layout may move its sink or
 * source anchors.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    public interface IDataflowItem
    {
        /// <summary>
        /// Returns true if a dragged tool of the given type can be dropped onto this item.
        /// </summary>
        /// <param name="draggedItemType">The type of the dragged item.</param>
        /// <returns>A value indicating whether drop is allowed.</returns>
        bool CanDropItemOfType(Type draggedItemType);

        /// <summary>
        /// Returns true if the auto-layout engine can move sink anchors for this item.
        /// </summary>
        bool CanAutoLayoutMoveSinkAnchors { get; }

        /// <summary>
        /// Returns true if the auto-layout engine can move source anchors for this item.
        /// </summary>
        bool CanAutoLayoutMoveSourceAnchors { get; }
    }
}
