/*
 * Combines the reference, validation, error-info, change-notification and naming contracts for a
 * node that can be emitted. It adds the Emit switch and read-only strings for package and project
 * names, folders and paths.
 */
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface IEmittableAstNode : IReferenceableItem, IFrameworkItem, IXObjectMappingProvider, IValidationInfo, IDataErrorInfo, INotifyPropertyChanged, INamedItem
    {
        /// <summary>
        /// Determines whether the object is to be emitted or scripted when an emit scope is set.
        /// </summary>
        bool Emit { get; set; }

        string PackageName { get; }

        string PackageType { get; }

        string PackageFileName { get; }

        string PackageRelativeFolder { get; }

        string PackageRelativePath { get; }

        string ProjectFileName { get; }

        string ProjectRelativeFolder { get; }

        string ProjectRelativePath { get; }
    }
}
