/*
 * Wraps a TableLayout and exposes its symbol table and each layout collection through
 * tier-filtered views that all share one Tier value. Each view is created lazily on first access
 * and starts with the current tier. Setting Tier afterwards pushes the new value into every view
 * already created. The remaining members pass straight through to the wrapped layout without any
 * filtering. The root item given to the constructor must be a TableLayout. Otherwise the field
 * stays null and every member that reads it fails.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;
using System.Xml.Linq;

namespace Ixvatro.Vivid.Model
{
    public class TierFilteredTableLayout : ITierFilteredRootItem
    {
        TableLayout _tableLayout;

        void InitializeAstNode(IRootItem rootItem)
        {
            // The as-cast leaves the field null for any root item that is not a TableLayout, and
            // nothing here checks for that.
            _tableLayout = rootItem as TableLayout;
        }

        /// <summary>
        /// Starts at 0, so views created before any assignment filter at tier 0.
        /// </summary>
        int _tier;
        TierFilteredSymbolTable _symbolTable;
        TierFilteredVulcanCollection<DimensionItemCache> _rowLayout;    
        TierFilteredVulcanCollection<DimensionItemCache> _columnLayout;
        TierFilteredVulcanCollection<DimensionItemCache> _filterLayout;
        TierFilteredVulcanCollection<DimensionItemCache> _slicerLayout;
        TierFilteredVulcanCollection<MeasureCache> _valuesLayout; 
        TierFilteredVulcanCollection<CubeItemCache> _allFields;

        /// <summary>
        /// Create a symbol table filtered by the tier.
        /// </summary>
        public TierFilteredSymbolTable SymbolTable
        {
            get
            {
                // Created once and then reused, so the same instance is returned on every later
                // call and is kept in step by the Tier setter.
                return _symbolTable ?? (_symbolTable = new TierFilteredSymbolTable(_tableLayout.SymbolTable) { Tier = this.Tier });
            }
        }

        /// <summary>
        /// The tier applied to the symbol table and all layout collections.
        /// </summary>
        public int Tier
        {
            get
            {
                return _tier;
            }
            set
            {
                // Returns early when the tier has not changed, so existing views are not touched
                // needlessly.
                if (_tier == value) return;

                _tier = value;

                // Views still null are skipped here. They read the current tier when their getter
                // first builds them, so both orders of setting Tier and first access give the same
                // result.
                if (_symbolTable != null)
                {
                    _symbolTable.Tier = _tier;
                }
                if (_rowLayout != null)
                {
                    _rowLayout.Tier = _tier;
                }
                if (_columnLayout != null)
                {
                    _columnLayout.Tier = _tier;
                }
                if (_filterLayout != null)
                {
                    _filterLayout.Tier = _tier;
                }
                if (_slicerLayout != null)
                {
                    _slicerLayout.Tier = _tier;
                }
                if (_valuesLayout != null)
                {
                    _valuesLayout.Tier = _tier;
                }
                if (_allFields != null)
                {
                    _allFields.Tier = _tier;
                }
            }
        }

        /// <summary>
        /// Create a tiered collection of rows based on the tier.  Represents the "rows" of the pivot table.
        /// </summary>
        public TierFilteredVulcanCollection<DimensionItemCache> RowLayout
        {
            get
            {
                // Row, column, filter, slicer, values and all-fields views follow this same lazy
                // pattern, each wrapping the matching collection of the wrapped layout.
                return _rowLayout ?? (_rowLayout = new TierFilteredVulcanCollection<DimensionItemCache>(_tableLayout.RowLayout) { Tier = this.Tier });
            }
        }
        
        /// <summary>
        /// Create a tiered collection of columns based on the tier. Represents the "columns" of the pivot table.
        /// </summary>
        public TierFilteredVulcanCollection<DimensionItemCache> ColumnLayout
        {
            get
            {
                return _columnLayout ?? (_columnLayout = new TierFilteredVulcanCollection<DimensionItemCache>(_tableLayout.ColumnLayout) { Tier = this.Tier });
            }
        }

        /// <summary>
        /// Create a filtered collection of Dimension Items.  These are the components of the pivot table filter area.
        /// </summary>
        public TierFilteredVulcanCollection<DimensionItemCache> FilterLayout
        {
            get
            {
                return _filterLayout ?? (_filterLayout = new TierFilteredVulcanCollection<DimensionItemCache>(_tableLayout.FilterLayout) { Tier = this.Tier });
            }
        }

        /// <summary>
        /// Create a tiered collection of slicer items based on the tier.
        /// </summary>
        public TierFilteredVulcanCollection<DimensionItemCache> SlicerLayout
        {
            get
            {
                return _slicerLayout ?? (_slicerLayout = new TierFilteredVulcanCollection<DimensionItemCache>(_tableLayout.SlicerLayout) { Tier = this.Tier });
            }
        }

        /// <summary>
        /// Create a collection of filtered measures.
        /// </summary>
        public TierFilteredVulcanCollection<MeasureCache> ValuesLayout
        {
            get
            {
                return _valuesLayout ?? (_valuesLayout = new TierFilteredVulcanCollection<MeasureCache>(_tableLayout.ValuesLayout) { Tier = this.Tier });
            }
        }

        public string Name
        {
            get { return _tableLayout.Name; }
        }

        public TierFilteredVulcanCollection<CubeItemCache> AllFields
        {
            get
            {
                return _allFields ?? (_allFields = new TierFilteredVulcanCollection<CubeItemCache>(_tableLayout.AllFields) { Tier = this.Tier });
            }
        }

        public TierFilteredVulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Unlike the properties, this builds a new view on every call and does not keep it. A
            // later change to Tier does not reach views already returned, and they keep the tier
            // they had when created.
            return new TierFilteredVulcanCollection<IFrameworkItem>(_tableLayout.DefinedAstNodes()){ Tier = this.Tier };
        }

        public XName GetXObjectName() { return _tableLayout.GetXObjectName(); }

        /// <summary>
        /// Scope boundaries, root-collection checks and names are answered by the wrapped layout
        /// and are not filtered by tier.
        /// </summary>
        public IEnumerable<IScopeBoundary> BindingScopeBoundaries() 
        { 
            return _tableLayout.BindingScopeBoundaries(); 
        }

        public bool IsRootCollection(object collection) { return _tableLayout.IsRootCollection(collection); }

        public bool IsRootCollectionObjectType(Type type) { return _tableLayout.IsRootCollectionObjectType(type); }

        public bool IsRootCollectionObject(IFrameworkItem frameworkItem) { return _tableLayout.IsRootCollectionObject(frameworkItem); }

        public string GetRootCollectionName(IFrameworkItem frameworkItem) { return _tableLayout.GetRootCollectionName(frameworkItem); }

        public string RootItemXsdName { get { return _tableLayout.RootItemXsdName; } }

        public TierFilteredTableLayout(IRootItem rootItem)
        {
            InitializeAstNode(rootItem);
        }
    }
}
