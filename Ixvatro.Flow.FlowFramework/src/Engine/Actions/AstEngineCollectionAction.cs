/*
 * Records one change to a collection property of a framework item: the kind of change, the items
 * removed and added, and where they were. Reverse builds the action that undoes it, so adds become
 * removes, removes become adds, a move goes back and a replace swaps the old items in again.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    public class AstEngineCollectionAction : AstEnginePropertyAction
    {
        public Collection<object> OldItems { get; private set; }
        public Collection<object> NewItems { get; private set; }
        public int OldStartingIndex { get; private set; }
        public int NewStartingIndex { get; private set; }

        public AstEngineCollectionAction(ActionType actionType, IFrameworkItem frameworkItem, string propertyName, Collection<object> oldItems, Collection<object> newItems, int oldStartingIndex, int newStartingIndex)
            : base(actionType, frameworkItem, propertyName)
        {
            OldItems = oldItems ?? new Collection<object>();
            NewItems = newItems ?? new Collection<object>();
            OldStartingIndex = oldStartingIndex;
            NewStartingIndex = newStartingIndex;
        }

        /// <summary>
        /// A clear is undone by adding the cleared items back, which is why it is recorded with
        /// them as OldItems.
        /// </summary>
        public override AstEngineAction Reverse()
        {
            switch (ActionType)
            {
                case ActionType.CollectionAdd:
                    return new AstEngineCollectionAction(ActionType.CollectionRemove, FrameworkItem, PropertyName, NewItems, null, NewStartingIndex, -1);
                case ActionType.CollectionRemove:
                case ActionType.CollectionClear:
                    return new AstEngineCollectionAction(ActionType.CollectionAdd, FrameworkItem, PropertyName, null, OldItems, -1, OldStartingIndex);
                default:
                    return new AstEngineCollectionAction(ActionType, FrameworkItem, PropertyName, NewItems, OldItems, NewStartingIndex, OldStartingIndex);
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} {1}: {2}", ActionType, PropertyName, ActionType == ActionType.CollectionRemove || ActionType == ActionType.CollectionClear ? OldItems.Count : NewItems.Count);
        }
    }
}
