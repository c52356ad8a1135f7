/*
 * Object handed between phases; it can be cloned, has a name and carries a string-keyed map of
 * compiler settings.
 */
using System;
using System.Collections.Generic;

namespace Ixvatro.Flow.FlowFramework.Engine.IR
{
    /// <summary>
    /// Intermediate Representation interface. This represents the object that are passed around between phases and all relations between them.
    /// </summary>
    public interface IIR : ICloneable
    {
        /// <summary>
        /// Gets the common name of the Workflow/Lineage.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Values are typed only as object, so readers must cast each setting to the type they
        /// expect.
        /// </summary>
        IDictionary<string, object> CompilerSettings { get; }
    }
}
