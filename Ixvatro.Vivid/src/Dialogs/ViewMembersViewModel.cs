/*
 * Shows and drives the member list of a cube hierarchy, attribute or level. ViewMembers queues
 * LoadMembers as a background task. That task populates the item's member cache, wraps each member
 * in a LevelMemberCacheViewModel and then, on the task queue's dispatcher, builds this view model
 * and shows it as an Excel child window. Inside the dialog, SearchText re-filters every member and
 * recomputes NotAllResultsShown. LoadAllHierarchyCommand queues population of every level of a
 * hierarchy and refreshes both. Commit places the selected member in the pivot layout, and Cancel
 * only raises Close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.TaskQueue;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Every bindable property raises PropertyChanged only when its value actually changes. A
    /// handler given to the constructor receives all of those notifications, which is how a caller
    /// learns of a new SelectedItem.
    /// </summary>
    public class ViewMembersViewModel :  INotifyPropertyChanged
    {
        /// <summary>
        /// The shorter constructors chain to the full one, defaulting to no parent, no selection
        /// handler and the Close button set.
        /// </summary>
        public ViewMembersViewModel(IEnumerable<LevelMemberCacheViewModel> members)
            : this(members, null)
        {
            
        }

        public ViewMembersViewModel(IEnumerable<LevelMemberCacheViewModel> members, CubeItemCacheViewModel parentOfMembers)
            : this(members, parentOfMembers, null)
        {

        }

        public ViewMembersViewModel(IEnumerable<LevelMemberCacheViewModel> members, CubeItemCacheViewModel parentOfMembers, PropertyChangedEventHandler onSelectedMember)
            : this(members, parentOfMembers, onSelectedMember, ViewMembersButtons.Close)
        {

        }

        public ViewMembersViewModel(IEnumerable<LevelMemberCacheViewModel> members, CubeItemCacheViewModel parentOfMembers, PropertyChangedEventHandler onSelectedMember, ViewMembersButtons viewMembersButtons)
        {
            // The members are copied into a collection owned here that is never replaced; Filter
            // and the view work on this copy, not on the caller's sequence.
            _members = new ObservableCollection<LevelMemberCacheViewModel>(members);
            ViewMembersButtons = viewMembersButtons;

            ParentOfMembers = parentOfMembers;

            LastPeriodsCommand = new PermissionedCommand<object>(LastPeriodsExecute, LastPeriodsCanExecute);
            CommitCommand = new PermissionedCommand<object>(CommitExecute, CommitCanExecute);
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
            LoadAllHierarchyCommand = new PermissionedCommand<object>(LoadAllHierarchyExecute, LoadAllHierarchyCanExecute);


            // The handler is subscribed to PropertyChanged itself, so it is called for every
            // property, not only SelectedItem, and has to check PropertyName; passing null means
            // there is no outside listener.
            if (onSelectedMember != null)
            {
                PropertyChanged += onSelectedMember.Invoke;
            }

            // Runs once before any search text exists, so each member is first filtered with null
            // text; it has to come after the members are copied.
            Filter();
        }

        /// <summary>
        /// Decides which buttons the view shows: ViewMembersButtonsToVisibilityConverter collapses
        /// the elements bound through it for Close and shows them for any other value.
        /// </summary>
        private ViewMembersButtons _viewMembersButtons;
        public ViewMembersButtons ViewMembersButtons
        {
            get { return _viewMembersButtons; }
            set
            {
                if (value != _viewMembersButtons)
                {
                    _viewMembersButtons = value;
                    OnPropertyChanged("ViewMembersButtons");
                }
            }
        }

        /// <summary>
        /// Set only by ComputeNotAllResultsShown; true means the current search may miss members
        /// that are not yet loaded into the hierarchy cache.
        /// </summary>
        private bool _notAllResultsShown;
        public bool NotAllResultsShown
        {
            get { return _notAllResultsShown; }
            set
            {
                if (value != _notAllResultsShown)
                {
                    _notAllResultsShown = value;
                    OnPropertyChanged("NotAllResultsShown");
                }
            }
        }

        public PropertyChangedEventHandler OnMemberSelected { get; set; }

        /// <summary>
        /// Set to true by CancelExecute; the raised Close notification is the dialog's signal to
        /// close, and setting the same value again raises nothing.
        /// </summary>
        private bool _close;
        public bool Close
        {
            get { return _close; }
            set
            {
                if (_close != value)
                {
                    _close = value;
                    OnPropertyChanged("Close");
                }
            }
        }
        
        private readonly ObservableCollection<LevelMemberCacheViewModel> _members;
        public ObservableCollection<LevelMemberCacheViewModel> Members
        {
            get { return _members; }
        }

        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Order matters: the new text is announced, then every member is re-filtered with
                // it, then the warning flag is recomputed from it. Setting the same text again
                // skips all three.
                if (value != _searchText)
                {
                    _searchText = value;
                    OnPropertyChanged("SearchText");
                    Filter();
                    ComputeNotAllResultsShown();
                }
            }
        }

        /// <summary>
        /// Gives true only for a non-empty search under a hierarchy whose cache does not report all
        /// members loaded; attributes, levels, a null parent or empty text all give false. For
        /// example, typing "Q1" in a hierarchy whose cache is only partly loaded gives true, while
        /// the same text under an attribute gives false.
        /// </summary>
        private void ComputeNotAllResultsShown()
        {
            if (string.IsNullOrEmpty(_searchText))
            {
                NotAllResultsShown = false;
                return;
            }

            HierarchyCacheViewModel parentHierarchy = ParentOfMembers as HierarchyCacheViewModel;

            if (parentHierarchy == null)
            {
                NotAllResultsShown = false;
                return;
            }

            if (parentHierarchy.HierarchyCache.AllMembersLoaded)
            {
                NotAllResultsShown = false;
                return;
            }

            NotAllResultsShown = true;
        }
        
        /// <summary>
        /// Typed as the base cube item so the view can bind any row. CommitExecute reads its cube
        /// and name, and treats it as a level member only when the cast succeeds.
        /// </summary>
        private CubeItemCacheViewModel _selectedItem;
        public CubeItemCacheViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value != _selectedItem)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// The item whose members are listed; only a HierarchyCacheViewModel here turns on
        /// NotAllResultsShown and gives LoadAllHierarchyExecute something to load.
        /// </summary>
        public CubeItemCacheViewModel ParentOfMembers { get; set; }

        #region Filtering

        /// <summary>
        /// Members are never removed or reordered here; each member decides for itself whether it
        /// matches, so the collection keeps its full size.
        /// </summary>
        private void Filter()
        {
            foreach (LevelMemberCacheViewModel item in Members)
            {
                item.Filter(SearchText, false);
            }
        }

        #endregion

        #region LastPeriods

        public PermissionedCommand<object> LastPeriodsCommand { get; set; }

        /// <summary>
        /// The command parameter is expected to be a cube item; any other value, or none, reaches
        /// LastPeriodsViewModel as null. The window gets the same host settings as the members
        /// dialog but is shown with true as the second argument instead of false.
        /// </summary>
        public void LastPeriodsExecute(object currentPeriod)
        {
            CubeItemCacheViewModel selectedPeriod = currentPeriod as CubeItemCacheViewModel;

            WpfHost wpfHost = new WpfHost("LastPeriodsWindow",
                                          "Last N Periods",
                                          new LastPeriods(new LastPeriodsViewModel(selectedPeriod)),
                                          true,
                                          0.85,
                                          false,
                                          VividGlobals.VividAddIn.ContextManager,
                                          true,
                                          false,
                                          Helper.GetIcon("VividSymbol.ico"));

            Helper.ShowFormAsExcelChild(wpfHost, true);
        }

        public bool LastPeriodsCanExecute(object currentPeriodString)
        {
            return true;
        }
        #endregion

        #region LoadAllHierarchy
        public PermissionedCommand<object> LoadAllHierarchyCommand { get; set; }

        /// <summary>
        /// Only a hierarchy parent has levels to load; for attributes and levels the command does
        /// nothing. The hierarchy travels as the task argument and is cast back inside the task.
        /// </summary>
        public void LoadAllHierarchyExecute(object notUsed)
        {
            HierarchyCacheViewModel hierarchy = ParentOfMembers as HierarchyCacheViewModel;

            if (hierarchy == null)
            {
                return;
            }

            try
            {
                CancellationTokenSource ctSource = new CancellationTokenSource();
                CancellationToken ct = ctSource.Token;

                VividGlobals.VividAddIn.TaskQueueManager.SubmitTask(delegate(object argument)
                {
                    HierarchyCacheViewModel hier = argument as HierarchyCacheViewModel;

                    if (hier == null)
                    {
                        return;
                    }

                    // Populates each level's member cache in turn. It then re-runs Filter and
                    // ComputeNotAllResultsShown, so the flag reflects the cache state after
                    // loading.
                    foreach (LevelCacheViewModel item in hier.Levels)
                    {
                        LevelCache.PopulateMembers(item.LevelCache);
                    }

                    Filter();
                    ComputeNotAllResultsShown();
                }, hierarchy, null, null, ct);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public bool LoadAllHierarchyCanExecute(object notUsed)
        {
            return true;
        }
        #endregion

        #region Commit

        public PermissionedCommand<object> CommitCommand { get; private set; }

        /// <summary>
        /// Expects SelectedItem to be set. The item's name is looked up as an attribute of the
        /// current pivot layout, and the member is added to whichever region already holds that
        /// attribute, or to the filters region when none does. Items that are not level members are
        /// added with a null level.
        /// </summary>
        public void CommitExecute(object notUsed)
        {
            if (SelectedItem == null)
            {
                return;
            }

            PivotTableLayout layout = SelectedItem.Cube.PivotTableManager.CurrentLayout;

            LevelMemberCacheViewModel levelMemberViewModel = SelectedItem as LevelMemberCacheViewModel;

            LevelCache level = null;
            if (levelMemberViewModel != null)
            {
                level = levelMemberViewModel.Level;
            }

            DimensionItemCache dimension = layout.GetAttribute(SelectedItem.Name);

            DimensionItemRegion dimensionRegion = layout.WhereInLayout(dimension);

            if (dimensionRegion == null)
            {
                dimensionRegion = layout.FiltersRegion;
            }

            dimensionRegion.AddMemberToRegion(SelectedItem.Name ,level);
        }

        public bool CommitCanExecute(object notUsed)
        {
            return true;
        }
        #endregion

        #region Cancel

        public PermissionedCommand<object> CancelCommand { get; private set; }

        /// <summary>
        /// Closing is left to whatever listens for the Close property change.
        /// </summary>
        public void CancelExecute(object notUsed)
        {
            Close = true;
        }

        public bool CancelCanExecute(object notUsed)
        {
            return true;
        }
        #endregion

        #region PropertyChanged



        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        /// <summary>
        /// Without a handler the dialog defaults to the AddToFilter buttons; with a handler it
        /// defaults to Close, so a caller that takes the selection itself gets no pivot buttons.
        /// </summary>
        internal static void ViewMembers(CubeItemCacheViewModel selectedItem)
        {
            ViewMembers(selectedItem, null, ViewMembersButtons.AddToFilter);
        }

        internal static void ViewMembers(CubeItemCacheViewModel selectedItem, PropertyChangedEventHandler onMemberSelected)
        {
            ViewMembers(selectedItem, onMemberSelected, ViewMembersButtons.Close);
        }

        /// <summary>
        /// The queue passes one object to a task, so the three inputs travel as a tuple that
        /// LoadMembers unpacks; the item's name is used in the task caption.
        /// </summary>
        internal static void ViewMembers(CubeItemCacheViewModel selectedItem, PropertyChangedEventHandler onMemberSelected, ViewMembersButtons viewMembersButtons)
        {
            try
            {
                CancellationTokenSource ctSource = new CancellationTokenSource();
                CancellationToken ct = ctSource.Token;

                VividGlobals.VividAddIn.TaskQueueManager.SubmitTask(LoadMembers,
                    new Tuple<CubeItemCacheViewModel,PropertyChangedEventHandler, ViewMembersButtons>(selectedItem, onMemberSelected, viewMembersButtons),
                   "Loading Members: " + selectedItem.Name, null, ct);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs as the queued task. An argument of the wrong type, or an item that is neither a
        /// hierarchy, an attribute nor a level, ends it without showing anything.
        /// </summary>
        internal static void LoadMembers(object tupleObject)
        {
            Tuple<CubeItemCacheViewModel, PropertyChangedEventHandler, ViewMembersButtons> tuple =
                tupleObject as Tuple<CubeItemCacheViewModel, PropertyChangedEventHandler, ViewMembersButtons>;

            if (tuple == null)
            {
                return;
            }

            CubeItemCacheViewModel selectedItem = tuple.Item1;
            PropertyChangedEventHandler onSelectedMemberDelegate = tuple.Item2;
            ViewMembersButtons viewMembersButtons = tuple.Item3;

            ICollection<LevelMemberCache> members = null;
            string caption = string.Empty;

            // Hierarchy is tested before attribute because a hierarchy cache is also an attribute
            // cache, as AttributeCacheViewModel.CreateViewModel shows, so otherwise the attribute
            // branch would take it.
            HierarchyCacheViewModel hierarchyArg = selectedItem as HierarchyCacheViewModel;

            if (hierarchyArg != null)
            {
                hierarchyArg.HierarchyCache.PopulateMembers();
                members = hierarchyArg.HierarchyCache.Members;
                caption = hierarchyArg.Caption;
            }
            else
            {
                AttributeCacheViewModel attributeArg = selectedItem as AttributeCacheViewModel;

                if (attributeArg != null)
                {
                    attributeArg.AttributeCache.PopulateMembers();
                    members = attributeArg.AttributeCache.Members;
                    caption = attributeArg.Caption;
                }
            }

            // The level check runs independently of the branches above; if it matches, its members
            // and caption are the ones used.
            LevelCacheViewModel levelArg = selectedItem as LevelCacheViewModel;

            if (levelArg != null)
            {
                LevelCache.PopulateMembers(levelArg.LevelCache);
                members = levelArg.LevelCache.Members;
                caption = levelArg.Caption;
            }

            if (members == null)
            {
                return;
            }

            ObservableCollection<LevelMemberCacheViewModel> membersViewModel = new ObservableCollection<LevelMemberCacheViewModel>();

            foreach (LevelMemberCache member in members)
            {
                // Each member is wrapped with no logical or tree parent.
                membersViewModel.Add(new LevelMemberCacheViewModel(member,
                                                                   null,
                                                                   null));
            }

            // Only the window is built on the task queue's dispatcher, because WPF elements belong
            // to the thread that creates them; the member view models were already built by the
            // task.
            VividGlobals.VividAddIn.TaskQueue.Dispatcher.BeginInvoke(new Action(() =>
                {
                    WpfHost wpfHost = new WpfHost("ViewMembers",
                                                  "Members of " + caption,
                                                  new ViewMembers(new ViewMembersViewModel(membersViewModel, selectedItem, onSelectedMemberDelegate, viewMembersButtons)),
                                                  true,
                                                  0.85, 
                                                  false,
                                                  VividGlobals.VividAddIn.ContextManager,
                                                  true,
                                                  false,
                                                  Helper.GetIcon("VividSymbol.ico"));

                    Helper.ShowFormAsExcelChild(wpfHost, false);
                }));
        }
    }
}
