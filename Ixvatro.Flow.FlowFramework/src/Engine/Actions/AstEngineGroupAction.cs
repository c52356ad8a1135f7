/*
 * Bundles several engine actions into one unit so they can be undone together. Reversing builds a
 * new group whose members are the reverses of this group's members in opposite order, so applying
 * the reversed group undoes the last step first.
 */
using System.Collections.ObjectModel;

namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    /// <summary>
    /// Represents a group of actions.
    /// </summary>
    public class AstEngineGroupAction : AstEngineAction
    {
        /// <summary>
        /// Gets the group items.
        /// </summary>
        /// <value>The group items.</value>
        public Collection<AstEngineAction> GroupItems { get; private set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Creates an instance of the AstEngineGroupAction class.
        /// </summary>
        public AstEngineGroupAction() : base(ActionType.ActionGroup)
        {
            GroupItems = new Collection<AstEngineAction>();
        }

        /// <summary>
        /// Creates an instance of the AstEngineGroupAction class with the given description.
        /// </summary>
        /// <param name="description">Description of the AstEngineGroupAction.</param>
        public AstEngineGroupAction(string description) : this()
        {
            Description = description;
        }

        /// <summary>
        /// Returns an AstEngineAction that will undo an action when applied.
        /// </summary>
        /// <returns>An AstEngineAction that undoes an action.</returns>
        public override AstEngineAction Reverse()
        {
            // The reversed group gets no description, so its ToString falls back to the text of
            // its first item.
            var reverseAction = new AstEngineGroupAction();

            // Walks from the last item to the first. For items A then B, the reverse group holds
            // reverse(B) then reverse(A), which undoes B before A.
            for (int i = GroupItems.Count - 1; i >= 0; i--)
            {
                reverseAction.GroupItems.Add(GroupItems[i].Reverse());
            }

            return reverseAction;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Description))
            {
                return Description;
            }
            // Without a description, the first item's text stands for the whole group, and an
            // empty group gets a fixed label.
            if (GroupItems.Count > 0)
            {
                return GroupItems[0].ToString();
            }

            return "Group Action";
        }
    }
}
