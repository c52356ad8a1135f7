/*
 * Supplies the behaviour shared by every model item. A parent link recomputes the nearest
 * enclosing IScopeBoundary when it changes. Ancestor walks find typed parents, tree depth and the
 * distance to a common ancestor, and a breadth-first walk covers defined child items. Validation
 * findings arrive through IncrementValidationSeverityCount and DecrementValidationSeverityCount,
 * which keep per-property tallies in one lazily created dictionary, roll them into ErrorCount,
 * WarningCount and MessageCount, and feed the string indexer used for IDataErrorInfo. XML output
 * starts from a placeholder element that EmitAllXml replaces with one named by GetXObjectName.
 * Four lazily created lists hold the weak listeners this item registers with the file and scope
 * event managers, so each can be found again and removed.
 */
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.EventManager;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.EventListener;
using Ixvatro.Utility.Graph;
using Ixvatro.Utility.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Ixvatro.Flow.FlowFramework.CoreModel
{
    /// <summary>
    /// Abstract root of the item tree; the constructor takes the parent, so every item is linked
    /// into the tree and inherits the parent's BimlFile as it is built.
    /// </summary>
    [AstDoNotEmitXmlSchemaType]
    [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/FlowModel.xsd")]
    public abstract class ProjectBaseItem : VulcanNotifyPropertyChanged, IFrameworkItem, IXObjectMappingProvider, IValidationInfo, IDataErrorInfo, IPropertyChangeNotificationTarget
    {
        /// <summary>
        /// The constructor seeds this with a Placeholder element, so EmitAllXml and DuplicateInto
        /// can read XObject without first checking the mapping for null.
        /// </summary>
        [AstUndoIneligibleProperty]
        [Browsable(false)]
        public XObjectMapping BoundXObject { get; set; }

        private BimlFile _bimlFile;

        [Browsable(false)]
        public BimlFile BimlFile
        {
            // A notice carrying the old and new values is raised only when the reference actually
            // differs, so assigning the same file again is silent.
            get => _bimlFile; set
            {
                if (_bimlFile != value)
                {
                    var oldValue = _bimlFile;
                    _bimlFile = value;
                    VulcanOnPropertyChanged("BimlFile", oldValue, _bimlFile);
                }
            }
        }

        /// <summary>
        /// When true, the count setters still store their values but raise no notices, and the
        /// indexer reports nothing for any property.
        /// </summary>
        [Browsable(false)]
        [AstUndoIneligibleProperty]
        public bool ForceDisableIncrementalChangeTracking { get; set; }

        /// <summary>
        /// Created empty by InitializeAstNode in the constructor; DefinedAstNodes copies it, so the
        /// base successor walk sees exactly these items.
        /// </summary>
        public IList<IFrameworkItem> UserDefinedItems { get; private set; }

        private IFrameworkItem _parentItem;

        [Browsable(false)]
        public IFrameworkItem ParentItem
        {
            // After the change notice, the scope is recomputed as the nearest IScopeBoundary found
            // from the new parent upward, unless IsScopeImported keeps the current one. Because
            // the search starts at the parent, an item never becomes its own boundary, and a root
            // item gets null.
            get => _parentItem; set
            {
                if (_parentItem != value)
                {
                    var oldValue = _parentItem;
                    _parentItem = value;
                    VulcanOnPropertyChanged("ParentItem", oldValue, _parentItem);
                    if (!IsScopeImported)
                    {
                        ScopeBoundary = FirstParent<IScopeBoundary>();
                    }
                }
            }
        }

        private IScopeBoundary _scopeBoundary;
        /// <summary>
        /// The setter is protected, so only this class and derived ones move an item between
        /// scopes; each real change raises the property notice first and then ScopeBoundaryChanged,
        /// both with the old and new boundary.
        /// </summary>
        [Browsable(false)]
        public virtual IScopeBoundary ScopeBoundary
        {
            get => _scopeBoundary; protected set
            {
                if (_scopeBoundary != value)
                {
                    var oldValue = _scopeBoundary;
                    _scopeBoundary = value;
                    VulcanOnPropertyChanged("ScopeBoundary", oldValue, _scopeBoundary);
                    OnScopeBoundaryChanged(oldValue, _scopeBoundary);
                }
            }
        }

        /// <summary>
        /// Computed on every read by climbing from this item, so it follows reparenting without
        /// caching; null when nothing in the chain implements ISymbolTableProvider.
        /// </summary>
        [Browsable(false)]
        public ISymbolTableProvider SymbolTableProvider => FirstThisOrParent<ISymbolTableProvider>();

        /// <summary>
        /// Skips this item and starts the search at ParentItem; a root item gets null.
        /// </summary>
        public TAstNode FirstParent<TAstNode>() where TAstNode : class
        {
            if (ParentItem != null)
            {
                return ParentItem.FirstThisOrParent<TAstNode>(null);
            }
            return default(TAstNode);
        }

        /// <summary>
        /// Same as the overload above, but passes attributeType on so the attribute filter applies
        /// from the parent upward.
        /// </summary>
        public TAstNode FirstParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            if (ParentItem != null)
            {
                return ParentItem.FirstThisOrParent<TAstNode>(attributeType);
            }
            return default(TAstNode);
        }

        public TAstNode FirstThisOrParent<TAstNode>() where TAstNode : class
        {
            return FirstThisOrParent<TAstNode>(null);
        }

        /// <summary>
        /// Counts this item too, so a root has depth 1 and its child depth 2; each read walks the
        /// whole chain up to the root.
        /// </summary>
        public int TreeDepth
        {
            get
            {
                int depth = 0;
                for (IFrameworkItem item = this; item != null; item = item.ParentItem)
                {
                    depth++;
                }
                return depth;
            }
        }

        /// <summary>
        /// Compares by reference and starts at this item, so an item counts as its own ancestor; a
        /// null argument gives false because the loop ends before reaching null.
        /// </summary>
        public bool IsDirectAncestor(IFrameworkItem ancestor)
        {
            for (IFrameworkItem item = this; item != null; item = item.ParentItem)
            {
                if (item == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the number of steps from this item up to relative when relative is this item or
        /// one of its ancestors: a direct parent gives 1. Gives -1 when relative is not an ancestor.
        /// </summary>
        public int AncestorDistance(IFrameworkItem relative)
        {
            int distance = 0;
            int thisDepth = TreeDepth;
            int relativeDepth = relative.TreeDepth;
            IFrameworkItem thisItem = this;
            IFrameworkItem relativeItem = relative;
            while (thisDepth > relativeDepth)
            {
                thisDepth--;
                distance++;
                thisItem = thisItem.ParentItem;
            }
            while (relativeDepth > thisDepth)
            {
                relativeDepth--;
                relativeItem = relativeItem.ParentItem;
            }
            // If the two items are in separate trees, both walks reach null on the same step and
            // the loop stops there; relative is then not reached, so the result is -1.
            for (; thisItem != relativeItem; thisItem = thisItem.ParentItem, relativeItem = relativeItem.ParentItem)
            {
                distance++;
            }
            return thisItem == relative ? distance : -1;
        }

        /// <summary>
        /// Returns the nearest item, starting with this one, that is a TAstNode and, when
        /// attributeType is given, whose runtime type passes CommonUtility.HasProperty for it;
        /// matching items that fail the check are skipped and the climb goes on.
        /// </summary>
        public TAstNode FirstThisOrParent<TAstNode>(Type attributeType) where TAstNode : class
        {
            for (IFrameworkItem item = this; item != null; item = item.ParentItem)
            {
                var node = item as TAstNode;
                if (node != null)
                {
                    if (attributeType == null || CommonUtility.HasProperty((ICustomAttributeProvider)node.GetType(), attributeType))
                    {
                        return node;
                    }
                }
            }
            return default(TAstNode);
        }

        /// <summary>
        /// Builds the walk from this item, a breadth-first setting and DefinedAstNodes as the child
        /// selector, so each item's override of DefinedAstNodes decides what counts as a successor.
        /// </summary>
        public IEnumerable<IFrameworkItem> AllDefinedSuccessors()
        {
            return new GraphEnumerable<IFrameworkItem, IFrameworkItem>(this, GraphSearchAlgorithm.BreadthFirst, item => item.DefinedAstNodes());
        }

        [Browsable(false)]
        public IPropertyChangeNotificationTarget PropertyChangeNotificationTarget { get; set; }

        /// <summary>
        /// Maps a property name to its error, warning and message tallies. It stays null until the
        /// first increment and is set back to null once every entry has been removed, so an item
        /// with no findings carries no dictionary.
        /// </summary>
        private Dictionary<string, Dictionary<Severity, int>> _errorDictionary;

        private int _errorCount;
        /// <summary>
        /// Sum of the Error tallies across all properties, kept in step by the increment and
        /// decrement methods; its notice goes both to ordinary listeners and to the notification
        /// target.
        /// </summary>
        [Browsable(false)]
        public int ErrorCount
        {
            get => _errorCount; protected set
            {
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

        private int _warningCount;
        /// <summary>
        /// Sum of the Warning tallies, updated and announced the same way as ErrorCount.
        /// </summary>
        [Browsable(false)]
        public int WarningCount
        {
            get => _warningCount; protected set
            {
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

        private int _messageCount;
        /// <summary>
        /// Sum of the Message tallies; messages count here but never show in the indexer.
        /// </summary>
        [Browsable(false)]
        public int MessageCount
        {
            get => _messageCount; protected set
            {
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

        /// <summary>
        /// An item with no file, or whose file is in memory only, is editable. Otherwise it is
        /// read-only while the file cannot be parsed, has a parse pending, or has a template, the
        /// same three file states the listener lists below subscribe to.
        /// </summary>
        public override bool IsAstNodeReadOnly => BimlFile != null && !BimlFile.IsInMemoryOnly && (!BimlFile.IsParseable || BimlFile.IsParsePending || BimlFile.HasTemplate);

        /// <summary>
        /// Each list records the wrappers this item created, so a later Remove call can find the
        /// exact listener registered for a source and handler; a list is created only on the first
        /// Add.
        /// </summary>
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parseableChangedListeners;
        private List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>> _scopeBoundaryChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parsePendingChangedListeners;
        private List<WeakEventListener<IFlowFileChanged, EventArgs>> _fromTemplateChangedListeners;
        /// <summary>
        /// When a derived class sets this, reparenting leaves ScopeBoundary as it is instead of
        /// searching the new parents.
        /// </summary>
        protected bool IsScopeImported;

        /// <summary>
        /// UserDefinedItems and the placeholder mapping exist before ParentItem is assigned, so the
        /// setter's notice and scope search run on a usable object; BimlFile is copied from the
        /// parent last and stays null for a root.
        /// </summary>
        protected ProjectBaseItem(IFrameworkItem parentItem)
        {
            InitializeAstNode();
            // EmitAllXml tests for the Placeholder name to decide that no real element has been
            // built yet.
            BoundXObject = new XObjectMapping(new XElement(XName.Get("Placeholder")), null);
            ParentItem = parentItem;
            if (parentItem != null)
            {
                BimlFile = parentItem.BimlFile;
            }
        }

        /// <summary>
        /// As a notification target this item ignores single-property notices; collection notices
        /// are ignored too unless the virtual overload below is overridden.
        /// </summary>
        public void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public virtual void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing here; copying of data is left to derived types.
        /// </summary>
        public virtual void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
        }

        /// <summary>
        /// Merges the bound XML objects from the source first when mergeBoundXObjects is true, then
        /// makes this item the parent of every BindingItem that unboundReferences holds for the
        /// source item.
        /// </summary>
        public virtual void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            HashSet<BindingItem> references = unboundReferences[frameworkItem];

            if (mergeBoundXObjects)
            {
                Engine.Utility.MergeBoundXObjects(frameworkItem, this);
            }

            foreach (BindingItem bindingItem in references)
            {
                bindingItem.ParentItem = this;
            }
        }

        public virtual void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
        }

        public virtual void EmitXmlForProperty(string propertyName, int index)
        {

        }

        /// <summary>
        /// Replaces a missing or Placeholder element with an empty one named by GetXObjectName, so
        /// a real element exists for overrides to fill; an existing real element is kept. The base
        /// GetXObjectName returns null, which the XElement constructor rejects, so a concrete type
        /// must override it.
        /// </summary>
        public virtual void EmitAllXml(BimlFileManager bimlFileManager)
        {
            if (BoundXObject.XObject == null || ((XElement)BoundXObject.XObject).Name == XName.Get("Placeholder"))
            {
                BoundXObject.XObject = new XElement(GetXObjectName());
            }
        }

        /// <summary>
        /// Runs the full emit with no file manager, then serializes whatever element BoundXObject
        /// holds afterwards.
        /// </summary>
        public string EmitAllXml()
        {
            EmitAllXml(null);
            return BoundXObject.XObject.ToString();
        }

        private void InitializeAstNode()
        {
            UserDefinedItems = new List<IFrameworkItem>();
        }

        public virtual void Validate(ValidationReporter validationReporter) { }

        /// <summary>
        /// Returns a new collection copied from UserDefinedItems, so a caller changing the result
        /// does not change the item's own list.
        /// </summary>
        public virtual VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            var items = new VulcanCollection<IFrameworkItem>();
            foreach (IFrameworkItem element in UserDefinedItems)
            {
                items.Add(element);
            }
            return items;
        }

        public virtual XName GetXObjectName()
        {
            return null;
        }

        /// <summary>
        /// The base list has exactly one entry, the current ScopeBoundary, which is null for an
        /// item with no boundary above it.
        /// </summary>
        public virtual IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        /// <summary>
        /// Every Duplicate overload and DuplicateHusk throw here; a concrete type must override
        /// each one it needs to support.
        /// </summary>
        public virtual IFrameworkItem Duplicate()
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        public virtual IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        public virtual void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Only ProjectBaseItem instances are accepted as targets; anything else, including
            // null, throws ArgumentException.
            if (targetItem == null || !typeof(ProjectBaseItem).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Gives the target's XML object this item's element name and leaves the rest of the
            // copy to overrides; the cast expects this item's XObject to be an XElement.
            if (BoundXObject.XObject != null)
            {
                targetItem.BoundXObject.XObject = XmlEmitter.ChangeXObjectName(
                    targetItem.BoundXObject.XObject,
                    ((XElement)BoundXObject.XObject).Name);
            }
        }

        public virtual IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Raised by OnScopeBoundaryChanged, always after the ScopeBoundary property notice.
        /// </summary>
        public event EventHandler<VulcanPropertyChangedEventArgs> ScopeBoundaryChanged;

        /// <summary>
        /// Finds the property by name through reflection and raises a notice with its current value
        /// as both old and new value; a name with no matching public property on the runtime type
        /// raises nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyInfo property = GetType().GetProperty(propertyName);
            if (property != null)
            {
                object value = property.GetValue(this, null);
                VulcanOnPropertyChanged(propertyName, value, value);
            }
        }

        /// <summary>
        /// Does nothing when no target is set, so items outside any notification chain pay no cost.
        /// </summary>
        protected void OnNotificationTargetPropertyChanged(string propertyName)
        {
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void OnScopeBoundaryChanged(IScopeBoundary oldValue, IScopeBoundary newValue)
        {
            if (ScopeBoundaryChanged != null)
            {
                ScopeBoundaryChanged(this, new VulcanPropertyChangedEventArgs("ScopeBoundary", oldValue, newValue));
            }
        }

        /// <summary>
        /// Wraps the handler in a weak listener, records it and registers it with the event manager
        /// for source; nothing happens while DisableAllChangedEventInfrastructure is set. Adding
        /// the same source and handler twice records and registers two wrappers.
        /// </summary>
        protected void AddParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_parseableChangedListeners == null)
                {
                    _parseableChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
                }

                var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
                _parseableChangedListeners.Add(listener);
                ParseableChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _parseableChangedListeners != null)
            {
                // Takes the most recently added wrapper with the same source and handler, so each
                // Remove undoes one Add; a pair that was never added is ignored.
                var listener = _parseableChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
                if (listener != null)
                {
                    _parseableChangedListeners.Remove(listener);
                    ParseableChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        /// <summary>
        /// Same pattern as the parseable listeners, but the source is another item and the handler
        /// receives scope boundary change arguments.
        /// </summary>
        protected void AddScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_scopeBoundaryChangedListeners == null)
                {
                    _scopeBoundaryChangedListeners = new List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>>();
                }

                var listener = new WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>(source, handler);
                _scopeBoundaryChangedListeners.Add(listener);
                ScopeBoundaryChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _scopeBoundaryChangedListeners != null)
            {
                var listener = _scopeBoundaryChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
                if (listener != null)
                {
                    _scopeBoundaryChangedListeners.Remove(listener);
                    ScopeBoundaryChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        /// <summary>
        /// Same pattern, for parse-pending changes of a file source.
        /// </summary>
        protected void AddParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_parsePendingChangedListeners == null)
                {
                    _parsePendingChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
                }

                var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
                _parsePendingChangedListeners.Add(listener);
                ParsePendingChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _parsePendingChangedListeners != null)
            {
                var listener = _parsePendingChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
                if (listener != null)
                {
                    _parsePendingChangedListeners.Remove(listener);
                    ParsePendingChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        /// <summary>
        /// Same pattern, for template changes of a file source.
        /// </summary>
        protected void AddFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure)
            {
                if (_fromTemplateChangedListeners == null)
                {
                    _fromTemplateChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
                }

                var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
                _fromTemplateChangedListeners.Add(listener);
                FromTemplateChangedEventManager.AddListener(source, listener);
            }
        }

        protected void RemoveFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
        {
            if (!DisableAllChangedEventInfrastructure && _fromTemplateChangedListeners != null)
            {
                var listener = _fromTemplateChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
                if (listener != null)
                {
                    _fromTemplateChangedListeners.Remove(listener);
                    FromTemplateChangedEventManager.RemoveListener(source, listener);
                }
            }
        }

        /// <summary>
        /// Null or empty names are ignored. Each call adds one to the property's tally and to the
        /// matching total, and the per-property notice fires only when this severity's tally goes
        /// from 0 to 1. Example: two errors on one property raise the ErrorCount notice twice but
        /// the property notice once.
        /// </summary>
        public void IncrementValidationSeverityCount(string propertyName, Severity severity)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            if (_errorDictionary == null)
            {
                _errorDictionary = new Dictionary<string, Dictionary<Severity, int>>();
            }

            if (!_errorDictionary.ContainsKey(propertyName))
            {
                // A property's first finding creates its entry with all three severities at zero,
                // so later lookups by severity never miss.
                var newDictionary = new Dictionary<Severity, int> { { Severity.Error, 0 }, { Severity.Warning, 0 }, { Severity.Message, 0 } };
                _errorDictionary.Add(propertyName, newDictionary);
            }

            // Severities other than Error, Warning and Message are not keys here, so they change
            // nothing.
            if (_errorDictionary[propertyName].ContainsKey(severity))
            {
                var before = _errorDictionary[propertyName][severity];
                _errorDictionary[propertyName][severity] += 1;

                switch (severity)
                {
                    case Severity.Error:
                        ErrorCount += 1;
                        break;
                    case Severity.Warning:
                        WarningCount += 1;
                        break;
                    case Severity.Message:
                        MessageCount += 1;
                        break;
                }

                if (before == 0)
                {
                    OnPropertyChanged(propertyName);
                    OnNotificationTargetPropertyChanged(propertyName);
                }
            }
        }

        public void DecrementValidationSeverityCount(string propertyName, Severity severity)
        {
            // Returns without effect when the property has no entry, so a decrement never creates
            // one.
            if (_errorDictionary == null || string.IsNullOrEmpty(propertyName) || !_errorDictionary.ContainsKey(propertyName) || !_errorDictionary[propertyName].ContainsKey(severity))
            {
                return;
            }

            // after holds the tally before the decrement, so after == 1 means this severity has
            // just reached zero for the property.
            var after = _errorDictionary[propertyName][severity];
            _errorDictionary[propertyName][severity] -= 1;

            switch (severity)
            {
                case Severity.Error:
                    ErrorCount -= 1;
                    break;
                case Severity.Warning:
                    WarningCount -= 1;
                    break;
                case Severity.Message:
                    MessageCount -= 1;
                    break;
            }

            if (after == 1)
            {
                OnPropertyChanged(propertyName);
                OnNotificationTargetPropertyChanged(propertyName);
            }

            // Runs after the notices, so listeners are told before the entry may disappear.
            TryCleanupDictionary(propertyName);
        }

        /// <summary>
        /// Removes the property's entry once all three tallies are zero, and drops the whole
        /// dictionary once no entries remain, returning the item to its starting state.
        /// </summary>
        private void TryCleanupDictionary(string propertyName)
        {
            if (_errorDictionary[propertyName][Severity.Error] == 0 && _errorDictionary[propertyName][Severity.Warning] == 0 && _errorDictionary[propertyName][Severity.Message] == 0)
            {
                _errorDictionary.Remove(propertyName);

                if (_errorDictionary.Count == 0)
                {
                    _errorDictionary = null;
                }
            }
        }

        /// <summary>
        /// Answers IDataErrorInfo per property with the severity name, Error taking precedence over
        /// Warning. Messages alone, no entry, or disabled tracking give an empty string. Example:
        /// one warning and one error on a property give the Error name.
        /// </summary>
        [Browsable(false)]
        public string this[string propertyName]
        {
            get
            {
                if (!ForceDisableIncrementalChangeTracking && _errorDictionary != null && !string.IsNullOrEmpty(propertyName) && _errorDictionary.ContainsKey(propertyName))
                {
                    if (_errorDictionary[propertyName][Severity.Error] > 0)
                    {
                        return Enum.GetName(typeof(Severity), Severity.Error);
                    }
                    else if (_errorDictionary[propertyName][Severity.Warning] > 0)
                    {
                        return Enum.GetName(typeof(Severity), Severity.Warning);
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Object-level error text is always empty; findings are reported only per property through
        /// the indexer.
        /// </summary>
        [Browsable(false)]
        public string Error => string.Empty;
    }
}
