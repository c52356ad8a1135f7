/*
 * Declares a data-free attribute, usable once on a class or struct, whose only meaning is its
 * presence.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class AstDoNotEmitXmlSchemaTypeAttribute : Attribute
    {
        public AstDoNotEmitXmlSchemaTypeAttribute()
        {
        }
    }
}
