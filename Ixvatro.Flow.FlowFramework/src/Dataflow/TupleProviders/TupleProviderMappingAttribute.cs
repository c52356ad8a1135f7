/*
 * Marks a class or struct with the AST node type it maps to, at most once per target. Two such
 * attributes compare equal, and hash alike, exactly when they name the same node type.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders
{
    /// <summary>
    /// The mapping between an AST node type (or Underlying derived type from that node) and the implementing IAstGenerationProvider type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class TupleProviderMappingAttribute : Attribute
    {
        /// <summary>
        /// Gets the AST node type exposed by the mapping.
        /// </summary>
        /// <value>The AST node type exposed by the mapping.</value>
        public Type AstNodeType { get; private set; }

        /// <summary>
        /// Creates an instance of the <see cref="TupleProviderMappingAttribute"/> class.
        /// </summary>
        /// <param name="astNodeType">The type of the AST node mapped to.</param>
        public TupleProviderMappingAttribute(Type astNodeType)
        {
            AstNodeType = astNodeType;
        }

        /// <summary>
        /// Determines equality between objects.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>true if other is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            var tupleProviderMappingAttribute = obj as TupleProviderMappingAttribute;
            // An object that is not this attribute becomes null through "as" and goes to the typed
            // overload, so the result is false and nothing is thrown.
            return Equals(tupleProviderMappingAttribute);
        }

        /// <summary>
        /// Determines equality between objects.
        /// </summary>
        /// <param name="tupleProviderMappingAttribute">The other object.</param>
        /// <returns>true if other is equal to the current object; otherwise, false.</returns>
        public bool Equals(TupleProviderMappingAttribute tupleProviderMappingAttribute)
        {
            // Compares Type references directly, so an attribute naming a derived node type does
            // not equal one naming its base type. Two attributes whose node types are both null
            // count as equal.
            return tupleProviderMappingAttribute != null && tupleProviderMappingAttribute.AstNodeType == AstNodeType;
        }

        /// <summary>
        /// Gets the hash code for the object.
        /// </summary>
        /// <returns>A hash code value.</returns>
        public override int GetHashCode()
        {
            if (AstNodeType == null)
            {
                // A null node type hashes to the hash of Type.Missing. This gives equal null-typed
                // attributes the same hash code without dereferencing null.
                return Type.Missing.GetHashCode();
            }

            return AstNodeType.GetHashCode();
        }

        /// <summary>
        /// Gets the string representation of the object.
        /// </summary>
        /// <returns>The string representation of the object.</returns>
        public override string ToString()
        {
            // Shows the mapped node type's own string form.
            return AstNodeType.ToString();
        }
    }
}
