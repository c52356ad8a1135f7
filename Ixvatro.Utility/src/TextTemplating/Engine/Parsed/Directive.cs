/*
 * One directive of a template, <#@ name attribute="value" ... #>, with its attributes by name
 * (names compared without case).
 */
using System;
using System.Collections.Generic;

namespace Ixvatro.Utility.TextTemplating.Engine.Parsed
{
    /// <summary>
    /// A template directive and its attributes.
    /// </summary>
    public class Directive
    {
        /// <summary>
        /// Creates the directive with a copy of its attributes.
        /// </summary>
        public Directive(string name, IDictionary<string, string> attributes)
        {
            Name = name;
            Attributes = new Dictionary<string, string>(attributes, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Name of the directive, such as template, property, include or dependency.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Attribute values by attribute name.
        /// </summary>
        public Dictionary<string, string> Attributes { get; private set; }
    }
}
