/*
 * Tree node base whose children live in FilterCollection and can be hidden by name. Every change
 * to that collection refreshes CollectionCount and VisibleCount, and added items are filtered
 * right away. Filter re-applies FilterText to all children, setting each item's IsFiltered and
 * adjusting VisibleCount whenever that flag flips. FilterCountDisplay turns the two counts into a
 * label. Renaming in place follows the IEditableObject calls, and the tri-state check uses
 * FilterCollection as the children.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Security.Permissions;
using Ixvatro.Windows.Controls.AstFramework.ViewModels;

namespace Ixvatro.Windows.Controls.ViewModel
{
    public abstract class GroupViewModelBase : ViewModelBase, IReferenceableViewModel, IEditableObject
    {
        private int    _visibleCount;
        private int    _collectionCount;
        private string _cachedName;
        private bool   _isFiltered;
        
        private bool _editing;

        protected GroupViewModelBase(ViewModelBase parent) : base(parent)
        {
	       // _cachedName holds the name to restore on CancelEdit and is empty outside edit mode.
	       _cachedName = string.Empty;

           FilterCollection = new ObservableCollection<ViewModelBase>();

           // Subscribing before any item is added means every later change, including the first
           // add, updates the counts.
           AddWeakEventListener((INotifyCollectionChanged)FilterCollection, FilterCollection_CollectionChanged);
        }

        /// <summary>
        /// This defaults to false, so SetIsSelected here does not ask the parent to recompute until
        /// a subclass sets it.
        /// </summary>
        protected bool CanUpdateParent { get; set; }

        #region Properties
        [Browsable(false)]
        public virtual string Name { get; set; }

        [Browsable(false)]
        public virtual string ScopedName
        {
	        get { return string.Empty; }
        }

        [Browsable(false)]
        public virtual bool IsEditEligible
        {
            get { return true; }
        }

        [Browsable(false)]
        public bool IsFiltered
        {
            get { return _isFiltered; }
            set
            {
                if (_isFiltered != value)
                {
                    _isFiltered = value;
                    OnPropertyChanged("IsFiltered");
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged Properties and Methods

        [Browsable(false)]
        public bool IsInEditMode
        {
            get { return _editing; }
            private set  
            {
                if (_editing != value)
                {
                    _editing = value;
                    OnPropertyChanged("IsInEditMode");
                }
            }
        }

        [Browsable(false)]
        public ObservableCollection<ViewModelBase> FilterCollection { get; private set; }

        [Browsable(false)]
        public string FilterText { get; set; }

        [Browsable(false)]
        public bool AreLiveTemplatesFiltered { get; set; }

        [Browsable(false)]
        public bool AreIncludedAssetsFiltered { get; set; }

        [Browsable(false)]
        protected bool UpdatingChildren { get; private set; }

        [Browsable(false)]
        public int VisibleCount
        {
            get { return _visibleCount; }
            protected set
            {
                // Both FilterCountDisplay and Name are raised on every set, even for an unchanged
                // value, so anything bound to either re-reads it.
                _visibleCount = value;
                OnPropertyChanged("FilterCountDisplay");
                OnPropertyChanged("Name");
            }
        }

        [Browsable(false)]
        private int CollectionCount
        {
            get { return _collectionCount; }
            set
            {
                _collectionCount = value;
                OnPropertyChanged("FilterCountDisplay");
                OnPropertyChanged("Name");
            }
        }

        [Browsable(false)]
        public string FilterCountDisplay
        {
            get
            {
                // Example: 3 of 5 children visible shows "3/5"; all 5 visible shows "5".
                if (VisibleCount != CollectionCount)
                    return VisibleCount + "/" + CollectionCount;
                
                return CollectionCount.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        private void FilterCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This is taken from the collection for every action. Move changes nothing else here,
            // and Reset recounts the visible items.
            CollectionCount = FilterCollection.Count;

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (ViewModelBase item in e.NewItems)
                {
                    IReferenceableViewModel referencableItem = item as IReferenceableViewModel;

                    // Each new item not already filtered first counts as visible. Filter below
                    // adjusts the count if the item's filtered state flips.
                    if (referencableItem == null || !referencableItem.IsFiltered)
                        VisibleCount += 1;

                    if (referencableItem != null)
                    {
                        IAssetViewModel asset = item as IAssetViewModel;
                        bool isAssetRoot = asset != null && asset.IsRootAsset;

                        // Root assets are matched on Name; every other referenceable item is
                        // matched on ScopedName.
                        Filter(referencableItem, isAssetRoot ? FilterType.Name : FilterType.ScopedName);
                    }
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (ViewModelBase item in e.OldItems)
                {
                    IReferenceableViewModel referencableItem = item as IReferenceableViewModel;

                    // Only items counted as visible reduce VisibleCount, because a filtered item
                    // was already subtracted.
                    if (referencableItem == null || !referencableItem.IsFiltered)
                        VisibleCount -= 1;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                int visible = 0;

                foreach (ViewModelBase item in FilterCollection)
                {
                    IReferenceableViewModel referencableItem = item as IReferenceableViewModel;

                    if (referencableItem == null || !referencableItem.IsFiltered)
                        visible += 1;
                }

                VisibleCount = visible;
            }
        }
        #endregion

        #region Filtering
        /// <summary>
        /// Every item in FilterCollection must implement IReferenceableViewModel, or the foreach
        /// cast throws. Returns true only if every item ends up filtered, and true for an empty
        /// collection.
        /// </summary>
        public bool Filter(FilterType filterType)
        {
            bool cachedFilterState = true;

            foreach (IReferenceableViewModel item in FilterCollection)
            {
                cachedFilterState &= Filter(item, filterType);
            }

            return cachedFilterState;
        }

        private bool Filter(IReferenceableViewModel referenceableViewModel, FilterType filterType)
        {
            var cachedIsFilteredState = referenceableViewModel.IsFiltered;

            var filterableChildren = referenceableViewModel as IFilterableChildrenViewModel;

            // An item with any child still visible under FilterText stays visible whatever its own
            // name, so the parent of a match is not hidden.
            if (filterableChildren != null && !filterableChildren.AreAllChildrenFiltered(FilterText))
            {
                referenceableViewModel.IsFiltered = false;
            }
            else
            {
                bool nameFiltered = false;

                switch (filterType)
                {
                    case FilterType.Name:
                       // With an empty FilterText nothing is hidden by name. Otherwise the test is
                       // a case-insensitive substring search: "cust" keeps "Customer" (IndexOf 0)
                       // and hides "Orders" (IndexOf -1). An empty name is hidden.
                       nameFiltered = !string.IsNullOrEmpty(FilterText) && (string.IsNullOrEmpty(referenceableViewModel.Name) || referenceableViewModel.Name.IndexOf(FilterText, StringComparison.CurrentCultureIgnoreCase) < 0);
                        break;
                    case FilterType.ScopedName:
                       nameFiltered = !string.IsNullOrEmpty(FilterText) && (string.IsNullOrEmpty(referenceableViewModel.ScopedName) || referenceableViewModel.ScopedName.IndexOf(FilterText, StringComparison.CurrentCultureIgnoreCase) < 0);
                        break;
                }

                bool includeAssetsFiltered = false;
                bool liveTemplateFiltered = false;

                var bimlFileViewModel = referenceableViewModel as IBimlFileViewModel;

                // The two flags only affect items backed by a file. Included-asset filtering hides
                // files emitted as IncludeItem, and template filtering hides asset items whose
                // file has a template.
                if(bimlFileViewModel != null && bimlFileViewModel.BimlFile != null)
                {
                    includeAssetsFiltered = AreIncludedAssetsFiltered && bimlFileViewModel.BimlFile.EmitType == Ixvatro.Flow.FlowFramework.XmlIRDocumentType.IncludeItem;
                    liveTemplateFiltered = AreLiveTemplatesFiltered && bimlFileViewModel.BimlFile.HasTemplate && referenceableViewModel is IAssetViewModel;
                }  

                referenceableViewModel.IsFiltered = nameFiltered || liveTemplateFiltered || includeAssetsFiltered;
            }

            // VisibleCount moves only when the state flips, so running Filter again with the same
            // text leaves the count alone.
            if (cachedIsFilteredState != referenceableViewModel.IsFiltered)
            {
                if (referenceableViewModel.IsFiltered)
                    VisibleCount -= 1;
                else
                    VisibleCount += 1;
            }

            return referenceableViewModel.IsFiltered;
        }
        #endregion

        #region IEditableObject
        public void BeginEdit()
        {
	        // Calling this again while editing overwrites the cache with the current, possibly
	        // edited, Name.
	        _cachedName = Name;
	        IsInEditMode = true;
        }

        [EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
        public void EndEdit()
        {
            // Keeps whatever Name now holds; outside edit mode this does nothing.
            if (IsInEditMode)
            {
                _cachedName = string.Empty;
                IsInEditMode = false;
            }
        }

        public void CancelEdit()
        {
	        if (IsInEditMode)
	        {
		        if (_cachedName != null)
			        Name = _cachedName;
                
                _cachedName = string.Empty;

                IsInEditMode = false;
	        }
        }
        #endregion

        #region Node Refresh Methods
        #region Tri-Selection
        /// <summary>
        /// Works like the base version but pushes values to FilterCollection. UpdatingChildren is
        /// true during the push, so code reacting to a child's change can tell it came from this
        /// parent. The parent is notified only when CanUpdateParent is set, and
        /// UserOnIsTriSelectedChanged is not called here.
        /// </summary>
        public override void SetIsSelected(bool? value, bool updateChildren, bool updateParent)
        {
            if(IsTriSelectedBackingField != value)
            {
                IsTriSelectedBackingField = value;

                if(updateChildren)
                {
                    if(IsTriSelectedBackingField.HasValue)
                    {
                        UpdatingChildren = true;

                        foreach(var child in FilterCollection)
                            child.SetIsSelected(IsTriSelectedBackingField, true, false);

                        UpdatingChildren = false;
	                }
                }

                if(CanUpdateParent)
                {
                    if(updateParent)
                    {
                        var parent = TreeParent as GroupViewModelBase;

                        if(parent != null)
                            parent.VerifyCheckState();
                        else if(TreeParent != null)
                            TreeParent.VerifyCheckState();
                    }
                }

                if(FireIsTriSelectedPropertyChanged)
                    OnPropertyChanged("IsTriSelected");
            }
        }

        /// <summary>
        /// Filtered items count as children too. Example: children true and null give null. A group
        /// with no children keeps its own value, so SetIsSelected sees no change.
        /// </summary>
        public override void VerifyCheckState()
        {
            bool? oldValue = FilterCollection.Count > 0 ? null : IsTriSelected;

            for(int i = 0; i < FilterCollection.Count; i++)
            {
                var curChild = FilterCollection[i] as GroupViewModelBase;
                bool? cur;

                if(curChild != null)
                    cur = curChild.IsTriSelected;
                else
                    cur = FilterCollection[i].IsTriSelected;

		        if(i == 0)
                    oldValue = cur;
                else if(oldValue != cur)
                {
                    oldValue = null;

                    break;
                }
	        }

            SetIsSelected(oldValue, false, true);
        }
        #endregion
        #endregion
    }
}
