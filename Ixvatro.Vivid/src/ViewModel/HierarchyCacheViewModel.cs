/*
 * Wraps a HierarchyCache model for the hierarchy tree. Its date-intelligence and pattern
 * properties read and write straight through to the model, and DisplayName and Browsable
 * attributes decide which ones appear in a property grid. Child LevelCacheViewModel items are
 * built once from the model's Levels at construction. After that, NotifyCollectionPropertyChanged
 * keeps them in step by passing changes named "Levels" to add, remove, reset and move handlers
 * that keep the model's index order and move selection to a new or neighbouring level.
 * ChangeNotify pushes a refresh down to every level and recomputes its visibility.
 */
namespace Ixvatro.Vivid.ViewModel
{
    #region Using Directives

    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using Ixvatro.Windows.Controls.ViewModel;
    using Ixvatro.Vivid.Model;

    #endregion Using Directives

    public class HierarchyCacheViewModel : AttributeCacheViewModel
    {
        #region Constructors

        public HierarchyCacheViewModel(HierarchyCache hierarchyCache, ViewModelBase logicalParent = null, ViewModelBase treeParent = null)
            : base(hierarchyCache, logicalParent, treeParent)
        {
            // HierarchyCache and Levels are assigned here, after the base constructor has
            // returned, so both are still null while the base constructor runs.
            InitializeViewModel(hierarchyCache, logicalParent);
        }

        #endregion Constructors

        #region Properties

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "In the interest of application brevity.")]
        public bool AllItemsInHierarchyVisible { get { return HierarchyCache.AllItemsInHierarchyVisible; } }

        public override bool AllItemsVisible { get { return HierarchyCache.AllItemsVisible; } }

        /// <summary>
        /// Kept in the same index order as the model's Levels by the collection change handlers
        /// below, and hidden from the property grid.
        /// </summary>
        [DisplayName("Levels")]
        [Browsable(false)]
        public ObservableCollection<LevelCacheViewModel> Levels { get; private set; }

        [DisplayName("Year Date Intelligence")]
        [Browsable(true)]
        public LevelCache YearDateIntelligence
        {
            get { return HierarchyCache.YearDateIntelligence; }
            set { HierarchyCache.YearDateIntelligence = value; }
        }

        [DisplayName("Month Date Intelligence")]
        [Browsable(true)]
        public LevelCache MonthDateIntelligence
        {
            get { return HierarchyCache.MonthDateIntelligence; }
            set { HierarchyCache.MonthDateIntelligence = value; }
        }

        [DisplayName("Day Date Intelligence")]
        [Browsable(true)]
        public LevelCache DayDateIntelligence
        {
            get { return HierarchyCache.DayDateIntelligence; }
            set { HierarchyCache.DayDateIntelligence = value; }
        }

        [DisplayName("Is Date Intelligence Initialized")]
        [Browsable(true)]
        public bool IsDateIntelligenceInitialized
        {
            get { return HierarchyCache.IsDateIntelligenceInitialized; }
            set { HierarchyCache.IsDateIntelligenceInitialized = value; }
        }

        [DisplayName("Day Regex")]
        [Browsable(true)]
        public string DayRegex
        {
            get { return HierarchyCache.DayRegex; }
            set { HierarchyCache.DayRegex = value; }
        }

        [DisplayName("Day Pattern")]
        [Browsable(true)]
        public string DayPattern
        {
            get { return HierarchyCache.DayPattern; }
            set { HierarchyCache.DayPattern = value; }
        }

        [DisplayName("Reference Date Delta")]
        [Browsable(true)]
        public System.TimeSpan ReferenceDateDelta
        {
            get { return HierarchyCache.ReferenceDateDelta; }
            set { HierarchyCache.ReferenceDateDelta = value; }
        }

        [DisplayName("Week Date Intelligence")]
        [Browsable(true)]
        public LevelCache WeekDateIntelligence
        {
            get { return HierarchyCache.WeekDateIntelligence; }
            set { HierarchyCache.WeekDateIntelligence = value; }
        }

        /// <summary>
        /// Quarter and Semester are Browsable(false), so unlike the other date-intelligence levels
        /// they are not shown in a property grid, though code can still read and set them on the
        /// model.
        /// </summary>
        [DisplayName("Quarter Date Intelligence")]
        [Browsable(false)]
        public LevelCache QuarterDateIntelligence
        {
            get { return HierarchyCache.QuarterDateIntelligence; }
            set { HierarchyCache.QuarterDateIntelligence = value; }
        }


        [DisplayName("Semester Date Intelligence")]
        [Browsable(false)]
        public LevelCache SemesterDateIntelligence
        {
            get { return HierarchyCache.SemesterDateIntelligence; }
            set { HierarchyCache.SemesterDateIntelligence = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Refreshes the base first, then notifies each level and only afterwards sets its
        /// Visibility from ShouldBeVisibleCheck. Levels is null until InitializeViewModel has run,
        /// and the null check covers calls made before then.
        /// </summary>
        public override void ChangeNotify()
        {
            base.ChangeNotify();

            if (Levels != null)
            {
                foreach(LevelCacheViewModel level in Levels)
                {
                    level.ChangeNotify();
                    level.Visibility = level.ShouldBeVisibleCheck();
                }
            }
        }

        /// <summary>
        /// Adds up the visible items level by level and returns false as soon as the total passes
        /// one. For levels with 0, 1 and 1 visible items, the total reaches 2 at the third level.
        /// It also returns true when no item is visible at all.
        /// </summary>
        public bool SingleItemInHierarchyVisible
        {
            get
            {
                int count = 0;

                foreach (LevelCacheViewModel level in Levels)
                {
                    count += level.VisibleLevelItems.Count;

                    if (count > 1)
                        return false;
                }

                return true;
            }
        }

        #region Factory Methods

        /// <summary>
        /// Picks the view model type from the runtime type of the cache: a
        /// ConstructedHierarchyCache goes to its own subclass factory, and any other cache gets
        /// this class. Callers should therefore create hierarchy view models here rather than with
        /// the constructor.
        /// </summary>
        public static HierarchyCacheViewModel CreateViewModel(HierarchyCache hierarchyCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            ConstructedHierarchyCache constructedHierarchyCache = hierarchyCache as ConstructedHierarchyCache;
            if (constructedHierarchyCache != null)
            {
                return ConstructedHierarchyCacheViewModel.CreateViewModel(constructedHierarchyCache, logicalParent, treeParent);
            }
            else
            {
                return new HierarchyCacheViewModel(hierarchyCache, logicalParent, treeParent);
            }
        }

        #endregion Factory Methods

        #region Collection Change Methods

        /// <summary>
        /// Values that are not a LevelCache are ignored. The new view model takes this hierarchy as
        /// both logical and tree parent, is inserted at the model's index so positions stay
        /// aligned, and is then selected and expanded.
        /// </summary>
        protected void OnAddToLevels(int index, object value)
        {
            LevelCache level = value as LevelCache;

            if (level != null)
            {
                LevelCacheViewModel levelViewModel = LevelCacheViewModel.CreateViewModel(level, this, this);

                Levels.Insert(index, levelViewModel);

                levelViewModel.IsSelected = true;
                levelViewModel.IsExpanded = true;
            }
        }

        /// <summary>
        /// The view model is found by comparing its LevelCache reference with the removed object,
        /// and it gets Deleting before removal. Selection then moves to the level that took its
        /// place, or to the new last level if the last one was removed. Removing index 2 of 3
        /// leaves 2 levels and selects index 1, while removing the only level gives index -1 and
        /// selects nothing.
        /// </summary>
        protected void OnRemoveFromLevels(object value)
        {
            LevelCacheViewModel viewModel = Levels.FirstOrDefault(item => item.LevelCache == value);

            if (viewModel != null)
            {
                int index = Levels.IndexOf(viewModel);

                viewModel.Deleting();
                Levels.Remove(viewModel);

                if (index >= Levels.Count)
                {
                    index = Levels.Count - 1;
                }

                if (index >= 0)
                {
                    Levels[index].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Walks from the end so that removing an item never shifts the ones still to visit, and
        /// each item gets Deleting before removal. Levels ends empty, and the model's levels are
        /// not re-read here.
        /// </summary>
        protected void OnResetLevels()
        {
            for (int index = Levels.Count - 1; index >= 0; index--)
            {
                LevelCacheViewModel viewModel = Levels[index];

                if (viewModel != null)
                {
                    viewModel.Deleting();
                    Levels.Remove(viewModel);
                }
            }
        }

        /// <summary>
        /// ObservableCollection.Move takes the old index first and then the new one.
        /// </summary>
        protected void OnMoveLevels(int index1, int index2)
        {
            Levels.Move(index1, index2);
        }

        #endregion Collection Change Methods

        /// <summary>
        /// Builds one level view model per model level, in the model's order, which the collection
        /// handlers rely on to keep indexes aligned.
        /// </summary>
        private void InitializeViewModel(HierarchyCache hierarchyCache, ViewModelBase logicalParent)
        {
            HierarchyCache = hierarchyCache;
            ContextMenuName = "HierarchyCacheContextMenu";

            Levels = new ObservableCollection<LevelCacheViewModel>();

            foreach (LevelCache level in HierarchyCache.Levels)
            {
                Levels.Add(LevelCacheViewModel.CreateViewModel(level, this, this));
            }
        }

        [Browsable(false)]
        public HierarchyCache HierarchyCache { get; private set; }

        #endregion Methods

        /// <summary>
        /// Only the model collection named "Levels" is mirrored here; the base handler is always
        /// called afterwards, whatever the name.
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (propertyName == "Levels")
            {
                Levels_CollectionChanged(sender, e);
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// Mirrors one collection change onto Levels. Several added items go to consecutive indexes
        /// from NewStartingIndex, so two items added at 3 land at 3 and 4. Removed items are
        /// matched by model reference, not by position. A move uses only the single old and new
        /// start index, and Replace leaves Levels unchanged.
        /// </summary>
        private void Levels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        int index = e.NewStartingIndex;

                        foreach (object value in e.NewItems)
                        {
                            this.OnAddToLevels(index, value);
                            index++;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object value in e.OldItems)
                    {
                        this.OnRemoveFromLevels(value);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    OnResetLevels();
                    break;
                case NotifyCollectionChangedAction.Move:
                    int index1 = e.OldStartingIndex;
                    int index2 = e.NewStartingIndex;
                    this.OnMoveLevels(index1, index2);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                default:
                    break;
            }
        }
    }
}
