/*
 * Keeps a set of Biml files and one merged root tree in step with them, reparsing changed files on
 * a lowest-priority background thread. Files are grouped by tier in sorted lists. A change queues
 * the file and every file that references it, directly or through other files. When the change
 * lowers the lowest queued tier, every tracked tier up to that point is queued too and any merge
 * in progress is cancelled. The worker thread takes files from the lowest queued tier first,
 * builds a fresh tree for each, and merges it into RootItem on the creating thread's dispatcher.
 * Both threads touch the queue and the per-file parser contexts only under _parserQueueLock.
 */
namespace Ixvatro.Flow.FlowFramework.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Permissions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Lowering;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.TextTemplating.Engine;
    using Ixvatro.Utility.TextTemplating.Engine.Parsed;
    using Ixvatro.Utility.TextTemplating.Hosts;

    public class BimlFileManager : IDisposable
    {
        /// <summary>
        /// Signature of the three-argument SynchronizeAst overload, so the worker thread can pass
        /// it to Dispatcher.Invoke with its arguments.
        /// </summary>
        private delegate void SynchronizationAstDelegate(BimlFile bimlFile, IFrameworkItem source, UnboundReferences unboundReferences);

        /// <summary>
        /// Guards _tieredParseQueue, _tieredBimlFiles and _bimlFileIncrementalParserContexts, which
        /// the UI-side event handlers and the worker thread both read and change.
        /// </summary>
        private object _parserQueueLock;
        /// <summary>
        /// Every tracked file, keyed by the tier it was last seen at; a bucket that becomes empty
        /// is removed, so every key present has at least one file.
        /// </summary>
        private SortedList<int, HashSet<BimlFile>> _tieredBimlFiles;
        /// <summary>
        /// Files waiting to be parsed, keyed by tier; SortedList keeps keys ascending, so First()
        /// is always the lowest queued tier.
        /// </summary>
        private SortedList<int, HashSet<BimlFile>> _tieredParseQueue;
        /// <summary>
        /// One context per file in BimlFiles, holding its last known tier and the file paths it
        /// references and is referenced by.
        /// </summary>
        private Dictionary<BimlFile, BimlFileIncrementalParserContext> _bimlFileIncrementalParserContexts;
        private Thread _parserThread;
        /// <summary>
        /// Set once by DestroyParser; the worker polls it every second and leaves its loop when it
        /// is signalled.
        /// </summary>
        private ManualResetEvent _stopParserEvent;
        private readonly object _pendingMergeCancellationLockObject = new object();
        private bool _isInAddRootNodeBimlFile;
        private bool _isTemplateInstantRecompileEnabled;
        private SynchronizationAstDelegate _synchronizationAstDelegate;
        private readonly IEnumerable<string> _standardAssemblyReferences;
        private readonly IEnumerable<string> _standardImports;
        /// <summary>
        /// Set when new edits make an in-progress parse stale; ParseBimlFile checks it before
        /// merging, and each dequeue clears it.
        /// </summary>
        private bool _isPendingMergeCancellationRequested;

        /// <summary>
        /// Adding or removing items raises CollectionChanged, which wires up events, keeps the
        /// parser contexts in step and queues or removes the file's nodes.
        /// </summary>
        public VulcanCollection<BimlFile> BimlFiles { get; private set; }

        #region Pending merge cancellation support.

        /// <summary>
        /// Asks the worker to drop its current result instead of merging it; used when a lower-tier
        /// change has invalidated that result.
        /// </summary>
        private void CancelPendingMerge()
        {
            lock (_pendingMergeCancellationLockObject)
            {
                _isPendingMergeCancellationRequested = true;
            }
        }

        /// <summary>
        /// Called under _parserQueueLock as each file is dequeued, so only cancellations that
        /// arrive while that file is being parsed stay in effect.
        /// </summary>
        private void ResetPendingMergeCancellationRequest()
        {
            lock (_pendingMergeCancellationLockObject)
            {
                _isPendingMergeCancellationRequested = false;
            }
        }

        /// <summary>
        /// Read by ParseBimlFile on the worker thread between parsing and merging, so it takes the
        /// same lock as the setters.
        /// </summary>
        public bool IsPendingMergeCancellationRequested
        {
            get
            {
                lock (_pendingMergeCancellationLockObject)
                {
                    return _isPendingMergeCancellationRequested;
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds a new collection on each read, holding the paths of the files whose EmitType is
        /// Include; it is empty when BimlFiles is null.
        /// </summary>
        public Collection<string> IncludeFileNames
        {
            get
            {
                var includeFileNames = new Collection<string>();
                if (BimlFiles != null)
                {
                    IEnumerable<BimlFile> allIncludeFiles = BimlFiles.Where(file => file.EmitType == XmlIRDocumentType.Include);

                    foreach (BimlFile file in allIncludeFiles)
                    {
                        includeFileNames.Add(file.FilePath);
                    }
                }

                return includeFileNames;
            }
        }

        /// <summary>
        /// Same as IncludeFileNames, but for files whose EmitType is Source.
        /// </summary>
        public Collection<string> EmitFileNames
        {
            get
            {
                var emitFileNames = new Collection<string>();
                if (BimlFiles != null)
                {
                    IEnumerable<BimlFile> allEmitFiles = BimlFiles.Where(file => file.EmitType == XmlIRDocumentType.Source);

                    foreach (BimlFile file in allEmitFiles)
                    {
                        emitFileNames.Add(file.FilePath);
                    }
                }

                return emitFileNames;
            }
        }

        /// <summary>
        /// Same as IncludeFileNames, but for files whose EmitType is Template.
        /// </summary>
        public Collection<string> TemplateFileNames
        {
            get
            {
                var templateFileNames = new Collection<string>();
                if (BimlFiles != null)
                {
                    IEnumerable<BimlFile> allTemplateFiles = BimlFiles.Where(file => file.EmitType == XmlIRDocumentType.Template);

                    foreach (BimlFile file in allTemplateFiles)
                    {
                        templateFileNames.Add(file.FilePath);
                    }
                }

                return templateFileNames;
            }
        }

        #region Background processing

        #region GROUND ZERO FILE & PATH INITIALIZATION
        /// <summary>
        /// Project-level constructor. Add standardAssemblyReferences and standardImports collections which will
        /// apply to all inline script code.
        /// </summary>
        /// <param name="defaultXmlNamespace"></param>
        /// <param name="addedXmlFilesPath"></param>
        /// <param name="rootItemType"></param>
        /// <param name="standardAssemblyReferences"></param>
        /// <param name="standardImports"></param>
        protected BimlFileManager(string defaultXmlNamespace, string addedXmlFilesPath, Type rootItemType,
            IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            // While _constructing is true, CollectionChanged does not parse or queue the files
            // added; the constructors parse those files themselves.
            _constructing = true;

            DefaultXmlNamespace = defaultXmlNamespace;
            _addedXmlFilesPath = addedXmlFilesPath;
            RootItemType = rootItemType;
            // Needs RootItemType to be set on the line above, because CreateNewRootNode finds the
            // constructor by reflection on that type.
            RootItem = CreateNewRootNode();
            _standardAssemblyReferences = standardAssemblyReferences;
            _standardImports = standardImports;

            UnboundReferences = new UnboundReferences();

            // The foreground settings are used for the synchronous parse done during construction.
            LanguageSettings = new LanguageSettings(DefaultXmlNamespace, RootItemType);
            
            // Background parses build throwaway trees that are later merged, so change tracking is
            // turned off on those trees.
            BackgroundLanguageSettings = new LanguageSettings(DefaultXmlNamespace, RootItemType)
            {
                ForceDisableIncrementalChangeTracking = true
            };

            BimlFiles = new VulcanCollection<BimlFile>();
            // The handler is attached before InitializeBackground; nothing is added to BimlFiles
            // before the context dictionary exists, so the handler never sees a missing map.
            BimlFiles.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(BimlFiles_CollectionChanged);
            // Starts the worker thread at once, passing the constructing thread so later merges
            // can be sent to that thread's dispatcher.
            InitializeBackground();

            _constructing = false;
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public BimlFileManager(string defaultXmlNamespace, string addedXmlFilesPath, Type rootItemType, IEnumerable<string> includePaths, IEnumerable<string> emitPaths,
            IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
            : this(defaultXmlNamespace, addedXmlFilesPath, rootItemType, standardAssemblyReferences, standardImports)
        {
            _constructing = true;

            // Include files are added before emit files, so they come first in BimlFiles and are
            // parsed first within the same tier.
            foreach (string file in Utility.FileListFromInputPaths(includePaths))
            {
                BimlFiles.Add(new BimlFile(XmlIRDocumentType.Include, file));
            }
            
            foreach (string file in Utility.FileListFromInputPaths(emitPaths))
            {
                BimlFiles.Add(new BimlFile(XmlIRDocumentType.Source, file));
            }

            // The old flag is saved and restored after the whole load, because parsing and merging
            // need to write to framework items marked read-only.
            bool overrideReadOnlyFrameworkItems = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
            IsInMerge = true;

            // Starting value for the status label's remaining count. Example: 5 files, 3 without
            // templates gives 2*5 - 3 - 1 = 6; it drops by one after each plain file, so it
            // reaches 3 after the plain parses.
            int bimlFileCount = 2 * BimlFiles.Count - BimlFiles.Count(item => !item.HasTemplate) - 1;

            foreach (BimlFile bimlFile in BimlFiles)
            {
                // Each file gets a fresh context at its current tier, so the tier bookkeeping
                // starts out matching bimlFile.Tier.
                _bimlFileIncrementalParserContexts[bimlFile] = new BimlFileIncrementalParserContext(bimlFile);

                int tier = bimlFile.Tier;
                if (!_tieredBimlFiles.ContainsKey(tier))
                {
                    _tieredBimlFiles.Add(tier, new HashSet<BimlFile>());
                }

                _tieredBimlFiles[tier].Add(bimlFile);

                // Only plain files are parsed here, straight into RootItem with the shared
                // UnboundReferences; files with templates are expanded afterwards by
                // Transformer.ApplyAllTemplates.
                if (!bimlFile.HasTemplate)
                {
                    // Ground zero doesn't have a project context.
                    try
                    {
                        RegisterBimlFileEvent(BimlFileEventType.StartCompile, bimlFile, bimlFileCount, false, "items");
                        // Side effects are turned off for the parse and always set back to
                        // ConsistencySideEffects in finally, even if the parse throws.
                        SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
                        AstParser.ParseDocument(bimlFile, RootItem, UnboundReferences, LanguageSettings);
                    }
                    catch (Exception)
                    {
                        // A failed parse does not stop loading; the file is only marked
                        // unparseable and the loop moves on to the next file.
                        bimlFile.IsParseable = false;
                    }
                    finally
                    {
                        SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
                        RegisterBimlFileEvent(BimlFileEventType.EndCompile, bimlFile, bimlFileCount, false, "items");
                    }

                    bimlFileCount--;
                }
            }
            
            // References are resolved once all plain files are in the tree, so templates expanded
            // next can see the symbols those files define.
            UnboundReferences.ResolveAll(RootItem.SymbolTable);

            var xmlSchemaSet = AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null ?
                AstEngine.AstValidator.AstEngine.XmlSchemaSet : null;
            
            // Expands every templated file against the populated RootItem; template files
            // themselves are added only later by the overload that takes template paths.
            Transformer.ApplyAllTemplates(BimlFiles, RootItemType, RootItem, _standardAssemblyReferences,
                _standardImports, new ValidationReporter(), DefaultXmlNamespace,
                UnboundReferences, _bimlFileIncrementalParserContexts, xmlSchemaSet);

            // Resolved again because template expansion can add symbols that earlier unbound
            // references point at.
            UnboundReferences.ResolveAll(RootItem.SymbolTable);

            IsInMerge = false;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = overrideReadOnlyFrameworkItems;
            _constructing = false;

            if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
            {
                // Updating the tick count is how this class asks the AST engine for a new
                // background compile after the tree changes.
                AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
            }
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public BimlFileManager(string defaultXmlNamespace, string addedXmlFilesPath, Type rootItemType, IEnumerable<string> includePaths, IEnumerable<string> emitPaths,
            IEnumerable<string> templatePaths,
            IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
            : this(defaultXmlNamespace, addedXmlFilesPath, rootItemType, includePaths, emitPaths, standardAssemblyReferences, standardImports)
        {
            // The chained constructor has already loaded include and emit files; template files
            // are added afterwards with _constructing set, so the collection handler neither
            // parses nor queues them.
            _constructing = true;

            if (templatePaths != null)
            {
                foreach (string file in Utility.FileListFromInputPaths(templatePaths))
                {
                    var bimlFile = new BimlFile(XmlIRDocumentType.Template, file);
                    BimlFiles.Add(bimlFile);
                    // Template files are not merged into the tree; their parsed template only
                    // updates the parser contexts that record which files they reference.
                    UpdateTemplateIncrementalParserContext(bimlFile);
                }
            }

            _constructing = false;
        }
#endregion

        /// <summary>
        /// Signals the worker to stop, then aborts the thread in case it is in the middle of a long
        /// parse; if the thread has already ended, the exception is ignored.
        /// </summary>
        public void TerminateBackgroundProcessing()
        {
            DestroyParser();
            try
            {
                _parserThread.Abort();
            }
            catch (Exception)
            {
                // thread already exited.
            }
        }

        public static IFrameworkItem GetAstNodeAtBimlFileLocation(BimlFile bimlFile, int line, int offset)
        {
            return null;
        }

        /// <summary>
        /// Handles properly mapping and binding added and removed bimlFiles.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BimlFiles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removed files: their root nodes leave RootItem and their context is dropped, so they
            // can no longer be queued or referenced.
            if (e.OldItems != null)
            {
                // Removing root nodes changes read-only items and must not be treated as user
                // edits, so the override and IsInMerge are set and then restored.
                bool overrideReadOnlyFrameworkItems = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
                VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
                IsInMerge = true;
                foreach (BimlFile oldBimlFile in e.OldItems)
                {
                    ((VulcanNotifyPropertyChanged)oldBimlFile).SingletonPropertyChanged -= NewBimlFile_SingletonPropertyChanged;
                    oldBimlFile.TextChanged -= NewBimlFile_TextChanged;

                    // Copied to a list first because RemoveRootNode changes RootItem.Items while
                    // the loop runs.
                    var rootBimlFileRoots = RootItem.Items.ToList();
                    foreach (IFrameworkItem rootNode in rootBimlFileRoots)
                    {
                        if (rootNode.BimlFile == oldBimlFile)
                        {
                            RootItem.RemoveRootNode(rootNode);
                        }
                    }

                    lock (_parserQueueLock)
                    {
                        if (_bimlFileIncrementalParserContexts.ContainsKey(oldBimlFile))
                        {
                            // Every file that referenced the removed file forgets that path, so
                            // later changes do not try to walk to a file that is gone.
                            foreach (string referencingFilePath in _bimlFileIncrementalParserContexts[oldBimlFile].ReferencingBimlFiles)
                            {
                                BimlFile referencingBimlFile = BimlFiles.FirstOrDefault(file => file.FilePath == referencingFilePath);
                                if (referencingBimlFile != null && _bimlFileIncrementalParserContexts.ContainsKey(referencingBimlFile))
                                {
                                    _bimlFileIncrementalParserContexts[referencingBimlFile].ReferencedBimlFiles.Remove(oldBimlFile.FilePath);
                                }
                            }

                            _bimlFileIncrementalParserContexts.Remove(oldBimlFile);
                        }
                    }
                }

                IsInMerge = false;
                VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = overrideReadOnlyFrameworkItems;
            }

            // Added files: each gets a context and learns which existing files already list its
            // path as referenced, so a file removed and re-added gets back its dependents.
            if (e.NewItems != null)
            {
                foreach (BimlFile newBimlFile in e.NewItems)
                {
                    lock (_parserQueueLock)
                    {
                        _bimlFileIncrementalParserContexts[newBimlFile] = new BimlFileIncrementalParserContext(newBimlFile);
                        IEnumerable<BimlFileIncrementalParserContext> referencingIncrementalParserContexts = _bimlFileIncrementalParserContexts.Select(pair => pair.Value).Where(item => item.ReferencedBimlFiles.Contains(newBimlFile.FilePath));
                        foreach (BimlFileIncrementalParserContext referencingContext in referencingIncrementalParserContexts)
                        {
                            _bimlFileIncrementalParserContexts[newBimlFile].ReferencingBimlFiles.Add(referencingContext.BimlFile.FilePath);
                        }
                    }

                    newBimlFile.TextChanged += NewBimlFile_TextChanged;
                    ((VulcanNotifyPropertyChanged)newBimlFile).SingletonPropertyChanged += NewBimlFile_SingletonPropertyChanged;
                    // Nothing is parsed during construction or for files that are not in the XML
                    // IR or cannot be loaded as an XDocument.
                    if (newBimlFile.IsInXmlIR && newBimlFile.IsXDocumentLoadable && !_constructing)
                    {
                        // Inside AddRootNodeBimlFile the new file is parsed and merged at once on
                        // this thread, so the node has its file before that method returns.
                        if (_isInAddRootNodeBimlFile)
                        {
                            bool overrideReadOnlyFrameworkItems = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
                            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
                            IsInMerge = true;
                            ParseBimlFile(null, newBimlFile, false);
                            IsInMerge = false;
                            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = overrideReadOnlyFrameworkItems;
                        }
                        else
                        {
                            AddBimlFileToParserQueue(newBimlFile, BimlFileTextChangedSource.RawText);
                        }
                    }
                }
            }

            // Any add or remove asks the engine for a background compile, even when no file was
            // queued.
            if (e.OldItems != null || e.NewItems != null)
            {
                // Force background compile after collection events.
                if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
                {
                    AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
                }
            }
        }
        
        /// <summary>
        /// Handles updating BimlFileIncrementalParserContexts as related properties change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewBimlFile_SingletonPropertyChanged(object sender, VulcanPropertyChangedEventArgs e)
        {
            // A file becoming not dirty (for example, after a save) is when templated and template
            // files are recompiled, since text edits do not queue them unless instant recompile is
            // on.
            if (e.PropertyName == "IsDirty")
            {
                var bimlFile = sender as BimlFile;
                if (bimlFile != null && !bimlFile.IsDirty)
                {
                    if ((bimlFile.HasTemplate || bimlFile.EmitType == XmlIRDocumentType.Template) &&
                        (bimlFile.IsInXmlIR && bimlFile.IsXDocumentLoadable))
                    {
                        AddBimlFileToParserQueue(bimlFile, BimlFileTextChangedSource.RawText);
                    }
                }
            }
            else if (e.PropertyName == "EmitType")
            {
                var bimlFile = sender as BimlFile;
                if (bimlFile != null)
                {
                    // A file that becomes a template stops adding nodes, so its root nodes are
                    // removed from RootItem at once.
                    if (bimlFile.EmitType == XmlIRDocumentType.Template)
                    {
                        var rootBimlFileRoots = RootItem.Items.ToList();
                        IsInMerge = true;
                        foreach (IFrameworkItem rootNode in rootBimlFileRoots)
                        {
                            if (rootNode.BimlFile == bimlFile)
                            {
                                RootItem.RemoveRootNode(rootNode);
                            }
                        }
                        IsInMerge = false;
                    }
                    else if (e.OldValue.Equals(XmlIRDocumentType.Template))
                    {
                        AddBimlFileToParserQueue(bimlFile, BimlFileTextChangedSource.RawText);
                    }
                }
            }
        }

        /// <summary>
        /// Handles updating BimlFileIncrementalParserContexts as text changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewBimlFile_TextChanged(object sender, BimlFileTextChangedEventArgs e)
        {
            BimlFile bimlFile = sender as BimlFile;
            if (bimlFile != null && bimlFile.IsInXmlIR && bimlFile.IsXDocumentLoadable)
            {
                // Plain files are queued on every text change; files with templates, or template
                // files, only when instant recompile is on, and otherwise wait for the IsDirty
                // handler.
                if ((!bimlFile.HasTemplate && bimlFile.EmitType != XmlIRDocumentType.Template) || IsTemplateInstantRecompileEnabled)
                {
                    AddBimlFileToParserQueue(bimlFile, e.BimlFileTextChangedSource);
                }
            }
        }

        /// <summary>
        /// Moves a named node into a new file of its own and returns that file, or returns null
        /// when the node has no bound XML. Inside a StartChangeNodeType block, the node goes into
        /// the file being changed instead.
        /// </summary>
        public BimlFile AddRootNodeBimlFile(IReferenceableItem astNamedNode)
        {
            if (astNamedNode.BoundXObject != null)
            {
                // Makes the CollectionChanged handler parse the new file at once rather than queue
                // it; this is cleared before returning.
                _isInAddRootNodeBimlFile = true;

                string rootCollectionName = RootItem.GetRootCollectionName(astNamedNode);
                // Builds a <Biml><Collection>node</Collection></Biml> document, moving the node's
                // bound element out of its current parent.
                XDocument xDocument = ConstructRootXDocument(rootCollectionName, astNamedNode);

                if (IsInChangeNodeType)
                {
                    ConstructRootListXElement(_changingNodeBimlFile.XDocument.Root, rootCollectionName, astNamedNode);
                }
                else
                {
                    // Files go under _addedXmlFilesPath in a folder named after the node's root
                    // collection; CreateDirectory does nothing if the folder exists.
                    string folderName = GetFolderName(astNamedNode);
                    Directory.CreateDirectory(folderName);
                    string fileName = Path.Combine(folderName, string.Format(CultureInfo.InvariantCulture, "{0}.biml", astNamedNode.ScopedName));
                    // Finds an unused name. Example: with Foo.biml and Foo.1.biml already present,
                    // the loop tries Foo.1.biml, then settles on Foo.2.biml.
                    int collision = 0;
                    while (File.Exists(fileName))
                    {
                        fileName = Path.Combine(folderName, string.Format(CultureInfo.InvariantCulture, "{0}.{1}.biml", astNamedNode.ScopedName, ++collision));
                    }

                    astNamedNode.BimlFile = new BimlFile(XmlIRDocumentType.Source, fileName, true, xDocument);
                    astNamedNode.BimlFile.IsParseable = true;
                    // Adding to BimlFiles runs CollectionChanged, which parses and merges the file
                    // at once because _isInAddRootNodeBimlFile is set.
                    BimlFiles.Add(astNamedNode.BimlFile);
                    // The empty file is created on disk first, then Save writes the document into
                    // it.
                    StreamWriter streamWriter = File.CreateText(fileName);
                    streamWriter.Close();
                    astNamedNode.BimlFile.Save();
                    // With XDocument as the source, the file is not queued again; only the files
                    // that reference it and the affected tiers are queued, and a compile is
                    // requested.
                    AddBimlFileToParserQueue(astNamedNode.BimlFile, BimlFileTextChangedSource.XDocument);
                }

                _isInAddRootNodeBimlFile = false;
                return astNamedNode.BimlFile;
            }

            return null;
        }

        private XDocument ConstructRootXDocument(string rootCollectionName, IReferenceableItem astNamedNode)
        {
            var xDocument = new XDocument();

            // The root element gets the default XML namespace; the collection element goes inside
            // it.
            var rootXElement = new XElement(XName.Get("Biml", DefaultXmlNamespace));
            xDocument.Add(rootXElement);
            ConstructRootListXElement(rootXElement, rootCollectionName, astNamedNode);

            return xDocument;
        }

        /// <summary>
        /// Adds a collection element to rootElement and moves the node's bound element into it.
        /// Whitespace padding is added around each child so the text keeps its indentation.
        /// </summary>
        private void ConstructRootListXElement(XElement rootElement, string rootCollectionName, IReferenceableItem astNamedNode)
        {
            var rootNodeXElement = new XElement(XName.Get(rootCollectionName, DefaultXmlNamespace));
            // Padding for one level deeper (before the child) and the current level (before the
            // closing tag); both are added only when both exist.
            var leftPaddedText = XmlEmitter.GetLeftPadding(rootElement, 1, true, false);
            var rightPaddedText = XmlEmitter.GetLeftPadding(rootElement, 0, true, false);

            if (leftPaddedText != null && rightPaddedText != null)
            {
                rootElement.Add(leftPaddedText, rootNodeXElement, rightPaddedText);
            }
            else
            {
                rootElement.Add(rootNodeXElement);
            }

            // LINQ to XML copies an element that already has a parent when it is added elsewhere,
            // so the element is detached first; this way BoundXObject still points into the new
            // document.
            if (astNamedNode.BoundXObject.XObject.Parent != null)
            {
                ((XElement)astNamedNode.BoundXObject.XObject).Remove();
            }

            var leftRootNodePaddedText = XmlEmitter.GetLeftPadding(rootNodeXElement, 1, true, false);
            var rightRootNodePaddedText = XmlEmitter.GetLeftPadding(rootNodeXElement, 0, true, false);

            if (leftRootNodePaddedText != null && rightRootNodePaddedText != null)
            {
                rootNodeXElement.Add(leftRootNodePaddedText, astNamedNode.BoundXObject.XObject, rightRootNodePaddedText);
            }
            else
            {
                rootNodeXElement.Add(astNamedNode.BoundXObject.XObject);
            }
        }

        /// <summary>
        /// Queues a changed file and everything it affects. For a plain file, the file goes into
        /// the lowest of its old tier, its new tier and the tiers of the files that reference it.
        /// </summary>
        public void AddBimlFileToParserQueue(BimlFile bimlFile, BimlFileTextChangedSource bimlFileTextChangedSource)
        {
            lock (_parserQueueLock)
            {
                // A template file is queued at tier 0, so it comes first, together with every file
                // that references it at those files' own tiers.
                if (bimlFile.EmitType == XmlIRDocumentType.Template)
                {
                    BimlFileIncrementalParserContext context = _bimlFileIncrementalParserContexts[bimlFile];
                    EnqueueReferencingBimlFiles(context);
                    Enqueue(0, bimlFile);
                }
                else
                {
                    BimlFileIncrementalParserContext context = _bimlFileIncrementalParserContexts[bimlFile];
                    // ChangeBimlFileTier and EnqueueReferencingBimlFiles run on every call, so
                    // tier buckets and dependents stay up to date whatever branch follows.
                    int nextMinimumTier = ChangeBimlFileTier(bimlFile, context);
                    nextMinimumTier = Math.Min(nextMinimumTier, EnqueueReferencingBimlFiles(context));

                    // With an empty queue, minimumTier stays Int32.MaxValue, which is always at
                    // least nextMinimumTier, so the file is queued.
                    int minimumTier = Int32.MaxValue;
                    if (_tieredParseQueue.Count > 0)
                    {
                        minimumTier = _tieredParseQueue.Keys.First();
                    }

                    // When a lower tier is already queued (minimumTier < nextMinimumTier), nothing
                    // beyond the referencing files is added here.
                    if (minimumTier >= nextMinimumTier)
                    {
                        // The change is below everything queued. Example: queue lowest tier 3,
                        // change at tier 1: the pending merge is cancelled, the file goes in at
                        // tier 1, and all tracked files of tiers 2 and 3 are queued.
                        if (minimumTier > nextMinimumTier)
                        {
                            CancelPendingMerge();

                            // Only raw text changes need a reparse; for a document change only a
                            // background compile is requested.
                            if (bimlFileTextChangedSource == BimlFileTextChangedSource.RawText)
                            {
                                Enqueue(nextMinimumTier, bimlFile);
                            }
                            else if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
                            {
                                AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
                            }

                            // Files at tiers above the change, up to the old lowest queued tier,
                            // may depend on what changed, so they are queued again.
                            foreach (KeyValuePair<int, HashSet<BimlFile>> pair in _tieredBimlFiles)
                            {
                                if (pair.Key > nextMinimumTier && pair.Key <= minimumTier)
                                {
                                    Enqueue(pair.Key, pair.Value);
                                }
                            }
                        }
                        else
                        {
                            if (bimlFileTextChangedSource == BimlFileTextChangedSource.RawText)
                            {
                                Enqueue(nextMinimumTier, bimlFile);
                            }
                            else if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
                            {
                                AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the chain of ReferencingBimlFiles depth-first and queues every file reached except
        /// template files, each at its own tier. It returns the lowest tier queued, or
        /// Int32.MaxValue if none.
        /// </summary>
        private int EnqueueReferencingBimlFiles(BimlFileIncrementalParserContext oldContext)
        {
            int minimumChangedTier = Int32.MaxValue;
            var alreadyEnqueued = new HashSet<string>();
            var toEnqueue = new Stack<string>(oldContext.ReferencingBimlFiles);
            while (toEnqueue.Count > 0)
            {
                string referencingBimlFilePath = toEnqueue.Pop();
                // Paths are marked when popped, and paths already marked are not pushed, so
                // reference cycles end. A path pushed twice before it is popped is queued twice,
                // which the HashSet buckets absorb.
                alreadyEnqueued.Add(referencingBimlFilePath);
                BimlFile referencingBimlFile = BimlFiles.FirstOrDefault(bimlFile => bimlFile.FilePath == referencingBimlFilePath);
                
                if (referencingBimlFile != null)
                {
                    // Template files are not queued themselves, but the walk still goes through
                    // them to the files that reference them.
                    if (referencingBimlFile.EmitType != XmlIRDocumentType.Template)
                    {
                        int tier = referencingBimlFile.Tier;
                        Enqueue(tier, referencingBimlFile);
                        minimumChangedTier = Math.Min(minimumChangedTier, tier);
                    }

                    foreach (string nextBimlFilePath in _bimlFileIncrementalParserContexts[referencingBimlFile].ReferencingBimlFiles)
                    {
                        if (!alreadyEnqueued.Contains(nextBimlFilePath))
                        {
                            toEnqueue.Push(nextBimlFilePath);
                        }
                    }
                }
            }

            return minimumChangedTier;
        }

        /// <summary>
        /// Handles updating tier data structures as bimlFile's tier has changed.
        /// </summary>
        /// <param name="bimlFile"></param>
        /// <param name="oldContext"></param>
        /// <returns></returns>
        private int ChangeBimlFileTier(BimlFile bimlFile, BimlFileIncrementalParserContext oldContext)
        {
            // The context holds the tier from the last time this file was queued; bimlFile.Tier is
            // its current tier.
            int oldTier = oldContext.Tier;
            int newTier = bimlFile.Tier;
            if (oldTier != newTier)
            {
                // Moves the file between tier buckets and removes a bucket that becomes empty,
                // keeping the rule that every key has files.
                if (_tieredBimlFiles.ContainsKey(oldTier))
                {
                    HashSet<BimlFile> collection = _tieredBimlFiles[oldTier];
                    collection.Remove(bimlFile);
                    if (collection.Count == 0)
                    {
                        _tieredBimlFiles.Remove(oldTier);
                    }
                }

                if (!_tieredBimlFiles.ContainsKey(newTier))
                {
                    _tieredBimlFiles.Add(newTier, new HashSet<BimlFile>());
                }

                _tieredBimlFiles[newTier].Add(bimlFile);
            }

            oldContext.Tier = newTier;
            // Returns the lower tier, because files at the old tier may also need a reparse.
            // Example: moving from tier 2 to tier 4 returns 2.
            return Math.Min(oldTier, newTier);
        }

        /// <summary>
        /// Caller must hold _parserQueueLock; marks the file pending so other code can see it is
        /// waiting.
        /// </summary>
        private void Enqueue(int bimlFileTier, BimlFile bimlFile)
        {
            if (!_tieredParseQueue.ContainsKey(bimlFileTier))
            {
                _tieredParseQueue.Add(bimlFileTier, new HashSet<BimlFile>());
            }

            _tieredParseQueue[bimlFileTier].Add(bimlFile);
            bimlFile.IsParsePending = true;
        }


        /// <summary>
        /// Merges a whole tier bucket into the queue at that tier and marks every file in the
        /// resulting bucket pending, including files that were already there.
        /// </summary>
        private void Enqueue(int bimlFileTier, HashSet<BimlFile> bimlFiles)
        {
            if (_tieredParseQueue.ContainsKey(bimlFileTier))
            {
                _tieredParseQueue[bimlFileTier].UnionWith(bimlFiles);
            }
            else
            {
                _tieredParseQueue.Add(bimlFileTier, new HashSet<BimlFile>(bimlFiles));
            }

            foreach (BimlFile bimlFile in _tieredParseQueue[bimlFileTier])
            {
                bimlFile.IsParsePending = true;
            }
        }

        /// <summary>
        /// Takes one file from the lowest queued tier and removes the tier key once its bucket is
        /// empty; returns null if the queue is empty.
        /// </summary>
        public BimlFile GetBimlFileFromParserQueue()
        {
            lock (_parserQueueLock)
            {
                ResetPendingMergeCancellationRequest();
                if (_tieredParseQueue.Count > 0)
                {
                    var pair = _tieredParseQueue.First();
                    // Order inside a tier is whatever order the HashSet gives, so files at the
                    // same tier have no set order among themselves.
                    BimlFile bimlFile = pair.Value.FirstOrDefault();
                    pair.Value.Remove(bimlFile);
                    if (pair.Value.Count == 0)
                    {
                        _tieredParseQueue.Remove(pair.Key);
                    }

                    return bimlFile;
                }

                return null;
            }
        }

        /// <summary>
        /// Total files across all tiers, shown as the queue count in status labels.
        /// </summary>
        private int BimlFilesToParseCount
        {
            get
            {
                lock (_parserQueueLock)
                {
                    return _tieredParseQueue.Values.Sum(collection => collection.Count);
                }
            }
        }

        private bool HasBimlFilesToParse
        {
            get
            {
                lock (_parserQueueLock)
                {
                    return _tieredParseQueue.Count > 0;
                }
            }
        }

        /// <summary>
        /// Sets up all queue state and the lock before starting the thread, because the thread
        /// reads them right away.
        /// </summary>
        private void InitializeBackground()
        {
            _tieredParseQueue = new SortedList<int, HashSet<BimlFile>>();
            _tieredBimlFiles = new SortedList<int, HashSet<BimlFile>>();
            _bimlFileIncrementalParserContexts = new Dictionary<BimlFile, BimlFileIncrementalParserContext>();

            _parserQueueLock = new object();
            _synchronizationAstDelegate = SynchronizeAst;
            _stopParserEvent = new ManualResetEvent(false);
            // A background thread does not keep the process alive; lowest priority leaves the UI
            // thread ahead of it.
            _parserThread = new Thread(ParserWorkerThread)
	        {
	            IsBackground = true,
                Priority = ThreadPriority.Lowest
	        };
            _parserThread.Start(Thread.CurrentThread);
        }

        /// <summary>
        /// Only signals the stop event; the worker sees it at its next wait, which can come only
        /// after the current queue has been drained.
        /// </summary>
        protected void DestroyParser()
        {
            _stopParserEvent.Set();
        }

        private void ParserWorkerThread(object mainThread)
        {
            // Waits up to one second between checks, so new work is picked up within about a
            // second and a stop request ends the loop.
            while (!_stopParserEvent.WaitOne(1000, false))
            {
                while (HasBimlFilesToParse)
                {
                    BimlFile bimlFile = GetBimlFileFromParserQueue();
                    // These static flags are saved before each parse and restored in finally, so
                    // one failing parse cannot leave them changed.
                    bool overrideReadOnlyFrameworkItems = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
                    bool disableAllChangedEventInfrastructure = VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure;

                    try
                    {
                        VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;
                        // Change-event machinery is turned off while the throwaway tree is built,
                        // so building it raises no edit notifications.
                        VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure = true;
                        ParseBimlFile((Thread)mainThread, bimlFile, true);
                    }
                    catch (Exception)
                    {
                        RegisterBimlFileEvent(BimlFileEventType.FatalError, bimlFile);
                        // A file that failed is reported, queued again and the inner loop stops,
                        // so the retry happens after the next one-second wait rather than in a
                        // tight loop.
                        AddBimlFileToParserQueue(bimlFile, BimlFileTextChangedSource.RawText);
                        break;
                    }
                    finally
                    {
                        VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure = disableAllChangedEventInfrastructure;
                        VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = overrideReadOnlyFrameworkItems;
                    }

                    // After each parsed file the engine is asked for a background compile.
                    if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
                    {
                        AstEngine.AstValidator.AstEngine.LastPropertyChangedEventTickCount = Environment.TickCount;
                    }
                }
            }
        }

        /// <summary>
        /// Background form: the queue count is the live number of queued files, and the label reads
        /// "files ... in queue".
        /// </summary>
        public void RegisterBimlFileEvent(BimlFileEventType bimlFileEventType, BimlFile bimlFile)
        {
            RegisterBimlFileEvent(bimlFileEventType, bimlFile, BimlFilesToParseCount, true, "files");
        }

        /// <summary>
        /// Sets the engine's status label for the event; it does nothing when no engine is
        /// attached. Example: StartCompile, count 3, background, file "Foo" gives "(3 files in
        /// queue)  Background Parsing Foo...".
        /// </summary>
        public static void RegisterBimlFileEvent(BimlFileEventType bimlFileEventType, BimlFile bimlFile, int queueCount, bool isBackground, string itemsLabel)
        {
            if (AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null)
            {
                string remainingString = isBackground ? "in queue" : "remaining";

                // A count of zero or less leaves out the bracketed prefix altogether.
                string queueCountString = queueCount > 0 ? 
                    string.Format(CultureInfo.InvariantCulture, "({0} {1} {2})  ", queueCount, itemsLabel, remainingString) :
                    string.Empty;

                if (bimlFileEventType == BimlFileEventType.StartTemplateExpansion)
                {
                    AstEngine.AstValidator.AstEngine.EngineStatusLabel =
                        queueCountString + "Expanding " + (String.IsNullOrEmpty(bimlFile.Name) ? "Biml file" : bimlFile.Name + "...");
                }
                else if (bimlFileEventType == BimlFileEventType.StartCompile)
                {
                    string background = isBackground ? "Background " : string.Empty;
                                            
                    AstEngine.AstValidator.AstEngine.EngineStatusLabel =
                        queueCountString + background + "Parsing " +
                        (String.IsNullOrEmpty(bimlFile.Name) ? "Biml file" : bimlFile.Name + "...");
                }
                else if (bimlFileEventType == BimlFileEventType.StartMerge)
                {
                    AstEngine.AstValidator.AstEngine.EngineStatusLabel = queueCountString +
                        "Merging " + (String.IsNullOrEmpty(bimlFile.Name) ? "Biml file" : bimlFile.Name) +
                        ". Mist may become temporarily unresponsive...";
                }
                else if (bimlFileEventType == BimlFileEventType.StartProjectUpdate)
                {
                    AstEngine.AstValidator.AstEngine.EngineStatusLabel = "Updating Project...";
                }
                else
                {
                    // EndCompile, EndMerge, FatalError and any other event type put the label back
                    // to "Ready".
                    AstEngine.AstValidator.AstEngine.EngineStatusLabel = "Ready";
                }

                // Invoking an empty delegate at Render priority makes the current thread's
                // dispatcher first process queued work at that priority or higher, so the new
                // label can be drawn before the long step that follows.
                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Render, new ThreadStart(() => { return; }));
            }
        }

        /// <summary>
        /// Rebuilds one file's contribution to the tree. Template files only update the parser
        /// contexts; files with templates are expanded against a tier-filtered view of RootItem;
        /// plain files are parsed into a fresh root. Both then merge unless cancelled.
        /// </summary>
        private void ParseBimlFile(Thread mainThread, BimlFile bimlFile, bool isAsync)
        {
            if (bimlFile.EmitType == XmlIRDocumentType.Template)
            {
                UpdateTemplateIncrementalParserContext(bimlFile);
                bimlFile.IsParsePending = false;
                return;
            }

            // Errors from the previous expansion are cleared so only this run's errors are
            // reported.
            bimlFile.TemplateExpansionValidationReporter.Reset();
            var sourceUnboundReferences = new UnboundReferences();
            IRootItem rootItem;

            if (bimlFile.HasTemplate)
            {
                rootItem = null;
                
                try
                {
                    RegisterBimlFileEvent(BimlFileEventType.StartCompile, bimlFile);
                    // The filtered root gets this file's tier, so the template runs against a view
                    // limited by tier instead of the whole tree.
                    ITierFilteredRootItem tierFilteredRootItem = CreateNewTierFilteredRootItem(RootItem);
                    tierFilteredRootItem.Tier = bimlFile.Tier;
                    rootItem = ParseBimlFileWithTier(bimlFile, tierFilteredRootItem, sourceUnboundReferences);
                }
                catch (Exception ex)
                {
                    // The exception is reported at the file, line and column of the top stack
                    // frame; the message gets the stack trace adjusted to the template.
                    var trace = new StackTrace(ex, true);
                    StackFrame frame = trace.GetFrame(0);

                    bimlFile.TemplateExpansionValidationReporter.Report(bimlFile.Name, bimlFile.FilePath, frame.GetFileLineNumber(),
                        frame.GetFileColumnNumber(),
                        Severity.Error, ex,
                        "BimlScript code produced an exception: " + ex.Message + Environment.NewLine + DefaultTemplateHost.GetTemplateAdjustedStackTrace(ex),
                        string.Empty);
                }
                finally
                {
                    RegisterBimlFileEvent(BimlFileEventType.EndCompile, bimlFile);
                }

                // rootItem stays null when expansion threw or had compile errors, so no merge
                // happens; a cancellation also skips the merge, leaving the tiers queued by the
                // cancelling call.
                if (!IsPendingMergeCancellationRequested && rootItem != null)
                {
                    RegisterBimlFileEvent(BimlFileEventType.StartMerge, bimlFile);                    
                    SynchronizeAst(mainThread, bimlFile, rootItem, sourceUnboundReferences, isAsync);
                    RegisterBimlFileEvent(BimlFileEventType.EndMerge, bimlFile);
                }
            }
            else
            {
                // A fresh, separate root is parsed so that a failing parse leaves RootItem as it
                // was; only a successful parse is merged in.
                var rootNode = CreateNewRootNode();
                try
                {
                    // For nonscripted nodes, don't use compile errors from processing these files to show "unknown type" errors.
                    // appropriate errors will be emitted for these nodes and they don't have templates that would change their errors over time.
                    RegisterBimlFileEvent(BimlFileEventType.StartCompile, bimlFile);                    
                    SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
                    rootNode.ForceDisableIncrementalChangeTracking = true;
                    AstParser.ParseDocument(bimlFile, rootNode, sourceUnboundReferences, BackgroundLanguageSettings);
                    // Runs only after a successful parse, tying the fresh root to this file for
                    // the merge.
                    rootNode.BimlFile = bimlFile;
                }
                catch (Exception)
                {
                    // Mark bimlFile as unparseable.
                    bimlFile.IsParseable = false;
                }
                finally
                {
                    SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
                    RegisterBimlFileEvent(BimlFileEventType.EndCompile, bimlFile);
                }

                // IsParseable is reset only where the parse succeeds or fails, so a failed file is
                // merged again only after something sets it back.
                if (!IsPendingMergeCancellationRequested && bimlFile.IsParseable)
                {
                    RegisterBimlFileEvent(BimlFileEventType.StartMerge, bimlFile);
                    SynchronizeAst(mainThread, bimlFile, rootNode, sourceUnboundReferences, isAsync);
                    RegisterBimlFileEvent(BimlFileEventType.EndMerge, bimlFile);
                }
            }

            // Cleared even when the merge was skipped. If an exception escapes before this point,
            // the flag stays set and the worker queues the file again.
            bimlFile.IsParsePending = false;
        }

        /// <summary>
        /// Only parses the template text, without compiling or running it, and passes the result on
        /// to update which files this template references.
        /// </summary>
        private void UpdateTemplateIncrementalParserContext(BimlFile bimlFile)
        {
            LoweringTemplateHost host = new LoweringTemplateHost
            {
                RootItemType = RootItemType,
                TargetItemType = RootItemType,
                RootItemPropertyName = "RootNode",
                TargetItemPropertyName = "TargetNode",
                ValidationReporter = bimlFile.TemplateExpansionValidationReporter
            };

            ParsedTemplate parsedTemplate = host.ParseTemplate(bimlFile.Text);
            // The contexts are read by the UI thread and the worker, so the update runs under the
            // queue lock.
            lock (_parserQueueLock)
            {
                Transformer.UpdateIncrementalParserContext(BimlFiles, bimlFile, parsedTemplate, _bimlFileIncrementalParserContexts);
            }
        }

        /// <summary>
        /// Expands the templated file's text, reports each compiler error, and on success runs the
        /// compiled template and parses its output into a new root. It returns null when there are
        /// compile errors.
        /// </summary>
        private IRootItem ParseBimlFileWithTier(BimlFile bimlFile, ITierFilteredRootItem tierFilteredRootItem, UnboundReferences unboundReferences)
        {
            bimlFile.TemplateExpansionValidationReporter.Reset();
            TemplatingResults results = Transformer.GetExpandedTemplate(bimlFile.TemplateExpansionValidationReporter, bimlFile.Text, bimlFile.FilePath,
                tierFilteredRootItem, tierFilteredRootItem, _standardAssemblyReferences, _standardImports, null);

            foreach (CompilerError error in results.Errors)
            {
                bimlFile.TemplateExpansionValidationReporter.Report(new ValidationItem(error));
            }                

            if (!results.Errors.HasErrors)
            {
                // Contexts are updated only when the template compiled, so a broken edit keeps the
                // last good reference data.
                lock (_parserQueueLock)
                {
                    Transformer.UpdateIncrementalParserContext(BimlFiles, bimlFile, results.ParsedTemplate, _bimlFileIncrementalParserContexts);
                }
                string expandedTemplate = results.CompiledTemplate.Run();
                var xmlSchemaSet = AstEngine.AstValidator != null && AstEngine.AstValidator.AstEngine != null ? AstEngine.AstValidator.AstEngine.XmlSchemaSet : null;
                // The XML schema set is passed only when an engine is attached, otherwise null.
                return Transformer.ParseRoot(bimlFile, expandedTemplate, DefaultXmlNamespace, RootItemType, unboundReferences, true, xmlSchemaSet,
                    bimlFile.TemplateExpansionValidationReporter);
            }

            return null;
        }

        private void SynchronizeAst(Thread mainThread, BimlFile bimlFile, IFrameworkItem source, UnboundReferences sourceUnboundReferences, bool isAsync)
        {
            // From the worker thread the merge runs on the main thread's dispatcher; Invoke blocks
            // until it finishes, so the next file is not parsed first. If the thread has no
            // dispatcher, the merge is skipped.
            if (isAsync)
            {
                Dispatcher dispatcher = Dispatcher.FromThread(mainThread);
                if (dispatcher != null)
                {
                    dispatcher.Invoke(_synchronizationAstDelegate, bimlFile, source, sourceUnboundReferences);
                }
            }
            else
            {
                // used on reselect, when we want to wait for SynchronizeAst to complete before proceeding.
                SynchronizeAst(bimlFile, source, sourceUnboundReferences);
            }
        }

        /// <summary>
        /// Runs on the thread that owns RootItem; the read-only override and IsInMerge are set for
        /// the merge and then restored to their previous values.
        /// </summary>
        private void SynchronizeAst(BimlFile bimlFile, IFrameworkItem source, UnboundReferences sourceUnboundReferences)
        {
            bool overrideReadOnlyFrameworkItems = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;            

            bool isInMerge = IsInMerge;
            IsInMerge = true;
            MergeWithBinding(bimlFile, source, RootItem, sourceUnboundReferences, UnboundReferences);
            IsInMerge = isInMerge;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = overrideReadOnlyFrameworkItems;
        }

        /// <summary>
        /// Resolves high-priority references against the target before merging, merges the source
        /// tree into the target, then moves the source's unbound references into the target's
        /// collection.
        /// </summary>
        public static void MergeWithBinding(BimlFile bimlFile, IFrameworkItem source, IFrameworkItem target, UnboundReferences sourceUnboundReferences,
            UnboundReferences targetUnboundReferences)
        {
            sourceUnboundReferences.ResolveHighPriority(target.SymbolTableProvider.SymbolTable);
            target.MergeFrom(source, sourceUnboundReferences, true);
            MergeBindings(bimlFile, target.SymbolTableProvider.SymbolTable, sourceUnboundReferences, targetUnboundReferences, true);
        }

        /// <summary>
        /// With a file, the file's whole set of unbound references is replaced by the new one, so
        /// stale entries from its previous parse go away. Without a file, the items are appended.
        /// </summary>
        public static void MergeBindings(BimlFile bimlFile, SymbolTable symbolTable, UnboundReferences sourceUnboundReferences,
            UnboundReferences targetUnboundReferences, bool forceNull)
        {
            if (bimlFile != null)
            {
                Debug.Assert(!targetUnboundReferences.UnsafeEnumerationInProgress,
                    "Currently iterating the targetUnboundReferences collection on a background thread. Abort!");
                targetUnboundReferences[bimlFile] = sourceUnboundReferences;
            }
            else
            {
                foreach (BindingItem bindingItem in sourceUnboundReferences)
                {
                    Debug.Assert(!targetUnboundReferences.UnsafeEnumerationInProgress,
                        "Currently iterating the targetUnboundReferences collection on a background thread. Abort!");
                    targetUnboundReferences.Add(bindingItem);
                }
            }

            // Resolution runs after the collection is updated, so references from this file and
            // older ones are all checked against the current symbol table.
            targetUnboundReferences.ResolveAll(symbolTable);

            // When forceNull is true, ForceNull is called on every binding item the target
            // collection gives after resolution.
            if (forceNull)
            {
                foreach (BindingItem bindingItem in targetUnboundReferences)
                {
                    bindingItem.ForceNull();
                }
            }
        }
        #endregion

        /// <summary>
        /// Path of the folder where AddRootNodeBimlFile writes new files for this node's root
        /// collection.
        /// </summary>
        public string GetFolderName(IFrameworkItem astNode)
        {
            return Path.Combine(_addedXmlFilesPath, RootItem.GetRootCollectionName(astNode));
        }

        #region IDisposable Members

        /// <summary>
        /// Managed cleanup only: stops the worker and closes the event handle; there is no
        /// finalizer, so nothing happens when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                TerminateBackgroundProcessing();
                _stopParserEvent.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public string DefaultXmlNamespace { get; private set; }

        public IRootItem RootItem { get; private set; }

        public Type RootItemType { get; private set; }

        /// <summary>
        /// Set while this class changes the tree itself, so that other code can tell merges from
        /// user edits.
        /// </summary>
        public bool IsInMerge { get; set; }

        public bool EmitSingleFile { get; set; }

        /// <summary>
        /// Turning this on queues every dirty file with a template, and every dirty template file,
        /// because their text changes were not queued while it was off.
        /// </summary>
        public bool IsTemplateInstantRecompileEnabled
        {
            get
            {
                return _isTemplateInstantRecompileEnabled;
            }
            set
            {
                if (_isTemplateInstantRecompileEnabled != value)
                {
                    _isTemplateInstantRecompileEnabled = value;
                    if (IsTemplateInstantRecompileEnabled)
                    {
                        foreach (BimlFile bimlFile in BimlFiles)
                        {
                            if ((bimlFile.HasTemplate || bimlFile.EmitType == XmlIRDocumentType.Template) && bimlFile.IsDirty)
                            {
                                AddBimlFileToParserQueue(bimlFile, BimlFileTextChangedSource.RawText);
                            }
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Needs RootItemType to have a public constructor taking one IFrameworkItem; it is called
        /// with a null parent to make a top-level root.
        /// </summary>
        private IRootItem CreateNewRootNode()
        {
            var constructor = RootItemType.GetConstructor(new[] { typeof(IFrameworkItem) });
            return (IRootItem) constructor.Invoke(new IFrameworkItem[] { null });
        }

        /// <summary>
        /// Needs the root's TierFilteredRootItemType to have a public constructor taking the
        /// IRootItem it wraps.
        /// </summary>
        private static ITierFilteredRootItem CreateNewTierFilteredRootItem(IRootItem rootItem)
        {
            var constructor = rootItem.TierFilteredRootItemType.GetConstructor(new[] { typeof(IRootItem) });
            return (ITierFilteredRootItem)constructor.Invoke(new object[] { rootItem });
        }

        public UnboundReferences UnboundReferences { get; private set; }

        public LanguageSettings LanguageSettings { get; private set; }

        public LanguageSettings BackgroundLanguageSettings { get; private set; }

        private readonly string _addedXmlFilesPath;
        // Set to true when we are in our constructor.
        private readonly bool _constructing;

        /// <summary>
        /// True between StartChangeNodeType and EndChangeNodeType; during that time
        /// AddRootNodeBimlFile adds nodes to the file being changed instead of new files.
        /// </summary>
        public bool IsInChangeNodeType
        {
            get
            {
                return !(_changingNodeBimlFile == null);
            }
        }

        private BimlFile _changingNodeBimlFile;

        /// <summary>
        /// Calls must be paired: a second start without an end throws, and EndChangeNodeType clears
        /// the file so a new block can begin.
        /// </summary>
        internal void StartChangeNodeType(BimlFile bimlFile)
        {
            if (_changingNodeBimlFile != null)
            {
                throw new InvalidOperationException("Already inside a StartChangeNodeType block.  Calls to this method must be followed by a call to EndChangeNodeType prior to subsequent calls.");
            }

            _changingNodeBimlFile = bimlFile;
        }

        internal void EndChangeNodeType()
        {
            _changingNodeBimlFile = null;
        }
    }
}
