/*
 * Declares a marker attribute with no members, allowed only on properties and at most once per
 * property.
 */
using System;
using System.Windows.Markup;

using Ixvatro.Flow.FlowFramework.Properties;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class AstLocalOnlyScopeBindingAttribute : Attribute
    {
    }
}
