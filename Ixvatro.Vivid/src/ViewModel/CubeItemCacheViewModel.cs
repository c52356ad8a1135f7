/*
 * Wraps each cube cache item in a tree node for the field list and keeps that tree in step with
 * the model tree. Construction builds the whole subtree at once: each node creates child nodes
 * through the type-dispatching factory. Collection notifications on the model's Children are then
 * mirrored by inserting, removing, clearing or moving child nodes. Filter walks the tree and
 * writes a FilterState into each wrapped model. It shows children of shown parents and parents of
 * shown children. ChangeNotify and ShouldBeVisibleCheck recompute overlay membership against the
 * current pivot layout, and BeginEdit, EndEdit and CancelEdit snapshot and restore Name during a
 * rename.
 */
namespace Ixvatro.Vivid.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;

    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Windows.Controls.AstFramework.ViewModels;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.EventListener;
    using Ixvatro.Vivid.Model;
    using Ixvatro.Windows.Controls.ViewModel;
    using EventManager = Ixvatro.Flow.FlowFramework.EventManager;

    /// <summary>
    /// Most properties read and write the wrapped CubeItemCache, so filter, overlay and naming
    /// state is stored on the model, and any view model over the same model sees it.
    /// </summary>
    public class CubeItemCacheViewModel : AstNodeViewModel, IReferenceableViewModel, System.ComponentModel.IEditableObject
    {
        /// <summary>
        /// Keeps every name-changing listener wrapper registered through this node, so the matching
        /// wrapper can be found again and unregistered; created lazily on first add.
        /// </summary>
        List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>> _nameChangingListeners;
        List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>> _nameChangedListeners;

        #region Members
        /// <summary>
        /// Backs IsInEditMode; true between BeginEdit and EndEdit or CancelEdit.
        /// </summary>
        private bool _editing;
        private bool _isFiltered;
        /// <summary>
        /// Name captured by BeginEdit, which CancelEdit writes back; reset to empty when an edit
        /// ends either way.
        /// </summary>
        private string _cachedName = string.Empty;
        #endregion //Members

        #region Constructors

        public CubeItemCacheViewModel(CubeItemCache cubeItemCache, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(cubeItemCache, logicalParent, treeParent)
        {
            // Runs after the base constructor so the wrapped model is set before child nodes are
            // built from it.
            InitializeViewModel(cubeItemCache, logicalParent);
        }

        #endregion

        /// <summary>
        /// Convenience pass-through to the model's cube, which GetIsInOverlay and
        /// ShouldBeVisibleCheck use to reach the pivot table manager and its current layout.
        /// </summary>
        public CubeCache Cube
        {
            get
            {
                return this.CubeItemCache.Cube;
            }
        }

        public string ScopedName { get; set; }

        #region Methods
        /// <summary>
        /// Copies IsExpanded from the node with the same Name in a table built earlier by
        /// AddToSymbolTable, then recurses through all descendants. Nodes whose Name is absent keep
        /// their current state, and a null table leaves the whole subtree untouched.
        /// </summary>
        public void SyncIsExpandedProperty(Dictionary<string, CubeItemCacheViewModel> symbolTable)
        {
            if (symbolTable == null)
            {
                return;
            }

            CubeItemCacheViewModel oldItem;
            if (symbolTable.TryGetValue(this.Name, out oldItem))
            {
                this.IsExpanded = oldItem.IsExpanded;
            }

            foreach (var child in this.Children)
            {
                child.SyncIsExpandedProperty(symbolTable);
            }
        }

        /// <summary>
        /// Adds this node and, in pre-order, every descendant keyed by Name. When names repeat, the
        /// first node visited wins and later ones are skipped, so SyncIsExpandedProperty reads from
        /// that first node. Unlike the sync method, there is no null check here, so the caller must
        /// pass a table.
        /// </summary>
        public void AddToSymbolTable(Dictionary<string, CubeItemCacheViewModel> symbolTable)
        {
            if (!symbolTable.ContainsKey(this.Name))
            {
                symbolTable.Add(this.Name, this);
            }

            if (this.Children != null)
            {
                foreach (var child in this.Children)
                {
                    child.AddToSymbolTable(symbolTable);
                }
            }
        }

        /// <summary>
        /// Pulls a type filter out of filter text: the run of word characters and spaces after the
        /// first '&lt;'. For example, "&lt;Bill Of Materials" yields "Bill Of Materials", and
        /// "sales &lt;Time" yields "Time". Text with no '&lt;' followed by a word character yields
        /// null, and Filter then falls back to plain text matching.
        /// </summary>
        public static string GetTypeFilter(string filterText)
        {
            Regex tf = new Regex("<(?<type>[\\w ]+)");
            var match = tf.Match(filterText);
            // Match.Length is zero when the pattern did not match, so this distinguishes a missing
            // type filter from a found one.
            if (match.Length > 0)
            {
                return match.Result("${type}");
            }

            return null;
        }

        /// <summary>
        /// Maps the type filter text to a dimension type by exact, case-sensitive comparison. Any
        /// unrecognised text, such as "time" in lower case, falls to Unknown, so it matches
        /// dimensions typed Unknown instead of matching nothing.
        /// </summary>
        public static DimensionCacheType GetTypeFilterTypeDimension(string typeFilter)
        {
            switch (typeFilter)
            {
                case "Accounts":
                    return DimensionCacheType.Accounts;
                case "Bill Of Materials":
                    return DimensionCacheType.BillOfMaterials;
                case "Channel":
                    return DimensionCacheType.Channel;
                case "Currency":
                    return DimensionCacheType.Currency;
                case "Customers":
                    return DimensionCacheType.Customers;
                case "Geography":
                    return DimensionCacheType.Geography;
                case "Measure":
                    return DimensionCacheType.Measure;
                case "Organization":
                    return DimensionCacheType.Organization;
                case "Other":
                    return DimensionCacheType.Other;
                case "Products":
                    return DimensionCacheType.Products;
                case "Promotion":
                    return DimensionCacheType.Promotion;
                case "Quantitative":
                    return DimensionCacheType.Quantitative;
                case "Rates":
                    return DimensionCacheType.Rates;
                case "Scenario":
                    return DimensionCacheType.Scenario;
                case "Time":
                    return DimensionCacheType.Time;
                case "Unknown":
                    return DimensionCacheType.Unknown;
                case "Utility":
                    return DimensionCacheType.Utility;
                case "Unassigned":
                    return DimensionCacheType.Unassigned;
                default:
                    return DimensionCacheType.Unknown;                
            }
        }

        /// <summary>
        /// Groups a measure data type under a display name and compares that name with the type
        /// filter, case-sensitively. For example, Double and Float both map to "Floating Point", so
        /// "&lt;Floating Point" matches either. Unsupported or unlisted types map to "Unknown".
        /// </summary>
        public static bool IsTypeFilterInDataType(MeasureDataType dataType, string typeFilter)
        {
            string friendlyDataTypeName;
            switch (dataType)
            {
                case MeasureDataType.Bstr:
                case MeasureDataType.WideChar:
                case MeasureDataType.Char:
                    friendlyDataTypeName = "String";
                    break;
                case MeasureDataType.Currency:
                    friendlyDataTypeName = "Currency";
                    break;
                case MeasureDataType.Date:
                    friendlyDataTypeName = "Date";
                    break;
                case MeasureDataType.Float:
                case MeasureDataType.Double:
                    friendlyDataTypeName = "Floating Point";
                    break;
                case MeasureDataType.Long:
                case MeasureDataType.Short:
                case MeasureDataType.UnsignedShort:
                case MeasureDataType.UnsignedLong:
                    friendlyDataTypeName = "Integer";
                    break;
                case MeasureDataType.Variant:
                    friendlyDataTypeName = "Variant";
                    break;
                case MeasureDataType.NotSupported2:
                case MeasureDataType.NotSupported3:
                case MeasureDataType.NotSupported:
                default:
                    friendlyDataTypeName = "Unknown";
                    break;
            }

            if (friendlyDataTypeName == typeFilter)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the filter to this node and its whole subtree in one pass, storing the result in
        /// each model's FilterState. Every descendant is visited, with no early exit, so stale
        /// states are always overwritten. The return value is Viewable only when this node is not
        /// collapsed by the filter and its Visibility is not Collapsed; otherwise it is Collapsed.
        /// </summary>
        public FilterState Filter(string filterText, bool parentVisible)
        {
            // Starts from the parent's visibility. A node that the later tests do not change stays
            // Viewable under a visible parent and Collapsed under a collapsed one.
            this.FilterState = parentVisible ? FilterState.Viewable : FilterState.Collapsed;
            if (string.IsNullOrEmpty(filterText))
            {
                // Empty filter text clears filtering for the node regardless of its parent.
                this.FilterState = FilterState.Viewable;
            }
            else
            {
                // Text with a "<Type" part filters only by type; otherwise the text is matched
                // against captions and names.
                string typeFilter = GetTypeFilter(filterText);

                if (typeFilter != null)
                {
                    SetFilterVisibilityFromType(typeFilter);
                }
                else
                {
                    SetFilterStateBasedOnFiltertext(filterText);
                }
            }

            // We always show children of shown parents
            if (this.FilterState != FilterState.Collapsed)
            {
                parentVisible = true;
            }

            // If this node survived, children are filtered as visible. For example, a dimension
            // highlighted for "Sales" shows every child even when none of the children contain
            // "Sales".
            bool anySuccessorHighlighted = GetAnySuccessorHighlightedFromChildren(parentVisible, filterText, false);
            // Hierarchies keep levels in a separate Levels collection, so these are filtered too
            // and count toward keeping this node visible.
            anySuccessorHighlighted = GetAnySuccessorHighlightedForHierarchyLevels(parentVisible, filterText, anySuccessorHighlighted);
            
            // We always show parents of shown children            
            if (anySuccessorHighlighted && this.FilterState == FilterState.Collapsed)
            {
                this.FilterState = FilterState.Viewable;
            }

            //return state
            if (this.FilterState != FilterState.Collapsed)
            {
                if (this.Visibility != System.Windows.Visibility.Collapsed)
                {
                    return FilterState.Viewable;
                }

                return FilterState.Collapsed;
            }
            return FilterState.Collapsed;
        }

        /// <summary>
        /// Highlights the node when its Caption or Name contains the filter text, ignoring case under the
        /// current culture, then runs the type-specific name checks. Neither step ever collapses
        /// the node, so a non-match keeps the state set in Filter.
        /// </summary>
        private void SetFilterStateBasedOnFiltertext(string filterText)
        {
            string filterTextUpper = filterText.ToUpperInvariant();
            if ((this.Name != null && this.Caption != null && this.Caption.IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) >= 0) || (this.Name != null && this.Caption != null && this.Name.IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) >= 0))
            {
                this.FilterState = FilterState.Highlighted;
            }

            SetFilterStateBasedOnFilterTextUpper(filterTextUpper);
        }

        /// <summary>
        /// Adds extra name fields for specific node types: display folder name, measure group name,
        /// name in cube for dimension items, and member caption. The comparison upper-cases both
        /// sides with the invariant culture. Any match highlights the node.
        /// </summary>
        private void SetFilterStateBasedOnFilterTextUpper(string filterTextUpper)
        {
            MeasureGroupCacheViewModel measureGroupCacheViewModel = this as MeasureGroupCacheViewModel;
            DisplayFolderCacheViewModel displayFolderCacheViewModel = this as DisplayFolderCacheViewModel;
            DimensionItemCacheViewModel dimensionItemCacheViewModel = this as DimensionItemCacheViewModel;
            LevelMemberCacheViewModel levelMemberCacheViewModel = this as LevelMemberCacheViewModel;

            if (displayFolderCacheViewModel != null && displayFolderCacheViewModel.DisplayFolderName != null && displayFolderCacheViewModel.DisplayFolderName.ToUpperInvariant().Contains(filterTextUpper))
            {
                this.FilterState = FilterState.Highlighted;
            }

            if (measureGroupCacheViewModel != null && measureGroupCacheViewModel.MeasureGroupName != null && measureGroupCacheViewModel.MeasureGroupName.ToUpperInvariant().Contains(filterTextUpper))
            {
                this.FilterState = FilterState.Highlighted;
            }

            if (dimensionItemCacheViewModel != null && dimensionItemCacheViewModel.NameInCube != null && dimensionItemCacheViewModel.NameInCube.ToUpperInvariant().Contains(filterTextUpper))
            {
                this.FilterState = FilterState.Highlighted;
            }

            if (levelMemberCacheViewModel != null && levelMemberCacheViewModel.Caption != null && levelMemberCacheViewModel.Caption.ToUpperInvariant().Contains(filterTextUpper))
            {
                this.FilterState = FilterState.Highlighted;
            }
        }

        /// <summary>
        /// Only dimensions and measures are judged by a type filter. All other nodes keep the
        /// parent-based state from Filter, so folders and hierarchies under a matching dimension
        /// stay visible.
        /// </summary>
        private void SetFilterVisibilityFromType(string typeFilterString)
        {
            DimensionCacheViewModel dimensionCacheViewModel = this as DimensionCacheViewModel;
            
            if (dimensionCacheViewModel != null)
            {
                DimensionCacheType typeFilter = GetTypeFilterTypeDimension(typeFilterString);
                bool isTypeMatch;
                // A custom dimension type overrides the cube-defined type unless it is Unassigned.
                // For example, a dimension with a Time custom type matches "<Time" even if its
                // cube type differs.
                if (dimensionCacheViewModel.DimensionTypeCustom != DimensionCacheType.Unassigned)
                {
                    isTypeMatch = dimensionCacheViewModel.DimensionTypeCustom == typeFilter;
                }
                else
                {
                    isTypeMatch = dimensionCacheViewModel.DimensionType == typeFilter;
                }

                this.FilterState = isTypeMatch ? FilterState.Viewable : FilterState.Collapsed;
            }

            MeasureCacheViewModel measureCacheViewModel = this as MeasureCacheViewModel;

            if (measureCacheViewModel != null)
            {
                this.FilterState = IsTypeFilterInDataType(measureCacheViewModel.DataType, typeFilterString) ? FilterState.Viewable : FilterState.Collapsed;
            }
        }

        /// <summary>
        /// Filters each child with the given parent visibility and reports whether any of them came
        /// back Viewable or Highlighted. Once true, the flag stays true. It is virtual so derived
        /// nodes can filter a different set of successors.
        /// </summary>
        protected virtual bool GetAnySuccessorHighlightedFromChildren(bool parentVisible, string filterText, bool anySuccessorHighlighted)
        {
            if (this.Children != null)
            {
                FilterState fs;
                foreach (CubeItemCacheViewModel child in this.Children)
                {
                    fs = child.Filter(filterText, parentVisible);
                    if (fs == FilterState.Viewable || fs == FilterState.Highlighted)
                    {
                        anySuccessorHighlighted = true;
                    }
                }
            }
            return anySuccessorHighlighted;
        }

        /// <summary>
        /// Same pass as for children, but over a hierarchy's Levels. The incoming flag is carried
        /// through, so a hit among children is not lost when no level matches.
        /// </summary>
        private bool GetAnySuccessorHighlightedForHierarchyLevels(bool parentVisible, string filterText, bool anySuccessorHighlighted)
        {
            HierarchyCacheViewModel hcvm = this as HierarchyCacheViewModel;
            if (hcvm != null && hcvm.Levels != null)
            {
                FilterState fs;
                foreach (LevelCacheViewModel child in hcvm.Levels)
                {
                    fs = child.Filter(filterText, parentVisible);
                    if (fs == FilterState.Viewable || fs == FilterState.Highlighted)
                    {
                        anySuccessorHighlighted = true;
                    }
                }
            }
            return anySuccessorHighlighted;
        }

        /// <summary>
        /// Refreshes the descendants depth-first. Each child's own subtree is updated before that
        /// child's Visibility is set, and ShouldBeVisibleCheck also recomputes its IsInOverlay.
        /// This node's own Visibility is not changed here; only its descendants' are.
        /// </summary>
        public virtual void ChangeNotify()
        {
            if (Children != null)
            {
                foreach (CubeItemCacheViewModel s in Children)
                {
                    s.ChangeNotify();
                    s.Visibility = s.ShouldBeVisibleCheck();
                }
            }
        }

        /// <summary>
        /// Any value other than ExpandAll collapses the node. The same choice is applied to every
        /// descendant.
        /// </summary>
        public void ChangeExpansion(CubeItemExpansion expansion)
        {
            if (expansion == CubeItemExpansion.ExpandAll)
            {
                IsExpanded = true;
            }
            else
            {
                IsExpanded = false;
            }

            if (Children != null)
            {
                foreach (CubeItemCacheViewModel s in Children)
                {
                    s.ChangeExpansion(expansion);
                }
            }
        }

        /// <summary>
        /// Reports whether this node, or any descendant, appears in the current pivot layout. It
        /// checks by Name, in order: the rows, columns, filters and slicers regions, then the
        /// measures. It returns false when there is no cube, manager or current layout.
        /// </summary>
        protected virtual bool GetIsInOverlay()
        {
            if (this.Cube == null || this.Cube.PivotTableManager == null || this.Cube.PivotTableManager.CurrentLayout == null)
            {
                return false;
            }

            if (this.Cube.PivotTableManager.CurrentLayout.RowsRegion.IsInRegion(this.Name))
            {
                return true;
            }

            if (this.Cube.PivotTableManager.CurrentLayout.ColumnsRegion.IsInRegion(this.Name))
            {
                return true;
            }

            if (this.Cube.PivotTableManager.CurrentLayout.FiltersRegion.IsInRegion(this.Name))
            {
                return true;
            }

            if (this.Cube.PivotTableManager.CurrentLayout.SlicersRegion.IsInRegion(this.Name))
            {
                return true;
            }

            // Measure groups in the measures region are skipped. A measure matches by its own
            // name, by the name of the measure a KPI element aliases, or by the name of the KPI it
            // is aliased to.
            foreach (MeasureCacheViewModel meas in this.Cube.PivotTableManager.CurrentLayout.MeasuresRegion.Items)
            {
                if (meas is MeasureGroupCacheViewModel)
                {
                    continue;
                }

                if (meas.Name.Equals(this.Name))
                {
                    return true;
                }

                KpiElementCacheViewModel kpiMeasure = meas as KpiElementCacheViewModel;
                if (kpiMeasure != null && kpiMeasure.AliasedMeasure != null && !string.IsNullOrEmpty(kpiMeasure.AliasedMeasure.Name) && kpiMeasure.AliasedMeasure.Name.Equals(this.Name))
                {
                    return true;
                }

                if (meas.AliasedKpi != null && meas.AliasedKpi.Name.Equals(this.Name))
                {
                    return true;
                }
            }

            // Only reached when nothing in the layout names this node, so a dimension with a level
            // placed on rows counts as in the overlay through its children.
            return GetAnyChildInOverlay();
        }

        /// <summary>
        /// Refreshes IsInOverlay as a side effect before deciding visibility. Without a current
        /// layout, everything is visible. Otherwise an item is collapsed only when it is Hidden and
        /// the add-in's hide-deleted-items mode is on.
        /// </summary>
        public virtual Visibility ShouldBeVisibleCheck()
        {
            this.IsInOverlay = GetIsInOverlay();

            if (this.Cube == null || this.Cube.PivotTableManager == null || this.Cube.PivotTableManager.CurrentLayout == null)
            {
                return System.Windows.Visibility.Visible;
            }

            if (this.Hidden && VividAddIn.HideDeletedItemsMode)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public virtual bool GetAnyChildInOverlay()
        {
            return CheckChildrenInOverlay(this.Children);
        }

        /// <summary>
        /// Recomputes IsInOverlay on each child in order and stops at the first one found. Siblings
        /// after that child keep their previous IsInOverlay value until a later pass reaches them.
        /// A null sequence yields false.
        /// </summary>
        public static bool CheckChildrenInOverlay(IEnumerable<CubeItemCacheViewModel> children)
        {
            if (children != null)
            {
                foreach (CubeItemCacheViewModel c in children)
                {
                    c.IsInOverlay = c.GetIsInOverlay();
                    if (c.IsInOverlay)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region Find Methods
        /// <summary>
        /// Depth-first search by exact, case-sensitive Name, starting with this node. It returns
        /// the first match in pre-order, or null when no node matches.
        /// </summary>
        public CubeItemCacheViewModel FindInChildren(string name)
        {
            if (this.Name == name)
            {
                return this;
            }

            if (this.Children != null)
            {
                foreach (CubeItemCacheViewModel child in this.Children)
                {
                    CubeItemCacheViewModel foundChild = child.FindInChildren(name);

                    if (foundChild != null)
                    {
                        return foundChild;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up the Parent chain until a parent's runtime type is exactly T. A parent of a type
        /// derived from T does not match. The walk stops and returns null at the first parent that
        /// is not a CubeItemCacheViewModel.
        /// </summary>
        public T FindParent<T>()
            where T : ViewModelBase
        {
            if (this.Parent.GetType() == typeof(T))
            {
                return this.Parent as T;
            }

            CubeItemCacheViewModel cachedParent = this.Parent as CubeItemCacheViewModel;

            if (cachedParent != null)
            {
                return cachedParent.FindParent<T>();
            }

            return default(T);
        }
        #endregion

        #region Formatting
        /// <summary>
        /// Shows the Caption in the tree and falls back to the default type-name text when the
        /// caption is null or empty.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(this.Caption))
            {
                return base.ToString();
            }

            return this.Caption;
        }

        /// <summary>
        /// Two nodes compare equal when their Name hash codes match, so separate view models over
        /// items with the same Name are treated as equal. A node with a null or empty Name equals
        /// nothing, not even itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            CubeItemCacheViewModel other = obj as CubeItemCacheViewModel;

            if (other == null || other.Name == null)
            {
                return false;
            }
            else
            {
                if (string.IsNullOrEmpty(this.Name))
                {
                    return false;
                }

                return this.GetHashCode() == other.GetHashCode();
            }
        }

        /// <summary>
        /// Hashes by Name, matching Equals. It falls back to the reference-based hash when Name is
        /// null.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Name == null)
            {
                return base.GetHashCode();
            }

            return this.Name.GetHashCode();
        }
        #endregion

        #region CubeItemCache ViewModel Recreation
        /// <summary>
        /// Chooses the concrete view model from the model's runtime type. Tests run in order, and
        /// the first that matches wins, so this order decides which factory handles a model that
        /// passes more than one test. Anything else gets a plain CubeItemCacheViewModel.
        /// </summary>
        public static CubeItemCacheViewModel CreateViewModel(CubeItemCache cubeItemCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            LevelMemberCache levelMemberCache = cubeItemCache as LevelMemberCache;
            if (levelMemberCache != null)
            {
                return LevelMemberCacheViewModel.CreateViewModel(levelMemberCache, logicalParent, treeParent);
            }

            LevelCache levelCache = cubeItemCache as LevelCache;
            if (levelCache != null)
            {
                return LevelCacheViewModel.CreateViewModel(levelCache, logicalParent, treeParent);
            }

            DimensionItemCache dimensionItemCache = cubeItemCache as DimensionItemCache;
            if (dimensionItemCache != null)
            {
                return DimensionItemCacheViewModel.CreateViewModel(dimensionItemCache, logicalParent, treeParent);
            }

            MeasureCache measureCache = cubeItemCache as MeasureCache;
            if (measureCache != null)
            {
                return MeasureCacheViewModel.CreateViewModel(measureCache, logicalParent, treeParent);
            }

            return new CubeItemCacheViewModel(cubeItemCache, logicalParent, treeParent);
        }

        /// <summary>
        /// Mirrors an insertion into the model's children at the same index. The new node is
        /// selected and expanded. Values that are not CubeItemCache are ignored.
        /// </summary>
        protected void OnAddToChildren(int index, object value)
        {
            CubeItemCache addedItem = value as CubeItemCache;
            if (addedItem != null)
            {
                CubeItemCacheViewModel viewModel = CreateViewModel(addedItem, this, this);
                this.Children.Insert(index, viewModel);
                viewModel.IsSelected = true;
                viewModel.IsExpanded = true;
            }
        }

        /// <summary>
        /// Finds the node wrapping the removed model by reference, lets it run Deleting, and
        /// removes it. Selection then moves to the node that took its place, or to the new last
        /// node. For example, removing index 2 of 3 selects index 1, and removing the only child
        /// selects nothing.
        /// </summary>
        protected void OnRemoveFromChildren(object value)
        {
            var viewModel = this.Children.FirstOrDefault(item => item.CubeItemCache == value);

            if (viewModel != null)
            {
                int index = this.Children.IndexOf(viewModel);
                viewModel.Deleting();
                this.Children.Remove(viewModel);

                if (index >= this.Children.Count)
                {
                    index = this.Children.Count - 1;
                }

                if (index >= 0)
                {
                    this.Children[index].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Clears all children from the end backwards, so each removal leaves the indices of the
        /// nodes still to visit unchanged. Each node runs Deleting before it is removed.
        /// </summary>
        protected void OnResetChildren()
        {
            for (int i = this.Children.Count - 1; i >= 0; i--)
            {
                CubeItemCacheViewModel item = this.Children[i];
                if (item != null)
                {
                    item.Deleting();
                    this.Children.Remove(item);
                }
            }
        }

        protected void OnMoveChildren(int oldIndex, int newIndex)
        {
            this.Children.Move(oldIndex, newIndex);
        }
        #endregion

        #region Initialization
        /// <summary>
        /// The Children collection must exist before the loop fills it. CreateViewModel calls each
        /// child's constructor, which builds that child's own subtree in turn, so the whole model
        /// tree is wrapped by the time the root's constructor returns.
        /// </summary>
        private void InitializeViewModel(CubeItemCache cubeItemCache, ViewModelBase logicalParent)
        {
            this.CubeItemCache = cubeItemCache;
            this.ContextMenuName = "CubeItemCacheContextMenu";
            this.Children = new ObservableCollection<CubeItemCacheViewModel>();

            foreach (CubeItemCache child in this.CubeItemCache.Children)
            {
                this.Children.Add(CubeItemCacheViewModel.CreateViewModel(child, this, this));
            }
        }
        #endregion

        #region Public Properties
        [System.ComponentModel.Browsable(false)]
        public CubeItemCache CubeItemCache { get; private set; }

        /// <summary>
        /// Stored on the model; GetIsInOverlay and CheckChildrenInOverlay write it, and
        /// ShouldBeVisibleCheck refreshes it.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Is In Overlay")]
        public bool IsInOverlay
        {
            get
            {
                return this.CubeItemCache.IsInOverlay;
            }

            set
            {
                this.CubeItemCache.IsInOverlay = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Display Folder")]
        public string DisplayFolder
        {
            get
            {
                return this.CubeItemCache.DisplayFolder;
            }

            set
            {
                this.CubeItemCache.DisplayFolder = value;
            }
        }

        /// <summary>
        /// Written by Filter and its helpers on every pass; a Highlighted value marks a text match,
        /// not just visibility.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Filter State")]
        public FilterState FilterState
        {
            get
            {
                return this.CubeItemCache.FilterState;
            }

            set
            {
                this.CubeItemCache.FilterState = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Caption")]
        public string Caption
        {
            get
            {
                return this.CubeItemCache.Caption;
            }

            set
            {
                this.CubeItemCache.Caption = value;
            }
        }

        /// <summary>
        /// The key used by the symbol table, FindInChildren, overlay lookups, Equals and
        /// GetHashCode, so renaming changes how the node is found and compared.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Name")]
        public string Name
        {
            get
            {
                return this.CubeItemCache.Name;
            }

            set
            {
                this.CubeItemCache.Name = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Name In Cube")]
        public string NameInCube
        {
            get
            {
                return this.CubeItemCache.NameInCube;
            }

            set
            {
                this.CubeItemCache.NameInCube = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Position In Overlay")]
        public int PositionInOverlay
        {
            get
            {
                return this.CubeItemCache.PositionInOverlay; 
            }

            set
            {
                this.CubeItemCache.PositionInOverlay = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Hidden By")]
        public CubeItemCache HiddenBy
        {
            get
            {
                return this.CubeItemCache.HiddenBy;
            }

            set
            {
                this.CubeItemCache.HiddenBy = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Hiding")]
        public CubeItemCache Hiding
        {
            get
            {
                return this.CubeItemCache.Hiding;
            }

            set
            {
                this.CubeItemCache.Hiding = value;
            }
        }

        /// <summary>
        /// Mirrors the model's Children in the same order; kept aligned by
        /// Children_CollectionChanged, so it should not be edited directly.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Children")]
        public ObservableCollection<CubeItemCacheViewModel> Children { get; private set; }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Is Server Calculated")]
        public bool IsServerCalculated
        {
            get
            {
                return this.CubeItemCache.IsServerCalculated;
            }

            set
            {
                this.CubeItemCache.IsServerCalculated = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Hidden")]
        public bool Hidden
        {
            get
            {
                return this.CubeItemCache.Hidden;
            }

            set
            {
                this.CubeItemCache.Hidden = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Non Unique Name")]
        public string NonUniqueName
        {
            get
            {
                return this.CubeItemCache.NonUniqueName;
            }

            set
            {
                this.CubeItemCache.NonUniqueName = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("Description")]
        public string Description
        { 
            get
            {
                return this.CubeItemCache.Description;
            }
            
            set 
            {
                this.CubeItemCache.Description = value;
            } 
        }

        #endregion //Public Properties

        #region Property Change
        /// <summary>
        /// Intercepts change notifications for the model's Children to keep the node tree aligned,
        /// then always passes the notification on to the base handler.
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (propertyName == "Children")
            {
                this.Children_CollectionChanged(sender, e);
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// Replays a model collection change on the node tree. Add inserts at consecutive indices
        /// starting at NewStartingIndex. Remove matches each old item by reference. Reset clears
        /// everything. Move moves the child from OldStartingIndex to NewStartingIndex. Replace
        /// removes the old items and inserts the new ones starting at NewStartingIndex.
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Incremented per item, so a batch of two added at index 3 lands at 3 and 4,
                    // matching the model.
                    int addingIndex = e.NewStartingIndex;
                    foreach (object item in e.NewItems)
                    {
                        this.OnAddToChildren(addingIndex, item);
                        addingIndex++;
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        this.OnRemoveFromChildren(item);
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    this.OnResetChildren();

                    break;
                case NotifyCollectionChangedAction.Move:
                    int oldIndex = e.OldStartingIndex;
                    int newIndex = e.NewStartingIndex;
                    this.OnMoveChildren(oldIndex, newIndex);

                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (object item in e.OldItems)
                    {
                        this.OnRemoveFromChildren(item);
                    }

                    int replacingIndex = e.NewStartingIndex;
                    foreach (object item in e.NewItems)
                    {
                        this.OnAddToChildren(replacingIndex, item);
                        replacingIndex++;
                    }

                    break;
                default:
                    break;
            }
        }
        #endregion // Property Change

        #region Weak Events

        /// <summary>
        /// Wraps the handler in a weak listener, records it, and registers it with the
        /// name-changing event manager for the source. Each call adds a separate wrapper, even for
        /// a repeated source and handler pair.
        /// </summary>
        public void AddNameChangingEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (this._nameChangingListeners == null)
                _nameChangingListeners = new List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>>();

            WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs> wel = new WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>(source, handler);

            _nameChangingListeners.Add(wel);
            EventManager.NameChangingEventManager.AddListener(source, wel);
        }

        /// <summary>
        /// Unregisters one wrapper for this exact source and handler pair. LastOrDefault picks the
        /// most recently added one when the pair was added more than once. Calls before any add, or
        /// for an unknown pair, do nothing.
        /// </summary>
        public void RemoveNameChangingEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (this._nameChangingListeners != null)
            {
                WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs> wel = _nameChangingListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

                if (wel != null)
                {
                    _nameChangingListeners.Remove(wel);
                    EventManager.NameChangingEventManager.RemoveListener(source, wel);
                }
            }
        }

        /// <summary>
        /// Same pattern as the name-changing listener, using its own list and the name-changed
        /// event manager.
        /// </summary>
        public void AddNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (this._nameChangedListeners == null)
                _nameChangedListeners = new List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>>();

            WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs> wel = new WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>(source, handler);

            _nameChangedListeners.Add(wel);
            EventManager.NameChangedEventManager.AddListener(source, wel);
        }

        /// <summary>
        /// Removes the latest matching name-changed wrapper, one per call, and does nothing when
        /// none matches.
        /// </summary>
        public void RemoveNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (this._nameChangedListeners != null)
            {
                WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs> wel = _nameChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

                if (wel != null)
                {
                    _nameChangedListeners.Remove(wel);
                    EventManager.NameChangedEventManager.RemoveListener(source, wel);
                }
            }
        }

        #endregion

        #region Editing Methods/Properties
        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool IsFiltered
        {
            get
            {
                return _isFiltered;
            }

            set
            {
                if (_isFiltered != value)
                {
                    _isFiltered = value;

                    OnPropertyChanged("IsFiltered");
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsInEditMode
        {
            get
            {
                return _editing;
            }

            private set
            {
                if (_editing != value)
                {
                    _editing = value;

                    OnPropertyChanged("IsInEditMode");
                }
            }
        }

        /// <summary>
        /// Every item can be renamed, so the eligibility checks in the editing methods always pass.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool IsEditEligible
        {
            get { return true; }
        }

        /// <summary>
        /// Snapshots Name for CancelEdit and enters edit mode. Calling it again while already
        /// editing overwrites the snapshot with the current, possibly edited, Name.
        /// </summary>
        public void BeginEdit()
        {
            if (this.IsEditEligible)
            {
                _cachedName = this.Name;
                IsInEditMode = true;
            }
        }

        /// <summary>
        /// Keeps whatever Name was typed and drops the snapshot. It does nothing when not in edit
        /// mode.
        /// </summary>
        public void EndEdit()
        {
            if (this.IsEditEligible && IsInEditMode)
            {
                _cachedName = string.Empty;
                IsInEditMode = false;
            }
        }

        /// <summary>
        /// Restores the Name captured by BeginEdit and leaves edit mode. For example, renaming
        /// "Sales" to "Revenue" and cancelling writes "Sales" back. It does nothing when not in
        /// edit mode.
        /// </summary>
        public void CancelEdit()
        {
            if (this.IsEditEligible && IsInEditMode)
            {
                if (_cachedName != null)
                {
                    this.Name = _cachedName;
                }

                _cachedName = string.Empty;

                IsInEditMode = false;
            }
        }
        #endregion // Editing Methods/Properties
    }
}
