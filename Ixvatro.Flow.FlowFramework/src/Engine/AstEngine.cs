/*
 * Holds the current markup file manager and reacts to every singleton and collection change raised
 * by any model node through static events. Each change is first written back to the markup
 * incrementally, then recorded as an undoable action, and nested groups collect actions into one
 * undo step. A background thread re-validates the model about once a second after a newer change
 * time is recorded, then merges the results into an observable set on the thread that started it.
 * Call the constructor, then Initialize (which creates the stacks, the stop event and the
 * validation set), then CreateNewBimlFileManager. The manager's IsInMerge flag is the shared
 * switch that makes the change handlers ignore changes.
 */
using System;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Schema;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common.CustomAttributeProvider;
using Ixvatro.Utility.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using Ixvatro.Flow.FlowFramework;
using System.Collections.Generic;
using System.Collections;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// Engine state for one loaded model: undo and redo stacks, the validation worker and the file
    /// manager, all guarded by the manager and tracking flags described below.
    /// </summary>
    public class AstEngine : VulcanNotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Provides access to the Abstract Syntax Tree Validation implementation.
        /// </summary>
        private static IAstValidator _astValidator = null;
        /// <summary>
        /// The validator is static, so every engine shares it. Whichever engine last set it, or was
        /// last constructed while it was set, is the one the validator points back to.
        /// </summary>
        public static IAstValidator AstValidator
        {
            get
            {
                return _astValidator;
            }

            set
            {
                _astValidator = value;

                // Keeps the provider's copy in step, so code that reads the validator through
                // AstValidatorProvider sees the same instance.
                AstValidatorProvider.AstValidator = _astValidator;
            }
        }

        public System.Xml.Schema.XmlSchemaSet XmlSchemaSet { get; protected set; }

        /// <summary>
        /// Whether the AST is currently being merged
        /// </summary>
        public bool IsAstMergeLocked
        {
            get
            {
                // True only while a manager exists and is merging; during that time both change
                // handlers return without emitting XML or recording undo actions.
                return (BimlFileManager != null && BimlFileManager.IsInMerge);
            }
        }

        public Type RootItemType { get; private set; }
        public Type BaseItemType { get; private set; }
        public XmlSchema XmlSchema { get; set; }

        /// <summary>
        /// Null until CreateNewBimlFileManager has run, and again after
        /// RemoveValidatorAndEventHandlers drops the manager.
        /// </summary>
        public IRootItem RootItem
        {
            get
            {
                if (BimlFileManager != null)
                    return BimlFileManager.RootItem;
                return null;
            }
        }

        private string _engineStatusLabel;
        public string EngineStatusLabel
        {
            get { return _engineStatusLabel; }
            set
            {
                // Raises a change notification only when the label really changes, passing both
                // the old and the new value.
                if (_engineStatusLabel != value)
                {
                    string oldEngineStatusLabel = _engineStatusLabel;
                    _engineStatusLabel = value;
                    VulcanOnPropertyChanged("EngineStatusLabel", oldEngineStatusLabel, _engineStatusLabel);
                }
            }
        }

        /// <summary>
        /// Default XML namespace used by the model parsing code to process XObjects into FrameworkItems, and
        /// other tasks that require knowing the default XML namespace for this application
        /// </summary>
        private string _defaultXmlNamespace;
        public string DefaultXmlNamespace
        {
            get { return _defaultXmlNamespace; }
            // Unlike EngineStatusLabel, this setter notifies even when the value is unchanged;
            // Initialize writes the field directly, so no notification is raised there.
            set
            {
                string oldDefaultXmlNamespace = _defaultXmlNamespace;
                _defaultXmlNamespace = value;
                VulcanOnPropertyChanged("DefaultXmlNamespace", oldDefaultXmlNamespace, _defaultXmlNamespace);
            }
        }

        /// <summary>
        /// Path to files which are imported instead of the original files.
        /// </summary>
        private string _addedXmlFilesPath;
        public string AddedXmlFilesPath
        {
            get { return _addedXmlFilesPath; }
            set
            {
                string oldAddedXmlFilesPath = _addedXmlFilesPath;
                _addedXmlFilesPath = value;
                VulcanOnPropertyChanged("AddedXmlFilesPath", oldAddedXmlFilesPath, _addedXmlFilesPath);
            }
        }

        private string _compilationOutputPath;
        public string CompilationOutputPath
        {
            get { return _compilationOutputPath; }
            set
            {
                string oldCompilationOutputPath = _compilationOutputPath;
                _compilationOutputPath = value;
                VulcanOnPropertyChanged("CompilationOutputPath", oldCompilationOutputPath, _compilationOutputPath);
            }
        }

        #region Undo Variables

        /// <summary>
        /// The most recent action is on top; _undoStackDescriptions keeps one entry per action with
        /// index 0 matching the top, and every push and pop updates both together.
        /// </summary>
        private Stack<AstEngineAction> _undoStack;
        private Stack<AstEngineAction> _redoStack;
        private VulcanCollection<string> _undoStackDescriptions;
        private VulcanCollection<string> _redoStackDescriptions;
        /// <summary>
        /// Open undo transactions, innermost on top. While any is open, new actions go into the
        /// innermost group instead of onto _undoStack, and closing a nested group adds it to its
        /// parent.
        /// </summary>
        private Stack<AstEngineGroupAction> _undoTransactionStack;
        /// <summary>
        /// Set to false while Undo or Redo replays actions, so the change events raised by the
        /// replay are not recorded again.
        /// </summary>
        private bool _undoTrackingEnabled;

        #endregion Undo Variables
        #region Validation Variables

        private ObservableHashSet<ValidationItem> _validationItems;

        private delegate void SynchronizationValidationDelegate();
        private SynchronizationValidationDelegate _validationDelegate;
        private Thread _validationThread;
        /// <summary>
        /// Time of the last validation pass; the worker validates only when this is less than
        /// _lastPropertyChangedEventTickCount.
        /// </summary>
        private int _lastValidationPassTickCount;
        /// <summary>
        /// Only InitializeValidator and the public setter change this value, so validation runs
        /// only after a caller stores a change time later than the last pass.
        /// </summary>
        private int _lastPropertyChangedEventTickCount;
        public int LastPropertyChangedEventTickCount
        {
            get { return _lastPropertyChangedEventTickCount; }
            set { _lastPropertyChangedEventTickCount = value; }
        }
        /// <summary>
        /// Signalled to end the worker loop; its one-second wait timeout also sets how often the
        /// worker checks for work.
        /// </summary>
        private ManualResetEvent _stopValidationEvent;
        public ObservableHashSet<ValidationItem> ValidationItems
        {
            get { return _validationItems; }
        }

        #endregion Validation Variables

        #region Core Engine Management Variables

        private BimlFileManager _bimlFileManager;

        /// <summary>
        /// The overloads fill in a null template path list and single-file emission set to false,
        /// then all end in the six-argument version.
        /// </summary>
        public void CreateNewBimlFileManager(IEnumerable<string> includePaths, IEnumerable<string> emitPaths, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            CreateNewBimlFileManager(includePaths, emitPaths, null, standardAssemblyReferences, standardImports);
        }

        public void CreateNewBimlFileManager(IEnumerable<string> includePaths, IEnumerable<string> emitPaths, IEnumerable<string> templatePaths, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            CreateNewBimlFileManager(includePaths, emitPaths, templatePaths, false, standardAssemblyReferences, standardImports);
        }

        public void CreateNewBimlFileManager(IEnumerable<string> includePaths, IEnumerable<string> emitPaths, bool emitSingleFile, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            CreateNewBimlFileManager(includePaths, emitPaths, null, emitSingleFile, standardAssemblyReferences, standardImports);
        }

        /// <summary>
        /// Needs Initialize to have run first, because it clears _validationItems. Severity counts
        /// on items are not decremented here, unlike the removals done in
        /// SynchronizeValidationLists.
        /// </summary>
        public void CreateNewBimlFileManager(IEnumerable<string> includePaths, IEnumerable<string> emitPaths, IEnumerable<string> templatePaths, bool emitSingleFile, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            _validationItems.Clear();

            lock (BimlFileManagerLock)
            {
                // Clearing the field before assigning the property means the setter reports null
                // as the old manager and old root item.
                _bimlFileManager = null;
                BimlFileManager = new BimlFileManager(DefaultXmlNamespace, AddedXmlFilesPath, RootItemType, includePaths, emitPaths, templatePaths, standardAssemblyReferences, standardImports) { EmitSingleFile = emitSingleFile };

                // With single-file emission and nothing loaded, an empty Include file is created
                // and the root item is bound to its root element, so later incremental emits have
                // markup to write into.
                if (emitSingleFile && BimlFileManager.BimlFiles.Count == 0)
                {
                    BimlFile bimlFile = new BimlFile(XmlIRDocumentType.Include);
                    BimlFileManager.BimlFiles.Add(bimlFile);
                    RootItem.BimlFile = bimlFile;

                    RootItem.BoundXObject = new XObjectMapping(bimlFile.RootXElement);
                }
            }
        }

        public BimlFileManager BimlFileManager
        {
            get { return _bimlFileManager; }
            private set
            {
                // Raises notifications for both BimlFileManager and RootItem, because the root
                // item is read through the manager and changes with it.
                if (_bimlFileManager != value)
                {
                    BimlFileManager oldBimlFileManager = _bimlFileManager;
                    IRootItem oldRootItem = _bimlFileManager == null ? null : _bimlFileManager.RootItem;
                    _bimlFileManager = value;

                    VulcanOnPropertyChanged("BimlFileManager", oldBimlFileManager, _bimlFileManager);
                    VulcanOnPropertyChanged("RootItem", oldRootItem, _bimlFileManager == null ? null : _bimlFileManager.RootItem);
                }
            }
        }

        public Object BimlFileManagerLock { get; private set; }

        #endregion Core Engine Management Variables
        #region Main Engine Methods

        /// <summary>
        /// The lock object is created here rather than in Initialize, so it exists before any
        /// manager is created or dropped.
        /// </summary>
        public AstEngine()
        {
            if (AstValidator != null)
                AstValidator.AstEngine = this;

            _undoTrackingEnabled = true;
            BimlFileManagerLock = new Object();
        }

        /// <summary>
        /// Must run before any undo, validation or manager call, because it creates the collections
        /// those calls use. It subscribes to static events, so this engine receives changes from
        /// every node until RemoveValidatorAndEventHandlers runs.
        /// </summary>
        public void Initialize(string defaultXmlNamespace, IAstValidator astValidator, Type baseItemType, Type rootItemType)
        {
            RootItemType = rootItemType;
            BaseItemType = baseItemType;
            _defaultXmlNamespace = defaultXmlNamespace;

            _undoStack = new Stack<AstEngineAction>();
            _redoStack = new Stack<AstEngineAction>();
            _undoStackDescriptions = new VulcanCollection<string>();
            _redoStackDescriptions = new VulcanCollection<string>();
            _undoTransactionStack = new Stack<AstEngineGroupAction>();

            _stopValidationEvent = new ManualResetEvent(false);
            _validationItems = new ObservableHashSet<ValidationItem>();
            // Stored once so the worker can pass the same delegate to Dispatcher.Invoke on each
            // pass.
            _validationDelegate = SynchronizeValidationLists;

            if (astValidator != null)
                InitializeValidator(astValidator);

            VulcanNotifyPropertyChanged.AnySingletonPropertyChanged += AstNode_AnySingletonPropertyChanged;
            VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged += AstNode_AnyCollectionPropertyChanged;

            // Consistency side effects are the normal mode; Undo and Redo switch to NoSideEffects
            // only while they replay, then switch back.
            SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
        }

        /// <summary>
        /// Unsubscribes from the static events, drops the manager under the lock without raising
        /// notifications, and signals the validation worker to stop.
        /// </summary>
        public void RemoveValidatorAndEventHandlers()
        {
            VulcanNotifyPropertyChanged.AnySingletonPropertyChanged -= AstNode_AnySingletonPropertyChanged;
            VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged -= AstNode_AnyCollectionPropertyChanged;

            lock (BimlFileManagerLock)
            {
                _bimlFileManager = null;
            }

            DestroyValidator();
        }

        /// <summary>
        /// Reverses RemoveValidatorAndEventHandlers: it subscribes again and starts a fresh worker
        /// with the static AstValidator, which must be set beforehand.
        /// </summary>
        public void AddValidatorAndEventHandlers()
        {
            VulcanNotifyPropertyChanged.AnySingletonPropertyChanged += AstNode_AnySingletonPropertyChanged;
            VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged += AstNode_AnyCollectionPropertyChanged;

            AstValidator.AstEngine = this;
            InitializeValidator(AstValidator);
        }

        #endregion Main Engine Methods
        #region XML Schema Methods

        public event EventHandler XmlSchemaSetChanged;

        protected void OnXmlSchemaSetChanged()
        {
            if (XmlSchemaSetChanged != null)
                XmlSchemaSetChanged(this, new EventArgs());
        }

        #endregion XML Schema Methods
        #region Undo/Redo Engine Methods

        /// <summary>
        /// Outside a transaction, a singleton action that ConcatValueSpan accepts against the
        /// current top replaces that top, so the old action is popped and its description
        /// overwritten instead of adding a new step. Inside a transaction, the action only joins
        /// the innermost group and no description is added.
        /// </summary>
        private void PushUndoStack(AstEngineAction action)
        {
            if (_undoTransactionStack.Count == 0)
            {
                if (TryConcatSingletonActions(action as AstEngineSingletonAction))
                {
                    _undoStackDescriptions[0] = action.ToString();
                    _undoStack.Pop();
                }
                else
                    _undoStackDescriptions.Insert(0, action.ToString());

                _undoStack.Push(action);
            }
            else
                _undoTransactionStack.Peek().GroupItems.Add(action);
        }

        /// <summary>
        /// Descriptions are inserted at index 0, so the list reads newest first, the same way as
        /// the undo descriptions.
        /// </summary>
        private void PushRedoStack(AstEngineAction action)
        {
            _redoStackDescriptions.Insert(0, action.ToString());
            _redoStack.Push(action);
        }

        private AstEngineAction PopUndoStack()
        {
            _undoStackDescriptions.RemoveAt(0);
            return _undoStack.Pop();
        }

        private AstEngineAction PopRedoStack()
        {
            _redoStackDescriptions.RemoveAt(0);
            return _redoStack.Pop();
        }

        /// <summary>
        /// Called after every newly recorded change, so redo is available only until the next
        /// tracked edit.
        /// </summary>
        private void ClearRedoStack()
        {
            _redoStackDescriptions.Clear();
            _redoStack.Clear();
        }

        public bool IsInUndoTransaction
        {
            get { return _undoTransactionStack.Count > 0; }
        }

        /// <summary>
        /// Does nothing while tracking is off, without a manager, or during a merge; in those cases
        /// actions are not grouped.
        /// </summary>
        public void StartUndoTransaction()
        {
            if (IsUndoTrackingEnabled && BimlFileManager != null && !BimlFileManager.IsInMerge)
                _undoTransactionStack.Push(new AstEngineGroupAction());
        }

        public void StartUndoTransaction(string description)
        {
            if (IsUndoTrackingEnabled && BimlFileManager != null && !BimlFileManager.IsInMerge)
                _undoTransactionStack.Push(new AstEngineGroupAction(description));
        }

        /// <summary>
        /// Does nothing when no transaction is open. Otherwise the finished group goes through
        /// PushUndoStack, so it either becomes one undo step or nests into the enclosing group.
        /// </summary>
        public void EndUndoTransaction()
        {
            if (_undoTransactionStack.Count > 0)
                PushUndoStack(_undoTransactionStack.Pop());
        }

        /// <summary>
        /// Returns false for non-singleton actions and for an empty stack. A top that is not a
        /// singleton reaches ConcatValueSpan as null.
        /// </summary>
        private bool TryConcatSingletonActions(AstEngineSingletonAction singletonAction)
        {
            if (singletonAction == null)
                return false;

            if (_undoStack.Count == 0)
                return false;

            return singletonAction.ConcatValueSpan(_undoStack.Peek() as AstEngineSingletonAction);
        }

        /// <summary>
        /// Groups replay their children in stored order, recursing into nested groups; actions that
        /// are neither singleton nor collection actions are ignored.
        /// </summary>
        private static void ProcessAction(AstEngineAction action)
        {
            AstEngineGroupAction actionGroup = action as AstEngineGroupAction;

            if (actionGroup != null)
            {
                for (int i = 0; i < actionGroup.GroupItems.Count; i++)
                    ProcessAction(actionGroup.GroupItems[i]);

                return;
            }

            AstEngineSingletonAction actionSingleton = action as AstEngineSingletonAction;
            AstEngineCollectionAction actionCollection = action as AstEngineCollectionAction;

            if (actionSingleton != null)
            {
                ProcessSingletonAction(actionSingleton);
                return;
            }

            if (actionCollection != null)
            {
                ProcessCollectionAction(actionCollection);
            }
        }

        /// <summary>
        /// Applies the reversed action with tracking and side effects off, so the replay is not
        /// recorded and triggers no extra changes. The change handlers still emit the replayed
        /// changes to the markup, because emitting happens before the tracking check. The original
        /// action then goes onto the redo stack.
        /// </summary>
        public void Undo()
        {
            if (_undoStack.Count > 0)
            {
                AstEngineAction action = PopUndoStack();

                _undoTrackingEnabled = false;
                SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
                ProcessAction(action.Reverse());
                SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
                _undoTrackingEnabled = true;

                PushRedoStack(action);
            }
        }

        /// <summary>
        /// Peeks before replaying and pops only after the action has been applied. The action then
        /// goes back through PushUndoStack, so it can merge with a singleton action already on top.
        /// Redo entries are not cleared here, because ClearRedoStack is called only from the change
        /// handlers, which check tracking first.
        /// </summary>
        public void Redo()
        {
            if (_redoStack.Count > 0)
            {
                AstEngineAction action = _redoStack.Peek();

                _undoTrackingEnabled = false;
                SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
                ProcessAction(action);
                PopRedoStack();
                SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
                _undoTrackingEnabled = true;

                PushUndoStack(action);
            }
        }

        /// <summary>
        /// Skips changes that do nothing: for example, null to an empty value (both null or empty
        /// to Utility.IsNullOrEmpty), or "a" to "a", since Equals is true. Other changes go on to
        /// the per-property check.
        /// </summary>
        private static bool IsUndoEligible(AstEngineAction action, object oldValue, object newValue)
        {
            if ((Utility.IsNullOrEmpty(oldValue)) && (Utility.IsNullOrEmpty(newValue)))
                return false;

            if ((oldValue != null) && (oldValue.Equals(newValue)))
                return false;

            return IsUndoEligible(action);
        }

        /// <summary>
        /// Changes to ParentAstNode, and to properties marked with
        /// AstUndoIneligiblePropertyAttribute (inherited attributes included), are never recorded;
        /// collection actions are always eligible.
        /// </summary>
        private static bool IsUndoEligible(AstEngineAction action)
        {
            AstEngineSingletonAction singletonAction = action as AstEngineSingletonAction;

            if (singletonAction != null)
            {
                if (singletonAction.PropertyName.Equals("ParentAstNode"))
                    return false;

                PropertyInfo pi = singletonAction.FrameworkItem.GetType().GetProperty(singletonAction.PropertyName);
                return CustomAttributeProvider.Global.GetAttribute<AstUndoIneligiblePropertyAttribute>(pi, true).Count == 0;
            }

            return true;
        }

        public bool IsUndoTrackingEnabled
        {
            get { return _undoTrackingEnabled; }
            set { _undoTrackingEnabled = value; }
        }

        public VulcanCollection<string> UndoStackDescriptions
        {
            get { return _undoStackDescriptions; }
        }

        public VulcanCollection<string> RedoStackDescriptions
        {
            get { return _redoStackDescriptions; }
        }

        #endregion Undo/Redo Engine Methods
        #region AST Notification Engine Methods

        private void AstNode_AnySingletonPropertyChanged(object sender, VulcanPropertyChangedEventArgs e)
        {
            IFrameworkItem frameworkItem = sender as IFrameworkItem;

            // Changes are handled only for items that allow incremental tracking and that either
            // have no file or whose file is caching its document.
            if ((frameworkItem != null) && (!frameworkItem.ForceDisableIncrementalChangeTracking))
            {
                if (frameworkItem.BimlFile == null || frameworkItem.BimlFile.CachingDocument)
                    RegisterAstSingletonPropertyChanged(frameworkItem, e);
            }
        }

        private void AstNode_AnyCollectionPropertyChanged(object sender, VulcanCollectionPropertyChangedEventArgs e)
        {
            IFrameworkItem frameworkItem = sender as IFrameworkItem;

            // Applies the same filter as the singleton handler, written as early returns.
            if (frameworkItem == null || frameworkItem.ForceDisableIncrementalChangeTracking)
                return;

            if (frameworkItem.BimlFile != null && !frameworkItem.BimlFile.CachingDocument)
                return;

            RegisterAstCollectionPropertyChanged(frameworkItem, e);
        }

        #endregion AST Notification Engine Methods
        #region AST Validation Engine Methods

        /// <summary>
        /// Resets the stop event so the new worker is not stopped at once. Both tick counts are set
        /// to now, so the first pass waits for a later change time. The calling thread is passed in
        /// so the worker can find its Dispatcher; the thread is a background thread, so it does not
        /// keep the process alive.
        /// </summary>
        public void InitializeValidator(IAstValidator astValidator)
        {
            _stopValidationEvent.Reset();

            AstValidator = astValidator;

            _lastPropertyChangedEventTickCount = Environment.TickCount;
            _lastValidationPassTickCount = Environment.TickCount;
            ParameterizedThreadStart newThread = ValidationWorkerThread;
            _validationThread = new Thread(newThread);
            _validationThread.IsBackground = true;
            _validationThread.Priority = ThreadPriority.BelowNormal;
            _validationThread.Start(Thread.CurrentThread);
        }

        public void DestroyValidator()
        {
            _stopValidationEvent.Set();

            if (AstValidator != null)
                AstValidator.Cleanup();
        }

        /// <summary>
        /// WaitOne returns true once stop is signalled; otherwise it times out after 1000 ms and
        /// the loop checks for work. The pass time is stored before ValidateAll, so a change
        /// recorded during validation causes another pass. Invoke blocks the worker until the UI
        /// thread has merged the results; if the starting thread has no Dispatcher, the results are
        /// not merged.
        /// </summary>
        private void ValidationWorkerThread(object mainThread)
        {
            while (!_stopValidationEvent.WaitOne(1000, false))
            {
                if (_lastValidationPassTickCount < _lastPropertyChangedEventTickCount)
                {
                    _lastValidationPassTickCount = Environment.TickCount;
                    AstValidator.ValidateAll();
                    Dispatcher dispatcher = Dispatcher.FromThread(mainThread as Thread);

                    if (dispatcher != null)
                        dispatcher.Invoke(_validationDelegate, null);
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread while holding the validator's item set as a lock. It adds
        /// items that are new in that set, then removes items no longer in it, keeping
        /// _validationItems equal to the validator's set.
        /// </summary>
        private void SynchronizeValidationLists()
        {
            lock (AstValidator.AllValidationItems)
            {
                // Start with adding/removing since that's any easy thing
                // to do by comparing the two hashsets
                if (AstValidator.AllValidationItems != null)
                {
                    foreach (ValidationItem validationItem in AstValidator.AllValidationItems)
                    {
                        if (!_validationItems.Contains(validationItem))
                        {
                            _validationItems.Add(validationItem);
                            ValidationItemAdded(validationItem);
                        }
                    }

                    // Iterates over a copy, because removing from _validationItems while
                    // enumerating it directly would invalidate the enumerator.
                    foreach (ValidationItem validationItem in new List<ValidationItem>(_validationItems))
                    {
                        if (!AstValidator.AllValidationItems.Contains(validationItem))
                        {
                            _validationItems.Remove(validationItem);
                            ValidationItemRemoved(validationItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each add increments and each remove decrements the count for the same property and
        /// severity, so an item's counts match the listed entries that point at it.
        /// </summary>
        private static void ValidationItemAdded(ValidationItem validationItem)
        {
            if (validationItem.InvalidItem != null)
                validationItem.InvalidItem.IncrementValidationSeverityCount(validationItem.PropertyName, validationItem.Severity);
        }

        private static void ValidationItemRemoved(ValidationItem validationItem)
        {
            if (validationItem.InvalidItem != null)
                validationItem.InvalidItem.DecrementValidationSeverityCount(validationItem.PropertyName, validationItem.Severity);
        }

        #endregion AST Validation Engine Methods
        #region Undo/Redo Helper Methods

        /// <summary>
        /// Ignored without a manager or during a merge. The action is built first so that the
        /// markup emit and the undo record use the same object.
        /// </summary>
        private void RegisterAstSingletonPropertyChanged(IFrameworkItem frameworkItem, VulcanPropertyChangedEventArgs e)
        {
            if (BimlFileManager == null || BimlFileManager.IsInMerge)
                return;

            AstEngineSingletonAction action = new AstEngineSingletonAction(frameworkItem, e.PropertyName, e.OldValue, e.NewValue);

            // This is a reference comparison, because both values are typed object: two separately
            // boxed 5s count as different and are emitted, while the undo check below uses Equals.
            if (e.OldValue != e.NewValue)
            {
                XmlEmitter.IncrementalXmlEmitSingletonAction(action, BimlFileManager);
            }

            if (IsUndoTrackingEnabled && (IsUndoEligible(action, e.OldValue, e.NewValue)) && (!DisableAllChangedEventInfrastructure))
            {
                PushUndoStack(action);
                ClearRedoStack();
            }

            // Assigning a node can let references that were unresolved bind now. IsInMerge is set
            // during resolution so the changes it makes are not emitted or recorded by these
            // handlers.
            if (e.NewValue is IFrameworkItem && !DisableAllChangedEventInfrastructure)
            {
                BimlFileManager.IsInMerge = true;
                BimlFileManager.UnboundReferences.ResolveAll(RootItem.SymbolTable, frameworkItem.BimlFile);
                BimlFileManager.IsInMerge = false;
            }
        }

        /// <summary>
        /// Ignored without a manager or during a merge. Any collection action other than the five
        /// mapped ones throws NotSupportedException.
        /// </summary>
        private void RegisterAstCollectionPropertyChanged(IFrameworkItem frameworkItem, VulcanCollectionPropertyChangedEventArgs e)
        {
            if (BimlFileManager == null || BimlFileManager.IsInMerge)
                return;

            ActionType actionType;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    actionType = ActionType.CollectionAdd;
                    break;

                case NotifyCollectionChangedAction.Move:
                    actionType = ActionType.CollectionMove;
                    break;

                case NotifyCollectionChangedAction.Remove:
                    actionType = ActionType.CollectionRemove;
                    break;

                case NotifyCollectionChangedAction.Replace:
                    actionType = ActionType.CollectionReplace;
                    break;

                case NotifyCollectionChangedAction.Reset:
                    actionType = ActionType.CollectionClear;
                    break;

                default:
                    throw new NotSupportedException("Invalid Collection Action Type");
            }

            // The event's item lists are copied into new collections, so the action keeps its own
            // lists for later undo and redo.
            Collection<object> oldItems = new Collection<object>();

            if (e.OldItems != null)
            {
                foreach (object o in e.OldItems)
                {
                    oldItems.Add(o);
                }
            }

            Collection<object> newItems = new Collection<object>();

            if (e.NewItems != null)
            {
                foreach (object o in e.NewItems)
                {
                    newItems.Add(o);

                    IFrameworkItem oFrameworkItem = o as IFrameworkItem;

                    // Only added or replaced items that have no parent are attached to the owning
                    // item; moved items and items that already have a parent keep theirs.
                    if (oFrameworkItem != null && oFrameworkItem.ParentItem == null)
                    {
                        if (actionType == ActionType.CollectionAdd || actionType == ActionType.CollectionReplace)
                            oFrameworkItem.ParentItem = frameworkItem;
                    }
                }
            }

            AstEngineCollectionAction action = new AstEngineCollectionAction(actionType, frameworkItem, e.PropertyName, oldItems, newItems, e.OldStartingIndex, e.NewStartingIndex);

            // Collection changes are always emitted, with no equality check like the singleton
            // path's.
            XmlEmitter.IncrementalXmlEmitCollectionAction(action, BimlFileManager);

            if (IsUndoTrackingEnabled && IsUndoEligible(action) && (!DisableAllChangedEventInfrastructure))
            {
                PushUndoStack(action);
                ClearRedoStack();
            }
        }

        /// <summary>
        /// Sets the property by reflection to the action's new value; read-only properties are
        /// skipped without error.
        /// </summary>
        private static void ProcessSingletonAction(AstEngineSingletonAction action)
        {
            Type type = action.FrameworkItem.GetType();
            PropertyInfo pi = type.GetProperty(action.PropertyName);

            if (pi.CanWrite)
                pi.SetValue(action.FrameworkItem, action.NewValue, null);
        }

        /// <summary>
        /// Works only when the property's value implements IList; otherwise the action is ignored.
        /// Remove and Move delete by value, so the first equal element goes, whatever its original
        /// index.
        /// </summary>
        private static void ProcessCollectionAction(AstEngineCollectionAction action)
        {
            Type type = action.FrameworkItem.GetType();
            PropertyInfo pi = type.GetProperty(action.PropertyName);

            IList list = pi.GetValue(action.FrameworkItem, null) as IList;

            if (list != null)
            {
                switch (action.ActionType)
                {
                    case ActionType.CollectionAdd:
                        foreach (object o in action.NewItems)
                        {
                            list.Add(o);
                        }
                        break;

                    case ActionType.CollectionClear:
                        list.Clear();
                        break;

                    // Removes the old items, then inserts the new ones from NewStartingIndex. For
                    // example, [A,B,C] moving A to index 2 becomes [B,C] after removal, then
                    // [B,C,A].
                    case ActionType.CollectionMove:
                        foreach (object o in action.OldItems)
                        {
                            list.Remove(o);
                        }

                        int index = action.NewStartingIndex;

                        foreach (object o in action.NewItems)
                        {
                            list.Insert(index, o);
                            ++index;
                        }
                        break;

                    case ActionType.CollectionRemove:
                        foreach (object o in action.OldItems)
                        {
                            list.Remove(o);
                        }
                        break;

                    // Overwrites consecutive slots starting at NewStartingIndex; for example,
                    // replacing at 1 in [A,B,C] with X gives [A,X,C].
                    case ActionType.CollectionReplace:
                        int cIndex = action.NewStartingIndex;

                        foreach (object o in action.NewItems)
                        {
                            list[cIndex] = o;
                            ++cIndex;
                        }
                        break;
                }
            }
        }

        #endregion Undo/Redo Helper Methods
        #region IDisposable

        /// <summary>
        /// Unsubscribes from the static events, signals the worker to stop and waits for it to
        /// end, then closes the stop event handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                VulcanNotifyPropertyChanged.AnySingletonPropertyChanged -= AstNode_AnySingletonPropertyChanged;
                VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged -= AstNode_AnyCollectionPropertyChanged;

                if (_validationThread != null)
                {
                    _stopValidationEvent.Set();
                    _validationThread.Join();
                    _validationThread = null;
                }

                _stopValidationEvent.Close();
            }
        }

        /// <summary>
        /// Standard dispose pattern: managed cleanup runs once through Dispose(true), and
        /// finalization is suppressed because there is no finalizer work left.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
    }
}
