/*
 * Base for actions that target one named property of one framework item, with equality defined by
 * action type, item and property name.
 */
#region Namespaces

using System.Diagnostics.CodeAnalysis;
using Ixvatro.Flow.FlowFramework.Model;

#endregion

namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    public abstract class AstEnginePropertyAction : AstEngineAction
    {
        public IFrameworkItem FrameworkItem { get; private set; }
        public string PropertyName { get; private set; }

        protected AstEnginePropertyAction(ActionType actionType, IFrameworkItem frameworkItem, string propertyName)
            : base(actionType)
        {
            FrameworkItem = frameworkItem;
            PropertyName = propertyName;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a property action becomes null here and so compares unequal.
            return this.Equals(obj as AstEnginePropertyAction);
        }

        public bool Equals(AstEnginePropertyAction propertyAction)
        {
            // Items are compared by reference and property names by ordinal string equality; old
            // and new values play no part.
            return propertyAction != null &&
                   ActionType == propertyAction.ActionType &&
                   FrameworkItem == propertyAction.FrameworkItem &&
                   PropertyName.Equals(propertyAction.PropertyName);
        }

        [SuppressMessage("Microsoft.Usage", "CA2303:OverrideMethodsShouldNotHaveViolatingMethodCallExceptionMessage")]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
