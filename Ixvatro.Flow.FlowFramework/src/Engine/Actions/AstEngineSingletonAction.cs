/*
 * Records one property change on a framework item as an old and new value, and can produce its own
 * undo or merge with an earlier change to the same property.
 */
#region Namespaces

using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;

#endregion

namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    public class AstEngineSingletonAction : AstEnginePropertyAction
    {
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }

        public AstEngineSingletonAction(IFrameworkItem frameworkItem, string propertyName, object oldValue, object newValue)
            : base(ActionType.PropertyChange, frameworkItem, propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public override AstEngineAction Reverse()
        {
            // The undo is the same item and property with the two values swapped.
            return new AstEngineSingletonAction(FrameworkItem, PropertyName, NewValue, OldValue);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Text.StringBuilder.AppendFormat(System.String,System.Object[])")]
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            IReferenceableItem referenceableItem = FrameworkItem as IReferenceableItem;

            if (referenceableItem != null)
            {
                // Referenceable items get a prefix built from their own ToString text.
                result.AppendFormat(CultureInfo.InvariantCulture, "{0}: ", referenceableItem);
            }

            result.AppendFormat(CultureInfo.CurrentCulture, "Change {0} from {1} to {2}", PropertyName, OldValue, NewValue);

            return result.ToString();
        }

        /// <summary>
        /// Extends this action back to the old value of the previous action when both change the same property in sequence.
        /// </summary>
        /// <param name="previousSingletonAction"></param>
        public bool ConcatValueSpan(AstEngineSingletonAction previousSingletonAction)
        {
            // Merges only when the previous action is equal by type, item and property name, and
            // this change starts from the value it ended at, compared with ==, which on object
            // means the same reference. Example: previous A to B and this B to C become A to C;
            // the previous action is left as it was.
            if (previousSingletonAction != null &&
                Equals(previousSingletonAction) &&
                OldValue == previousSingletonAction.NewValue)
            {
                OldValue = previousSingletonAction.OldValue;


                return true;
            }

            return false;
        }
    }
}
