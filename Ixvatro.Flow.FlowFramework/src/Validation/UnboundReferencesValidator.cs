/*
 * Turns every binding item that could not be resolved into an error on the given reporter. For
 * each item it gathers the unresolved name, the markup of the element, the property on the parent
 * item, and a readable name for the expected type, then formats a single message from these.
 */
using System.Globalization;
using System.Reflection;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Markup;
using Ixvatro.Utility.Validation;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    public static class UnboundReferencesValidator
    {
        public static void Validate(ValidationReporter validationReporter, UnboundReferences unboundReferences)
        {
            if (unboundReferences.Count > 0)
            {
                foreach (BindingItem unboundReference in unboundReferences)
                {
                    var unresolvedRef = unboundReference.XValue;
                    var itemObject = unboundReference.XObject;
                    // By default the short name of the expected type is used. A
                    // FriendlyNameAttribute declared directly on that type replaces it; inherited
                    // attributes are not searched because the inherit argument is false.
                    var friendlyName = unboundReference.BoundProperty.PropertyType.Name;
                    // The element's markup is quoted in the message so the user can find the
                    // offending text.
                    var unresolvedRefXml = itemObject.ToString();

                    var resolvedFriendlyAttr = (FriendlyNameAttribute[])unboundReference.BoundProperty.PropertyType.GetCustomAttributes(typeof(FriendlyNameAttribute), false);

                    if (resolvedFriendlyAttr != null && resolvedFriendlyAttr.Length > 0)
                        friendlyName = resolvedFriendlyAttr[0].FriendlyName;

                    ReportUnboundReference(unboundReference.ParentItem, unboundReference.BoundProperty.Name,
                                            unresolvedRef, friendlyName,
                                            unresolvedRefXml, validationReporter);
                }
            }
        }

        public static void ReportUnboundReference(
            IFrameworkItem parentItem, string propertyName,
            string providedName, string refTypeFriendlyName, string providedXml,
            ValidationReporter validationReporter)
        {
            // For example, the name "Stg", the type "Connection" and the markup "<Source
            // ConnectionName="Stg" />" give "Could not resolve reference to 'Stg' of type
            // 'Connection'. '<Source ConnectionName="Stg" />' is invalid."
            var refMessage = string.Format(CultureInfo.InvariantCulture, "Could not resolve reference to '{0}' of type '{1}'. '{2}' is invalid.",
                                            providedName, refTypeFriendlyName, providedXml);

            // Reported as an Error with the generic code, so HasErrors becomes true. No phase is
            // passed, so the phase recorded is the full name of this validator's assembly.
            validationReporter.Report(parentItem, propertyName, Severity.Error,
                                      ValidationCode.ErrorGeneric,
                                      refMessage,
                                      "Provide valid scoped name");
        }
    }
}
