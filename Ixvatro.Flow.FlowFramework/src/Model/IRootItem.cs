/*
 * The root of a model: it owns the symbol table and the root collections whose items may each
 * live in their own markup file.
 */
using System;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface IRootItem : IFrameworkItem, ISymbolTableProvider
    {
        /// <summary>
        /// Every item held by the root collections.
        /// </summary>
        VulcanCollection<IFrameworkItem> Items { get; }

        /// <summary>
        /// The wrapper type that shows this root at one tier; it has a constructor taking the root.
        /// </summary>
        Type TierFilteredRootItemType { get; }

        string RootItemXsdName { get; }

        void AddRootNode(IFrameworkItem frameworkItem);

        bool RemoveRootNode(IFrameworkItem frameworkItem);

        bool IsRootCollection(object collection);

        bool IsRootCollectionObjectType(Type type);

        bool IsRootCollectionObject(IFrameworkItem frameworkItem);

        string GetRootCollectionName(IFrameworkItem frameworkItem);
    }
}
