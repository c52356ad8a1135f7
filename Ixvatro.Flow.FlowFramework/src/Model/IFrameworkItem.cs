/*
 * Contract of every node in a markup model: its place in the tree (parent, scope boundary, symbol
 * table provider, depth), its file and bound XML, copy, merge and duplicate, incremental and full
 * XML emission, validation and the per-property finding tallies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface IFrameworkItem : INotifyPropertyChanged, IXObjectMappingProvider
    {
        /// <summary>
        /// The markup file this item was parsed from or is emitted to; null for an item that
        /// belongs to no file.
        /// </summary>
        BimlFile BimlFile { get; set; }

        /// <summary>
        /// When true, the engine neither emits XML for this item's changes nor records them for undo.
        /// </summary>
        bool ForceDisableIncrementalChangeTracking { get; set; }

        IFrameworkItem ParentItem { get; set; }

        /// <summary>
        /// The nearest enclosing item that opens a naming scope.
        /// </summary>
        IScopeBoundary ScopeBoundary { get; }

        /// <summary>
        /// The nearest item, this one included, that owns a symbol table.
        /// </summary>
        ISymbolTableProvider SymbolTableProvider { get; }

        IPropertyChangeNotificationTarget PropertyChangeNotificationTarget { get; set; }

        /// <summary>
        /// Number of items from this one up to the root, both counted.
        /// </summary>
        int TreeDepth { get; }

        bool IsAstNodeReadOnly { get; }

        event EventHandler<VulcanPropertyChangedEventArgs> ScopeBoundaryChanged;

        TAstNode FirstThisOrParent<TAstNode>() where TAstNode : class;

        TAstNode FirstThisOrParent<TAstNode>(Type attributeType) where TAstNode : class;

        void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences);

        void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects);

        void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager);

        void EmitXmlForProperty(string propertyName, int index);

        void EmitAllXml(BimlFileManager bimlFileManager);

        string EmitAllXml();

        void Validate(ValidationReporter validationReporter);

        VulcanCollection<IFrameworkItem> DefinedAstNodes();

        XName GetXObjectName();

        IEnumerable<IScopeBoundary> BindingScopeBoundaries();

        IFrameworkItem Duplicate();

        IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping);

        IFrameworkItem Duplicate(IFrameworkItem parentItem);

        IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping);

        void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping);

        /// <summary>
        /// Creates an empty item of the same type under parentItem, bound under the same property.
        /// </summary>
        IFrameworkItem DuplicateHusk(IFrameworkItem parentItem);

        void IncrementValidationSeverityCount(string propertyName, Severity severity);

        void DecrementValidationSeverityCount(string propertyName, Severity severity);
    }
}
