/*
 * Gives dimension caches view models whose overlay state comes from their children, with
 * write-enabled passed through. Virtual dimensions also mirror the cache's virtual child list as a
 * collection of view models. That collection is built once at construction, then kept in step by
 * collection-change notifications for the "VirtualChildren" property. Each notified add, remove,
 * reset or move becomes an insert, a removal preceded by Deleting, a clear, or a reorder, and
 * selection moves to a neighbouring child.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.Utility;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Vivid.ViewModel
{
    public class DimensionCacheViewModel : DimensionItemCacheViewModel
    {
        public DimensionCacheViewModel(DimensionCache dimensionCache, ViewModelBase logicalParent, ViewModelBase treeParent) : base(dimensionCache, logicalParent, treeParent)
        {
            // Each class in this chain has its own private InitializeViewModel. The base
            // constructor has already run the parent's version, and this call adds the
            // dimension-specific fields on top.
            InitializeViewModel(dimensionCache, logicalParent);
        }

        protected override bool GetIsInOverlay()
        {
            // Replaces the base region-by-name checks: a dimension is in the overlay only when one
            // of its children is.
            return GetAnyChildInOverlay();
        }

        public static DimensionCacheViewModel CreateViewModel(DimensionCache dimensionCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // A virtual cache gets its own view model so its virtual children are mirrored. Any
            // other dimension cache gets the plain view model.
            if (dimensionCache is VirtualDimensionCache)
            {
                return VirtualDimensionCacheViewModel.CreateViewModel(dimensionCache as VirtualDimensionCache, logicalParent, treeParent);
            }
                
            return new DimensionCacheViewModel(dimensionCache, logicalParent, treeParent);
        }

        private void InitializeViewModel(DimensionCache dimensionCache, ViewModelBase logicalParent)
        {
            DimensionCache = dimensionCache;
            ContextMenuName = "DimensionCacheContextMenu";
        }

        [Browsable(false)]
        public DimensionCache DimensionCache { get; private set; }

        [DisplayName("Write Enabled")]
        [Browsable(true)]
        public bool WriteEnabled
        {
            get { return DimensionCache.WriteEnabled; }
            set { DimensionCache.WriteEnabled = value; }
        }
    }

    public class VirtualDimensionCacheViewModel : DimensionCacheViewModel
    {
        public VirtualDimensionCacheViewModel(VirtualDimensionCache virtualDimensionCache, ViewModelBase logicalParent, ViewModelBase treeParent) : base(virtualDimensionCache, logicalParent, treeParent)
        {
            InitializeViewModel(virtualDimensionCache, logicalParent);
        }

        public override bool GetAnyChildInOverlay()
        {
            // A virtual dimension counts as in the overlay when either its ordinary children or
            // its virtual children are.
            if(CheckChildrenInOverlay(Children) || CheckChildrenInOverlay(VirtualChildren))
            {
                return true;
            }
            return false;
        }

        public static VirtualDimensionCacheViewModel CreateViewModel(VirtualDimensionCache virtualDimensionCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return new VirtualDimensionCacheViewModel(virtualDimensionCache, logicalParent, treeParent);
        }

        /// <summary>
        /// Inserts a view model for the new cache item at the position it took in the cache list,
        /// then selects and expands it. Values that are not cube cache items are ignored.
        /// </summary>
        protected void OnAddToVirtualChildren(int index, object value)
        {
            CubeItemCache cubeItem = value as CubeItemCache;

            if (cubeItem != null)
            {
                var child = CreateViewModel(cubeItem, this, this);
                VirtualChildren.Insert(index, child);
                child.IsSelected = true;
                child.IsExpanded = true;
            }
        }

        protected void OnRemoveFromVirtualChildren(object value)
        {
            // The match is by reference to the cache object, because the notification carries the
            // removed cache items rather than view models.
            var child = VirtualChildren.FirstOrDefault(item => item.CubeItemCache == value);

            if (child != null)
            {
                var removedAt = VirtualChildren.IndexOf(child);
                child.Deleting();
                VirtualChildren.Remove(child);

                // Selection moves to the child that slid into the removed slot, or to the new last
                // child when the last one was removed. Example: removing index 2 of three leaves
                // two, so index 1 is selected. Removing the only child gives -1, and nothing is
                // selected.
                if (removedAt >= VirtualChildren.Count)
                {
                    removedAt = VirtualChildren.Count - 1;
                }

                if (removedAt >= 0)
                {
                    VirtualChildren[removedAt].IsSelected = true;
                }
            }
        }

        protected void OnResetVirtualChildren()
        {
            // The loop runs from the end so removals do not shift the indexes still to be visited.
            // Each child gets Deleting before it is removed.
            for (var i = VirtualChildren.Count - 1; i >= 0; i--)
            {
                var virtualChild = VirtualChildren[i];

                if (virtualChild != null)
                {
                    virtualChild.Deleting();
                    VirtualChildren.Remove(virtualChild);
                }
            }
        }

        protected void OnMoveVirtualChildren(int index1, int index2)
        {
            VirtualChildren.Move(index1, index2);
        }

        private void InitializeViewModel(VirtualDimensionCache virtualDimensionCache, ViewModelBase logicalParent)
        {
            VirtualDimensionCache = virtualDimensionCache;
            ContextMenuName = "VirtualDimensionCacheContextMenu";

            // Built once from the cache's current virtual children. Later changes arrive only
            // through NotifyCollectionPropertyChanged.
            VirtualChildren = new ObservableCollection<CubeItemCacheViewModel>();
            foreach (CubeItemCache child in VirtualDimensionCache.VirtualChildren)
            {
                VirtualChildren.Add(CreateViewModel(child, this, this));
            }
        }

        [Browsable(false)]
        public VirtualDimensionCache VirtualDimensionCache { get; private set; }

        [Browsable(true)]
        [DisplayName("Virtual Children")]
        public ObservableCollection<CubeItemCacheViewModel> VirtualChildren
        {
            get;
            private set;
        }

        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // Only changes to the "VirtualChildren" property are mirrored here. The base handler
            // still runs for every property.
            if (propertyName == "VirtualChildren")
            {
                VirtualChildren_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void VirtualChildren_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The index advances per item, so a multi-item add keeps the same order as in
                    // the cache list.
                    var index = e.NewStartingIndex;
                    foreach (var item in e.NewItems)
                    {
                        OnAddToVirtualChildren(index, item);
                        index++;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        OnRemoveFromVirtualChildren(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    OnResetVirtualChildren();
                    break;
                case NotifyCollectionChangedAction.Move:
                    var index1 = e.OldStartingIndex;
                    var index2 = e.NewStartingIndex;
                    OnMoveVirtualChildren(index1, index2);
                    break;
                // Replace removes the old items and inserts the new ones at the same position.
                case NotifyCollectionChangedAction.Replace:
                    foreach (var item in e.OldItems)
                    {
                        OnRemoveFromVirtualChildren(item);
                    }
                    var replaceIndex = e.NewStartingIndex;
                    foreach (var item in e.NewItems)
                    {
                        OnAddToVirtualChildren(replaceIndex, item);
                        replaceIndex++;
                    }
                    break;
            }
        }
    }
}
