/*
 * Holds every referenceable item of a model under its scoped name, so references written as names
 * can be resolved to items. Items are kept in definition order and indexed by scoped name; a rename
 * re-indexes the item. Lookups can be narrowed to a type. Changes are announced through
 * CollectionChanged. The static GetSourceToDuplicateDefinitionMappings prepares empty copies of an
 * item and of everything it defines, for the duplicate methods to fill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    public class SymbolTable : IEnumerable<IReferenceableItem>, INotifyCollectionChanged
    {
        private readonly List<IReferenceableItem> _items = new List<IReferenceableItem>();
        private readonly Dictionary<IReferenceableItem, string> _keys = new Dictionary<IReferenceableItem, string>();
        private readonly Dictionary<string, List<IReferenceableItem>> _itemsByName = new Dictionary<string, List<IReferenceableItem>>(StringComparer.Ordinal);

        /// <summary>
        /// Creates an empty table owned by owner, normally the root item.
        /// </summary>
        public SymbolTable(IFrameworkItem owner)
        {
            Owner = owner;
        }

        public IFrameworkItem Owner { get; private set; }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Every defined item that is a type, in definition order.
        /// </summary>
        public IEnumerable<IReferenceableItem> this[Type type]
        {
            get { return _items.Where(type.IsInstanceOfType).ToList(); }
        }

        /// <summary>
        /// The items defined under scopedName, of any type, or null when there are none.
        /// </summary>
        public IEnumerable<IReferenceableItem> this[string scopedName]
        {
            get
            {
                List<IReferenceableItem> items;
                return scopedName != null && _itemsByName.TryGetValue(scopedName, out items) && items.Count > 0 ? items.ToList() : null;
            }
        }

        /// <summary>
        /// The first item defined under scopedName that is a type, or null.
        /// </summary>
        public IReferenceableItem this[Type type, string scopedName]
        {
            get
            {
                List<IReferenceableItem> items;
                return scopedName != null && _itemsByName.TryGetValue(scopedName, out items) ? items.FirstOrDefault(type.IsInstanceOfType) : null;
            }
        }

        /// <summary>
        /// Defines item under its current scoped name; an item already defined is left as it is.
        /// </summary>
        public void Add(IReferenceableItem item)
        {
            if (item == null || _keys.ContainsKey(item))
            {
                return;
            }

            _items.Add(item);
            Index(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        public bool Remove(IReferenceableItem item)
        {
            if (item == null || !_keys.ContainsKey(item))
            {
                return false;
            }

            Unindex(item);
            int index = _items.IndexOf(item);
            _items.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        /// <summary>
        /// Moves a defined item to its new scoped name after a rename.
        /// </summary>
        public void NotifyScopedNameChanged(IReferenceableItem item)
        {
            if (item != null && _keys.ContainsKey(item))
            {
                Unindex(item);
                Index(item);
            }
        }

        /// <summary>
        /// Finds the item a reference named name means when written inside referencingItem: the
        /// name is tried under each enclosing scope boundary, innermost first, and then as a full
        /// scoped name. Only items of type count.
        /// </summary>
        public IReferenceableItem Resolve(IFrameworkItem referencingItem, string name, Type type)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (referencingItem != null)
            {
                foreach (IScopeBoundary boundary in referencingItem.BindingScopeBoundaries())
                {
                    for (IScopeBoundary scope = boundary; scope != null; scope = scope.ScopeBoundary)
                    {
                        var item = this[type, scope.ScopedName + "." + name];
                        if (item != null)
                        {
                            return item;
                        }
                    }
                }
            }

            return this[type, name];
        }

        /// <summary>
        /// Creates, for source and each item it defines below it, an empty item of the same type
        /// (DuplicateHusk) under the copy of its parent, and records source-to-copy pairs in
        /// duplicateMapping. The copy of source itself goes under parentItem.
        /// </summary>
        public static void GetSourceToDuplicateDefinitionMappings(IFrameworkItem source, IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            var queue = new Queue<KeyValuePair<IFrameworkItem, IFrameworkItem>>();
            queue.Enqueue(new KeyValuePair<IFrameworkItem, IFrameworkItem>(source, parentItem));
            while (queue.Count > 0)
            {
                var pair = queue.Dequeue();
                if (pair.Key == null || duplicateMapping.ContainsKey(pair.Key))
                {
                    continue;
                }

                IFrameworkItem copy = pair.Key.DuplicateHusk(pair.Value);
                duplicateMapping[pair.Key] = copy;
                foreach (IFrameworkItem child in pair.Key.DefinedAstNodes())
                {
                    queue.Enqueue(new KeyValuePair<IFrameworkItem, IFrameworkItem>(child, copy));
                }
            }
        }

        public IEnumerator<IReferenceableItem> GetEnumerator()
        {
            return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Index(IReferenceableItem item)
        {
            string key = item.ScopedName ?? string.Empty;
            _keys[item] = key;
            List<IReferenceableItem> items;
            if (!_itemsByName.TryGetValue(key, out items))
            {
                items = new List<IReferenceableItem>();
                _itemsByName.Add(key, items);
            }

            items.Add(item);
        }

        private void Unindex(IReferenceableItem item)
        {
            string key = _keys[item];
            _keys.Remove(item);
            List<IReferenceableItem> items = _itemsByName[key];
            items.Remove(item);
            if (items.Count == 0)
            {
                _itemsByName.Remove(key);
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
    }
}
