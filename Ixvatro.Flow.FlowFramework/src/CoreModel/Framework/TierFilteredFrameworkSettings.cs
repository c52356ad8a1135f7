/*
 * Wraps a FrameworkSettings root item and exposes its symbol table and transformer scripts through
 * tier-filtered views. Naming and root-collection queries go straight to the wrapped settings. The
 * views are built lazily on first access with the current tier. Later Tier changes are pushed into
 * any views already built, so they stay in step.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Framework
{
    public class TierFilteredFrameworkSettings : ITierFilteredRootItem
    {
        private FrameworkSettings _frameworkSettings;
        private int _tier;
        private TierFilteredSymbolTable _symbolTable;
        private TierFilteredVulcanCollection<TransformerBimlScript> _transformerBimlScripts;

        public TierFilteredFrameworkSettings(IRootItem rootItem)
        {
            InitializeAstNode(rootItem);
        }

        private void InitializeAstNode(IRootItem rootItem)
        {
            // The "as" cast leaves the field null when the root item is not a FrameworkSettings.
            // Every member below reads through this field.
            _frameworkSettings = rootItem as FrameworkSettings;
        }

        public TierFilteredSymbolTable SymbolTable
        {
            get
            {
                // The first access builds the filtered view over the underlying symbol table and
                // caches it, and every later access returns that same instance.
                return _symbolTable ?? (_symbolTable = new TierFilteredSymbolTable(_frameworkSettings.SymbolTable) { Tier = Tier });
            }
        }

        public int Tier
        {
            get { return _tier; }
            set
            {
                // Setting the same tier again does nothing. A changed tier is copied into
                // whichever cached views already exist, and views not yet built pick it up when
                // they are first created.
                if (_tier != value)
                {
                    _tier = value;
                    if (_symbolTable != null)
                    {
                        _symbolTable.Tier = _tier;
                    }
                    if (_transformerBimlScripts != null)
                    {
                        _transformerBimlScripts.Tier = _tier;
                    }
                }
            }
        }

        public TierFilteredVulcanCollection<TransformerBimlScript> TransformerBimlScripts
        {
            get
            {
                return _transformerBimlScripts ?? (_transformerBimlScripts = new TierFilteredVulcanCollection<TransformerBimlScript>(_frameworkSettings.TransformerBimlScripts) { Tier = Tier });
            }
        }


        public string RootItemName
        {
            get { return _frameworkSettings.RootItemName; }
        }


        public string TargetItemName
        {
            get { return _frameworkSettings.TargetItemName; }
        }


        public TierFilteredVulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Unlike the cached views, each call wraps a fresh filtered collection around the
            // defined nodes. That collection takes the tier current at call time and does not
            // follow later Tier changes.
            return (new TierFilteredVulcanCollection<IFrameworkItem>(_frameworkSettings.DefinedAstNodes()) { Tier = Tier });
        }


        public XName GetXObjectName()
        {
            return _frameworkSettings.GetXObjectName();
        }


        public IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return _frameworkSettings.BindingScopeBoundaries();
        }


        public bool IsRootCollection(object collection)
        {
            return _frameworkSettings.IsRootCollection(collection);
        }


        public bool IsRootCollectionObjectType(Type type)
        {
            return _frameworkSettings.IsRootCollectionObjectType(type);
        }


        public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
        {
            return _frameworkSettings.IsRootCollectionObject(frameworkItem);
        }


        public string GetRootCollectionName(IFrameworkItem frameworkItem)
        {
            return _frameworkSettings.GetRootCollectionName(frameworkItem);
        }


        public string RootItemXsdName
        {
            get { return _frameworkSettings.RootItemXsdName; }
        }
    }
}
