/*
 * Base for reversible engine actions: each carries its ActionType and must build the action that
 * undoes it.
 */
#region Namespaces


using Ixvatro.Utility.ComponentModel;

#endregion

namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    public abstract class AstEngineAction : VulcanNotifyPropertyChanged
    {
        public ActionType ActionType { get; private set; }

        protected AstEngineAction(ActionType actionType)
        {
            ActionType = actionType;
        }

        public abstract AstEngineAction Reverse();
    }
}
