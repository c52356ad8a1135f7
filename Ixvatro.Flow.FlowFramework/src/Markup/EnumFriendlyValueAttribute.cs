/*
 * Gives an enum field the text it is read from and written as in markup.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EnumFriendlyValueAttribute : Attribute
    {
        public EnumFriendlyValueAttribute(string friendlyValue)
        {
            FriendlyValue = friendlyValue;
        }

        public string FriendlyValue { get; private set; }
    }
}
