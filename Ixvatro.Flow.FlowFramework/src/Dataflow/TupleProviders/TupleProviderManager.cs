/*
 * Maps each dataflow item to a tuple provider built on first request. Plugins are loaded once in
 * the constructor. The indexer then finds a plugin type whose mapping attribute matches the item's
 * runtime type, builds it through a constructor taking that type, and caches the result per item,
 * so repeated lookups of one item return the same provider instance.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Utility.Plugin;

namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders
{
    /// <summary>
    /// Manages the list of tuple providers and their mappings
    /// </summary>
    public class TupleProviderManager
    {
        private readonly PluginLoader<TupleProvider, TupleProviderMappingAttribute> _pluginLoader;
        /// <summary>
        /// Entries are added only when a provider was actually built, and are never removed.
        /// </summary>
        private readonly Dictionary<IDataflowItem, TupleProvider> _tupleProviders;

        /// <summary>
        /// Initializes a new instance of the TupleProviderManager class
        /// </summary>
        public TupleProviderManager()
        {
            _tupleProviders = new Dictionary<IDataflowItem, TupleProvider>();
            _pluginLoader = new PluginLoader<TupleProvider, TupleProviderMappingAttribute>(1, 1);
            _pluginLoader.LoadPlugins();
        }

        /// <summary>
        /// Gets the tuple provider for the specified dataflow AST node
        /// </summary>
        /// <param name="dataflowAstNode">Dataflow AST node to access</param>
        /// <returns>Tuple provider for the specified dataflow AST node</returns>
        public TupleProvider this[IDataflowItem dataflowAstNode]
        {
            get
            {
                // When no provider could be built nothing is cached, so the Dictionary read below
                // throws KeyNotFoundException, and every later lookup of that item repeats the
                // search.
                if (!_tupleProviders.ContainsKey(dataflowAstNode))
                {
                    LoadDataflowAstNodeTupleProvider(dataflowAstNode);
                }

                return _tupleProviders[dataflowAstNode];
            }
        }

        /// <summary>
        /// Builds the tuple provider that matches the specified AST node
        /// </summary>
        /// <param name="dataflowAstNode">Dataflow AST node</param>
        private void LoadDataflowAstNodeTupleProvider(IDataflowItem dataflowAstNode)
        {
            // A new attribute built from the item's runtime type is used as the key, so matching
            // depends on how this attribute compares with those collected from the plugins.
            TupleProviderMappingAttribute attribute = new TupleProviderMappingAttribute(dataflowAstNode.GetType());

            if (_pluginLoader.PluginTypesByAttribute.ContainsKey(attribute))
            {
                var tupleProvider = RunTupleProviderConstructor(_pluginLoader.PluginTypesByAttribute[attribute], dataflowAstNode);

                if (tupleProvider != null)
                {
                    _tupleProviders.Add(dataflowAstNode, tupleProvider);
                }
            }
        }

        /// <summary>
        /// Builds the tuple provider
        /// </summary>
        /// <param name="type">Type to build the tuple provider for</param>
        /// <param name="dataflowAstNode">Dataflow AST node to use when creating the tuple provider</param>
        /// <returns>Tuple provider</returns>
        private static TupleProvider RunTupleProviderConstructor(Type type, IDataflowItem dataflowAstNode)
        {
            object tupleProvider = null;

            if (type != null)
            {
                // The plugin type needs a public constructor with a single parameter that accepts
                // the item's runtime type; otherwise no provider is built.
                var constructor = type.GetConstructor(new Type[] { dataflowAstNode.GetType() });

                if (constructor != null)
                {
                    tupleProvider = constructor.Invoke(new[] { dataflowAstNode });
                }
            }

            // An object that is not a TupleProvider becomes null here, and the caller then caches
            // nothing.
            return tupleProvider as TupleProvider;
        }
    }
}
