/*
 * Lets a layout act as the root of its own document. Its six collections are where root-level
 * items live, and these methods add, remove and classify items by runtime type. The order of the
 * type tests decides which collection an item is matched to. RootItemXsdName supplies the root
 * element name that EmitAllXml applies.
 */
namespace Ixvatro.Vivid.Model
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Utility.Xml;

    /// <content>
    /// Each AST .NET object can have the additional concept of being the base .NET object for an entire document. 
    /// 
    /// If a given AST .NET object is the base object for a framework document, this framework document knowledge is
    /// represented by implementing the IRootItem interface.  This is responsible for loading (XML to .NET) and saving (.NET to XML)
    /// of the framework document.
    /// 
    /// </content>
    public partial class TableLayout : AstNode, IRootItem, ISymbolTableProvider
    {
        /// <summary>
        /// Gets the defined <see cref="TierFilteredTableLayout" /> type for the <see cref="TableLayout" />.
        /// </summary>
        /// <value>
        /// The defined <see cref="TierFilteredTableLayout" /> type for the <see cref="TableLayout" />.
        /// </value>
        public Type TierFilteredRootItemType
        {
            // Names the tier-filtered counterpart type, as a Type rather than an instance.
            get { return typeof(TierFilteredTableLayout); }
        }

        /// <summary>
        /// Adds a <see cref="IFrameworkItem" /> as a root node.
        /// </summary>
        /// <param name="frameworkItem">The framework item to add to the util collection.</param>
        public void AddRootNode(IFrameworkItem frameworkItem)
        {
			// Each cast yields null for a non-matching type. The else-if chain then puts the item
			// into the first collection whose test succeeds, and an item matching none is ignored.
			var rowLayout = frameworkItem as DimensionItemCache;
			var columnLayout = frameworkItem as DimensionItemCache;
			var filterLayout = frameworkItem as DimensionItemCache;
			var slicerLayout = frameworkItem as DimensionItemCache;
			var valuesLayout = frameworkItem as MeasureCache;
			var allFields = frameworkItem as CubeItemCache;
			
			if (rowLayout != null) RowLayout.Add(rowLayout);
			else if (columnLayout != null) ColumnLayout.Add(columnLayout);
			else if (filterLayout != null) FilterLayout.Add(filterLayout);
			else if (slicerLayout != null) SlicerLayout.Add(slicerLayout);
			else if (valuesLayout != null) ValuesLayout.Add(valuesLayout);
			else if (allFields != null) AllFields.Add(allFields);
        }

        /// <summary>
        /// Removes a <see cref="IFrameworkItem" /> from being a root node.
        /// </summary>
        /// <param name="frameworkItem">The framework item to remove from the util collection.</param>
        /// <returns>A <see cref="bool" />of true when the framework item has been successfully removed from the util collection.</returns>
        public bool RemoveRootNode(IFrameworkItem frameworkItem)
        {
			// Tests run in the same order as in AddRootNode. A dimension item is tried against each
			// dimension collection in turn; otherwise the first matching collection's Remove result is returned.
			var rowLayout = frameworkItem as DimensionItemCache;
			if (rowLayout != null)
			{
				return RowLayout.Remove(rowLayout) || ColumnLayout.Remove(rowLayout) || FilterLayout.Remove(rowLayout) || SlicerLayout.Remove(rowLayout);
			}
			var columnLayout = frameworkItem as DimensionItemCache;
			if (columnLayout != null)
			{
				return ColumnLayout.Remove(columnLayout);
			}
			var filterLayout = frameworkItem as DimensionItemCache;
			if (filterLayout != null)
			{
				return FilterLayout.Remove(filterLayout);
			}
			var slicerLayout = frameworkItem as DimensionItemCache;
			if (slicerLayout != null)
			{
				return SlicerLayout.Remove(slicerLayout);
			}
			var valuesLayout = frameworkItem as MeasureCache;
			if (valuesLayout != null)
			{
				return ValuesLayout.Remove(valuesLayout);
			}
			var allFields = frameworkItem as CubeItemCache;
			if (allFields != null)
			{
				return AllFields.Remove(allFields);
			}
			
			// Reached only when the item matches none of the element types, including null.
			return false;
        }

        /// <summary>
        /// Determines whether the provided collection is a collection that can have a <see cref="IFrameworkItem" /> of its type as a root node.
        /// </summary>
        /// <param name="collection">The collection to check for type.</param>
        /// <returns>A <see cref="bool" /> of true when the provided collection is a collection eligible to have <see cref="IFrameworkItem" />'s of its type as root nodes.</returns>
        public bool IsRootCollection(object collection)
        {
            // Checks object identity, so only this node's own collection instances qualify, not
            // copies with equal content.
            return object.ReferenceEquals(collection, RowLayout)
				|| object.ReferenceEquals(collection, ColumnLayout)
				|| object.ReferenceEquals(collection, FilterLayout)
				|| object.ReferenceEquals(collection, SlicerLayout)
				|| object.ReferenceEquals(collection, ValuesLayout)
				|| object.ReferenceEquals(collection, AllFields);
        }

        /// <summary>
        /// Determines whether the provided collection's object type is eligible to be root node.
        /// </summary>
        /// <param name="type">The collection's object type to check for rut node eligibility.</param>
        /// <returns>A <see cref="bool" /> of true when the provided collection is a collection eligible to have <see cref="IFrameworkItem" />'s of its type as root nodes.</returns>
        public bool IsRootCollectionObjectType(Type type)
        {
            // IsAssignableFrom also accepts subclasses of the element types.
            return typeof(DimensionItemCache).IsAssignableFrom(type)
				|| typeof(DimensionItemCache).IsAssignableFrom(type)
				|| typeof(DimensionItemCache).IsAssignableFrom(type)
				|| typeof(DimensionItemCache).IsAssignableFrom(type)
				|| typeof(MeasureCache).IsAssignableFrom(type)
				|| typeof(CubeItemCache).IsAssignableFrom(type);
        }

        /// <summary>
        /// Determines whether the provided object is a <see cref="IFrameworkItem" /> in a collection that can have <see cref="IFrameworkItem" />'s of its type as a root node.
        /// </summary>
        /// <param name="frameworkItem">The framework item to check for root node eligibility.</param>
        /// <returns>A <see cref="bool" /> of true when the provided object is a <see cref="IFrameworkItem" /> eligible to be a root node.</returns>
        public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
        {
            // True exactly when GetRootCollectionName finds a name.
            return GetRootCollectionName(frameworkItem) != null;
        }

        /// <summary>
        /// Returns the name of the root collection based on the object provided.
        /// </summary>
        /// <param name="frameworkItem">The <see cref="IFrameworkItem" /> to retrieve its root collection's name.</param>
        /// <returns>The name of the root collection where the object is (or would be) in.</returns>
        public string GetRootCollectionName(IFrameworkItem frameworkItem)
        {
            // Returns the PropertyName of the first collection whose element type matches. Any
            // other item, including null, gives null.
            if (frameworkItem is DimensionItemCache) return "RowLayout";
			if (frameworkItem is DimensionItemCache) return "ColumnLayout";
			if (frameworkItem is DimensionItemCache) return "FilterLayout";
			if (frameworkItem is DimensionItemCache) return "SlicerLayout";
			if (frameworkItem is MeasureCache) return "ValuesLayout";
			if (frameworkItem is CubeItemCache) return "AllFields";
			
			return null;
        }

        /// <summary>
        /// Gets the XSD name of the root item for the corresponding XML file.
        /// </summary>
        /// <value>The XSD name of the root item.</value>
        public string RootItemXsdName
        {
            // Has no leading brace, so EmitAllXml places it in the model namespace.
            get { return "TableLayoutXsd"; }
        }

        /// <summary>
        /// Gets the <see cref="SymbolTable" /> for the <see cref="IFrameworkItem" />.
        /// </summary>
        /// <value>The <see cref="SymbolTable" /> for the <see cref="IFrameworkItem" />.</value>
        public SymbolTable SymbolTable { get; private set; }
    }
}
