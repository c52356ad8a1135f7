/*
 * View model for a dialog that edits a virtual dimension's list of child cube items on a working
 * copy. The constructor copies the dimension's caption and children, so edits touch only the copy
 * until OkExecute replaces the dimension's children with it. CancelExecute only sets Close. Adding
 * an item whose Name is already in the copy throws from the collection-changed handler. Close
 * raises PropertyChanged, while Finished is raised only through OnFinished.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using Ixvatro.Vivid.ViewModel;
using Ixvatro.Vivid.PresentationEngine;

namespace Ixvatro.Vivid.Dialogs
{
    public class EditVirtualDimensionViewModel : INotifyPropertyChanged
    {
        public EditVirtualDimensionViewModel(VirtualDimensionCacheViewModel dimensionCacheViewModel)
        {
            this._virtualDimensionCacheViewModel = dimensionCacheViewModel;
            this.Name = _virtualDimensionCacheViewModel.Caption;
            // The ObservableCollection constructor copies the items into a new list, so the
            // dimension's own list is untouched until OK.
            _virtualChildren = new ObservableCollection<CubeItemCacheViewModel>(_virtualDimensionCacheViewModel.VirtualChildren);
            // The handler is attached after the copy, so duplicates already present in the source
            // list are not checked.
            VirtualChildren.CollectionChanged += new NotifyCollectionChangedEventHandler(VirtualChildren_CollectionChanged);

            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
            OkCommand = new PermissionedCommand<object>(OkExecute, OkCanExecute);
        }


        /// <summary>
        /// The handler runs after an addition has already been made, so a new item always matches
        /// itself once, and a second match throws. For example, with children A and B, adding
        /// another B finds B twice. Removals and resets carry no NewItems and return at once.
        /// </summary>
        private void VirtualChildren_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var addingCollection = sender as ObservableCollection<CubeItemCacheViewModel>;
            if (addingCollection == null || e.NewItems == null)
            {
                return;
            }

            foreach (var newItemObj in e.NewItems)
            {
                var newItem = newItemObj as CubeItemCacheViewModel;
                if (newItem != null)
                {
                    // prevent duplicates by identifier - 
                    // unique name, unique key, constant value
                    bool foundItem = false;
                    foreach (var item in addingCollection)
                    {
                        if (item.Name == newItem.Name)
                        {
                            if (foundItem)
                            {
                                throw new CacheViewModelItemNotAddedException("In EditVirtualDimension.  Dupe add attempted.");
                            }
                            foundItem = true;
                        }
                    }
                }
            }
        }



        #region Properties

        private VirtualDimensionCacheViewModel _virtualDimensionCacheViewModel;
        public VirtualDimensionCacheViewModel VirtualDimensionCacheViewModel
        {
            get
            {
                return this._virtualDimensionCacheViewModel;
            }
            set
            {
                // Raises PropertyChanged only when a different instance is assigned; the
                // constructor writes the field directly, so no event fires then.
                if (value != this._virtualDimensionCacheViewModel)
                {
                    this._virtualDimensionCacheViewModel = value;
                    OnPropertyChanged("VirtualDimensionCacheViewModel");
                }
            }
        }

        public ObservableCollection<CubeItemCacheViewModel> VirtualChildren
        {
            get
            {
                return this._virtualChildren;
            }
        }
        private ObservableCollection<CubeItemCacheViewModel> _virtualChildren;

        /// <summary>
        /// Copied from Caption in the constructor; OkExecute does not write it back.
        /// </summary>
        public string Name { get; set; }

        private bool _close;
        /// <summary>
        /// Both OK and Cancel set this to true; assigning the value it already holds raises no
        /// notification.
        /// </summary>
        public bool Close
        {
            get
            {
                return this._close;
            }
            set
            {
                if (this._close != value)
                {
                    this._close = value;
                    OnPropertyChanged("Close");
                }
            }
        }

        #region Commands

        public PermissionedCommand<object> CancelCommand { get; set; }

        public void CancelExecute(object notUsed)
        {
            Close = true;
        }

        public bool CancelCanExecute(object notUsed)
        {
            return true;
        }

        public PermissionedCommand<object> OkCommand { get; set; }

        /// <summary>
        /// The dimension's own VirtualChildren ends up holding exactly the working copy's items, in
        /// the same order.
        /// </summary>
        public void OkExecute(object notUsed)
        {
            // transfer additions and removals
            _virtualDimensionCacheViewModel.VirtualChildren.Clear();
            foreach (var child in this.VirtualChildren)
            {
                _virtualDimensionCacheViewModel.VirtualChildren.Add(child);
            }

            Close = true;
        }

        public bool OkCanExecute(object notUsed)
        {
            return true;
        }
        #endregion
        #endregion

        #region Events

        #region Completed
        /// <summary>
        /// Raises the Finished event.
        /// </summary>
        public void OnFinished()
        {
            if (Finished != null)
                Finished(this, new EventArgs());

        }

        public event EventHandler Finished;
        #endregion

        /// <summary>
        /// Implement INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoke INotifyPropertyChanged
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion //Events
    }
}
