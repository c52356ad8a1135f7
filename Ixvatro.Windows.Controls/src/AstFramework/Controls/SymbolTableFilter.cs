/*
 * Keeps an observable list of symbol table items that are of TargetType, lie in a scope permitted
 * relative to ScopingFrameworkItem, and, when UniquePropertyName is set, have a value of that
 * property that no other visible item has. Changing any filter property rebuilds the result
 * through ReloadItemsFromSymbolTable, which works out the permitted boundaries, sorts matches into
 * scratch collections and merges them into SymbolTableItems. Between reloads, table collection
 * events add and remove single items. Property-change handlers on tracked items move an item
 * between the visible list and a hidden set as its unique value starts or stops colliding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Windows.Controls.AstFramework.Controls
{
    /// <summary>
    /// The <see cref="SymbolTableFilter"/> is used to pull only those items from a <see cref="SymbolTable"/> that
    /// match a certain <see cref="PermittedScope"/> and match a certain <see cref="TargetType"/> when referred to
    /// a <see cref="ScopingFrameworkItem"/>.
    /// </summary>
    public class SymbolTableFilter : DependencyObject
    {
        /// <summary>
        /// Boundaries whose direct members pass the scope test; rebuilt on every reload from
        /// ScopingFrameworkItem and PermittedScope.
        /// </summary>
        private readonly HashSet<IScopeBoundary> _permittedScopeBoundaries;
        /// <summary>
        /// Items that passed the type and scope checks but were kept out of SymbolTableItems
        /// because their unique value matched a visible item's; they stay subscribed so a later
        /// change can show them.
        /// </summary>
        private readonly HashSet<IFrameworkItem> _hiddenSymbolTableItems;
        /// <summary>
        /// Scratch list for a reload, kept in table order so the first item with a given unique
        /// value is the one that stays visible.
        /// </summary>
        private readonly Collection<IFrameworkItem> _reloadedSymbolTableItems;
        /// <summary>
        /// Scratch set of duplicates found during a reload, merged into _hiddenSymbolTableItems at
        /// the end.
        /// </summary>
        private readonly HashSet<IFrameworkItem> _reloadedHiddenSymbolTableItems;

        /// <summary>
        /// The <see cref="SymbolTableItems"/> which match the <see cref="PermittedScope"/> and <see cref="TargetType"/>
        /// from the <see cref="SymbolTableItems"/> and relative to the <see cref="ScopingFrameworkItem"/>.
        /// </summary>
        public ObservableCollection<IFrameworkItem> SymbolTableItems { get; private set; }

        /// <summary>
        /// Creates a new <see cref="SymbolTableFilter"/>.
        /// </summary>
        public SymbolTableFilter()
        {
            // The public list is only created here and edited afterwards, so bindings to it never
            // need to be remade.
            SymbolTableItems = new ObservableCollection<IFrameworkItem>();
            _hiddenSymbolTableItems = new HashSet<IFrameworkItem>();
            _permittedScopeBoundaries = new HashSet<IScopeBoundary>();
            _reloadedHiddenSymbolTableItems = new HashSet<IFrameworkItem>();
            _reloadedSymbolTableItems = new Collection<IFrameworkItem>();
        }

        /// <summary>
        /// The <see cref="PermittedScope"/> for items in the <see cref="SymbolTable"/>, used to determine
        /// whether allowed items are immediate descendants of the scoping item (<c>PermittedScopes.Current</c>),
        /// all parents of the scoping item (<c>PermittedScopes.Parent</c>), or the
        /// immediate scope plus all parents (<c>PermittedScopes.CurrentAndParents</c>).
        /// </summary>
        public PermittedScope PermittedScope
        {
            get { return (PermittedScope)GetValue(PermittedScopesProperty); }
            set { SetValue(PermittedScopesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="SymbolTable"/> from which only allowed items will be pulled into the <see cref="SymbolTableItems"/>.
        /// </summary>
        public SymbolTable SymbolTable
        {
            get { return (SymbolTable)GetValue(SymbolTableProperty); }
            set { SetValue(SymbolTableProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="TargetType"/> of the items in the <see cref="SymbolTable"/> which are allowed in this collection.
        /// </summary>
        public Type TargetType
        {
            get { return (Type)GetValue(TargetTypeProperty); }
            set { SetValue(TargetTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="ScopingFrameworkItem"/> which will scope allowed items from the <see cref="SymbolTable"/>.
        /// </summary>
        public IFrameworkItem ScopingFrameworkItem
        {
            get { return (IFrameworkItem)GetValue(ScopingFrameworkItemProperty); }
            set { SetValue(ScopingFrameworkItemProperty, value); }
        }

        /// <summary>
        /// Name of a public property looked up on TargetType by reflection; when set, only one
        /// visible item per value is kept, and null counts as a value.
        /// </summary>
        public string UniquePropertyName
        {
            get { return (string)GetValue(UniquePropertyNameProperty); }
            set { SetValue(UniquePropertyNameProperty, value); }
        }

        /// <summary>
        /// <see cref="DependencyProperty"/> for <see cref="PermittedScope"/>.
        /// </summary>
        public static readonly DependencyProperty PermittedScopesProperty =
            DependencyProperty.Register("PermittedScope", typeof(PermittedScope), typeof(SymbolTableFilter),
            new FrameworkPropertyMetadata(PermittedScope.All, OnReloadItemsFromSymbolTable));

        /// <summary>
        /// <see cref="DependencyProperty"/> for <see cref="SymbolTable"/>
        /// </summary>
        public static readonly DependencyProperty SymbolTableProperty =
            DependencyProperty.Register("SymbolTable", typeof(SymbolTable), typeof(SymbolTableFilter),
            new FrameworkPropertyMetadata(null, OnSymbolTableChanged));

        /// <summary>
        /// <see cref="DependencyProperty"/> for <see cref="TargetType"/>
        /// </summary>
        public static readonly DependencyProperty TargetTypeProperty =
            DependencyProperty.Register("TargetType", typeof(Type), typeof(SymbolTableFilter),
            new FrameworkPropertyMetadata(null, OnReloadItemsFromSymbolTable));

        /// <summary>
        /// <see cref="DependencyProperty"/> for <see cref="ScopingFrameworkItem"/>
        /// </summary>
        public static readonly DependencyProperty ScopingFrameworkItemProperty =
            DependencyProperty.Register("ScopingFrameworkItem", typeof(IFrameworkItem), typeof(SymbolTableFilter),
            new FrameworkPropertyMetadata(null, OnReloadItemsFromSymbolTable));

        public static readonly DependencyProperty UniquePropertyNameProperty =
            DependencyProperty.Register("UniquePropertyName", typeof(string), typeof(SymbolTableFilter),
            new FrameworkPropertyMetadata(null, OnReloadItemsFromSymbolTable));

        /// <summary>
        /// Shared callback for PermittedScope, TargetType, ScopingFrameworkItem and
        /// UniquePropertyName; each can change which items pass, so the whole result is recomputed.
        /// </summary>
        private static void OnReloadItemsFromSymbolTable(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            var stFilter = o as SymbolTableFilter;
            if (stFilter == null)
                return;

            stFilter.ReloadItemsFromSymbolTable();
        }

        private static void OnSymbolTableChanged(DependencyObject o,
           DependencyPropertyChangedEventArgs e)
        {
            var stFilter = o as SymbolTableFilter;
            if (stFilter == null)
                return;

            // The old table is unhooked first so its later events cannot edit a result built from
            // the new table.
            var oldSymbolTable = e.OldValue as SymbolTable;
            if (oldSymbolTable != null)
                oldSymbolTable.CollectionChanged -= stFilter.SymbolTable_CollectionChanged;

            // The reload runs before the new table is hooked, so the initial fill comes from
            // enumeration, not events; with a null table it empties both the visible list and the
            // hidden set.
            stFilter.ReloadItemsFromSymbolTable();

            var newSymbolTable = e.NewValue as SymbolTable;
            if (newSymbolTable != null)
                newSymbolTable.CollectionChanged += stFilter.SymbolTable_CollectionChanged;
        }

        /// <summary>
        /// Applies incremental table changes: a Reset drops everything, removed items lose their
        /// handler only if they were visible or hidden here, and added items must be assignable to
        /// TargetType before the scope and uniqueness checks.
        /// </summary>
        void SymbolTable_CollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                ClearSymbolTableItems();
            }
            if (e.OldItems != null)
            {
                foreach (IFrameworkItem frameworkItem in e.OldItems)
                {
                    // Removal from the visible list is tried first; the hidden set is searched
                    // only when the item was not visible.
                    if (SymbolTableItems.Remove(frameworkItem) || _hiddenSymbolTableItems.Remove(frameworkItem))
                        frameworkItem.PropertyChanged -= TrackedFrameworkItem_PropertyChanged;
                }
                ReevaluateHiddenSymbolTableItems();
            }
            if (e.NewItems != null)
            {
                foreach (IFrameworkItem frameworkItem in e.NewItems)
                {
                    // A null TargetType admits nothing, as a reload does; instances of derived
                    // types pass because they are assignable to the base.
                    if (TargetType != null && TargetType.IsAssignableFrom(frameworkItem.GetType()))
                    {
                        AddToSymbolTableItems(frameworkItem);
                    }
                }
            }
        }

        /// <summary>
        /// Reading UniquePropertyName and the reevaluation both go through Dispatcher.Invoke,
        /// because dependency property values may only be read on the thread that owns this object.
        /// Any exception is swallowed, leaving the item where it was.
        /// </summary>
        void TrackedFrameworkItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var frameworkItem = sender as IFrameworkItem;
                if (frameworkItem != null)
                {
                    string uniquePropertyName = null;
                    Dispatcher.Invoke(new Action(() => { uniquePropertyName = UniquePropertyName; }));
                    // Only a change to the configured property can alter uniqueness; other
                    // property changes are ignored.
                    if (e.PropertyName == uniquePropertyName)
                    {
                        Dispatcher.Invoke(new Action(() => { ReevaluateUniquePropertyName(frameworkItem); ReevaluateHiddenSymbolTableItems(); }));
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// Rebuilds from scratch: recompute boundaries, detach handlers from all tracked items,
        /// sort the table's TargetType items into the scratch collections, then merge. Handlers
        /// must be detached before sorting, because sorting subscribes again and a later detach
        /// would strip those new subscriptions.
        /// </summary>
        public void ReloadItemsFromSymbolTable()
        {
            // Boundaries must be current before IsPermittedScope is called for each item.
            ResetPermittedScopeBoundaries();
            RemoveSymbolTableItemsPropertyChangedHandlers();
            _reloadedSymbolTableItems.Clear();
            _reloadedHiddenSymbolTableItems.Clear();
            if (SymbolTable != null && TargetType != null)
            {
                foreach (var kv in SymbolTable[TargetType])
                {
                    AddToReloadedSymbolTableItems(kv);
                }
            }
            SynchronizeReloadedSymbolTableItems();
        }

        /// <summary>
        /// Each item is compared only with earlier visible ones. Example: values a, b, a give two
        /// visible items, and the second a is hidden; two null values also collide.
        /// </summary>
        void AddToReloadedSymbolTableItems(IFrameworkItem frameworkItem)
        {
            if (IsPermittedScope(frameworkItem))
            {
                if (!string.IsNullOrWhiteSpace(UniquePropertyName))
                {
                    bool hiddenBecauseNameNotUnique = false;
                    // GetProperty finds public properties of TargetType, inherited ones included;
                    // every item is read through this PropertyInfo.
                    var property = TargetType.GetProperty(UniquePropertyName);
                    var frameworkItemPropertyValue = property.GetValue(frameworkItem, null);
                    if (frameworkItemPropertyValue == null)
                    {
                        if (_reloadedSymbolTableItems.Any(item => property.GetValue(item, null) == null))
                            hiddenBecauseNameNotUnique = true;
                    }
                    else
                    {
                        // Equals is called on the new item's value, so strings and boxed value
                        // types compare by content.
                        if (_reloadedSymbolTableItems.Any(item => frameworkItemPropertyValue.Equals(property.GetValue(item, null))))
                            hiddenBecauseNameNotUnique = true;
                    }
                    if (!hiddenBecauseNameNotUnique)
                        _reloadedSymbolTableItems.Add(frameworkItem);
                    else
                        _reloadedHiddenSymbolTableItems.Add(frameworkItem);
                    // Hidden items are subscribed too, so changing one away from the collision can
                    // bring it back through ReevaluateUniquePropertyName.
                    frameworkItem.PropertyChanged += TrackedFrameworkItem_PropertyChanged;
                }
                else
                    _reloadedSymbolTableItems.Add(frameworkItem);
            }
        }

        /// <summary>
        /// Merges with per-item edits instead of Clear, so surviving items are never removed and
        /// re-added and observers see only the actual differences.
        /// </summary>
        void SynchronizeReloadedSymbolTableItems()
        {
            // Remove symboltableitems no longer in result
            for (int i = SymbolTableItems.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps the remaining indices valid after each RemoveAt.
                if (!_reloadedSymbolTableItems.Contains(SymbolTableItems[i]))
                    SymbolTableItems.RemoveAt(i);
            }

            // Add new item
            foreach (var item in _reloadedSymbolTableItems)
            {
                // New items are appended, so survivors keep their positions and only newcomers
                // follow table order.
                if (!SymbolTableItems.Contains(item))
                    SymbolTableItems.Add(item);
            }

            // Intersect then union leaves the hidden set equal to the reloaded one: items no
            // longer hidden drop out and new ones are added.
            _hiddenSymbolTableItems.IntersectWith(_reloadedHiddenSymbolTableItems);
            _hiddenSymbolTableItems.UnionWith(_reloadedHiddenSymbolTableItems);
        }

        /// <summary>
        /// The start is the scoping item itself when it is an IScopeBoundary, otherwise its
        /// enclosing boundary. Example: start B inside A inside root R gives {B} for Current, {A,
        /// R} for Parent and {B, A, R} for CurrentAndParents; All adds only B. With no scoping item
        /// or boundary the set stays empty.
        /// </summary>
        void ResetPermittedScopeBoundaries()
        {
            _permittedScopeBoundaries.Clear();
            if (ScopingFrameworkItem != null)
            {
                var boundary = ScopingFrameworkItem as IScopeBoundary ??
                                ScopingFrameworkItem.ScopeBoundary;
                if (boundary != null)
                {
                    if (PermittedScope == PermittedScope.All || PermittedScope == PermittedScope.Current ||
                        PermittedScope == PermittedScope.CurrentAndParents)
                    {
                        _permittedScopeBoundaries.Add(boundary);
                    }

                    if (PermittedScope != PermittedScope.Current)
                    {
                        boundary = boundary.ScopeBoundary;
                        while (boundary != null)
                        {
                            if (PermittedScope == PermittedScope.Parent ||
                                PermittedScope == PermittedScope.CurrentAndParents)
                            {
                                _permittedScopeBoundaries.Add(boundary);
                            }

                            boundary = boundary.ScopeBoundary;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All admits everything; otherwise the item's boundary must be in the set, and items with
        /// no boundary pass for every scope except Current. Example: with Parent and start B inside
        /// A, an item in A passes, one in B fails, and an unscoped one passes.
        /// </summary>
        public bool IsPermittedScope(IFrameworkItem frameworkItem)
        {
            return (PermittedScope == PermittedScope.All ||
                _permittedScopeBoundaries.Contains(frameworkItem.ScopeBoundary) ||
                PermittedScope != PermittedScope.Current &&
                frameworkItem.ScopeBoundary == null);
        }

        /// <summary>
        /// Counterpart of AddToReloadedSymbolTableItems for table events: uniqueness is judged
        /// against the live visible list, so a newcomer matching a visible item goes to the hidden
        /// set.
        /// </summary>
        void AddToSymbolTableItems(IFrameworkItem frameworkItem)
        {
            if (IsPermittedScope(frameworkItem))
            {
                if (!string.IsNullOrWhiteSpace(UniquePropertyName))
                {
                    bool hiddenBecauseNameNotUnique = false;
                    var property = TargetType.GetProperty(UniquePropertyName);
                    var frameworkItemPropertyValue = property.GetValue(frameworkItem, null);
                    if (frameworkItemPropertyValue == null)
                    {
                        if (SymbolTableItems.Any(item => property.GetValue(item, null) == null))
                            hiddenBecauseNameNotUnique = true;
                    }
                    else
                    {
                        if (SymbolTableItems.Any(item => frameworkItemPropertyValue.Equals(property.GetValue(item, null))))
                            hiddenBecauseNameNotUnique = true;
                    }
                    if (!hiddenBecauseNameNotUnique)
                        SymbolTableItems.Add(frameworkItem);
                    else
                        _hiddenSymbolTableItems.Add(frameworkItem);
                    frameworkItem.PropertyChanged += TrackedFrameworkItem_PropertyChanged;
                }
                else
                    SymbolTableItems.Add(frameworkItem);
            }
        }

        /// <summary>
        /// Compares the changed item with every other visible item. A colliding item is hidden even
        /// if it was visible; a unique one is shown again at the end of the list. Example: visible
        /// X with a and Y with b; when Y changes to a, Y is hidden and X stays.
        /// </summary>
        void ReevaluateUniquePropertyName(IFrameworkItem frameworkItem)
        {
            if (!string.IsNullOrWhiteSpace(UniquePropertyName))
            {
                bool hiddenBecauseNameNotUnique = false;
                var property = TargetType.GetProperty(UniquePropertyName);
                var frameworkItemPropertyValue = property.GetValue(frameworkItem, null);
                if (frameworkItemPropertyValue == null)
                {
                    if (SymbolTableItems.Any(item => item != frameworkItem && property.GetValue(item, null) == null))
                        hiddenBecauseNameNotUnique = true;
                }
                else
                {
                    if (SymbolTableItems.Any(item => item != frameworkItem && frameworkItemPropertyValue.Equals(property.GetValue(item, null))))
                        hiddenBecauseNameNotUnique = true;
                }
                if (!hiddenBecauseNameNotUnique)
                {
                    if (!SymbolTableItems.Contains(frameworkItem))
                    {
                        SymbolTableItems.Add(frameworkItem);
                        _hiddenSymbolTableItems.Remove(frameworkItem);
                    }
                }
                else
                {
                    _hiddenSymbolTableItems.Add(frameworkItem);
                    SymbolTableItems.Remove(frameworkItem);
                }
            }
        }

        /// <summary>
        /// Checks every hidden item again against the visible list, showing those whose value no
        /// longer collides.
        /// </summary>
        private void ReevaluateHiddenSymbolTableItems()
        {
            foreach (var hiddenItem in _hiddenSymbolTableItems.ToList())
                ReevaluateUniquePropertyName(hiddenItem);
        }

        /// <summary>
        /// Detaches the handler from every visible and hidden item, before a reload resubscribes
        /// and before a reset clears.
        /// </summary>
        void RemoveSymbolTableItemsPropertyChangedHandlers()
        {
            foreach (IFrameworkItem item in SymbolTableItems)
                item.PropertyChanged -= TrackedFrameworkItem_PropertyChanged;
            foreach (IFrameworkItem item in _hiddenSymbolTableItems)
                item.PropertyChanged -= TrackedFrameworkItem_PropertyChanged;
        }

        /// <summary>
        /// Handlers are detached while the collections still hold the items, since clearing first
        /// would lose the references needed to unsubscribe.
        /// </summary>
        void ClearSymbolTableItems()
        {
            RemoveSymbolTableItemsPropertyChangedHandlers();
            SymbolTableItems.Clear();
            _hiddenSymbolTableItems.Clear();
        }
    }
}
