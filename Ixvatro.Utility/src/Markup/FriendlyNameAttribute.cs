/*
 * Name shown to users for a model type in messages, in place of its class name.
 */
using System;

namespace Ixvatro.Utility.Markup
{
    /// <summary>
    /// Gives a type the name used for it in messages.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public sealed class FriendlyNameAttribute : Attribute
    {
        /// <summary>
        /// Sets the name shown for the type.
        /// </summary>
        public FriendlyNameAttribute(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        /// <summary>
        /// The name shown for the type.
        /// </summary>
        public string FriendlyName { get; private set; }
    }
}
