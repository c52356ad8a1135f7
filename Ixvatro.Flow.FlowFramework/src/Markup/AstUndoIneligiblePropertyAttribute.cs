/*
 * Marks a property whose changes are not recorded for undo.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class AstUndoIneligiblePropertyAttribute : Attribute
    {
    }
}
