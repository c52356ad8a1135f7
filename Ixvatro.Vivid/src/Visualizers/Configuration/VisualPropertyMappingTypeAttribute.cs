/*
 * Attribute that tags a class or struct with a Type; AllowMultiple lets one target carry several
 * tags, each reporting its stored TargetType by name.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration
{
    using System;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    internal sealed class VisualPropertyMappingTypeAttribute : Attribute
    {
        public VisualPropertyMappingTypeAttribute(Type targetType)
        {
            TargetType = targetType;
        }

        #region Methods
        #region Public

        /// <summary>
        /// Gives the short Name without namespace, for example String for System.String.
        /// </summary>
        public override string ToString()
        {
            return TargetType.Name;
        }
        #endregion
        #endregion

        #region Properties
        #region Public
        public Type TargetType { get; private set; }
        #endregion
        #endregion
    }
}
