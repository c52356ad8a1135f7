/*
 * Wraps a CubeCache as an ITierFilteredRootItem. Most metadata passes straight through to the
 * wrapped cache, while the symbol table, measures, dimensions and defined nodes come back as
 * tier-filtered views. The symbol table, measures and dimensions views are built lazily with the
 * current Tier and then cached. Setting Tier later pushes the new value into whichever of those
 * cached views already exist.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;
using System.Xml.Linq;
using Ixvatro.ReportInterface;

namespace Ixvatro.Vivid.Model
{
    public class TierFilteredCubeCache : ITierFilteredRootItem
    {
        CubeCache _cubeCache;
        int _tier;
        TierFilteredSymbolTable _symbolTable;
        TierFilteredVulcanCollection<MeasureCache> _measures;
        TierFilteredVulcanCollection<DimensionCache> _dimensions;

        /// <summary>
        /// The "as" cast leaves _cubeCache null when the root item is not a CubeCache, and every
        /// member that reads it then throws NullReferenceException.
        /// </summary>
        void InitializeAstNode(IRootItem rootItem)
        {
            _cubeCache = (rootItem as CubeCache);
        }
        #region ITierFilteredRootItem Members

        public TierFilteredSymbolTable SymbolTable
        {
            // Built on first access with the Tier current at that moment; later Tier changes reach
            // it through the Tier setter.
            get { return _symbolTable ?? (_symbolTable = new TierFilteredSymbolTable(_cubeCache.SymbolTable) { Tier = Tier }); }
        }

        public int Tier
        {
            get
            {
                return _tier;
            }
            // Acts only on a real change and updates just the views that already exist. For
            // example, if Tier changes from 0 to 2 before Measures is first read, that view is
            // later built with Tier 2.
            set
            {
                if (_tier != value)
                {
                    _tier = value; 

                    if (_symbolTable != null) _symbolTable.Tier = _tier;
                    if (_measures != null) _measures.Tier = _tier;
                    if (_dimensions != null) _dimensions.Tier = _tier;

                }
            }
        }

        #endregion

        #region IRootItem Members
        public string Caption { get { return _cubeCache.Caption; } }
        public string Description{get { return _cubeCache.Description; }}
        public DateTime LastProcessed{get { return _cubeCache.LastProcessed; }}
        public DateTime LastUpdated{get { return _cubeCache.LastUpdated; }}
        public string Name{get { return _cubeCache.Name; }}

        public CubeCacheType CubeCacheType { get { return _cubeCache.CubeCacheType; } }
        /// <summary>
        /// Measures and Dimensions are cached like SymbolTable, so each getter returns the same
        /// filtered instance each time.
        /// </summary>
        public Ixvatro.Flow.FlowFramework.Utility.TierFilteredVulcanCollection<Ixvatro.Vivid.Model.MeasureCache> Measures { get { return _measures ?? (_measures = new TierFilteredVulcanCollection<MeasureCache>(_cubeCache.Measures) { Tier = Tier }); } }
        public Ixvatro.Flow.FlowFramework.Utility.TierFilteredVulcanCollection<Ixvatro.Vivid.Model.DimensionCache> Dimensions { get { return _dimensions ?? (_dimensions = new TierFilteredVulcanCollection<DimensionCache>(_cubeCache.Dimensions) { Tier = Tier }); } }
        public Ixvatro.ReportInterface.Workbook Workbook { get { return _cubeCache.Workbook; } }
        public Ixvatro.ReportInterface.Worksheet Worksheet { get { return _cubeCache.Worksheet; } }
        public Ixvatro.Vivid.PivotTableManager PivotTableManager { get { return _cubeCache.PivotTableManager; } }
        public int MajorVersion { get { return _cubeCache.MajorVersion; } }
        public int MinorVersion { get { return _cubeCache.MinorVersion; } }
        public int CubeFieldsCount { get { return _cubeCache.CubeFieldsCount; } }
        public bool IsVertipaq { get { return _cubeCache.IsVertipaq; } }
        public int CubeDefMeasuresCount { get { return _cubeCache.CubeDefMeasuresCount; } }
        public int CubeDefDimensionsCount { get { return _cubeCache.CubeDefDimensionsCount; } }
        public int CubeDefNamedSetCount { get { return _cubeCache.CubeDefNamedSetCount; } }
        public int CubeDefKpiCount { get { return _cubeCache.CubeDefKpiCount; } }

        /// <summary>
        /// Builds a new filtered collection on every call instead of caching it, so a later Tier
        /// change does not reach a collection returned earlier.
        /// </summary>
        public TierFilteredVulcanCollection<IFrameworkItem> DefinedAstNodes() { return new TierFilteredVulcanCollection<IFrameworkItem>(_cubeCache.DefinedAstNodes()) { Tier = Tier }; }

        public XName GetXObjectName() { return _cubeCache.GetXObjectName(); }

        #endregion

        #region IScopedItem Members

        public IEnumerable<IScopeBoundary> BindingScopeBoundaries() { return _cubeCache.BindingScopeBoundaries(); }

        #endregion

        #region IRootCollection Members

        public bool IsRootCollection(object collection) { return _cubeCache.IsRootCollection(collection); }

        public bool IsRootCollectionObjectType(Type type) { return _cubeCache.IsRootCollectionObjectType(type); }

        public bool IsRootCollectionObject(IFrameworkItem frameworkItem) { return _cubeCache.IsRootCollectionObject(frameworkItem); }

        public string GetRootCollectionName(IFrameworkItem frameworkItem) { return _cubeCache.GetRootCollectionName(frameworkItem); }

        #endregion
        
        #region IRootItem Members


        public string RootItemXsdName { get { return _cubeCache.RootItemXsdName; } }

        #endregion

        /// <summary>
        /// Only stores the wrapped cache; no filtered view exists until a member asks for one.
        /// </summary>
        public TierFilteredCubeCache(IRootItem rootItem)
            : base()
        {
            InitializeAstNode(rootItem);
        }
    }
}
