/*
 * A tree view model that wraps one LevelMemberCache and mirrors its Members collection as child
 * view models. Collection changes reported through NotifyCollectionPropertyChanged under the name
 * "Members" are routed to add, remove, reset and move handlers. These handlers keep the child list
 * in model order and choose which child is selected. The browsable properties pass straight
 * through to the wrapped cache, so edits land on the model. Filtering recurses into the children,
 * so a node learns whether any descendant stayed visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Microsoft.AnalysisServices.AdomdClient;
using Ixvatro.Vivid.Model;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Vivid.ViewModel
{
    public class LevelMemberCacheViewModel : CubeItemCacheViewModel
    {
        private bool _expandedYet = false;

        /// <summary>
        /// Thin factory over the constructor; every child is created through it with this node as
        /// both its logical and tree parent.
        /// </summary>
        public static LevelMemberCacheViewModel CreateViewModel(LevelMemberCache levelMemberCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return new LevelMemberCacheViewModel(levelMemberCache, logicalParent, treeParent);
        }

        /// <summary>
        /// Handles one added item at the given index. Items that are not LevelMemberCache are
        /// ignored; otherwise a new child is inserted at the same position and then selected and
        /// expanded.
        /// </summary>
        protected void OnAddToMembers(int index, object value)
        {
            LevelMemberCache member = value as LevelMemberCache;
            if (member != null)
            {
                LevelMemberCacheViewModel viewModel = CreateViewModel(member, this, this);
                this.Members.Insert(index, viewModel);
                viewModel.IsSelected = true;
                viewModel.IsExpanded = true;
            }
        }

        /// <summary>
        /// Finds the child that wraps the removed model by reference, calls Deleting on it, removes
        /// it, and moves the selection to the neighbour that now sits at the old index.
        /// </summary>
        protected void OnRemoveFromMembers(object value)
        {
            LevelMemberCacheViewModel oldLevelMemberCacheViewModel = this.Members.FirstOrDefault(item => item.LevelMemberCache == value);
            if (oldLevelMemberCacheViewModel != null)
            {
                int oldIndex = this.Members.IndexOf(oldLevelMemberCacheViewModel);
                oldLevelMemberCacheViewModel.Deleting();
                this.Members.Remove(oldLevelMemberCacheViewModel);
                // If the last child was removed, the selection falls back to the new last child;
                // for example, removing index 2 of 3 leaves 2 children, so index 1 is selected. An
                // empty list gives -1, and nothing is selected.
                if (oldIndex >= this.Members.Count)
                {
                    oldIndex = this.Members.Count - 1;
                }
                if (oldIndex >= 0)
                {
                    this.Members[oldIndex].IsSelected = true;
                }
            }
        }

        protected void OnResetMembers()
        {
            // Walks backwards so that each removal does not shift the indexes still to be visited;
            // every child gets Deleting before it is removed.
            for (int i = this.Members.Count - 1; i >= 0; i--)
            {
                LevelMemberCacheViewModel c = this.Members[i];
                if (c != null)
                {
                    c.Deleting();
                    this.Members.Remove(c);
                }
            }
        }

        /// <summary>
        /// Relies on the child list having the same order as the model list, so the model's old and
        /// new indexes apply directly.
        /// </summary>
        protected void OnMoveMembers(int index1, int index2)
        {
            this.Members.Move(index1, index2);
        }

        #region Internal Data

        /// <summary>
        /// Builds one child view model per existing model member, in model order, so the
        /// index-based handlers start out aligned.
        /// </summary>
        private void InitializeViewModel(LevelMemberCache levelMemberCache, ViewModelBase logicalParent)
        {
            this.LevelMemberCache = levelMemberCache;
            this.Members = new ObservableCollection<LevelMemberCacheViewModel>();
            foreach (LevelMemberCache member in this.LevelMemberCache.Members)
            {
                this.Members.Add(CreateViewModel(member, this, this));
            }
        }

        [Browsable(false)]
        public LevelMemberCache LevelMemberCache
        {
            get;
            private set;
        }

        /// <summary>
        /// These browsable properties read and write the wrapped LevelMemberCache directly and
        /// raise no change notification of their own.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Level Depth")]
        public int LevelDepth
        {
            get { return this.LevelMemberCache.LevelDepth; }
            set { this.LevelMemberCache.LevelDepth = value; }
        }

        [Browsable(true)]
        [DisplayName("Child Count")]
        public long ChildCount
        {
            get { return this.LevelMemberCache.ChildCount; }
            set { this.LevelMemberCache.ChildCount = value; }
        }

        [Browsable(true)]
        [DisplayName("Adomd Member")]
        public Member AdomdMember
        {
            get { return this.LevelMemberCache.AdomdMember; }
            set { this.LevelMemberCache.AdomdMember = value; }
        }

        [Browsable(true)]
        [DisplayName("Level")]
        public LevelCache Level
        {
            get { return this.LevelMemberCache.Level; }
            set { this.LevelMemberCache.Level = value; }
        }

        [Browsable(true)]
        [DisplayName("Parent Level")]
        public CubeItemCache ParentLevel
        {
            get { return this.LevelMemberCache.ParentLevel; }
            set { this.LevelMemberCache.ParentLevel = value; }
        }

        [Browsable(true)]
        [DisplayName("Parent Member")]
        public LevelMemberCache ParentMember
        {
            get { return this.LevelMemberCache.ParentMember; }
            set { this.LevelMemberCache.ParentMember = value; }
        }

        /// <summary>
        /// Child view models, kept index-aligned with LevelMemberCache.Members by the
        /// collection-change handlers.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Members")]
        public ObservableCollection<LevelMemberCacheViewModel> Members
        {
            get;
            private set;
        }

        #endregion Internal Data

        /// <summary>
        /// Only changes reported under the name "Members" update the child list; every notification
        /// is then passed on to the base class.
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (propertyName == "Members")
            {
                Members_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void Members_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // A multi-item Add places the items at consecutive positions starting at
                    // NewStartingIndex; for example, two items at index 3 go to 3 and 4.
                    int index = e.NewStartingIndex;
                    foreach (object value in e.NewItems)
                    {
                        OnAddToMembers(index, value);
                        ++index;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removal matches each child by model reference rather than by
                    // OldStartingIndex.
                    foreach (object value in e.OldItems)
                    {
                        OnRemoveFromMembers(value);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    OnResetMembers();
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Only the starting indexes are used, so a Move is applied as a single-item
                    // move.
                    int oldIndex = e.OldStartingIndex;
                    int newIndex = e.NewStartingIndex;
                    OnMoveMembers(oldIndex, newIndex);
                    break;
            }
        }

        /// <summary>
        /// Cached result for InHierarchy; null means it has not been computed yet.
        /// </summary>
        private bool? _inHierarchy = null;

        public LevelMemberCacheViewModel(LevelMemberCache levelMemberCache, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(levelMemberCache, logicalParent, treeParent)
        {
            InitializeViewModel(levelMemberCache, logicalParent);
        }

        /// <summary>
        /// Raises ExpandedYet change notifications only when the value actually changes.
        /// </summary>
        public bool ExpandedYet
        {
            get
            {
                return _expandedYet;
            }
            set
            {
                if (value != _expandedYet)
                {
                    _expandedYet = value;
                    OnPropertyChanged("ExpandedYet");
                }
            }
        }
       
        /// <summary>
        /// Computed on first read by looking for a HierarchyCache ancestor and then served from the
        /// cache, so it never returns null and does not notice later reparenting.
        /// </summary>
        public bool? InHierarchy
        {
            get
            {
                if (_inHierarchy != null && _inHierarchy == true)
                {
                    return true;
                }
                if (_inHierarchy != null && _inHierarchy == false)
                {
                    return false;
                }

                var parentHierarchy = LevelMemberCache.FirstParent<HierarchyCache>();
                if (parentHierarchy == null)
                {
                    _inHierarchy = false;
                }
                else
                {
                    _inHierarchy = true;
                }
                return _inHierarchy;
            }
           
        }

        /// <summary>
        /// Filters every child with the same text and this node's visibility, and returns true if
        /// any child ends up Viewable or Highlighted; a flag passed in as true stays true.
        /// </summary>
        protected override bool GetAnySuccessorHighlightedFromChildren(bool parentVisible, string filterText, bool anySuccessorHighlighted)
        {
            if (Members != null)
            {
                FilterState filteredMemberState;
                foreach (LevelMemberCacheViewModel member in Members)
                {
                    // The loop never stops at the first match, so every child's filter state is
                    // updated on each pass.
                    filteredMemberState = member.Filter(filterText, parentVisible);
                    if (filteredMemberState == FilterState.Viewable || filteredMemberState == FilterState.Highlighted)
                    {
                        anySuccessorHighlighted = true;
                    }
                }
            }
            return anySuccessorHighlighted;
        }
    }
}
