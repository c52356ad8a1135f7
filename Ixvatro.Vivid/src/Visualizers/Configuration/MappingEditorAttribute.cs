/*
 * Marks a class or struct as the editor for a target type and a mapping kind, and several of these
 * attributes may be placed on one type. Two instances are equal when both the target type name and
 * the mapping kind match, and the hash code combines the same two fields.
 */
using System;
using System.Globalization;

namespace Ixvatro.Vivid.Visualizers.Configuration
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    internal sealed class MappingEditorAttribute : Attribute
    {
        public string TargetTypeName { get; private set; }
        public VisualPropertyMappingType VisualPropertyMappingType { get; private set; }

        public MappingEditorAttribute(Type targetType, VisualPropertyMappingType visualPropertyMappingType)
        {
            // Only the full name is stored, so an attribute built from a Type equals one built
            // from that full name given as a string.
            TargetTypeName = targetType.FullName;
            VisualPropertyMappingType = visualPropertyMappingType;
        }

        public MappingEditorAttribute(string targetTypeName, VisualPropertyMappingType visualPropertyMappingType)
        {
            TargetTypeName = targetTypeName;
            VisualPropertyMappingType = visualPropertyMappingType;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0}: {1}", TargetTypeName, VisualPropertyMappingType);
        }

        /// <summary>
        /// This typed comparison is also what the object override calls, and it returns false for
        /// null.
        /// </summary>
        public bool Equals(MappingEditorAttribute mappingEditorAttribute)
        {
            return mappingEditorAttribute != null &&
                   TargetTypeName == mappingEditorAttribute.TargetTypeName &&
                   VisualPropertyMappingType == mappingEditorAttribute.VisualPropertyMappingType;
        }

        public override bool Equals(Object obj)
        {
            var mea = obj as MappingEditorAttribute;
            return mea != null && Equals(mea);
        }

        public override int GetHashCode()
        {
            // Combines the two fields that Equals compares, so equal attributes always give equal
            // hashes.
            return TargetTypeName.GetHashCode() + VisualPropertyMappingType.GetHashCode();
        }
    }
}
