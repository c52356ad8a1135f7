/*
 * Registers a phase class under a friendly name, by which a workflow definition can name it; the
 * text is also what ToString returns, which the plugin loader uses as the lookup key.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class PhaseFriendlyNameAttribute : Attribute
    {
        public PhaseFriendlyNameAttribute(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public string FriendlyName { get; private set; }

        public override string ToString()
        {
            return FriendlyName;
        }
    }
}
