/*
 * The references read from markup that are not bound yet, grouped by the file they came from, so a
 * reparsed file can replace just its own group. ResolveAll binds what a symbol table can satisfy
 * and keeps the rest; ResolveHighPriority does the same for the references marked as safe to bind
 * before a merge. The item indexer lists the references an item owns, so a merge can hand them to
 * the surviving item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    public class UnboundReferences : IEnumerable<BindingItem>
    {
        private readonly object _lock = new object();
        private readonly Dictionary<BimlFile, HashSet<BindingItem>> _bindingsByFile = new Dictionary<BimlFile, HashSet<BindingItem>>();
        private readonly HashSet<BindingItem> _bindingsWithoutFile = new HashSet<BindingItem>();

        /// <summary>
        /// True while a resolve pass walks the collection, possibly on a background thread.
        /// </summary>
        public bool UnsafeEnumerationInProgress { get; private set; }

        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _bindingsWithoutFile.Count + _bindingsByFile.Values.Sum(set => set.Count);
                }
            }
        }

        /// <summary>
        /// Gets the references read from bimlFile as a new collection, or replaces them with those
        /// of value.
        /// </summary>
        public UnboundReferences this[BimlFile bimlFile]
        {
            get
            {
                var result = new UnboundReferences();
                foreach (BindingItem bindingItem in this.Where(item => item.BimlFile == bimlFile))
                {
                    result.Add(bindingItem);
                }

                return result;
            }

            set
            {
                lock (_lock)
                {
                    if (bimlFile == null)
                    {
                        _bindingsWithoutFile.Clear();
                    }
                    else
                    {
                        _bindingsByFile.Remove(bimlFile);
                    }
                }

                if (value != null)
                {
                    foreach (BindingItem bindingItem in value)
                    {
                        Add(bindingItem);
                    }
                }
            }
        }

        /// <summary>
        /// The references whose property belongs to frameworkItem.
        /// </summary>
        public HashSet<BindingItem> this[IFrameworkItem frameworkItem]
        {
            get { return new HashSet<BindingItem>(this.Where(item => item.ParentItem == frameworkItem)); }
        }

        public void Add(BindingItem bindingItem)
        {
            lock (_lock)
            {
                BimlFile bimlFile = bindingItem.BimlFile;
                if (bimlFile == null)
                {
                    _bindingsWithoutFile.Add(bindingItem);
                    return;
                }

                HashSet<BindingItem> bindings;
                if (!_bindingsByFile.TryGetValue(bimlFile, out bindings))
                {
                    bindings = new HashSet<BindingItem>();
                    _bindingsByFile.Add(bimlFile, bindings);
                }

                bindings.Add(bindingItem);
            }
        }

        public bool Remove(BindingItem bindingItem)
        {
            lock (_lock)
            {
                if (_bindingsWithoutFile.Remove(bindingItem))
                {
                    return true;
                }

                foreach (var pair in _bindingsByFile)
                {
                    if (pair.Value.Remove(bindingItem))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void ResolveAll(SymbolTable symbolTable)
        {
            Resolve(symbolTable, this.ToList());
        }

        /// <summary>
        /// Resolves only the references read from bimlFile.
        /// </summary>
        public void ResolveAll(SymbolTable symbolTable, BimlFile bimlFile)
        {
            Resolve(symbolTable, this.Where(item => item.BimlFile == bimlFile).ToList());
        }

        public void ResolveHighPriority(SymbolTable symbolTable)
        {
            Resolve(symbolTable, this.Where(item => item.IsHighPriority).ToList());
        }

        private void Resolve(SymbolTable symbolTable, IEnumerable<BindingItem> bindingItems)
        {
            UnsafeEnumerationInProgress = true;
            try
            {
                foreach (BindingItem bindingItem in bindingItems)
                {
                    if (bindingItem.Resolve(symbolTable))
                    {
                        Remove(bindingItem);
                    }
                }
            }
            finally
            {
                UnsafeEnumerationInProgress = false;
            }
        }

        public IEnumerator<BindingItem> GetEnumerator()
        {
            lock (_lock)
            {
                return _bindingsWithoutFile.Concat(_bindingsByFile.Values.SelectMany(set => set)).ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
