/*
 * Gives the layout node its naming and reference bookkeeping within the model tree. A set of
 * FrameworkItemReference records which items point at this node: ReferenceCount mirrors that set,
 * DefineSymbol registers the node in its provider's symbol table, and Undefine nulls every
 * referencing property and then unregisters the node. Changes to the scope boundary or scoped-name
 * prefix are pushed down to referenceable descendants. Scoped-name changes refresh the symbol
 * table before any event fires, and scoped-name listeners are held as weak listeners registered
 * with a shared event manager.
 */
namespace Ixvatro.Vivid.Model
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Reflection;
    using Ixvatro.Utility;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.EventListener;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.EventManager;

    /// <content>
    /// .NET objects that extend Model.AST are represented as elements in the BIML schema.  Additionally, .NET
    /// objects that extend the Model.AST have knowledge of where they exist in the hierarchy and are able to programmatically
    /// register their names into the symbol tables of their scope boundaries.
    /// 
    /// In this implementation, each .NET object that extends the model is responsible for:
    /// 
    /// 1) ScopedName: Property that returns the ScopedName of the table layout, scoped by all of the table layout's
    ///    ancestors.  For instance, TableLayoutA could return TableLayoutA.Database.DatabaseA.  Emitting of the Name property
    ///    must be done on the ScopedName property due to the potential for a table layout to belong to multiple scope
    ///    boundaries.  The ScopedName must be notified to the .NET object via NotifyScopedNameChanged().
    /// 
    /// 2) ScopeBoundary: Property that returns the ScopeBoundary of the closest ancestor that is a scope boundary. The
    ///    IScopeBoundary interface should be implemented on any objects that serve as a scope
    ///    boundary (i.e. where new symbol tables can be defined).  The ScopeBoundary must be notified to the .NET object
    ///    via NotifyScopeBoundarySet().
    /// 
    /// 3) ScopeBoundaryScopedName - this should be the concatenation of the ScopedName and the Name, used to determine
    ///    what symbol table to register the object in when it changes scopes.  This is computed, not explicitly stored.
    /// 
    /// 4) DefineSymbol(): Called by the standard framework initialization sequence when an object has become a child of its
    ///    scope boundary.  This method registers the object's name in the appropriate symbol table and may also initialize
    ///    an encapsulated symbol table's ScopeBoundary if the item implements IScopeBoundary.
    /// 
    /// 5) Undefine(): Called before an object is removed from its existing parent.  This undefines the symbol in any references
    ///    that could be impacted by its removal and calls the removal from its symbol table if it is in one.
    ///     
    /// 6) Reference(): Called to identify that a given frameworkItem has a property reference to this item.  References are used
    ///    to verify that it is safe to remove an item from the tree, that unresolved item names need to be redefined when new
    ///    symbols are defined that may match a scoped name, and to identify which references need redefinition when a new ScopedName is provided.
    /// 
    /// 7) Unreference(): Called to deregister a property reference from this object.  Called following Undefine() to remove dead
    ///    references, and used in situations where the property needs redefinition information is recalled.
    /// 
    /// </content>
    public partial class TableLayout : AstNode
    {
        /// <summary>
        /// Created on first use. It keeps each listener so that removal can find and unregister the
        /// same instance.
        /// </summary>
        private List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>> _scopedNameChangedListeners;
        /// <summary>
        /// Kept equal to References.Count by every Reference and Unreference call.
        /// </summary>
        private int _referenceCount;

        /// <summary>
        /// The backing store of the <see cref="ScopedNamePrefix" />.
        /// </summary>
        protected string ScopedNamePrefixBackingStore;
        #pragma warning disable 67

        /// <summary>
        /// Occurs when the scoped name of something in the AST tree has been changed.
        /// </summary>
        public event EventHandler<VulcanPropertyChangedEventArgs> ScopedNameChanged;

        /// <summary>
        /// Occurs when the name of the something in the AST tree is changing.
        /// </summary>
        public event EventHandler<VulcanPropertyChangedEventArgs> NameChanging;
        
        /// <summary>
        /// Occurs when the name of the something in the AST tree has been changed.
        /// </summary>
        public event EventHandler<VulcanPropertyChangedEventArgs> NameChanged;

        /// <summary>
        /// Gets the <see cref="ScopeBoundary" /> for this <see cref="TableLayout" />.
        /// </summary>
        /// <value>The <see cref="ScopeBoundary" /> for this <see cref="TableLayout" />.</value>
        [Browsable(false)]
        public override IScopeBoundary ScopeBoundary
        {
            get
            {
                return base.ScopeBoundary;
            }

            protected set
            {
                // Setting the same boundary again does nothing.
                var oldValue = base.ScopeBoundary;
                if (oldValue != value)
                {
                    base.ScopeBoundary = value;

                    // Names are built as the boundary's scoped name, a dot and Name; a null
                    // boundary gives Name alone. Example: moving from boundary Cube1 to Cube2 with
                    // Name Layout1 compares Cube1.Layout1 with Cube2.Layout1. They differ, so
                    // descendants are notified.
                    string oldScopeBoundaryName = oldValue == null ? Name : oldValue.ScopedName + '.' + Name;
                    string newScopeBoundaryName = value == null ? Name : value.ScopedName + '.' + Name;
                    if (oldScopeBoundaryName != newScopeBoundaryName)
                    {
                        // Every referenceable defined descendant is told, not only direct
                        // children.
                        foreach(var descendant in AllDefinedSuccessors())
                        {
                            var reference = descendant as IReferenceableItem;
                            if (reference != null)
                            {
                                reference.NotifyScopeBoundaryScopedNameChanged(oldScopeBoundaryName, newScopeBoundaryName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ScopedNamePrefix" /> for this <see cref="TableLayout" />.
        /// </summary>
        /// <value>The <see cref="ScopedNamePrefix" /> for this <see cref="TableLayout" />.</value>
        [Browsable(false)]
        public string ScopedNamePrefix
        {
            get
            {
                return ScopedNamePrefixBackingStore;
            }
            protected set
            {
                // Only a different prefix is processed.
                if (ScopedNamePrefixBackingStore != value)
                {
                    // A null prefix on either side falls back to Name. Example: prefix null to
                    // Sales with Name Layout1 compares Layout1 with Sales, so descendants are
                    // notified.
                    string oldScopedName = ScopedNamePrefixBackingStore != null ? ScopedNamePrefixBackingStore : Name;
                    ScopedNamePrefixBackingStore = value;
                    string newScopedName = value != null ? ScopedNamePrefixBackingStore : Name;

                    if (oldScopedName != newScopedName)
                    {
                        foreach (var descendant in AllDefinedSuccessors())
                        {
                            var reference = descendant as IReferenceableItem;
                            if (reference != null)
                            {
                                reference.NotifyScopeBoundaryScopedNameChanged(oldScopedName, newScopedName);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the number of references to the <see cref="TableLayout" />.
        /// </summary>
        /// <value>The number of references to the <see cref="TableLayout" />.</value>
        [Browsable(false)]
        public int ReferenceCount
        {
            get
            {
                return _referenceCount;
            }
            set
            {
                // The ReferenceCount notification is raised only on a real change.
                if (_referenceCount != value)
                {
                    var oldValue = _referenceCount;
                    _referenceCount = value;
                    VulcanOnPropertyChanged("ReferenceCount", oldValue, _referenceCount);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="References" /> to the <see cref="TableLayout" />.
        /// </summary>
        /// <value>The <see cref="References" /> to the <see cref="TableLayout" />.</value>
        [Browsable(false)]
        public HashSet<FrameworkItemReference> References 
        {
            get;
            private set;
        }

        /// <summary>
        /// Registers a reference from the supplied framework item.
        /// </summary>
        /// <param name="frameworkItem">The <see cref="IFrameworkItem" /> to register a reference from.</param>
        /// <param name="propertyName">The property name to identify the reference by.</param>
        /// <returns>A <see cref="bool" /> of true when the reference has been registered successfully.</returns>
        public bool Reference(IFrameworkItem frameworkItem, string propertyName)
        {
            // Duplicates are detected by FrameworkItemReference equality in the HashSet. A
            // repeated registration adds nothing but still returns true, so the result is always
            // true.
            var reference = new FrameworkItemReference(frameworkItem, propertyName, this);
            if(!References.Contains(reference))
            {
                References.Add(reference);
                ReferenceCount = References.Count;
                return true;
            }

            return true;
        }

        /// <summary>
        /// Unregisters a reference from the supplied framework item.
        /// </summary>
        /// <param name="frameworkItem">The <see cref="IFrameworkItem" /> to unregister a reference from.</param>
        /// <param name="propertyName">The property name to identify the reference by.</param>
        /// <returns>A <see cref="bool" /> of true when the reference has been unregistered successfully.</returns>
        public bool Unreference(IFrameworkItem frameworkItem, string propertyName)
        {
            // A null item or property name returns false without touching the set.
            if (frameworkItem != null && propertyName != null)
            {
                var reference = new FrameworkItemReference(frameworkItem, propertyName, this);
                // ReferenceCount is resynced even when nothing was removed.
                bool removed = References.Remove(reference);
                ReferenceCount = References.Count;
                return removed;
            }

            return false;
        }

        /// <summary>
        /// Unregisters all references to the <see cref="TableLayout" /> from the supplied framework item.
        /// </summary>
        /// <param name="frameworkItem">The <see cref="IFrameworkItem" /> to unregister all references from.</param>
        /// <returns>A <see cref="bool" /> of true when the references have been unregistered successfully.</returns>
        public bool Unreference(IFrameworkItem frameworkItem)
        {
            if (frameworkItem != null)
            {
                bool removed = false;
                // Iterates over a snapshot list, because removing from a HashSet while enumerating
                // it throws.
                var references = new List<FrameworkItemReference>(References);
                foreach (var reference in references)
                {
                    if (reference.ReferencingItem == frameworkItem && reference.ReferencedItem == this)
                    {
                        // Once any matching reference has been removed, removed stays true, across
                        // all property names.
                        removed = References.Remove(reference) || removed;
                    }
                }

                ReferenceCount = References.Count;
                return removed;
            }

            return false;
        }

        /// <summary>
        /// Defines the <see cref="TableLayout" />'s <see cref="ScopedName" /> in the <see cref="SymbolTable" />.
        /// </summary>
        /// <returns>A <see cref="bool" /> of true when the symbol has been successfully defined.</returns>
        public bool DefineSymbol()
        {
            // Registration goes to the provider's symbol table. Without a provider or table,
            // nothing is registered and false is returned.
            if (SymbolTableProvider != null && SymbolTableProvider.SymbolTable != null)
            {
                SymbolTableProvider.SymbolTable.Add(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Undefines the <see cref="TableLayout" />'s <see cref="ScopedName" /> in all references and the <see cref="SymbolTable" />.
        /// </summary>
        /// <returns>A <see cref="bool" /> of true when the symbol has been successfully defined.</returns>
        public bool Undefine()
        {
            // The snapshot keeps the loop valid if clearing a referencing property changes
            // References.
            var references = new List<FrameworkItemReference>(References);
            foreach (var reference in references)
            {
                // Each referencing property is found by name through reflection and set to null.
                // It must exist on that item's type as a public settable property, or the call
                // throws.
                var property = reference.ReferencingItem.GetType().GetProperty(reference.PropertyName);
                property.SetValue(reference.ReferencingItem, null, null);                
            }

            // Returns false when there is no provider or table, or when Remove reports that the
            // node was not in the table.
            return SymbolTableProvider != null
                && SymbolTableProvider.SymbolTable != null
                && SymbolTableProvider.SymbolTable.Remove(this);
        }

        /// <summary>
        /// Notifies the <see cref="TableLayout" /> that its scope boundary's name (or one of its scope boundary's ancestor's names) has changed.
        /// </summary>
        /// <param name="oldScopedName">The old scoped name.</param>
        /// <param name="newScopedName">The new scoped name.</param>
        public void NotifyScopeBoundaryScopedNameChanged(string oldScopedName, string newScopedName)
        {
            // Appends this node's name to both boundary names. Example: Cube1 and Cube2 with Name
            // Layout1 give Cube1.Layout1 and Cube2.Layout1.
            string concatenation = '.' + Name;
            OnScopedNameChanged(oldScopedName + concatenation, newScopedName + concatenation);
        }
        
        /// <summary>
        /// Called when the <see cref="ScopedName" /> of the item has been changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected void OnScopedNameChanged(string oldValue, string newValue)
        {
            // The table entry is refreshed before any listener below runs.
            var symbolTableProvider = SymbolTableProvider;
            if(symbolTableProvider != null && symbolTableProvider.SymbolTable != null)
            {
                symbolTableProvider.SymbolTable.NotifyScopedNameChanged(this);
            }

            // Both the property-change infrastructure and the ScopedNameChanged event receive the
            // same old and new values.
            VulcanOnPropertyChanged("ScopedName", oldValue, newValue);
            if (ScopedNameChanged != null) ScopedNameChanged(this, new VulcanPropertyChangedEventArgs("ScopedName", oldValue, newValue));
        }

        /// <summary>
        /// Called when the <see cref="Name" />of the item has been changing.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected void OnNameChanging(string oldValue, string newValue)
        {
            // Raised from the Name setter while the old value is still stored.
            if (NameChanging != null) NameChanging(this, new VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
        }

        /// <summary>
        /// Called when the <see cref="Name" />of the item has been changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected void OnNameChanged(string oldValue, string newValue)
        {
            // Raised from the Name setter after descendants have been notified.
            if (NameChanged != null) NameChanged(this, new VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
        }

        /// <summary>
        /// Adds an event listener to changes in scopedName.
        /// </summary>
        /// <param name="source">The source item.</param>
        /// <param name="handler">The <see cref="EventHandler" /> to receive the event notfication.</param>
        protected void AddScopedNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            // Nothing is registered while change infrastructure is disabled.
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_scopedNameChangedListeners == null)
                {
                    _scopedNameChangedListeners = new List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>>();
                }

                // The listener is both stored locally and registered with
                // ScopedNameChangedEventManager for the source.
                var weakEventListener = new WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>(source, handler);
                _scopedNameChangedListeners.Add(weakEventListener);
                ScopedNameChangedEventManager.AddListener(source, weakEventListener);
            }
        }

        /// <summary>
        /// Removes an event listener to changes in scopedName.
        /// </summary>
        /// <param name="source">The source item.</param>
        /// <param name="handler">The <see cref="EventHandler" /> to receive the event notfication.</param>
        protected void RemoveScopedNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure && _scopedNameChangedListeners != null)
            {
                // Removes the most recently added listener with this source and handler. A pair
                // registered twice needs two removals.
                var weakEventListener = _scopedNameChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
                if (weakEventListener != null)
                {
                    _scopedNameChangedListeners.Remove(weakEventListener);
                    ScopedNameChangedEventManager.RemoveListener(source, weakEventListener);
                }
            }
        }
    }
}
