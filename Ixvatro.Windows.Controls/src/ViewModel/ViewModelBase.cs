/*
 * Shared base for tree node view models: expansion that spreads to ancestors, selection,
 * visibility, a context menu looked up by resource key, and a three-state check. Setting
 * IsTriSelected copies a definite value down through TreeChildren. It then asks TreeParent to
 * recompute from its own children, which climbs until some level's value stops changing. Event
 * subscriptions go through weak event managers, and each listener is also kept in a per-kind list
 * so the matching Remove call can find it by source and handler, and by property where one was
 * given. Static helpers pull the dragged payload or a header item out of WPF drag-and-drop
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.EventListener;
using Ixvatro.Utility.EventManager;

namespace Ixvatro.Windows.Controls.ViewModel
{
    public abstract partial class ViewModelBase : INotifyPropertyChanged, IPropertyChangeNotificationTarget, INotifyItemDeleting
    {
        private bool _selected;
        private bool _expanded;

        private Visibility _visibility;

        /// <summary>
        /// Each list holds the listener objects made by the Add methods for one event kind. A list
        /// stays null until its first Add, which is why every Remove method checks for null before
        /// searching.
        /// </summary>
        private List<PropertyChangedEventListener>                      _propertyChangedListeners;
        private List<CollectionChangedEventListener>                    _collectionChangedListeners;
        private List<VulcanPropertyChangedEventListener>                _singletonPropertyChangedListeners;
        private List<WeakEventListener<ViewModelBase, DeletingEventArgs>> _deletingListeners;
        private Dictionary<PropertyChangedEventListener, string>        _propertyChangedListenerNames;

        /// <summary>
        /// Holds the three-state check: true, false, or null when the children disagree. Subclasses
        /// write it directly to change the value without the propagation done by SetIsSelected.
        /// </summary>
        protected bool? IsTriSelectedBackingField { get; set; }

        /// <summary>
        /// treeParent is null for a root. Only this class can change it, so the upward walks in
        /// IsExpanded and SetIsSelected follow the chain given here.
        /// </summary>
        protected ViewModelBase(ViewModelBase treeParent)
        {
            TreeParent = treeParent;
        }
       
        #region Tree Properties and Commands

	    [Browsable(false)]
	    public ViewModelBase TreeParent { get; private set; }

        [Browsable(false)]
        public bool IsExpanded
        {
            get { return _expanded; }
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // This runs even when the value did not change, so setting true on an expanded
                // node still re-asserts expansion on every ancestor up to the root. Setting false
                // never touches the parent or the children.
                if (_expanded && TreeParent != null)
                    TreeParent.IsExpanded = true;
            }
        }

        [Browsable(false)]
        public bool IsSelected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        #endregion

        [Browsable(false)]
        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                // There is no equality check, so every assignment raises PropertyChanged, even
                // with the same value.
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        [Browsable(false)]
        public string ContextMenuName { get; protected set; }

        [Browsable(false)]
        public virtual ContextMenu ContextMenu
        {
            // FindResource searches the application resources by key and throws when nothing has
            // that key. A resource of another type yields null through the as cast, as does a
            // missing application or an empty name.
            get { return !string.IsNullOrEmpty(ContextMenuName) && Application.Current != null ? 
                                (Application.Current.FindResource(ContextMenuName) as ContextMenu) 
                                : null; }
        }

        #region INotifyPropertyChanged Properties and Methods
	    
        public virtual void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public virtual void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e) { }

        public event PropertyChangedEventHandler PropertyChanged;

	    protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary> Adds the weak event listener. </summary>
        /// <param name="source">       The source. </param>
        /// <param name="handler">      The handler. </param>
        protected void AddWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            if (_propertyChangedListeners == null)
                _propertyChangedListeners = new List<PropertyChangedEventListener>();

            // The list keeps this listener reachable from the view model. Removal later finds it
            // there by source and handler rather than by the listener object.
            var listener = new PropertyChangedEventListener(source, handler);

            _propertyChangedListeners.Add(listener);

            PropertyChangedEventManager.AddListener(source, listener, string.Empty);
        }

        protected void RemoveWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            if (_propertyChangedListeners != null)
            {
                // LastOrDefault picks the most recently added listener with this source and
                // handler, so a pair added twice needs two Remove calls. With no match nothing
                // happens.
                var listener = (from l in _propertyChangedListeners where l.Source == source && l.Handler == handler select l).LastOrDefault();

                if (listener != null)
                {
                    _propertyChangedListeners.Remove(listener);

                    PropertyChangedEventManager.RemoveListener(source, listener, string.Empty);
                }
            }
        }

        protected void AddWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler, string property)
        {
            if (_propertyChangedListeners == null)
                _propertyChangedListeners = new List<PropertyChangedEventListener>();

            var listener = new PropertyChangedEventListener(source, handler);

            _propertyChangedListeners.Add(listener);

            if (_propertyChangedListenerNames == null)
                _propertyChangedListenerNames = new Dictionary<PropertyChangedEventListener, string>();

            _propertyChangedListenerNames[listener] = property;

            PropertyChangedEventManager.AddListener(source, listener, property);
        }

        private bool IsListeningTo(PropertyChangedEventListener listener, string property)
        {
            string name;

            if (_propertyChangedListenerNames == null || !_propertyChangedListenerNames.TryGetValue(listener, out name))
                name = string.Empty;

            return name == property;
        }

        protected void RemoveWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler, string property)
        {
            if (_propertyChangedListeners != null)
            {
                var listener = (from l in _propertyChangedListeners where l.Source == source && l.Handler == handler && IsListeningTo(l, property) select l).LastOrDefault();

                if (listener != null)
                {
                    _propertyChangedListeners.Remove(listener);

                    if (_propertyChangedListenerNames != null)
                        _propertyChangedListenerNames.Remove(listener);

                    PropertyChangedEventManager.RemoveListener(source, listener, property);
                }
            }
        }

        protected void AddWeakEventListener(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler)
        {
            if (_collectionChangedListeners == null)
                _collectionChangedListeners = new List<CollectionChangedEventListener>();

            var listener = new CollectionChangedEventListener(source, handler);

            _collectionChangedListeners.Add(listener);

            CollectionChangedEventManager.AddListener(source, listener);
        }

        protected void RemoveWeakEventListener(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler)
        {
            if (_collectionChangedListeners != null)
            {
                var listener = (from l in _collectionChangedListeners where l.Source == source && l.Handler == handler select l).LastOrDefault();

                if (listener != null)
                {
                    _collectionChangedListeners.Remove(listener);

                    CollectionChangedEventManager.RemoveListener(source, listener);
                }
            }
        }
        
        /// <summary> Adds the weak event listener. </summary>
        /// <param name="source">       The source. </param>
        /// <param name="handler">      The handler. </param>
        protected void AddWeakEventListener(IVulcanNotifyPropertyChanged source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (_singletonPropertyChangedListeners == null)
                _singletonPropertyChangedListeners = new List<VulcanPropertyChangedEventListener>();

            var listener = new VulcanPropertyChangedEventListener(source, handler);

            _singletonPropertyChangedListeners.Add(listener);

            SingletonPropertyChangedEventManager.AddListener(source, listener);
        }

        /// <summary> Removes the weak event listener. </summary>
        /// <param name="source">       The source. </param>
        /// <param name="handler">      The handler. </param>
        protected void RemoveWeakEventListener(IVulcanNotifyPropertyChanged source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (_singletonPropertyChangedListeners != null)
            {
                var listener = (from l in _singletonPropertyChangedListeners where l.Source == source && l.Handler == handler select l).LastOrDefault();

                if (listener != null)
                {
                    _singletonPropertyChangedListeners.Remove(listener);

                    SingletonPropertyChangedEventManager.RemoveListener(source, listener);
                }
            }
        }
        #endregion

        #region INotifyItemDeleting Members

        protected void AddWeakEventListener(ViewModelBase source, EventHandler<DeletingEventArgs> handler)
        {
            if (_deletingListeners == null)
                _deletingListeners = new List<WeakEventListener<ViewModelBase, DeletingEventArgs>>();

            var listener = new WeakEventListener<ViewModelBase, DeletingEventArgs>(source, handler);

            _deletingListeners.Add(listener);

            // Subscribes weakly to source's ItemDeleting event. The overload below removes the
            // last listener added for the same source and handler.
            ItemDeletingEventManager.AddListener(source, listener);
        }

        protected void RemoveWeakEventListener(ViewModelBase source, EventHandler<DeletingEventArgs> handler)
        {
            if (_deletingListeners != null)
            {
                var listener = (from l in _deletingListeners where l.Source == source && l.Handler == handler select l).LastOrDefault();

                if (listener != null)
                {
                    _deletingListeners.Remove(listener);

                    ItemDeletingEventManager.RemoveListener(source, listener);
                }
            }
        }

        #region INotifyItemDeleting 

        /// <summary>
        /// By default deletion is allowed and Delete does nothing; subclasses override both.
        /// </summary>
        public virtual bool CanDelete()
        {
            return true;
        }

        public virtual void Delete()
        {

        }

        public event EventHandler<DeletingEventArgs> ItemDeleting;

        /// <summary>
        /// Raises ItemDeleting with empty arguments, which reaches listeners registered through the
        /// ViewModelBase overload of AddWeakEventListener.
        /// </summary>
        public virtual void Deleting()
        {
            if (ItemDeleting != null)
                ItemDeleting(this, new DeletingEventArgs());
        }
        #endregion
        #endregion

        #region Drop Management

        /// <summary>
        /// Returns None for any data, target type and performDrop value, so nodes refuse drops
        /// unless a subclass overrides this.
        /// </summary>
        public virtual DragDropEffects DropDataObject(IDataObject dataObject, Type targetObjectType, bool performDrop)
        {
            return DragDropEffects.None;
        }

        #endregion

        #region Helper Methods
       
        /// <summary>
        /// Returns the control's Header cast to T. Returns null when the control is null or its
        /// header is not a T.
        /// </summary>
        public static T GetHeaderItem<T>(HeaderedItemsControl headeredControl) where T : class
        {
            if (headeredControl != null)
                return headeredControl.Header as T;
            else
                return default(T);
        }

        public static object GetDraggedObject(IDataObject dataObject)
        {
            // dataObject must be non-null. The first format, in the order GetFormats returns them,
            // whose GetData is non-null gives the result; if none does, the result is null.
            var formats = dataObject.GetFormats();

            if (formats.Length > 0)
            {
                foreach (var format in formats)
                {
                    var result = dataObject.GetData(format);

                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        public static T GetDraggedObject<T>(IDataObject dataObject)
        {
            // Only typeof(T) is tried as a format; otherwise the default of T is returned, which
            // is null for reference types.
            if (dataObject.GetDataPresent(typeof(T)))
                return (T)dataObject.GetData(typeof(T));
            
            return default(T);
        }
        #endregion

        #region Node Refresh Methods
	    #region Tri-Selection
        /// <summary>
        /// These are the children used by the tri-state logic here. When null, UpdateChildren and
        /// VerifyCheckState do nothing.
        /// </summary>
        [Browsable(false)]
        protected IEnumerable<ViewModelBase> TreeChildren { get; set; }

        /// <summary>
        /// IsTriSelected change notices are raised only while this is true; UpdateIsTriSelected
        /// raises one on demand.
        /// </summary>
        [Browsable(false)]
        public bool FireIsTriSelectedPropertyChanged { get; set; }

        [Browsable(false)]
        public bool? IsTriSelected 
        { 
            get { return IsTriSelectedBackingField; } 
            set { SetIsSelected(value, true, true); } 
        }

        /// <summary>
        /// An unchanged value does nothing, and that is what ends the back-and-forth calls with
        /// VerifyCheckState. A definite value is copied down with updateParent false, so children
        /// never call back up mid-walk. Null is never pushed down because it only describes mixed
        /// children. Example: checking a parent of A and B sets A and B true, then the parent's own
        /// TreeParent recomputes.
        /// </summary>
        public virtual void SetIsSelected(bool? value, bool updateChildren, bool updateParent)
        {
            if(IsTriSelectedBackingField != value)
            {
                IsTriSelectedBackingField = value;

                if(updateChildren)
                {
                    if(IsTriSelectedBackingField.HasValue)
                        UpdateChildren();
                }

                if(updateParent)
                {
                    // Both branches call the virtual VerifyCheckState. A group parent recomputes
                    // from its FilterCollection, and any other parent from its TreeChildren.
                    var parent = TreeParent as GroupViewModelBase;

                    if(parent != null)
                        parent.VerifyCheckState();
                    else if(TreeParent != null)
                        TreeParent.VerifyCheckState();
                }

                if(FireIsTriSelectedPropertyChanged)
                    OnPropertyChanged("IsTriSelected");

                // This runs after propagation and notification, so an override sees the final
                // state of children and parents.
                UserOnIsTriSelectedChanged();
            }
        }

        protected virtual void UserOnIsTriSelectedChanged() { }

        private void UpdateChildren()
        {
            if(TreeChildren != null)
            {
                foreach(var child in TreeChildren)
                    child.SetIsSelected(IsTriSelectedBackingField, true, false);
            }
        }

        public void UpdateIsTriSelected()
        {
            OnPropertyChanged("IsTriSelected");
        }

        /// <summary>
        /// The result is the common child value, or null if any differ. Example: children true,
        /// true, false give null; true, true give true. With no children the current value is kept,
        /// so SetIsSelected sees no change and stops. The result is applied with updateChildren
        /// false, so children keep their values, and with updateParent true, so recomputation
        /// climbs.
        /// </summary>
        public virtual void VerifyCheckState()
        {
            if(TreeChildren != null)
            {
                bool? oldValue = TreeChildren.Count() > 0 ? null : IsTriSelected;

                for(int i = 0; i < TreeChildren.Count(); i++)
                {
                    var curChild = TreeChildren.ElementAt(i) as GroupViewModelBase;
                    bool? cur;

                    if(curChild != null)
                        cur = curChild.IsTriSelected;
                    else
                        cur = TreeChildren.ElementAt(i).IsTriSelected;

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
        }
        #endregion
        #endregion
    }
}
