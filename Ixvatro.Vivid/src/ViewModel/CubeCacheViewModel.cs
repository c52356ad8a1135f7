/*
 * Presents one cached analysis cube as a tree of measure and dimension view models and runs the
 * pivot table editor's commands against that tree. Measures and Dimensions are built from the cube
 * model at construction. After that, NotifyCollectionPropertyChanged keeps them in step by turning
 * model add, remove, reset and move events into matching view-model changes. The selection
 * properties are the shared input that nearly every command reads, and many commands open dialogs
 * in WpfHost windows shown as Excel children. The overlay window and InCalculation are static and
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Controls;
using Ixvatro.Flow.FlowFramework.EventManager;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.ReportInterface;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.EventListener;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.Properties;
using Ixvatro.Vivid.Utility;
using Ixvatro.Windows.Controls.AstFramework.ViewModels;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Vivid.ViewModel
{
    public class CubeCacheViewModel : AstNodeViewModel, IReferenceableViewModel, IEditableObject, IDisposable
    {
        #region Fields

        /// <summary>
        /// Created on the first Add call. The list keeps the exact listener instance that was
        /// registered, so the matching remove method can hand that same object back to the event
        /// manager.
        /// </summary>
        private List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>> _nameChangingListeners;
        private List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>> _nameChangedListeners;
        /// <summary>
        /// Holds the Name captured by BeginEdit so CancelEdit can put it back. It is reset to
        /// string.Empty whenever an edit ends.
        /// </summary>
        private string _cachedName;
        private bool _editing;
        private bool _isFiltered;
        /// <summary>
        /// Filled by ConstructPeriodsList. The instance is created once in the constructor and only
        /// cleared and refilled afterwards, so bindings to Periods stay attached.
        /// </summary>
        readonly ObservableCollection<CubeItemCacheWrapper> _periods;
        /// <summary>
        /// Both dummy models are built once in the constructor from CubeCache, under the names "_"
        /// and "__". They are readonly, so the same instances are returned for the object's whole
        /// life.
        /// </summary>
        private readonly MeasureGroupCache _dummyMeasureGroupModel;
        private readonly DimensionCache _dummyDimensionModel;
        private string _measureFilterText;
        private string _dimensionFilterText;
        private bool _isAutoFilter;
        /// <summary>
        /// Static, so every instance shares one overlay window. SetPivotTableOverlayVisibility
        /// creates it the first time the overlay is shown.
        /// </summary>
        private static WpfHost _pivotTableOverlayWindow;
        /// <summary>
        /// Current expand/collapse state of each tree; both start at CollapseAll in the
        /// constructor. Each run of the matching expand/collapse command flips one of them and
        /// applies it to every top-level item.
        /// </summary>
        private CubeItemExpansion _dimensionsExpanded;
        private CubeItemExpansion _measuresExpanded;
        private PivotTableLayout _pivotTableLayout;
        private CubeItemCacheViewModel _selectedItem;
        private CubeItemCacheViewModel _selectedItemParent;
        private bool _inHiddenMode;
        private CubeItemCacheViewModel _selectedDimensionItem;
        private CubeItemCacheViewModel _selectedMeasureItem;
        private ObservableDictionary<string, TreeViewItem> _selectedItems;
        

        #endregion // Fields

        #region Construction

        public static CubeCacheViewModel CreateViewModel(CubeCache cubeCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return new CubeCacheViewModel(cubeCache, logicalParent, treeParent);
        }

        /// <summary>
        /// Handles one item of a model Add event. Items that are not MeasureCache are ignored, so
        /// they never get a view model. The new view model goes in at the same index as in the
        /// model, which keeps both lists in the same order. It is then selected and expanded.
        /// </summary>
        protected void OnAddToMeasures(int index, object value)
        {
            MeasureCache measureCache = value as MeasureCache;

            if (measureCache == null)
                return;

            MeasureCacheViewModel measureCacheViewModel = MeasureCacheViewModel.CreateViewModel(measureCache, this, this);

            Measures.Insert(index, measureCacheViewModel);
            measureCacheViewModel.IsSelected = true;
            measureCacheViewModel.IsExpanded = true;
        }

        /// <summary>
        /// Finds the view model that wraps the removed model object by reference and calls Deleting
        /// on it before removing it. Selection then moves to the item that slid into the freed
        /// slot, or to the new last item. Removing index 2 of three items leaves two, so index 2 is
        /// clamped to 1. Removing the only item gives -1, and nothing is selected. A model object
        /// with no view model is ignored.
        /// </summary>
        protected void OnRemoveFromMeasures(object value)
        {
            MeasureCacheViewModel measureCacheViewModel = Measures
                .FirstOrDefault(item => (object)item.MeasureCache == value);

            if (measureCacheViewModel != null)
            {
                int indexOf = Measures.IndexOf(measureCacheViewModel);

                measureCacheViewModel.Deleting();
                Measures.Remove(measureCacheViewModel);

                if (indexOf >= Measures.Count)
                    indexOf = Measures.Count - 1;

                if (indexOf >= 0)
                {
                    Measures[indexOf].IsSelected = true;
                }
            }

        }

        protected void OnResetMeasures()
        {
            // Remove elements individually, including calling Deleting on the viewModel and implement the routine directly

            for (int i = Measures.Count - 1; i >= 0; i--)
            {
                // Walking from the end means each Remove shifts only items already visited, so
                // every remaining index stays valid. For three items the loop visits 2, 1 and then
                // 0, calling Deleting on each before it is removed.
                MeasureCacheViewModel measureCacheViewModel = Measures[i];

                if (measureCacheViewModel != null)
                {
                    measureCacheViewModel.Deleting();
                    Measures.Remove(measureCacheViewModel);
                }
            }
        }

        /// <summary>
        /// Applies a single-item move reported by the model. index1 is the old position and index2
        /// the new one; ObservableCollection.Move shifts the items between them.
        /// </summary>
        protected void OnMoveMeasures(int index1, int index2)
        {
            Measures.Move(index1, index2);
        }

        /// <summary>
        /// Same steps as OnAddToMeasures for dimensions. Only DimensionCache items get a view
        /// model, inserted at the model's index, then selected and expanded.
        /// </summary>
        protected void OnAddToDimensions(int index, object value)
        {
            DimensionCache dimensionCache = value as DimensionCache;

            if (dimensionCache == null)
                return;

            DimensionCacheViewModel dimensionCacheViewModel = DimensionCacheViewModel.CreateViewModel(dimensionCache, this, this);

            Dimensions.Insert(index, dimensionCacheViewModel);
            dimensionCacheViewModel.IsSelected = true;
            dimensionCacheViewModel.IsExpanded = true;
        }

        /// <summary>
        /// Same as OnRemoveFromMeasures for dimensions. After removal, selection moves to the next
        /// item or to the new last one, and nothing is selected when the list becomes empty.
        /// </summary>
        protected void OnRemoveFromDimensions(object value)
        {
            DimensionCacheViewModel dimensionCacheViewModel = Dimensions
                .FirstOrDefault(item => (object)item.DimensionCache == value);

            if (dimensionCacheViewModel != null)
            {
                int indexOf = Dimensions.IndexOf(dimensionCacheViewModel);

                dimensionCacheViewModel.Deleting();
                Dimensions.Remove(dimensionCacheViewModel);

                if (indexOf >= Dimensions.Count)
                    indexOf = Dimensions.Count - 1;

                if (indexOf >= 0)
                {
                    Dimensions[indexOf].IsSelected = true;
                }
            }

        }

        protected void OnResetDimensions()
        {
            // Remove elements individually, including calling Deleting on the viewModel and implement the routine directly

            for (int i = Dimensions.Count - 1; i >= 0; i--)
            {
                // Backward walk as in OnResetMeasures, so removals never disturb the indexes still
                // to be visited.
                DimensionCacheViewModel dimensionCacheViewModel = Dimensions[i];

                if (dimensionCacheViewModel != null)
                {
                    dimensionCacheViewModel.Deleting();
                    Dimensions.Remove(dimensionCacheViewModel);
                }
            }
        }

        protected void OnMoveDimensions(int index1, int index2)
        {
            Dimensions.Move(index1, index2);
        }

        /// <summary>
        /// Assigns CubeCache before anything reads it. It then builds one view model per top-level
        /// measure and per top-level dimension, in model order, each with this instance as both
        /// logical and tree parent.
        /// </summary>
        private void InitializeViewModel(CubeCache cubeCache, ViewModelBase logicalParent)
        {
            this.CubeCache = cubeCache;

            ContextMenuName = "AttributeCacheContextMenu";

            Measures = new ObservableCollection<MeasureCacheViewModel>();

            foreach (MeasureCache measureCache in CubeCache.Measures)
            {
                Measures.Add(MeasureCacheViewModel.CreateViewModel(measureCache, this, this));
            }

            Dimensions = new ObservableCollection<DimensionCacheViewModel>();

            foreach (DimensionCache dimensionCache in CubeCache.Dimensions)
            {
                Dimensions.Add(DimensionCacheViewModel.CreateViewModel(dimensionCache, this, this));
            }
        }

        #endregion // Construction

        #region Properties
        #region Bound properties

        [Browsable(false)]
        public CubeCache CubeCache { get; private set; }

        /// <summary>
        /// These properties read and write straight through to CubeCache and raise no
        /// PropertyChanged of their own. Browsable and DisplayName decide whether a property grid
        /// shows each one and under what label.
        /// </summary>
        [DisplayName(@"Caption")]
        [Browsable(true)]
        public string Caption
        {
            get { return CubeCache.Caption; }
            set { CubeCache.Caption = value; }
        }

        [Browsable(true)]
        [DisplayName(@"Description")]
        public string Description
        {
            get { return CubeCache.Description; }
            set { CubeCache.Description = value; }
        }

        [Browsable(true)]
        [DisplayName(@"Last Processed")]
        public DateTime LastProcessed
        {
            get { return CubeCache.LastProcessed; }
            set { CubeCache.LastProcessed = value; }
        }

        [Browsable(true)]
        [DisplayName(@"Last Updated")]
        public DateTime LastUpdated
        {
            get { return CubeCache.LastUpdated; }
            set { CubeCache.LastUpdated = value; }
        }

        [DisplayName(@"Name")]
        [Browsable(true)]
        public string Name
        {
            get { return CubeCache.Name; }
            set { CubeCache.Name = value; }
        }

        [Browsable(true)]
        [DisplayName(@"Cube Cache Type")]
        public CubeCacheType CubeCacheType
        {
            get
            {
                return CubeCache.CubeCacheType;
            }
            set
            {
                CubeCache.CubeCacheType = value;
            }
        }

        /// <summary>
        /// Measures and Dimensions are assigned only in InitializeViewModel. After that they change
        /// only through the collection handlers below, which keep their order matching the model's.
        /// </summary>
        [DisplayName(@"Measures")]
        [Browsable(true)]
        public ObservableCollection<MeasureCacheViewModel> Measures { get; private set; }

        [Browsable(true)]
        [DisplayName(@"Dimensions")]
        public ObservableCollection<DimensionCacheViewModel> Dimensions { get; private set; }

        [Browsable(true)]
        [DisplayName(@"Workbook")]
        public Workbook Workbook
        {
            get
            {
                return CubeCache.Workbook;
            }
            set
            {
                CubeCache.Workbook = value;
            }
        }

        [Browsable(true)]
        [DisplayName(@"Worksheet")]
        public Worksheet Worksheet
        {
            get
            {
                return CubeCache.Worksheet;
            }
            set
            {
                CubeCache.Worksheet = value;
            }
        }

        [Browsable(true)]
        [DisplayName(@"Pivot Table Manager")]
        public PivotTableManager PivotTableManager
        {
            get
            {
                return CubeCache.PivotTableManager;
            }
            set
            {
                CubeCache.PivotTableManager = value;
            }
        }

        [DisplayName(@"Major Version")]
        [Browsable(true)]
        public int MajorVersion
        {
            get
            {
                return CubeCache.MajorVersion;
            }
            set
            {
                CubeCache.MajorVersion = value;
            }
        }

        [DisplayName(@"Minor Version")]
        [Browsable(true)]
        public int MinorVersion
        {
            get
            {
                return CubeCache.MinorVersion;
            }
            set
            {
                CubeCache.MinorVersion = value;
            }
        }

        [Browsable(true)]
        [DisplayName(@"Cube Fields Count")]
        public int CubeFieldsCount
        {
            get
            {
                return CubeCache.CubeFieldsCount;
            }
            set
            {
                CubeCache.CubeFieldsCount = value;
            }
        }

        [Browsable(true)]
        [DisplayName(@"Is Vertipaq")]
        public bool IsVertipaq
        {
            get
            {
                return CubeCache.IsVertipaq;
            }
            set
            {
                CubeCache.IsVertipaq = value;
            }
        }

        [Browsable(true)]
        [DisplayName(@"Cube Def Measures Count")]
        public int CubeDefMeasuresCount
        {
            get
            {
                return CubeCache.CubeDefMeasuresCount;
            }
            set
            {
                CubeCache.CubeDefMeasuresCount = value;
            }
        }

        [DisplayName(@"Cube Def Dimensions Count")]
        [Browsable(true)]
        public int CubeDefDimensionsCount
        {
            get
            {
                return CubeCache.CubeDefDimensionsCount;
            }
            set
            {
                CubeCache.CubeDefDimensionsCount = value;
            }
        }

        [DisplayName(@"Cube Def Named Set Count")]
        [Browsable(true)]
        public int CubeDefNamedSetCount
        {
            get
            {
                return CubeCache.CubeDefNamedSetCount;
            }
            set
            {
                CubeCache.CubeDefNamedSetCount = value;
            }
        }

        [Browsable(true)]
        [DisplayName(@"Cube Def Kpi Count")]
        public int CubeDefKpiCount
        {
            get
            {
                return CubeCache.CubeDefKpiCount;
            }
            set
            {
                CubeCache.CubeDefKpiCount = value;
            }
        }

        #endregion // Bound properties

        /// <summary>
        /// Routes a model collection change by exact property name. "Measures" and "Dimensions"
        /// each go to their handler before the base class sees the event, and any other name
        /// reaches only the base.
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if(propertyName == "Measures")
            {
                Measures_CollectionChanged(sender, e);
            }
            if (propertyName == "Dimensions")
            {
                Dimensions_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void Measures_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Items of a multi-item Add are inserted one after another from
                    // NewStartingIndex. With index 3 and two new items, the first lands at 3 and
                    // the second at 4, which keeps their order.
                    int atIndex = e.NewStartingIndex;

                    foreach (object newItem in e.NewItems)
                    {
                        OnAddToMeasures(atIndex, newItem);
                        atIndex++;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Each removed model object is looked up by reference, so the event's old
                    // index is not needed.
                    foreach (object oldItem in e.OldItems)
                    {
                        OnRemoveFromMeasures(oldItem);
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    OnResetMeasures();
                    break;

                case NotifyCollectionChangedAction.Move:
                    // A Move event carries one item; its old and new positions come straight from
                    // the event.
                    int oldIndex = e.OldStartingIndex;
                    int newIndex = e.NewStartingIndex;

                    OnMoveMeasures(oldIndex, newIndex);
                    break;
            }

        }

        /// <summary>
        /// Same dispatch as Measures_CollectionChanged, applied to the Dimensions list through the
        /// dimension handlers.
        /// </summary>
        private void Dimensions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    int atIndex = e.NewStartingIndex;

                    foreach (object newItem in e.NewItems)
                    {
                        OnAddToDimensions(atIndex, newItem);
                        atIndex++;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (object oldItem in e.OldItems)
                    {
                        OnRemoveFromDimensions(oldItem);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    OnResetDimensions();
                    break;

                case NotifyCollectionChangedAction.Move:
                    int oldIndex = e.OldStartingIndex;
                    int newIndex = e.NewStartingIndex;

                    OnMoveDimensions(oldIndex, newIndex);
                    break;
            }

        }

        /// <summary>
        /// A new listener is created on every call. Adding the same source and handler twice
        /// therefore registers two listeners with NameChangingEventManager, and it takes two
        /// removals to drop both.
        /// </summary>
        public void AddNameChangingEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (_nameChangingListeners == null)
            {
                _nameChangingListeners = new List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>>();
            }

            WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs> listener = new WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>(source, handler);
            _nameChangingListeners.Add(listener);

            NameChangingEventManager.AddListener(source, listener);
        }

        public void RemoveNameChangingEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (_nameChangingListeners != null)
            {
                // LastOrDefault removes the most recently added matching listener first. Matching
                // compares source and handler by equality. A pair that was never added, or a call
                // made before any add, does nothing.
                var listener = _nameChangingListeners.LastOrDefault(weakListener => weakListener.Source == source && weakListener.Handler == handler);

                if (listener != null)
                {
                    _nameChangingListeners.Remove(listener);
                    NameChangingEventManager.RemoveListener(source, listener);
                }
            }
        }

        /// <summary>
        /// Same pattern as the name-changing pair, but with its own list and with
        /// NameChangedEventManager.
        /// </summary>
        public void AddNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (_nameChangedListeners == null)
            {
                _nameChangedListeners = new List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>>();
            }

            WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs> listener = new WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>(source, handler);
            _nameChangedListeners.Add(listener);

            NameChangedEventManager.AddListener(source, listener);
        }

        public void RemoveNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (_nameChangedListeners != null)
            {
                var listener = _nameChangedListeners.LastOrDefault(weakListener => weakListener.Source == source && weakListener.Handler == handler);

                if (listener != null)
                {
                    _nameChangedListeners.Remove(listener);
                    NameChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        #endregion

        [Browsable(false)]
        public bool IsFiltered
        {
            get
            {
                return _isFiltered;
            }
            set
            {
                // PropertyChanged is raised only when the value actually changes, so setting the
                // same value twice notifies once.
                if (_isFiltered != value)
                {
                    _isFiltered = value;
                    OnPropertyChanged("IsFiltered");
                }
            }
        }

        #region IEditableObject members

        [Browsable(false)]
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
        /// Starts an inline rename by remembering the current Name. IsEditEligible is always true
        /// here. Calling BeginEdit twice overwrites the saved name with the name current at the
        /// second call.
        /// </summary>
        public void BeginEdit()
        {
            if (IsEditEligible)
            {
                _cachedName = Name;
                IsInEditMode = true;
            }
        }

        /// <summary>
        /// Called when [enter pressed].
        /// </summary>
        public void EndEdit()
        {
            // Commits by keeping whatever Name now holds. It only clears the saved name and leaves
            // edit mode, and does nothing when no edit is in progress.
            if (IsEditEligible && IsInEditMode)
            {
                _cachedName = string.Empty;
                IsInEditMode = false;
            }
        }

        /// <summary>
        /// Called when [escape pressed].
        /// </summary>
        public void CancelEdit()
        {
            // Puts back the Name saved by BeginEdit. _cachedName is never null after construction,
            // so Name is always reassigned. The edit-mode check keeps a saved value from being
            // written when no edit was started.
            if (IsEditEligible && IsInEditMode)
            {
                if (_cachedName != null)
                    Name = _cachedName;

                _cachedName = string.Empty;
                IsInEditMode = false;
            }
        }
        #endregion

        /// <summary>
        /// Order matters here. Defaults and global event hookups come first, then
        /// InitializeCommands, then InitializeViewModel, which assigns CubeCache. The two dummy
        /// models are built after that because they are created from CubeCache.
        /// </summary>
        public CubeCacheViewModel(CubeCache cubeCache, ViewModelBase logicalParent = null, ViewModelBase treeParent = null)
            : base(cubeCache, logicalParent, treeParent)
        {
            _cachedName = string.Empty;
            _periods = new ObservableCollection<CubeItemCacheWrapper>();
            _dimensionsExpanded = CubeItemExpansion.CollapseAll;
            _measuresExpanded = CubeItemExpansion.CollapseAll;

            // Auto filter starts from the user setting, and hidden mode starts from the add-in's
            // HideDeletedItemsMode.
            IsAutoFilter = Settings.Default.IsSmartFilterDefault;

            GhostMode = false;
            InCalculation = false;

            // Subscribes to Excel's workbook-close event and lets the ribbon observe every
            // property change of this instance; both event sources are add-in-wide objects.
            VividGlobals.VividAddIn.ApplicationInterface.WorkbookBeforeClose += Application_WorkbookBeforeClose;

            PropertyChanged += Globals.Ribbons.VividRibbon.CubeCacheViewModel_PropertyChanged;

            // The layout is taken only when a current context with a current pivot table exists;
            // otherwise PivotTableLayout stays null. The delete paths that read
            // PivotTableLayout.PivotTableManager need it set first.
            if (VividGlobals.VividAddIn.ContextManager.CurrentContext != null && VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null)
            {
                PivotTableLayout = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CurrentLayout;
            }

            InHiddenMode = VividAddIn.HideDeletedItemsMode;

            SelectedItems = new ObservableDictionary<string, System.Windows.Controls.TreeViewItem>();

            InitializeCommands();
            InitializeViewModel(cubeCache, logicalParent);

            _dummyDimensionModel = new DimensionCache(CubeCache, "_");
            _dummyMeasureGroupModel = new MeasureGroupCache(CubeCache, "__");

            HasCheckedExtentHeight = false;
        }

        /// <summary>
        /// Each command pairs an execute method and a can-execute method of this class. Most
        /// can-execute methods return true. The execute methods then check the selection themselves
        /// and either show a message or return when it does not fit.
        /// </summary>
        private void InitializeCommands()
        {
            DrillthroughEditorCommand = new PermissionedCommand<object>(DrillthroughEditorExecute, DrillthroughEditorCanExecute);
            AddDisplayFolderCommand = new PermissionedCommand<object>(AddDisplayFolderExecute, AddDisplayFolderCanExecute);
            AddNamedSetCommand = new PermissionedCommand<object>(AddNamedSetExecute, AddNamedSetCanExecute);
            AddCalculatedMemberCommand = new PermissionedCommand<object>(AddCalculatedMemberExecute, AddCalculatedMemberCanExecute);
            AddCalculationCommand = new PermissionedCommand<object>(AddCalculationExecute, AddCalculationCanExecute);
            EditAttributeCommand = new PermissionedCommand<object>(EditAttributeExecute, EditAttributeCanExecute);
            EditMeasureCommand = new PermissionedCommand<object>(EditMeasureExecute, EditMeasureCanExecute);
            EditFolderCommand = new PermissionedCommand<object>(EditFolderExecute, EditFolderCanExecute);
            RestoreCacheItemCommand = new PermissionedCommand<CubeItemCacheViewModel>(RestoreCacheItemExecute, RestoreCacheItemCanExecute);
            RestoreMultipleCacheItemsCommand = new PermissionedCommand<object>(RestoreMultipleCacheItemsExecute, RestoreMultipleCacheItemsCanExecute);
            DeleteCacheItemCommand = new PermissionedCommand<CubeItemCacheViewModel>(DeleteCacheItemExecute, DeleteCacheItemCanExecute);
            DeleteMultipleCacheItemsCommand = new PermissionedCommand<object>(DeleteMultipleCacheItemsExecute, DeleteMultipleCacheItemsCanExecute);
            MeasuresFilterExpandCollapseCommand = new PermissionedCommand<object>(MeasuresFilterExpandCollapseExecute, MeasuresFilterExpandCollapseCanExecute);
            DimensionsFilterExpandCollapseCommand = new PermissionedCommand<object>(DimensionsFilterExpandCollapseExecute, DimensionsFilterExpandCollapseCanExecute);
            ViewMembersCommand = new PermissionedCommand<object>(ViewMembersExecute, ViewMembersCanExecute);
            SetupDataIntelligenceCommand = new PermissionedCommand<object>(SetupDataIntelligenceExecute, SetupDataIntelligenceCanExecute);
            CreateHierarchyCommand = new PermissionedCommand<object>(CreateHierarchyExecute, CreateHierarchyCanExecute);
            EditDimensionTypeCommand = new PermissionedCommand<object>(EditDimensionTypeExecute, EditDimensionTypeCanExecute);
            CreateDimensionCommand = new PermissionedCommand<object>(CreateDimensionExecute, CreateDimensionCanExecute);
            EditVirtualDimensionCommand = new PermissionedCommand<object>(EditVirtualDimensionExecute, EditVirtualDimensionCanExecute);
            AddPeriodToDateCommand = new PermissionedCommand<object>(AddPeriodToDateExecute, AddPeriodToDateCanExecute);
            ParallelPeriodCommand = new PermissionedCommand<object>(ParallelPeriodExecute, ParallelPeriodCanExecute);
            RollingResultCommand = new PermissionedCommand<object>(RollingResultExecute, RollingResultCanExecute);
        }

        public ObservableCollection<CubeItemCacheWrapper> Periods
        {
            get { return _periods; }
        }

        public string ScopedName
        {
            get;
            set;
        }

        #region IReferenceableViewModel implementation
        [Browsable(false)]
        public bool IsEditEligible
        {
            get { return true; }
        }

        #endregion


        /// <summary>
        /// Read from add-in globals on every access, so it always returns the editor the add-in
        /// currently holds. It is static and does not depend on this instance.
        /// </summary>
        public static PivotTableEditor PivotTableEditor
        {
            get { return VividGlobals.VividAddIn.PivotTableEditor; }
        }

        internal bool HasCheckedExtentHeight { get; set; }


        /// <summary>
        /// Stand in for an empty measure group used when no measure groups for dimensions
        /// </summary>
        public MeasureGroupCache DummyMeasureGroupModel
        {
            get { return _dummyMeasureGroupModel; }
        }
        /// <summary>
        /// Stand in for an empty dimension used when no dimensions for measure groups
        /// </summary>
        public DimensionCache DummyDimensionModel
        {
            get { return _dummyDimensionModel; }
        }

        public string MeasureFilterText
        {
            get
            {
                return _measureFilterText;
            }
            set
            {
                if (_measureFilterText != value)
                {
                    _measureFilterText = value;
                    OnPropertyChanged("MeasureFilterText");
                }
            }
        }

        public string DimensionFilterText
        {
            get
            {
                return _dimensionFilterText;
            }
            set
            {
                if (_dimensionFilterText != value)
                {
                    _dimensionFilterText = value;
                    OnPropertyChanged("DimensionFilterText");
                }
            }
        }
        
        public bool IsAutoFilter
        {
            get
            {
                return _isAutoFilter;
            }
            set
            {
                if (_isAutoFilter != value)
                {
                    _isAutoFilter = value;
                    OnPropertyChanged("IsAutoFilter");
                }
            }
        }

        public PivotTableOverlay PivotTableOverlay { get; set; }

        /// <summary>
        /// The shared window is created only when it does not exist yet and isVisible is true, so
        /// hiding before the first show creates nothing. When the window exists, every call
        /// refreshes its opacity from settings before setting Visible, and PivotTableOverlay is
        /// re-read from the hosted WPF child.
        /// </summary>
        public void SetPivotTableOverlayVisibility(bool isVisible)
        {

            if (_pivotTableOverlayWindow == null)
            {
                if(isVisible)
                {
                    _pivotTableOverlayWindow = new WpfHost("pivotTableOverlayWindow", "Pivot Table Overlay", new PivotTableOverlay(new PivotTableOverlayViewModel()), false, 0.7, true);
                    _pivotTableOverlayWindow.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    Helper.ShowFormAsExcelChild(_pivotTableOverlayWindow, false);
                }
            }


            if (_pivotTableOverlayWindow != null)
            {
                if (Settings.Default.UseTransparency)
                {
                    // The opacity is the average of 0.65 and the Opacity setting divided by 0.9. A
                    // setting of 0.9 gives (0.65 + 1.0) / 2 = 0.825, and a setting of 0.45 gives
                    // (0.65 + 0.5) / 2 = 0.575.
                    _pivotTableOverlayWindow.Opacity = (0.65 + Settings.Default.Opacity / 0.9) / 2.0;
                }
                else
                {
                    _pivotTableOverlayWindow.Opacity = 1.0;
                }

                _pivotTableOverlayWindow.Visible = isVisible;
                PivotTableOverlay = _pivotTableOverlayWindow.HostUserControl.WpfChild as PivotTableOverlay;
            }

            // The layout is pushed before IsVisibleNotify, so the overlay already holds this
            // instance's layout when its visibility changes. If the window was never created,
            // PivotTableOverlay can still be null and both steps are skipped.
            if (PivotTableOverlay != null)
                PivotTableOverlay.ViewModel.PivotTableLayout = PivotTableLayout;

            if (PivotTableOverlay != null)
                PivotTableOverlay.ViewModel.IsVisibleNotify = isVisible;
        }

        public PivotTableLayout PivotTableLayout
        {
            get
            {
                return _pivotTableLayout;
            }

            set
            {
                if (value != _pivotTableLayout)
                {
                    _pivotTableLayout = value;
                    OnPropertyChanged("PivotTableLayout");
                }
            }
        }

        /// <summary>
        /// Changing the selection also raises ContextMenuForSelectedItem, because that getter reads
        /// SelectedItem. Without it, a bound menu would keep showing the previous item's menu.
        /// </summary>
        public CubeItemCacheViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value != _selectedItem)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                    OnPropertyChanged("ContextMenuForSelectedItem");
                }
            }
        }

        public CubeItemCacheViewModel SelectedItemParent
        {
            get { return _selectedItemParent; }
            set
            {
                if (value != _selectedItemParent)
                {
                    _selectedItemParent = value;
                    OnPropertyChanged("SelectedItemParent");
                }
            }
        }

        public bool InHiddenMode
        {
            get
            {
                return _inHiddenMode;
            }
            set
            {
                if (_inHiddenMode != value)
                {
                    _inHiddenMode = value;
                    OnPropertyChanged("InHiddenMode");
                }
            }
        }

        public CubeItemCacheViewModel SelectedDimensionItem
        {
            get { return _selectedDimensionItem; }
            set
            {
                if (_selectedDimensionItem != value)
                {
                    _selectedDimensionItem = value;
                    OnPropertyChanged("SelectedDimensionItem");
                }
            }
        }

        /// <summary>
        /// Periods is rebuilt before the notification goes out, so anything reacting to
        /// SelectedMeasureItem already sees the new period list.
        /// </summary>
        public CubeItemCacheViewModel SelectedMeasureItem
        {
            get { return _selectedMeasureItem; }
            set
            {
                if (_selectedMeasureItem != value)
                {
                    _selectedMeasureItem = value;
                    ConstructPeriodsList();
                    OnPropertyChanged("SelectedMeasureItem");
                }
            }
        }

        /// <summary>
        /// SelectedItemsChanged covers changes made inside the dictionary. This setter fires only
        /// when a different dictionary instance is assigned.
        /// </summary>
        public ObservableDictionary<string, TreeViewItem> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                if (_selectedItems != value)
                {
                    _selectedItems = value;
                    OnPropertyChanged("SelectedItems");
                }
            }
        }

        public bool GhostMode
        {
            get;
            set;
        }

        /// <summary>
        /// Static, so one flag serves all instances. AddCalculation and EditFolder set it to true
        /// before opening the calculations dialog.
        /// </summary>
        public static bool InCalculation
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null when nothing is selected. SelectedItems is checked next, so more than one
        /// entry gives the "MultiSelect" menu whatever SelectedItem holds. Otherwise the menu named
        /// by the selected item is used.
        /// </summary>
        public ContextMenu ContextMenuForSelectedItem
        {
            get
            {
                if (SelectedItem == null)
                {
                    return null;
                }

                if (SelectedItems.Count > 1)
                {
                    return GetContextMenu("MultiSelect");
                }

                return GetContextMenu(SelectedItem.ContextMenuName);
            }
        }

        /// <summary>
        /// Copies display state from another view model: auto filter, ghost mode, hidden mode and
        /// the expanded state of matching tree items. The source's symbol table is built once and
        /// shared by every top-level measure and dimension here.
        /// </summary>
        internal void SyncToSourceCubeViewModel(CubeCacheViewModel source)
        {
            IsAutoFilter = source.IsAutoFilter;
            GhostMode = source.GhostMode;
            
            InHiddenMode = source.InHiddenMode;

            SyncIsExpandedProperty(source);
        }

        private void SyncIsExpandedProperty(CubeCacheViewModel source)
        {
            Dictionary<string, CubeItemCacheViewModel> sourceCubeItemCacheViewModelSymbolTable = source.CreateCubeCacheViewModelSymbolTable();

            foreach (MeasureCacheViewModel measure in Measures)
            {
                measure.SyncIsExpandedProperty(sourceCubeItemCacheViewModelSymbolTable);
            }

            foreach (DimensionCacheViewModel dimension in Dimensions)
            {
                dimension.SyncIsExpandedProperty(sourceCubeItemCacheViewModelSymbolTable);
            }
        }

        /// <summary>
        /// Each top-level measure and then each dimension adds its entries into one shared
        /// dictionary through AddToSymbolTable. SyncIsExpandedProperty uses this table to find
        /// counterparts by key.
        /// </summary>
        internal Dictionary<string, CubeItemCacheViewModel> CreateCubeCacheViewModelSymbolTable()
        {
            Dictionary<string, CubeItemCacheViewModel> viewModelSymbolTable = new Dictionary<string, CubeItemCacheViewModel>();

            foreach (MeasureCacheViewModel measureCacheViewModel in this.Measures)
            {
                measureCacheViewModel.AddToSymbolTable(viewModelSymbolTable);
            }

            foreach (DimensionCacheViewModel dimensionCacheViewModel in this.Dimensions)
            {
                dimensionCacheViewModel.AddToSymbolTable(viewModelSymbolTable);
            }


            return viewModelSymbolTable;
        }

        /// <summary>
        /// Used after SelectedItems has been changed in place. The dictionary instance stays the
        /// same, so its setter would not fire, and both dependent properties are raised here
        /// instead.
        /// </summary>
        internal void SelectedItemsChanged()
        {
            OnPropertyChanged("SelectedItems");
            OnPropertyChanged("ContextMenuForSelectedItem");
        }

        public ContextMenu GetContextMenu(string contextMenuName)
        {
            return Helper.GetContextMenu(contextMenuName, VividGlobals.VividAddIn.PivotTableEditor, this);
        }

        public CubeItemCacheViewModel FindInMeasuresChildren(string name)
        {
            return FindInCollectionChildren(name, Measures);
        }

        public CubeItemCacheViewModel FindInDimensionsChildren(string name)
        {
            return FindInCollectionChildren(name, Dimensions);
        }

        /// <summary>
        /// Asks each top-level item in order and returns the first hit from FindInChildren. A null
        /// collection or no hit returns null. Measures and dimensions are searched separately by
        /// the two public wrappers.
        /// </summary>
        private static CubeItemCacheViewModel FindInCollectionChildren(string name, IEnumerable<CubeItemCacheViewModel> collection)
        {
            if (collection != null)
            {
                foreach (CubeItemCacheViewModel item in collection)
                {
                    CubeItemCacheViewModel foundItem = item.FindInChildren(name);

                    if (foundItem != null)
                    {
                        return foundItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Passes the same filter text to every top-level measure, always with false as the second
        /// argument.
        /// </summary>
        public void FilterMeasures(string filterText)
        {
            if (Measures != null)
            {
                foreach (MeasureCacheViewModel measureCacheViewModel in Measures)
                {
                    measureCacheViewModel.Filter(filterText, false);
                }
            }
        }

        /// <summary>
        /// Refreshes every dimension against the measures in the current layout. The static merged
        /// list is cleared and CanChangeMeasureGroupList is set false for the pass. The
        /// intersection is then computed from the measures region before any dimension is notified
        /// and its Visibility recomputed. The finally block restores both static values even if a
        /// step throws.
        /// </summary>
        public void ChangeNotifyDimensions()
        {
            DimensionItemCacheViewModel.CanChangeMeasureGroupList = false;
            DimensionItemCacheViewModel.MergedMeasureGroupList = null;

            try
            {

                if (PivotTableManager != null && (PivotTableManager.CurrentLayout != null ))
                {
                    DimensionItemCacheViewModel.MeasureGroupIntersection(PivotTableManager.CurrentLayout.MeasuresRegion.Items);
                }

                if (Dimensions != null)
                {
                    // The implicit measure dictionary is built once. It is set on the cube only
                    // while the dimension loop runs and then set back to null.
                    CubeCache.ImplicitMeasureDictionary = GetImplicitMeasureDictionary();

                    foreach (DimensionCacheViewModel dimensionCacheViewModel in Dimensions)
                    {
                        dimensionCacheViewModel.ChangeNotify();
                        dimensionCacheViewModel.Visibility = dimensionCacheViewModel.ShouldBeVisibleCheck();
                    }

                    CubeCache.ImplicitMeasureDictionary = null;
                }
            }
            finally
            {
                DimensionItemCacheViewModel.MergedMeasureGroupList = null;
                DimensionItemCacheViewModel.CanChangeMeasureGroupList = true;
            }
        }

        /// <summary>
        /// Only children of the top-level measures that are themselves MeasureCache contribute,
        /// each adding its entries to the shared dictionary; the top-level measures add nothing
        /// directly. Returns null when there is no cube and an empty dictionary when no such child
        /// exists.
        /// </summary>
        public Dictionary<string, MeasureCache> GetImplicitMeasureDictionary()
        {
            CubeCache cubeCache = CubeCache;

            if(cubeCache == null)
            {
                return null;
            }

            Dictionary<string, MeasureCache> dictionary = new Dictionary<string, MeasureCache>();

            foreach (MeasureCache measureCache in cubeCache.Measures)
            {
                foreach (CubeItemCache cubeItemCache in measureCache.Children)
                {
                    MeasureCache measureMaybe = cubeItemCache as MeasureCache;

                    if (measureMaybe != null)
                    {
                        measureMaybe.GetImplicitMeasureDictionary(dictionary);
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Same shape as ChangeNotifyDimensions, but for measures. The intersection runs twice,
        /// over the row items and then the column items of the current layout, and both runs finish
        /// before any measure is notified.
        /// </summary>
        public void ChangeNotifyMeasures()
        {
            MeasureCacheViewModel.CanChangeMeasureGroupList = false;
            MeasureCacheViewModel.MergedMeasureGroupList = null;

            try
            {
                if (PivotTableManager != null && (PivotTableManager.CurrentLayout != null))
                {
                    MeasureCacheViewModel.MeasureGroupIntersection(PivotTableManager.CurrentLayout.RowsRegion.Items, CubeCache);
                    MeasureCacheViewModel.MeasureGroupIntersection(PivotTableManager.CurrentLayout.ColumnsRegion.Items, CubeCache);
                }

                if (Measures != null)
                {
                    foreach (MeasureCacheViewModel measureCacheViewModel in Measures)
                    {
                        measureCacheViewModel.ChangeNotify();
                        measureCacheViewModel.Visibility = measureCacheViewModel.ShouldBeVisibleCheck();
                    }
                }
            }
            finally
            {
                MeasureCacheViewModel.MergedMeasureGroupList = null;
                MeasureCacheViewModel.CanChangeMeasureGroupList = true;
            }
        }

        public void FilterDimensions(string filterText)
        {
            if (Dimensions != null)
            {
                foreach (DimensionCacheViewModel dimensionCacheViewModel in Dimensions)
                {
                    dimensionCacheViewModel.Filter(filterText, false);
                }
            }
        }

        /// <summary>
        /// Deletes the named set through the layout's pivot table manager, then drops it from the
        /// cube tree. PivotTableLayout must be set.
        /// </summary>
        private void DeleteNamedSetCompletely(NamedDimensionSetViewModel namedSet)
        {
            namedSet.NamedDimensionSet.DeleteNamedSet(PivotTableLayout.PivotTableManager);
            RemoveNamedSetFromDimensionList(namedSet);
        }

        private void DeleteCalculationCompletely(CalculationViewModel calc)
        {
            calc.Calculation.DeleteCalculation(PivotTableLayout.PivotTableManager);
            RemoveCalculationFromMeasureList(calc.Calculation, CubeCache);            
        }

        /// <summary>
        /// Looks for the container first by fully qualified name and then by full path, and removes
        /// the set from its children. If neither lookup finds a container, the tree is left as it
        /// was. Named sets pass true to the lookup, and calculations below pass false.
        /// </summary>
        private void RemoveNamedSetFromDimensionList(NamedDimensionSetViewModel namedSet)
        {

            CubeItemCache parent = CubeCache.GetDimensionMeasureContainer(namedSet.NamedDimensionSet.FullyQualifiedName, true);

            if (parent == null)
            {
                parent = CubeCache.GetDimensionMeasureContainer(namedSet.NamedDimensionSet.FullPath, true);
            }

            if (parent != null)
            {
                parent.Children.Remove(namedSet.NamedDimensionSet);
            }

        }

        private static void RemoveCalculationFromMeasureList(Calculation calc, CubeCache cube)
        {
            CubeItemCache parent = cube.GetDimensionMeasureContainer(calc.FullPath, false);

            if (parent != null)
            {
                parent.Children.Remove(calc as CubeItemCache);
            }
        }

        #region DrillThroughEditor
        public PermissionedCommand<object> AddPeriodToDateCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Applies period-to-date to the selected measure only; the parameter is the chosen period
        /// wrapper. A selection that is not a measure, or a parameter that is not a wrapper, ends
        /// the call without a message.
        /// </summary>
        public void AddPeriodToDateExecute(object parameter)
        {

            MeasureCacheViewModel measClick = SelectedMeasureItem as MeasureCacheViewModel;

            if (measClick == null)
                return;

            CubeItemCacheWrapper period = parameter as CubeItemCacheWrapper;

            if (period == null)
                return;

            List<MeasureCacheViewModel> measList = new List<MeasureCacheViewModel>() { measClick };

            AddPeriodToDate(measList, period);
        }

        /// <summary>
        /// Static, so callers can pass several measures at once. The wrapper must hold a LevelCache
        /// that has an enclosing HierarchyCache; otherwise nothing happens. The wrapper's caption
        /// is passed on to PeriodsToDate.
        /// </summary>
        public static void AddPeriodToDate(IList<MeasureCacheViewModel> measures, CubeItemCacheWrapper wrapper)
        {
            LevelCache periodModel = wrapper.CubeItemCache as LevelCache;

            if (periodModel == null)
                return;

            HierarchyCache hierarchy = periodModel.FirstParent<HierarchyCache>();

            if (hierarchy == null)
                return;

            TimeFunctions.PeriodsToDate(measures, periodModel, hierarchy, wrapper.Caption);
        }

        public bool AddPeriodToDateCanExecute(object level)
        {
            return true;
        }

        public PermissionedCommand<object> ParallelPeriodCommand
        {
            get;
            set;
        }

        public void ParallelPeriodExecute(object notUsed)
        {
            MeasureCacheViewModel measClick = SelectedMeasureItem as MeasureCacheViewModel;

            if (measClick == null)
                return;

            List<MeasureCacheViewModel> measList = new List<MeasureCacheViewModel>() { measClick };

            ParallelPeriod(measList);
        }
        /// <summary>
        /// The title uses the first measure's caption only when SelectedItems holds exactly one
        /// entry. Any other count, including zero, gives "Multiple Items". The dialog receives all
        /// dimension items of the cube together with the measure list.
        /// </summary>
        public void ParallelPeriod(IList<MeasureCacheViewModel> measures)
        {
            string name;

            if (SelectedItems.Count == 1)
            {
                name = measures[0].Caption;
            }
            else
            {
                name = "Multiple Items";
            }

            WpfHost wh = new WpfHost("Parallel Period", "Parallel Period for " + name, new ParallelPeriod(new ParallelPeriodViewModel(CubeCache.AllDimensionItems, measures)), true, 1.0, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
            Helper.ShowFormAsExcelChild(wh, true);
        }

        public bool ParallelPeriodCanExecute(object currentPeriodString)
        {
            return true;
        }

        public PermissionedCommand<object> RollingResultCommand
        {
            get;
            set;
        }

        public void RollingResultExecute(object notUsed)
        {
            MeasureCacheViewModel measClick = SelectedItem as MeasureCacheViewModel;
            RollingResult(measClick);
        }

        public bool RollingResultCanExecute(object currentPeriodString)
        {
            return true;
        }

        /// <summary>
        /// Offers the rolling-result dialog only hierarchies. The lambda keeps the HierarchyCache
        /// entries of AllDimensionItems and drops the rest: one plain attribute plus one hierarchy
        /// gives a one-item list, and a null list stays null. RollingResultExecute takes the
        /// measure from SelectedItem, not SelectedMeasureItem.
        /// </summary>
        public void RollingResult(MeasureCacheViewModel measure)
        {
            if (measure == null)
                return;

            Func<IEnumerable<AttributeCache>, IEnumerable<HierarchyCache>> hierarchyConversion = list =>
            {
                if (list == null) return null;

                List<HierarchyCache> result = new List<HierarchyCache>();

                foreach (AttributeCache attribute in list)
                {
                    HierarchyCache hierarchy = attribute as HierarchyCache;

                    if (hierarchy != null)
                    {
                        result.Add(hierarchy);
                    }
                }

                return result;
            };

            WpfHost wh = new WpfHost("Rolling Result", "Rolling Result for " + measure.Caption,
                                     new RollingResult(new RollingResultViewModel(hierarchyConversion(CubeCache.AllDimensionItems), measure)),
                                     true, 1.0, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
            Helper.ShowFormAsExcelChild(wh, true);
        }

        public PermissionedCommand<object> SetupDataIntelligenceCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Only a hierarchy whose date intelligence is already initialized gets a warning instead
        /// of the dialog. Any other selection, including one that is not a hierarchy, opens the
        /// dialog with SelectedItem.
        /// </summary>
        public void SetupDataIntelligenceExecute(object notUsed)
        {
            HierarchyCacheViewModel selectedHierarchy = SelectedItem as HierarchyCacheViewModel;

            if (selectedHierarchy != null && selectedHierarchy.IsDateIntelligenceInitialized)
            {
                System.Windows.Forms.MessageBox.Show("Date Intelligence is already set up for this hierarchy", "Setup Date Intelligence", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            WpfHost wh = new WpfHost("SetupDateIntelligence", "Date Intelligence", new DateIntelligence(new DateIntelligenceViewModel(SelectedItem)), true, 0.8, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
            Helper.ShowFormAsExcelChild(wh, false);
        }

        public bool SetupDataIntelligenceCanExecute(object notUsed)
        {
            return true;
        }

        public PermissionedCommand<object> DrillthroughEditorCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Reads SelectedMeasureItem, not SelectedItem, and starts the editor only when that item
        /// is a measure group.
        /// </summary>
        public void DrillthroughEditorExecute(object notUsed)
        {
            MeasureGroupCacheViewModel measureGroupClick = SelectedMeasureItem as MeasureGroupCacheViewModel;

            if (measureGroupClick == null)
            {
                System.Windows.Forms.MessageBox.Show("Must select a measure group first.");
                return;
            }

            measureGroupClick.StartDrillthroughColumnEditor();
        }

        public bool DrillthroughEditorCanExecute(object notUsed)
        {
            return true;
        }

        public PermissionedCommand<object> EditDimensionTypeCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Any exception while building or showing the window is caught, and the command ends with
        /// an error message.
        /// </summary>
        public void EditDimensionTypeExecute(object notUsed)
        {
            try
            {
                WpfHost wh = new WpfHost("EditDimensionTypeWindow", "Edit Dimension Type", new EditDimensionType(new EditDimensionTypeViewModel(SelectedItem as DimensionCacheViewModel)), true, 1, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
                Helper.ShowFormAsExcelChild(wh, true);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Must select a dimension in order to edit its type.", "Edit Dimension Type");
            }
        }

        public bool EditDimensionTypeCanExecute(object notUsed)
        {
            return true;
        }

        public PermissionedCommand<object> CreateHierarchyCommand
        {
            get;
            set;
        }

        public void CreateHierarchyExecute(object notUsed)
        {
            try
            {
                WpfHost wh = new WpfHost("CreateHierarchyWindow", "Create Custom Hierarchy", new CreateHierarchy(new CreateHierarchyViewModel(SelectedItem)), true, 1, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
                Helper.ShowFormAsExcelChild(wh, false);
            }
            catch (Exception)
            {
            }
        }

        public bool CreateHierarchyCanExecute(object notUsed)
        {
            return true;
        }

        public PermissionedCommand<object> CreateDimensionCommand
        {
            get;
            set;
        }

        /// <summary>
        /// The dialog is built from the whole cube rather than from the selection, so what is
        /// selected does not matter.
        /// </summary>
        public void CreateDimensionExecute(object notUsed)
        {
            try
            {
                WpfHost wh = new WpfHost("CreateDimensionWindow", "Create Virtual Dimension", new CreateVirtualDimension(new CreateVirtualDimensionViewModel(CubeCache)), true, 1, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
                Helper.ShowFormAsExcelChild(wh, true);
            }
            catch (Exception)
            {

            }
        }

        public bool CreateDimensionCanExecute(object notUsed)
        {
            return true;
        }

        #endregion

        #region Add Display Folder

        public PermissionedCommand<object> AddDisplayFolderCommand
        {
            get;
            set;
        }

        public void AddDisplayFolderExecute(object notUsed)
        {
            AddDisplayFolder();
        }

        public bool AddDisplayFolderCanExecute(object notUsed)
        {
            return true;
        }

        /// <summary>
        /// The insertion point comes from Helper.LocationInPteToInsert, given the selected node and
        /// its parent if there is one. Any exception, including the one raised when nothing is
        /// selected, ends with the same message box.
        /// </summary>
        internal void AddDisplayFolder()
        {
            try
            {
                CubeItemCacheViewModel clickTreeNode = SelectedItem;
                CubeItemCacheViewModel clickTreeNodeParent = SelectedItemParent;

                CubeItemCache pteLocation = Helper.LocationInPteToInsert(clickTreeNode.CubeItemCache, clickTreeNodeParent == null ? null : clickTreeNodeParent.CubeItemCache);
                WpfHost wh = new WpfHost("AddDisplayFolderWindow", "Add Display Folder", new AddFolder("Display Folder Name:", pteLocation, 
                    PteFolderType.DisplayFolder, new AddFolderViewModel()), true, 1, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
                Helper.ShowFormAsExcelChild(wh, true);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Please select a pivot table in order to add a display folder to it.");
            }
        }
        #endregion

        #region View Dimension Members
        public PermissionedCommand<object> ViewMembersCommand
        {
            get;
            set;
        }

        public void ViewMembersExecute(object notUsed)
        {
            // Forwards the current selection unchanged; any checks happen in ViewMembers.
            ViewMembersViewModel.ViewMembers(SelectedItem);
        }

        public bool ViewMembersCanExecute(object notUsed)
        {
            return true;
        }
        #endregion

        #region Add Named Set

        public PermissionedCommand<object> AddNamedSetCommand
        {
            get;
            set;
        }

        public void AddNamedSetExecute(object notUsed)
        {
            AddNamedSet();
        }

        public bool AddNamedSetCanExecute(object notUsed)
        {
            return true;
        }

        /// <summary>
        /// Uses the same insertion-point logic as AddDisplayFolder and opens the calculations
        /// dialog in named-set mode.
        /// </summary>
        internal void AddNamedSet()
        {
            try
            {
                CubeItemCacheViewModel clickTreeNode = SelectedItem;
                CubeItemCacheViewModel clickTreeNodeParent = SelectedItemParent;

                CubeItemCache pteLocation = Helper.LocationInPteToInsert(clickTreeNode.CubeItemCache, clickTreeNodeParent == null ? null : clickTreeNodeParent.CubeItemCache);
                WpfHost wh = new WpfHost("AddNamedSetWindow", "Named Set Editor", new CalculationsDialog(new CalculationsDialogViewModel(VividGlobals.VividAddIn.ContextManager, VividGlobals.VividAddIn.PivotTableEditor, CalculatedMemberType.CalculatedSet, pteLocation, false, false)), true, 1.0, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
                Helper.ShowFormAsExcelChild(wh, false);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Please select a pivot table in order to add a named set to it.");
            }
        }
        #endregion

        #region Add Calculated Member

        public PermissionedCommand<object> AddCalculatedMemberCommand
        {
            get;
            set;
        }

        public void AddCalculatedMemberExecute(object notUsed)
        {
            AddCalculatedMember();
        }

        public bool AddCalculatedMemberCanExecute(object notUsed)
        {
            return true;
        }

        internal void AddCalculatedMember()
        {
            try
            {
                AttributeCacheViewModel clickTreeNode = SelectedItem as AttributeCacheViewModel;
                if (clickTreeNode == null)
                {
                    System.Windows.Forms.MessageBox.Show("Calculated members must be added to hierarchies.", "Calculated member error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return;
                }

                string uniqueName;

                // A selection that is not an attribute view model has already been refused above.
                // When the attribute's default member is the All member, the default member's name
                // is passed to the dialog; otherwise the selected item's own Name is passed.
                if (clickTreeNode.AttributeCache.DefaultMemberIsAll)
                {
                    uniqueName = clickTreeNode.AttributeCache.DefaultMember;
                }
                else
                {
                    uniqueName = clickTreeNode.Name;
                }

                WpfHost wh = new WpfHost("AddCalculatedMemberWindow", "Calculated Member Editor", new CalculationsDialog(new CalculationsDialogViewModel(VividGlobals.VividAddIn.ContextManager, VividGlobals.VividAddIn.PivotTableEditor, CalculatedMemberType.CalculatedMember, uniqueName, false, false, true)), true, 1.0, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
                Helper.ShowFormAsExcelChild(wh, false);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Please select a pivot table in order to add a named set to it.");
            }
        }
        #endregion


        #region Add Caclculation

        public PermissionedCommand<object> AddCalculationCommand
        {
            get;
            set;
        }

        public void AddCalculationExecute(object notUsed)
        {
            AddCalculation();
        }

        public bool AddCalculationCanExecute(object notUsed)
        {
            return true;
        }

        /// <summary>
        /// Raises InCalculation before the dialog opens. The insertion point is chosen as in
        /// AddDisplayFolder, and IsVertipaq is passed to the dialog view model.
        /// </summary>
        internal void AddCalculation()
        {
            if (SelectedItem == null)
            {
                System.Windows.Forms.MessageBox.Show("Please select an item in order to add a calculation.");
                return;
            }

            InCalculation = true;
            CubeItemCacheViewModel clickTreeNode = SelectedItem;
            CubeItemCacheViewModel clickTreeNodeParent = SelectedItemParent;
            CubeItemCache pteLocation = Helper.LocationInPteToInsert(clickTreeNode.CubeItemCache, clickTreeNodeParent == null ? null : clickTreeNodeParent.CubeItemCache);
            WpfHost wh = new WpfHost("vividCalculationsWindow", "Calculations Editor", new CalculationsDialog(new CalculationsDialogViewModel(VividGlobals.VividAddIn.ContextManager, VividGlobals.VividAddIn.PivotTableEditor, CalculatedMemberType.CalculatedMember, pteLocation, false, IsVertipaq)), true, 0.85);
            Helper.ShowFormAsExcelChild(wh, false);
        }
        #endregion


        #region Edit Attribute
        public PermissionedCommand<object> EditAttributeCommand
        {
            get;
            set;
        }

        public void EditAttributeExecute(object notUsed)
        {
            EditAttribute();
        }

        /// <summary>
        /// Disabled when nothing is selected or when the selected item is in the overlay.
        /// EditAttribute checks the kind of item later.
        /// </summary>
        public bool EditAttributeCanExecute(object notUsed)
        {
            if (SelectedItem == null || SelectedItem.IsInOverlay)
            {
                return false;
            }

            return true;
        }

        internal void EditAttribute()
        {
            DimensionItemCacheViewModel dimensionItem = SelectedItem as DimensionItemCacheViewModel;
            if (dimensionItem == null)
            {
                System.Windows.Forms.MessageBox.Show("Must select a named set from the Pivot Table Editor in order to edit.", "Select a named set");
                return;
            }

            dimensionItem.EditAttribute(VividGlobals.VividAddIn.PivotTableEditor, SelectedItemParent);
        }
        #endregion

        #region Edit Measure

        public PermissionedCommand<object> EditMeasureCommand
        {
            get;
            set;
        }

        public void EditMeasureExecute(object notUsed)
        {
            EditMeasure();
        }

        /// <summary>
        /// Enabled only for measure selections, so EditMeasure shows its message only when called
        /// without this check.
        /// </summary>
        public bool EditMeasureCanExecute(object notUsed)
        {
            MeasureCacheViewModel measureItem = SelectedItem as MeasureCacheViewModel;
            if (measureItem == null)
            {
                return false;
            }

            return true;
        }

        internal void EditMeasure()
        {
            MeasureCacheViewModel measureItem = SelectedItem as MeasureCacheViewModel;
            if (measureItem == null)
            {
                System.Windows.Forms.MessageBox.Show("Must select a measure from the Pivot Table Editor in order to edit.", "Select a measure");
                return;
            }

            measureItem.EditMeasure(VividGlobals.VividAddIn.PivotTableEditor, SelectedItemParent);
        }
        #endregion

        #region Restore Cache Item

        public PermissionedCommand<CubeItemCacheViewModel> RestoreCacheItemCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Restores the given item, or SelectedItem when null is passed, by unhiding it and
        /// clearing HiddenBy. If the item carries an OriginalName, its name and caption are reset
        /// to it and OriginalName is cleared, so a second restore leaves them alone. With no item
        /// at all, both steps are skipped because the cast yields null.
        /// </summary>
        public void RestoreCacheItemExecute(CubeItemCacheViewModel restoreItem)
        {
            CubeItemCacheViewModel selectedItem = restoreItem ?? SelectedItem;

            if (selectedItem != null)
            {
                selectedItem.Hidden = false;
                selectedItem.HiddenBy = null;
            }

            IOriginalName possibleOriginal = selectedItem as IOriginalName;

            if (possibleOriginal != null && possibleOriginal.OriginalName != null)
            {
                selectedItem.NonUniqueName = possibleOriginal.OriginalName;
                selectedItem.Caption = possibleOriginal.OriginalName;

                possibleOriginal.OriginalName = null;
            }
        }

        public bool RestoreCacheItemCanExecute(CubeItemCacheViewModel restoreItem)
        {
            return true;
        }

        public PermissionedCommand<object> RestoreMultipleCacheItemsCommand
        {
            get;
            set;
        }

        public void RestoreMultipleCacheItemsExecute(object notUsed)
        {
            foreach (TreeViewItem treeViewItem in SelectedItems.Values)
            {
                CubeItemCacheViewModel cubeItemCacheViewModel = treeViewItem.Header as CubeItemCacheViewModel;

                if (cubeItemCacheViewModel != null)
                {                                        
                    RestoreCacheItemExecute(cubeItemCacheViewModel);
                }
            }
        }

        /// <summary>
        /// Disabled in HideDeletedItemsMode. It is also disabled when any selected cube item view
        /// model is still visible, so every one of them must be hidden. An empty selection leaves
        /// it enabled.
        /// </summary>
        public bool RestoreMultipleCacheItemsCanExecute(object notUsed)
        {
            if (VividAddIn.HideDeletedItemsMode)
            {
                return false;
            }

            foreach (TreeViewItem treeViewItem in SelectedItems.Values)
            {
                CubeItemCacheViewModel cubeItemCacheViewModel = treeViewItem.Header as CubeItemCacheViewModel;

                if (cubeItemCacheViewModel != null && cubeItemCacheViewModel.Hidden == false)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Edit Virtual Dimension

        public PermissionedCommand<object> EditVirtualDimensionCommand
        {
            get;
            set;
        }

        public void EditVirtualDimensionExecute(object notUsed)
        {
            EditVirtualDimension();
        }

        public bool EditVirtualDimensionCanExecute(object notUsed)
        {
            return true;
        }

        internal void EditVirtualDimension()
        {
            try
            {
                WpfHost wh = null;

                // The editor window is built only when the selection is a virtual dimension, and
                // exceptions are caught with no message.
                VirtualDimensionCacheViewModel clickVirtDim = SelectedItem as VirtualDimensionCacheViewModel;
                if (clickVirtDim != null)
                {
                    wh = new WpfHost("vividEditVirtualDimensionWindow", "Edit Virtual Dimension", new EditVirtualDimension(new EditVirtualDimensionViewModel(clickVirtDim)), true, 1, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
                }

                if (wh == null)
                {
                    System.Windows.Forms.MessageBox.Show("Must select a virtual dimension in order to edit.", "Edit Virtual Dimension");
                    return;
                }

                Helper.ShowFormAsExcelChild(wh, false);
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region Edit Folder
        public PermissionedCommand<object> EditFolderCommand
        {
            get;
            set;
        }

        public void EditFolderExecute(object notUsed)
        {
            EditFolder();
        }

        public bool EditFolderCanExecute(object notUsed)
        {
            return true;
        }

        /// <summary>
        /// A measure selection is edited as a calculation: an existing CalculationViewModel is used
        /// as is, and any other measure is wrapped in a new Calculation. A dimension item is
        /// wrapped too, through the NamedDimensionSet constructor when it is a named set. Both
        /// branches set InCalculation first. A selection of neither kind shows a message instead of
        /// a window.
        /// </summary>
        internal void EditFolder()
        {
            try
            {
                WpfHost wh = null;
                MeasureCacheViewModel calc = SelectedItem as MeasureCacheViewModel;
                if (calc != null)
                {
                    CalculationViewModel calcView = calc as CalculationViewModel ?? new CalculationViewModel(new Calculation(calc.MeasureCache), null, null);

                    InCalculation = true;

                    wh = new WpfHost("vividCalculationsWindow", "Calculations Editor", new CalculationsDialog(new CalculationsDialogViewModel(VividGlobals.VividAddIn.ContextManager, VividGlobals.VividAddIn.PivotTableEditor, CalculatedMemberType.CalculatedMember, calcView.Calculation, (CubeItemCache)null, true, IsVertipaq)), true, 1.0, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
                }

                DimensionItemCacheViewModel dimensionItem = SelectedItem as DimensionItemCacheViewModel;
                if (dimensionItem != null)
                {
                    CalculationViewModel namedSetCalcView = (dimensionItem is NamedDimensionSetViewModel ?
                        new CalculationViewModel(new Calculation((NamedDimensionSet)dimensionItem.DimensionItemCache), null, null) :
                        new CalculationViewModel(new Calculation(dimensionItem.DimensionItemCache), null, null));
                    InCalculation = true;

                    wh = new WpfHost("vividCalculationsWindow", "Perpsective Editor", new CalculationsDialog(new CalculationsDialogViewModel(VividGlobals.VividAddIn.ContextManager, VividGlobals.VividAddIn.PivotTableEditor, CalculatedMemberType.CalculatedSet, namedSetCalcView.Calculation, (CubeItemCache)null, true, IsVertipaq)), true, 0.85, false, VividGlobals.VividAddIn.ContextManager, true, false, Helper.GetIcon("VividSymbol.ico"));
                }

                if (calc == null && dimensionItem == null)
                {
                    System.Windows.Forms.MessageBox.Show("Error editing");
                }
                else
                {
                    Helper.ShowFormAsExcelChild(wh, false);
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Error editing");
            }
        }
        #endregion

        #region Delete Cach Item
        public PermissionedCommand<CubeItemCacheViewModel> DeleteCacheItemCommand
        {
            get;
            set;
        }

        public bool DeleteCacheItemCanExecute(CubeItemCacheViewModel deleteItem)
        {
            return true;
        }

        /// <summary>
        /// Calculations and named sets that are not server-calculated are deleted outright from the
        /// pivot table and the cube tree. Every other item, including server-calculated ones, is
        /// only marked hidden and its Visibility recomputed, so it can be restored later. With a
        /// null argument and no selection, a message is shown.
        /// </summary>
        private void DeleteCacheItemExecute(CubeItemCacheViewModel deleteItem)
        {
            CubeItemCacheViewModel selectedItem = deleteItem ?? SelectedItem;

            if (selectedItem == null)
            {
                System.Windows.Forms.MessageBox.Show("Error deleting item.");
                return;
            }

            CalculationViewModel calc = selectedItem as CalculationViewModel;

            if (calc != null && !calc.IsServerCalculated)
            {
                DeleteCalculationCompletely(calc);
                return;
            }

            NamedDimensionSetViewModel namedDimension = selectedItem as NamedDimensionSetViewModel;

            if (namedDimension != null && !namedDimension.IsServerCalculated)
            {
                DeleteNamedSetCompletely(namedDimension);
                return;
            }

            selectedItem.Hidden = true;
            selectedItem.Visibility = selectedItem.ShouldBeVisibleCheck();
        }

        public PermissionedCommand<object> DeleteMultipleCacheItemsCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Collects the selected view models first and deletes them afterwards, so SelectedItems is
        /// not being enumerated while a deletion runs. Headers that are not cube item view models
        /// are skipped.
        /// </summary>
        public void DeleteMultipleCacheItemsExecute(object notUsed)
        {
            List<CubeItemCacheViewModel> cubeItemCacheViewModels = new List<CubeItemCacheViewModel>();

            foreach (TreeViewItem treeViewItem in SelectedItems.Values)
            {                
                CubeItemCacheViewModel cubeItemCacheViewModel = treeViewItem.Header as CubeItemCacheViewModel;

                if (cubeItemCacheViewModel != null)
                {
                    cubeItemCacheViewModels.Add(cubeItemCacheViewModel);
                }
            }

            foreach (CubeItemCacheViewModel cubeItemCacheViewModel in cubeItemCacheViewModels)
            {
                DeleteCacheItemExecute(cubeItemCacheViewModel);
            }
        }

        public bool DeleteMultipleCacheItemsCanExecute(object notUsed)
        {
            foreach (TreeViewItem treeViewItem in SelectedItems.Values)
            {
                CubeItemCacheViewModel cubeItemCacheViewModel = treeViewItem.Header as CubeItemCacheViewModel;

                if (cubeItemCacheViewModel != null && cubeItemCacheViewModel.Hidden == true)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Expand/Collapse

        public PermissionedCommand<object> DimensionsFilterExpandCollapseCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Flips between CollapseAll and ExpandAll and applies the new state to every top-level
        /// dimension. The state starts at CollapseAll, so the first run expands everything.
        /// </summary>
        public void DimensionsFilterExpandCollapseExecute(object notUsed)
        {
            _dimensionsExpanded = _dimensionsExpanded == CubeItemExpansion.CollapseAll
                                      ? CubeItemExpansion.ExpandAll
                                      : CubeItemExpansion.CollapseAll;

            foreach (DimensionCacheViewModel dimension in Dimensions)
            {
                dimension.ChangeExpansion(_dimensionsExpanded);
            }
        }

        public bool DimensionsFilterExpandCollapseCanExecute(object notUsed)
        {
            return true;
        }

        public PermissionedCommand<object> MeasuresFilterExpandCollapseCommand
        {
            get; set;
        }

        /// <summary>
        /// Same toggle for measures with its own state field, so the two trees expand and collapse
        /// independently.
        /// </summary>
        public void MeasuresFilterExpandCollapseExecute(object notUsed)
        {
            _measuresExpanded = (_measuresExpanded == CubeItemExpansion.CollapseAll)
                                            ? CubeItemExpansion.ExpandAll
                                            : CubeItemExpansion.CollapseAll;

            foreach (MeasureCacheViewModel measure in Measures)
            {
                measure.ChangeExpansion(_measuresExpanded);
            }
        }

        public bool MeasuresFilterExpandCollapseCanExecute(object notUsed)
        {
            return true;
        }
        #endregion

        internal void RestoreCacheItem()
        {
            RestoreCacheItemExecute(SelectedItem);
        }

        /// <summary>
        /// Clears Periods first, so returning early when the editor has no view model leaves the
        /// list empty. The editor's cube fills its dimension items, and then every hierarchy of
        /// each Time-type dimension of this cube becomes one wrapper. For example, one time
        /// dimension with two hierarchies yields two entries.
        /// </summary>
        public void ConstructPeriodsList()
        {
            Periods.Clear();

            CubeCacheViewModel cube = PivotTableEditor.ViewModel;

            if (cube == null)
                return;

            cube.CubeCache.PopulateAllDimensionItems();

            IList<DimensionCache> dimensionList = GetAllDimensionsOfType(DimensionCacheType.Time);

            foreach (DimensionCache dim in dimensionList)
            {
                IList<HierarchyCache> hierarchies = dim.GetAllChildrenOfType<HierarchyCache>();

                foreach (HierarchyCache hier in hierarchies)
                {
                    Periods.Add(new CubeItemCacheWrapper(hier));
                }
            }
        }

        /// <summary>
        /// Returns a new list of the top-level dimensions whose type matches. The list is empty
        /// when there is no cube or it has no dimensions.
        /// </summary>
        public IList<DimensionCache> GetAllDimensionsOfType(DimensionCacheType dimensionType)
        {
            List<DimensionCache> cacheList = new List<DimensionCache>();

            if (CubeCache != null && CubeCache.Dimensions != null)
            {
                foreach (DimensionCache dimension in CubeCache.Dimensions)
                {
                    if (dimension.DimensionType == dimensionType)
                    {
                        cacheList.Add(dimension);
                    }
                }
            }

            return cacheList;
        }

        /// <summary>
        /// Hides the overlay whenever any workbook is about to close. cancel is not touched, so the
        /// close goes ahead.
        /// </summary>
        private void Application_WorkbookBeforeClose(Workbook workbook, ref bool cancel)
        {
            VividGlobals.VividAddIn.PivotTableEditor.OverlayVisibility = false;
        }

        #region IDisposable members

        /// <summary>
        /// The overlay window is disposed only when disposing is true, which is the path taken by
        /// the public Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                VividGlobals.VividAddIn.ApplicationInterface.WorkbookBeforeClose -= Application_WorkbookBeforeClose;
                PropertyChanged -= Globals.Ribbons.VividRibbon.CubeCacheViewModel_PropertyChanged;
            }

            if (disposing && _pivotTableOverlayWindow != null)
            {
                _pivotTableOverlayWindow.Dispose();
                _pivotTableOverlayWindow = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            // Take this object off the finalization queue and prevent finalization code for this object from executing.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
