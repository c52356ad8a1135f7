/*
 * Holds a name with an optional namespace and gives it value semantics: two identifiers are equal
 * only when both parts match, and the hash code is built from the same parts so instances can
 * serve as dictionary keys.
 */
using System;
using System.Globalization;

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    /// <summary>
    /// Represents a field vector identifier
    /// </summary>
    public class Identifier
    {
        /// <summary>
        /// Null means no namespace; ToString and equality treat it apart from every non-null value.
        /// </summary>
        public string Namespace { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Initializes a new instance of the Identifier class
        /// </summary>
        /// <param name="name">Identifier name</param>
        public Identifier(string name) : this(name, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Identifier class
        /// </summary>
        /// <param name="name">Identifier name</param>
        /// <param name="ns">Identifier namespace</param>
        public Identifier(string name, string ns)
        {
            // Name must be non-null because GetHashCode calls Name.GetHashCode; the namespace may
            // be null.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            Namespace = ns;
        }

        /// <summary>
        /// Idenfitier as a string
        /// </summary>
        /// <returns>Identifier string</returns>
        public override string ToString()
        {
            // For example, name "Speed" with namespace "Vehicle" gives "Vehicle.Speed"; with a
            // null namespace, just "Speed".
            if (Namespace != null)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Namespace, Name);
            }

            return Name;
        }

        /// <summary>
        /// Compare two objects for equality
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>True is equal, false if different</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as Identifier);
        }

        /// <summary>
        /// Compare two identifiers for equality
        /// </summary>
        /// <param name="identifier">Identifier to compare</param>
        /// <returns>True is equal, false if different</returns>
        public bool Equals(Identifier identifier)
        {
            // Strings compare ordinally and case-sensitively, and a null namespace equals only
            // another null namespace.
            return identifier != null && identifier.Name == Name && identifier.Namespace == Namespace;
        }

        /// <summary>
        /// Gets the hash code for the identifier
        /// </summary>
        /// <returns>Hash code for the identifier</returns>
        public override int GetHashCode()
        {
            // The hash follows the current Name and Namespace, so changing either while the
            // instance is a dictionary key makes it unfindable; the sum wraps on overflow in the
            // default unchecked context.
            int hashCode = Name.GetHashCode();

            if (Namespace != null)
            {
                hashCode += Namespace.GetHashCode();
            }

            return hashCode;
        }
    }
}
