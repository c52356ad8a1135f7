/*
 * Keeps a tree of model nodes in step with its file, scope and validation state. Setting
 * ParentItem looks up the nearest IScopeBoundary ancestor and raises ScopeBoundaryChanged when
 * that changes. Validation calls adjust per-property severity counts, and the string indexer
 * reports the worst severity to bound views. Each node starts with a placeholder XML element,
 * which EmitAllXml swaps for one named by GetXObjectName. Duplication is left to derived types,
 * while merging only reparents unbound items. The Add and Remove helpers register wrapper
 * listeners with weak event managers and keep each wrapper so the same one can be unregistered
 * later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.EventManager;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.EventListener;
using Ixvatro.Utility.Graph;
using System.Windows;
using System.Collections.Specialized;


namespace Ixvatro.Vivid.Model
{
    /// <summary>
    /// Abstract root of the node hierarchy. Derived types must override GetXObjectName and the
    /// Duplicate family, because the versions here return null or throw.
    /// </summary>
    [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/VividCubeModel.xsd"), AstDoNotEmitXmlSchemaType]
    public abstract class AstNode : VulcanNotifyPropertyChanged, IFrameworkItem, IXObjectMappingProvider, IValidationInfo, IDataErrorInfo, IPropertyChangeNotificationTarget
    {
        #region Fields

        #region Event

        /// <summary>
        /// Raised by OnScopeBoundaryChanged whenever the ScopeBoundary setter stores a different
        /// value. It fires after the general property-changed notification for "ScopeBoundary".
        /// </summary>
        public event EventHandler<VulcanPropertyChangedEventArgs> ScopeBoundaryChanged;

        #endregion
        #region Private

        private BimlFile _bimlFile;
        private IFrameworkItem _parentItem;
        private IScopeBoundary _scopeBoundary;
        /// <summary>
        /// Maps a property name to its counts of ValidationError, ValidationWarning and
        /// ValidationInfo entries. It is created on the first increment and set back to null once
        /// every property's counts return to zero, so a null map means nothing is recorded.
        /// </summary>
        private Dictionary<string, Dictionary<Severity, int>> _errorDictionary;
        /// <summary>
        /// Totals across all properties, kept in step with _errorDictionary by the increment and
        /// decrement methods through the ErrorCount, WarningCount and MessageCount setters.
        /// </summary>
        private int _errorCount = 0;
        private int _warningCount = 0;
        private int _messageCount = 0;

        /// <summary>
        /// The four listener lists are created lazily on the first Add call and stay null until
        /// then. The Remove methods check for null first.
        /// </summary>
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parseableChangedListeners;
        private List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>> _scopeBoundaryChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parsePendingChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _fromTemplateChangedListeners;

        #endregion
        #region Protected
        /// <summary>
        /// When true, changing ParentItem leaves ScopeBoundary as it is instead of recomputing it
        /// from the new ancestors.
        /// </summary>
        protected bool IsScopeImported;
        #endregion
        #region Hidden

        /// <summary>
        /// Receives NotifySingletonPropertyChanged calls whenever a validation-driven property
        /// change is raised. It may be null, in which case those forwards are skipped.
        /// </summary>
        [Browsable(false)]
        public IPropertyChangeNotificationTarget PropertyChangeNotificationTarget { get; set; }

        #endregion

        #endregion
        #region Properties


        public override bool IsAstNodeReadOnly
        {
            // With no BimlFile the node is editable. With a file that is not in-memory-only, the
            // node is read-only when the file cannot be parsed, a parse is pending, or it has a
            // template. For example, a parseable file with no pending parse and no template gives
            // false.
            get { return this.BimlFile != null && !this.BimlFile.IsInMemoryOnly && (!this.BimlFile.IsParseable || this.BimlFile.IsParsePending || this.BimlFile.HasTemplate); }
        }

        [Browsable(false)]
        public BimlFile BimlFile
        {
            get { return _bimlFile; }
            set
            {
                // Notifies only when the reference actually changes, passing both the old and new
                // file to listeners.
                if (_bimlFile != value)
                {
                    BimlFile oldValue = _bimlFile;
                    _bimlFile = value;
                    VulcanOnPropertyChanged("BimlFile", oldValue, _bimlFile);
                }
            }
        }

        [Browsable(false), AstUndoIneligibleProperty]
        public XObjectMapping BoundXObject { get; set; }
        /// <summary>
        /// When set, the count setters store new values without raising change notifications, and
        /// the indexer always returns an empty string.
        /// </summary>
        [Browsable(false), AstUndoIneligibleProperty]
        public bool ForceDisableIncrementalChangeTracking { get; set; }
        /// <summary>
        /// Created once in InitializeAstNode with a private setter, so it is never null for
        /// DefinedAstNodes to enumerate.
        /// </summary>
        public IList<IFrameworkItem> UserDefinedItems { get; private set; }

        [Browsable(false)]
        public IFrameworkItem ParentItem
        {
            get { return _parentItem; }
            set
            {
                if (_parentItem != value)
                {
                    IFrameworkItem oldValue = _parentItem;
                    _parentItem = value;
                    VulcanOnPropertyChanged("ParentItem", oldValue, _parentItem);

                    // FirstParent starts at the new parent, so a node that is itself an
                    // IScopeBoundary still takes its boundary from an ancestor. The lookup runs
                    // only when this node's own parent changes. If no ancestor qualifies, the
                    // boundary becomes null.
                    if (IsScopeImported == false)
                        ScopeBoundary = this.FirstParent<IScopeBoundary>();
                }
            }
        }
        [Browsable(false)]
        public virtual IScopeBoundary ScopeBoundary
        {
            get { return _scopeBoundary; }
            protected set
            {
                if (_scopeBoundary != value)
                {
                    IScopeBoundary oldValue = _scopeBoundary;
                    _scopeBoundary = value;
                    VulcanOnPropertyChanged("ScopeBoundary", oldValue, _scopeBoundary);
                    // The generic notification is raised first and the dedicated event second, so
                    // listeners on either path see the new value already stored.
                    OnScopeBoundaryChanged(oldValue, _scopeBoundary);
                }
            }
        }
        [Browsable(false)]
        public ISymbolTableProvider SymbolTableProvider
        {
            // Unlike ScopeBoundary, this search includes the node itself, and it is recomputed on
            // every read rather than cached.
            get { return FirstThisOrParent<ISymbolTableProvider>(); }
        }

        #endregion
        #region Initialize

        protected AstNode()
        {
            InitializeAstNode();
            // The element named "Placeholder" marks XML that has not been emitted yet. EmitAllXml
            // recognises that name and replaces the element.
            BoundXObject = new XObjectMapping(new XElement("Placeholder"));
            ParentItem = null;
        }

        protected AstNode(IFrameworkItem parentItem)
        {
            InitializeAstNode();
            BoundXObject = new XObjectMapping(new XElement("Placeholder"));
            // Assigning through the setter triggers the scope-boundary lookup. IsScopeImported is
            // still false at this point, so the boundary is always computed from the given parent.
            ParentItem = parentItem;

            // The node inherits its file from the parent, which feeds IsAstNodeReadOnly. With a
            // null parent, BimlFile stays null.
            if(parentItem != null)
                BimlFile = parentItem.BimlFile;
        }

        #endregion

        #region Utility Methods

        protected void OnScopeBoundaryChanged(IScopeBoundary oldValue, IScopeBoundary newValue)
        {
            // Reads the event into no local copy, so a handler removed by another thread between
            // the check and the call is not guarded against here.
            if (ScopeBoundaryChanged != null) // Directly subscribed, no scoped boundary filtering. Since this class represents the lowest level of scope boundary (property changes in descendant scope boundaries will not trigger this event form them), we simply need to pass on the event.
            {
                ScopeBoundaryChanged(this, new VulcanPropertyChangedEventArgs("ScopeBoundary", oldValue, newValue));
            }
        }
        /// <summary>
        /// Performs a manual call of the OnPropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property to fire the event for.</param>
        public void OnPropertyChanged(string propertyName)
        {
            // Does not trigger validation

            // Use reflection to get the underlying object value, 
            // since there might not be an event handler for
            // the old value.
            System.Reflection.PropertyInfo pInfo = this.GetType().GetProperty(propertyName);
            // GetProperty returns null when no public property has this name, and then no
            // notification is raised at all. This matters for validation entries keyed by names
            // that are not real properties.
            if (pInfo != null)
            {
                object oldValue = pInfo.GetValue(this, null);
                // The current value is passed as both old and new, so listeners learn that the
                // property changed without seeing a different value. This is enough to make
                // bindings re-query the property or the indexer.
                VulcanOnPropertyChanged(propertyName, oldValue, oldValue);
            }
        }
        protected void OnNotificationTargetPropertyChanged(string propertyName)
        {
            // Forwards under the same property name. It runs independently of OnPropertyChanged,
            // so it still fires when the reflection lookup finds no property.
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        #endregion

        #region Methods

        #region Utility Methods

        /// <summary>
        /// This node does nothing with single-property notifications it receives as a target.
        /// </summary>
        public void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public virtual void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // Not bubbled up by default
            // Override for target-specific processing
        }

        public virtual void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
        }

        public virtual void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Looks up the set of still-unbound binding items recorded for the source item. These
            // are the only children this base method moves over.
            HashSet<BindingItem> unboundItems = unboundReferences[frameworkItem];

            // Combining the XML of the source with this node's XML is delegated to the engine's
            // MergeBoundXObjects. It happens only when the caller asks for it.
            if(mergeBoundXObjects)
                Ixvatro.Flow.FlowFramework.Engine.Utility.MergeBoundXObjects(frameworkItem, this);

            // Only re-map and update parents for unbound items as bound ones will be automatically updated after merge is complete.
            foreach (BindingItem unboundItem in unboundItems)
            {
                // Reparenting each unbound item runs its ParentItem setter, which also recomputes
                // that item's scope boundary under this node.
                unboundItem.ParentItem = this;
            }
        }

        public virtual void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
        }

        public virtual void EmitXmlForProperty(string propertyName, int index)
        {
        }

        public virtual void EmitAllXml(BimlFileManager bimlFileManager)
        {
            // The cast assumes the bound object is an element. A missing element or the
            // placeholder from the constructor is replaced, while any real element already emitted
            // is left untouched. The base GetXObjectName returns null, so a derived type must
            // supply a name for this replacement.
            if (BoundXObject.XObject == null || ((XElement)BoundXObject.XObject).Name == XName.Get("Placeholder"))
            {
                BoundXObject.XObject = new XElement(GetXObjectName());
            }
        }

        public string EmitAllXml()
        {
            // Passes a null file manager, so overrides must accept null here.
            EmitAllXml(null);
            // Returns the text of whatever element is bound after emission, including children an
            // override may have added.
            return BoundXObject.XObject.ToString();
        }

        /// <summary>
        /// Adds a listener to a source FlowObject to be notified of ParseableChanged events.
        /// </summary>
        /// <param name="source">Source object that will raise ParseableChanged events.</param>
        /// <param name="handler">EventHandler to be notified.</param>
        protected void AddParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            // When DisableAllChangedEventInfrastructure is set, nothing is registered or tracked,
            // so a later Remove has nothing to find.
            if (DisableAllChangedEventInfrastructure)
                return;

            if (_parseableChangedListeners == null)
                _parseableChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();

            // The manager is given this wrapper rather than the raw handler, so the wrapper must
            // be kept in the list for Remove to hand the same instance back.
            WeakEventListener<IFlowFileChanged, EventArgs> weakListener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
            _parseableChangedListeners.Add(weakListener);
            ParseableChangedEventManager.AddListener(source, weakListener);
        }

        /// <summary>
        /// Removes an event handler that was added with AddParseableChangedEventListener
        /// </summary>
        /// <param name="source">FlowObject recieving events.</param>
        /// <param name="handler">EventHandler to be removed.</param>
        protected void RemoveParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (DisableAllChangedEventInfrastructure)
                return;

            if (_parseableChangedListeners != null)
            {
                // Matches on both source and handler and takes the most recently added wrapper. If
                // the same pair was added twice, each Remove call unregisters one wrapper, newest
                // first. A pair that was never added is ignored.
                WeakEventListener<IFlowFileChanged, EventArgs> weakListener = _parseableChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
                if (weakListener != null)
                {
                    _parseableChangedListeners.Remove(weakListener);
                    ParseableChangedEventManager.RemoveListener(source, weakListener);
                }
            }
        }

        /// <summary>
        /// Adds a listener to a source FlowObject to be notified of ScopeBoundaryChanged events.
        /// </summary>
        /// <param name="source">Source object that will raise ScopeBoundaryChanged events.</param>
        /// <param name="handler">EventHandler to be notified.</param>
        protected void AddScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            // Follows the same pattern as the parseable listeners, but through
            // ScopeBoundaryChangedEventManager. The source here is an IFrameworkItem, such as
            // another node raising ScopeBoundaryChanged.
            if (DisableAllChangedEventInfrastructure)
                return;

            if (_scopeBoundaryChangedListeners == null)
                _scopeBoundaryChangedListeners = new List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>>();

            WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs> weakListener = new WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>(source, handler);
            _scopeBoundaryChangedListeners.Add(weakListener);
            ScopeBoundaryChangedEventManager.AddListener(source, weakListener);
        }

        /// <summary>
        /// Removes an event handler that was added with AddScopeBoundaryChangedEventListener
        /// </summary>
        /// <param name="source">FlowObject recieving events.</param>
        /// <param name="handler">EventHandler to be removed.</param>
        protected void RemoveScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (DisableAllChangedEventInfrastructure)
                return;

            if (_scopeBoundaryChangedListeners != null)
            {
                // Removes the newest matching wrapper from both the local list and the manager, so
                // the two stay consistent. An unmatched pair is ignored.
                WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs> weakListener = _scopeBoundaryChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
                if (weakListener != null)
                {
                    _scopeBoundaryChangedListeners.Remove(weakListener);
                    ScopeBoundaryChangedEventManager.RemoveListener(source, weakListener);
                }
            }
        }

        /// <summary>
        /// Adds a listener to a source FlowObject to be notified of ParsePendingChanged events.
        /// </summary>
        /// <param name="source">Source object that will raise ParsePendingChanged events.</param>
        /// <param name="handler">EventHandler to be notified.</param>
        protected void AddParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            // Same pattern as the other listeners, routed through ParsePendingChangedEventManager.
            if (DisableAllChangedEventInfrastructure)
                return;

            if (_parsePendingChangedListeners == null)
                _parsePendingChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();

            WeakEventListener<IFlowFileChanged, EventArgs> weakListener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
            _parsePendingChangedListeners.Add(weakListener);
            ParsePendingChangedEventManager.AddListener(source, weakListener);
        }

        /// <summary>
        /// Removes an event handler that was added with AddParsePendingChangedEventListener
        /// </summary>
        /// <param name="source">FlowObject recieving events.</param>
        /// <param name="handler">EventHandler to be removed.</param>
        protected void RemoveParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (DisableAllChangedEventInfrastructure)
                return;

            if (_parsePendingChangedListeners != null)
            {
                // Removes the newest wrapper matching the source and handler from both the local
                // list and the manager.
                WeakEventListener<IFlowFileChanged, EventArgs> weakListener = _parsePendingChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
                if (weakListener != null)
                {
                    _parsePendingChangedListeners.Remove(weakListener);
                    ParsePendingChangedEventManager.RemoveListener(source, weakListener);
                }
            }
        }

        /// <summary>
        /// Adds a listener to a source FlowObject to be notified of FromTemplateChanged events.
        /// </summary>
        /// <param name="source">Source object that will raise FromTemplateChanged events.</param>
        /// <param name="handler">EventHandler to be notified.</param>
        protected void AddFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            // Same pattern as the other listeners, routed through FromTemplateChangedEventManager.
            if (DisableAllChangedEventInfrastructure)
                return;

            if (_fromTemplateChangedListeners == null)
                _fromTemplateChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();

            WeakEventListener<IFlowFileChanged, EventArgs> weakListener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
            _fromTemplateChangedListeners.Add(weakListener);
            FromTemplateChangedEventManager.AddListener(source, weakListener);
        }

        /// <summary>
        /// Removes an event handler that was added with AddFromTemplateChangedEventListener
        /// </summary>
        /// <param name="source">FlowObject recieving events.</param>
        /// <param name="handler">EventHandler to be removed.</param>
        protected void RemoveFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (DisableAllChangedEventInfrastructure)
                return;

            if (_fromTemplateChangedListeners != null)
            {
                // Removes the newest wrapper matching the source and handler from both the local
                // list and the manager.
                WeakEventListener<IFlowFileChanged, EventArgs> weakListener = _fromTemplateChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
                if (weakListener != null)
                {
                    _fromTemplateChangedListeners.Remove(weakListener);
                    FromTemplateChangedEventManager.RemoveListener(source, weakListener);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the defined child items of this node.
        /// </summary>
        /// <returns>A new collection holding the user defined items.</returns>
        public virtual VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Builds a fresh collection on every call, so callers can add to or remove from it
            // without changing UserDefinedItems.
            VulcanCollection<IFrameworkItem> definedItems = new VulcanCollection<IFrameworkItem>();
            foreach (IFrameworkItem userDefinedItem in UserDefinedItems)
            {
                definedItems.Add(userDefinedItem);
            }
            return definedItems;
        }

        /// <summary>
        /// Walks the nodes below this one breadth first, with DefinedAstNodes as the child selector,
        /// so each node's override of DefinedAstNodes decides what counts as a successor.
        /// </summary>
        public IEnumerable<IFrameworkItem> AllDefinedSuccessors()
        {
            return new GraphEnumerable<IFrameworkItem, IFrameworkItem>(this, GraphSearchAlgorithm.BreadthFirst, item => item.DefinedAstNodes());
        }

        /// <summary>
        /// Must be overridden by all derived types.  Provides a mechanism for pushing and pulling underlying xobject representation of BimlElement
        /// </summary>
        /// <returns></returns>
        public virtual XName GetXObjectName()
        {
            return null;
        }
        /// <summary>
        /// Duplicates the object into an AstNode without copying the defined tree node, and returns that instance.
        /// Do not call this method unless you are sure you actually want / need to duplicate a special case object.
        /// e.g. unless you are >>100%<< sure the object is both the TypeAttribute and TreeAttribute then it needs Duplicate as well as DuplicateHusk 
        /// </summary>
        /// <param name="parentItem">Parent for the new instance.</param>
        /// <returns>A new instance of object, without copying the underlying defined tree node.</returns>
        public virtual IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Always throws in this base class. Each concrete type must override it.
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Gets all child IScopeBoundary items.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Yields exactly one element, the boundary found from the ancestors, and that element
            // is null when no ancestor is an IScopeBoundary.
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        #region Validation

        /// <summary>
        /// Method to be called to cause this node to validate itself.
        /// </summary>
        /// <param name="validationReporter">A validation reporter object that will be responsible
        /// for actually reporting any validation errors / warnings that are encountered.</param>
        public virtual void Validate(ValidationReporter validationReporter)
        {
        }

        #region IDataErrorInfo

        /// <summary>
        /// Increments the error count associated with the given
        /// propertyname based on the provided severity
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="severity"></param>
        public void IncrementValidationSeverityCount(string propertyName, Severity severity)
        {
            // Validation entries without a property name are not counted at all, so they never
            // change the totals.
            if (string.IsNullOrEmpty(propertyName))
                return;

            if (_errorDictionary == null)
                _errorDictionary = new Dictionary<string, Dictionary<Severity, int>>();

            // All three severities start at zero, so later reads of the indexer and
            // TryCleanupDictionary can index any of them without a missing-key error.
            if (!_errorDictionary.ContainsKey(propertyName))
            {
                Dictionary<Severity, int> dict = new Dictionary<Severity, int>();
                dict.Add(Severity.ValidationError, 0);
                dict.Add(Severity.ValidationWarning, 0);
                dict.Add(Severity.ValidationInfo, 0);
                _errorDictionary.Add(propertyName, dict);
            }

            // Severities other than the three seeded ones fail this check and are ignored, leaving
            // every count unchanged.
            if (_errorDictionary[propertyName].ContainsKey(severity))
            {
                int oldCount = _errorDictionary[propertyName][severity];
                _errorDictionary[propertyName][severity]++;

                // The total is changed through its setter, which raises ErrorCount, WarningCount
                // or MessageCount changes unless incremental tracking is disabled.
                switch (severity)
                {
                    case Severity.ValidationError:
                        ErrorCount++;
                        break;
                    case Severity.ValidationWarning:
                        WarningCount++;
                        break;
                    case Severity.ValidationInfo:
                        MessageCount++;
                        break;
                }

                // Notifies only on the step from zero to one. For example, two errors reported on
                // "Name" raise one change for "Name" (on the first), while the totals change
                // twice.
                if (oldCount == 0)
                {
                    OnPropertyChanged(propertyName);
                    OnNotificationTargetPropertyChanged(propertyName);
                }
            }
        }

        /// <summary>
        /// Decrements the error count associated with the given
        /// propertyname based on the provided severity
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="severity"></param>
        public void DecrementValidationSeverityCount(string propertyName, Severity severity)
        {
            // Acts only when an entry for this property and severity exists. Decrementing a
            // property that was never incremented changes nothing.
            if (_errorDictionary != null && !string.IsNullOrEmpty(propertyName) &&
                _errorDictionary.ContainsKey(propertyName) &&
                _errorDictionary[propertyName].ContainsKey(severity))
            {
                int oldCount = _errorDictionary[propertyName][severity];
                _errorDictionary[propertyName][severity]--;

                switch (severity)
                {
                    case Severity.ValidationError:
                        ErrorCount--;
                        break;
                    case Severity.ValidationWarning:
                        WarningCount--;
                        break;
                    case Severity.ValidationInfo:
                        MessageCount--;
                        break;
                }

                // Mirrors the increment rule: the notification fires only when this severity's
                // count drops from one to zero.
                if (oldCount == 1)
                {
                    OnPropertyChanged(propertyName);
                    OnNotificationTargetPropertyChanged(propertyName);
                }
                // Runs after the notification, so the entry may disappear here. For example, a
                // single error on "Name" removed leaves all three counts at zero, so the entry and
                // possibly the whole map are dropped.
                TryCleanupDictionary(propertyName);
            }
        }

        /// <summary>
        /// The caller guarantees that the entry exists. Dropping the empty map lets later lookups
        /// stop at the null check.
        /// </summary>
        private void TryCleanupDictionary(string propertyName)
        {
            if (_errorDictionary[propertyName][Severity.ValidationError] == 0 &&
                _errorDictionary[propertyName][Severity.ValidationWarning] == 0 &&
                _errorDictionary[propertyName][Severity.ValidationInfo] == 0)
            {
                _errorDictionary.Remove(propertyName);
                if (_errorDictionary.Count == 0)
                {
                    _errorDictionary = null;
                }
            }
        }

        /// <summary>
        /// Error count is the total number of validation errors associated with this object.
        /// </summary>
        [Browsable(false)]
        public int ErrorCount
        {
            get { return _errorCount; }
            protected set
            {
                // The value is always stored when it differs, but notifications are skipped while
                // ForceDisableIncrementalChangeTracking is set.
                if (_errorCount != value)
                {
                    _errorCount = value;
                    if (!ForceDisableIncrementalChangeTracking)
                    {
                        OnPropertyChanged("ErrorCount");
                        OnNotificationTargetPropertyChanged("ErrorCount");
                    }
                }
            }
        }

        /// <summary>
        /// Warning count is the total number of validation warnings associated with this object.
        /// </summary>
        [Browsable(false)]
        public int WarningCount
        {
            get { return _warningCount; }
            protected set
            {
                // Same rule as ErrorCount: the value is always stored, and notification is
                // suppressed while incremental tracking is disabled.
                if (_warningCount != value)
                {
                    _warningCount = value;
                    if (!ForceDisableIncrementalChangeTracking)
                    {
                        OnPropertyChanged("WarningCount");
                        OnNotificationTargetPropertyChanged("WarningCount");
                    }
                }
            }
        }

        /// <summary>
        /// Message count is the total number of severity.Info messages associated with this object.
        /// </summary>
        [Browsable(false)]
        public int MessageCount
        {
            get { return _messageCount; }
            protected set
            {
                // Same rule as ErrorCount: the value is always stored, and notification is
                // suppressed while incremental tracking is disabled.
                if (_messageCount != value)
                {
                    _messageCount = value;
                    if (!ForceDisableIncrementalChangeTracking)
                    {
                        OnPropertyChanged("MessageCount");
                        OnNotificationTargetPropertyChanged("MessageCount");
                    }
                }
            }
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Returns a string value indicating the most severe error currently present
        /// on a given property.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        [Browsable(false)]
        public string this[string propertyName]
        {
            get
            {
                // Reports nothing while tracking is disabled or when the property has no recorded
                // entries.
                if (!ForceDisableIncrementalChangeTracking && _errorDictionary != null &&
                    !string.IsNullOrEmpty(propertyName) && _errorDictionary.ContainsKey(propertyName))
                {
                    // Errors take priority over warnings, and ValidationInfo counts are never
                    // reported. For example, 1 error and 3 warnings give the ValidationError
                    // member name, while 0 errors and 1 warning give the ValidationWarning name.
                    if (_errorDictionary[propertyName][Severity.ValidationError] > 0)
                        return Enum.GetName(typeof(Severity), Severity.ValidationError);
                    else if (_errorDictionary[propertyName][Severity.ValidationWarning] > 0)
                        return Enum.GetName(typeof(Severity), Severity.ValidationWarning);
                }
                return string.Empty;
            }
        }

        [Browsable(false)]
        public string Error
        {
            // The whole-object error text is always empty, so only per-property results come from
            // the indexer.
            get { return string.Empty; }
        }

        #endregion

        #endregion

        #region FlowTreeNavigation

        /// <summary>
        /// Gets the distance this node is from the ancestor node given.
        /// </summary>
        /// <param name="relative">The ancestor node</param>
        /// <returns>
        /// Returns a value greater than or equal to zero if the given node is a direct ancestor.
        /// Returns -1 otherwise.
        /// </returns>
        public int AncestorDistance(IFrameworkItem relative)
        {
            // Reads relative.TreeDepth straight away, so relative must not be null.
            int distance = 0;

            // Both depths count the node itself. For example, a root node has depth 1 and its
            // child has depth 2.
            int headTreeDepth = this.TreeDepth;
            int searchTreeDepth = relative.TreeDepth;

            IFrameworkItem head = this;
            IFrameworkItem searchNode = relative;

            // standardize the relative depths
            while (headTreeDepth > searchTreeDepth)
            {
                headTreeDepth--;
                distance++;
                head = head.ParentItem;
            }
            while (searchTreeDepth > headTreeDepth)
            {
                searchTreeDepth--;
                searchNode = searchNode.ParentItem;
            }

            // now start at a standardize depth and traverse up to find the nearest ancestor.
            while (head != searchNode)
            {
                distance++;
                head = head.ParentItem;
                searchNode = searchNode.ParentItem;
            }

            return head == relative ? distance : -1;
        }

        /// <summary>
        /// Searches this node's ancestors to find the nearest node of the type specified.
        /// </summary>
        /// <typeparam name="TAstNode">The type of node to look for.</typeparam>
        /// <returns>Returns the nearest ancestor node of the type specified.</returns>
        public TAstNode FirstParent<TAstNode>() where TAstNode : class
        {
            // Starts at the parent, so this node is never returned even when it matches. A node
            // without a parent gets null.
            return ParentItem == null ? null : ParentItem.FirstThisOrParent<TAstNode>(null);
        }

        /// <summary>
        /// Searches this node's ancestors to find the nearest node of the type specified that declares a specific type's attribute.
        /// </summary>
        /// <typeparam name="TAstNode">The type of node to look for.</typeparam>
        /// <param name="attributeType">The attribute that must be declared on the found ancestor.</param>
        /// <returns></returns>
        public TAstNode FirstParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            // Same as the overload above, but a match must also pass the attribute check in
            // FirstThisOrParent.
            return ParentItem == null ? null : ParentItem.FirstThisOrParent<TAstNode>(attributeType);
        }

        /// <summary>
        /// Searches this node and its ancestors to find the first of the type specified.
        /// </summary>
        /// <typeparam name="TAstNode"></typeparam>
        /// <returns></returns>
        public TAstNode FirstThisOrParent<TAstNode>() where TAstNode : class
        {
            return FirstThisOrParent<TAstNode>(null);
        }

        /// <summary>
        /// Gets the depth of the tree at this node. Node attached to the object
        /// </summary>
        public int TreeDepth
        {
            get
            {
                // Walks ParentItem links up to the root, counting every node including this one.
                // For example, a node under a parent under a root has depth 3.
                int depth = 0;

                IFrameworkItem searchNode = this;
                while (searchNode != null)
                {
                    depth++;
                    searchNode = searchNode.ParentItem;
                }

                return depth;
            }
        }

        /// <summary>
        /// Returns true if this node is an ancestor to node in question.
        /// </summary>
        /// <param name="ancestor"></param>
        /// <returns></returns>
        public bool IsDirectAncestor(IFrameworkItem ancestor)
        {
            // The check starts with this node, so passing the node itself returns true. Passing
            // null returns false, because the loop stops before comparing against null.
            IFrameworkItem headAncestor = this;
            while (headAncestor != null)
            {
                if (headAncestor == ancestor)
                    return true;

                headAncestor = headAncestor.ParentItem;
            }

            return false;
        }

        /// <summary>
        /// Searches this node and upward to ancestors to find the first of type specificed, declaraing the type attribute given.
        /// </summary>
        /// <typeparam name="TAstNode"></typeparam>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        public TAstNode FirstThisOrParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            IFrameworkItem headAncestor = this;
            while (headAncestor != null)
            {
                // Stops at the nearest match. When attributeType is given, a type match that fails
                // the HasProperty check on its runtime type is skipped and the climb continues
                // upward.
                if (headAncestor is TAstNode)
                {
                    if (attributeType == null || headAncestor.GetType().HasProperty(attributeType))
                    {
                        return headAncestor as TAstNode;
                    }
                }
                headAncestor = headAncestor.ParentItem;
            }

            // Returns null when no node up to the root matches.
            return null;
        }

        #endregion

        #endregion

        #region Other

        private void InitializeAstNode()
        {
            UserDefinedItems = new List<IFrameworkItem>();
        }

        /// <summary>
        /// Duplicates the object into an AstNode with the defined tree node copied, and returns that instance.
        /// This is the method overrides need to implemented.
        /// </summary>
        /// <returns>An instance of this object, with the defined tree node copied.</returns>
        public virtual IFrameworkItem Duplicate()
        {
            // Each overload in this family always throws in the base class. Concrete types must
            // override the overloads they use.
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Duplicates the object into an AstNode with the defined tree node copied, and returns that instance.
        /// This is the method overrides need to implemented.
        /// </summary>
        /// <param name="duplicateMapping">A dictionary to register any object(s) that are lost but useful duing the binding stage,
        /// for example when properties are changed to point at the new duplicated objects.</param>
        /// <returns>An instance of this object, with the defined tree node copied.</returns>
        public virtual IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Duplicates the object into an AstNode with the defined tree node copied, and returns that instance.
        /// Do not call this method unless you are sure you actually want / need to duplicate the defined tree node.
        /// </summary>
        /// <param name="parentItem">Parent for the new instance.</param>
        /// <returns>A new instance of this object, with the defined tree node copied.</returns>
        public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Duplicates the object into an AstNode with the defined tree node copied, and returns that instance.
        /// Do not call this method unless you are sure you actually want / need to duplicate the defined tree node.
        /// </summary>
        /// <param name="parentItem">Parent for the new instance.</param>
        /// <param name="duplicateMapping">Mapping for duplicate object.</param>
        /// <returns>A new instance of this object, with the defined tree node copied.</returns>
        public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Duplicates the object into the given target item.
        /// Do not call this method unless you are sure you actually want / need to duplicate the defined tree node.
        /// </summary>
        /// <param name="targetItem">The target item to duplicate into.</param>
        /// <param name="duplicateMapping">Mapping for duplicate object.</param>
        public virtual void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Accepts any AstNode subtype as the target and rejects null with an ArgumentException
            // rather than a null reference failure.
            if (targetItem == null || !typeof(AstNode).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Only renames the target's XML element to this node's element name via
            // XmlEmitter.ChangeXObjectName. When this node has no XML, nothing changes. The cast
            // assumes this node's bound object is an element.
            if (this.BoundXObject.XObject != null)
                targetItem.BoundXObject.XObject = XmlEmitter.ChangeXObjectName(targetItem.BoundXObject.XObject, ((XElement)this.BoundXObject.XObject).Name);
        }


        #endregion
    }
}
