/*
 * Parses XML input on a background thread through a named phase workflow. It publishes the
 * formatted result, the resulting root item and the validation messages on the UI thread. Edits to
 * InputText only set a pending flag under a lock. The worker wakes every 250 milliseconds, clears
 * the flag, copies the settings and input text across through the Dispatcher, runs the workflow
 * and hands the results back through SynchronizeOutput. IsProcessing is recomputed on the UI
 * thread whenever the pending flag or the in-parse flag changes. DestroyParser stops the worker;
 * Dispose also signals it, and the stop event is released once both have happened.
 */
namespace Ixvatro.Windows.Controls.AstFramework
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Engine.IR;
    using Ixvatro.Flow.FlowFramework.Engine.Kernel;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Windows.Controls.AstFramework.Providers;
    using Ixvatro.Windows.Controls.AstFramework.ViewModels;
    using Ixvatro.Windows.Controls.Command;

    public class ParserManager : DependencyObject, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Guards the pending-changes flag, which the UI thread sets on every edit and the worker
        /// clears before it reads the input.
        /// </summary>
        private readonly object _inputChangeTrackerLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ParserManager"/> class.
        /// </summary>
        public ParserManager()
        {
            _formatInputCommand = new DelegateCommand(OnFormatInput);
            _expandTemplatesCommand = new DelegateCommand(OnExpandTemplates);
            _synchronizeOutputDelegate = new SynchronizeOutputDelegate(SynchronizeOutput);
            _stopParserEvent = new ManualResetEvent(false);
            // The worker starts at once and runs for the life of the object. As a background
            // thread it does not keep the process alive, and its lower priority keeps parsing from
            // competing with the UI.
            _parserThread = new Thread(ParserWorkerThread)
            {
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };

            _parserThread.Start();
        }

        #endregion

        #region Commands

        public ICommand ExpandTemplates
        {
            get
            {
                return _expandTemplatesCommand;
            }
        }

        private void OnExpandTemplates()
        {
        }

        public ICommand FormatInput
        {
            get
            {
                return _formatInputCommand;
            }
        }

        private void OnFormatInput()
        {
            // Reformats the editor text in place. Because this sets InputText, it also marks a
            // pending change and triggers a new parse.
            InputText = FormatXml(InputText);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Runs on the UI thread for every change to InputText. It only flags the change and leaves
        /// the actual parse to the worker.
        /// </summary>
        private static void OnInputTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ParserManager parserManager = o as ParserManager;
            if (parserManager != null)
            {
                lock (parserManager._inputChangeTrackerLock)
                {
                    parserManager.HasPendingInputChanges = true;
                }
            }
        }

        private void ParserWorkerThread(object mainThread)
        {
            ManualResetEvent stopParserEvent = _stopParserEvent;
            // WaitOne returns false on each 250 ms timeout, so this loop polls until DestroyParser
            // or Dispose sets the event. The inner loop keeps re-parsing as long as edits keep
            // arriving, and the stop event is checked again only after it drains.
            while (!stopParserEvent.WaitOne(250))
            {
                while (HasPendingInputChanges)
                {
                    InParse = true;
                    string outputText = null;
                    ValidationReporter validationReporter = new ValidationReporter();
                    string phaseWorkflowPath = null;
                    string phaseWorkflowName = null;
                    IRootItem outputRootItem = null;
                    try
                    {
                        string xsdPath = null;
                        string inputText = null;

                        // The flag is cleared before the input is read. An edit made after this
                        // point sets it again, so the inner loop runs once more and the newer text
                        // is not lost.
                        lock (_inputChangeTrackerLock)
                            HasPendingInputChanges = false;
                        // Dependency properties can only be read on the owning thread, so each
                        // value is copied out with a synchronous Dispatcher.Invoke.
                        Dispatcher.Invoke(new Action(() => { phaseWorkflowPath = PhaseWorkflowPath; }));
                        Dispatcher.Invoke(new Action(() => { phaseWorkflowName = PhaseWorkflowName; }));

                        RunnableContext context = new RunnableContext(validationReporter);
                        // The workflow is loaded afresh for every parse, so changes to its path or
                        // name take effect on the next edit. An unknown name makes the dictionary
                        // lookup throw, and that is reported as an error below.
                        PhaseWorkflowLoader loader = new PhaseWorkflowLoader(phaseWorkflowPath, phaseWorkflowName, context);
                        PhaseWorkflow phaseWorkflow = loader.PhaseWorkflowsByName[phaseWorkflowName];
                        Dispatcher.Invoke(new Action(() => { inputText = InputText; }));
                        Dispatcher.Invoke(new Action(() => { xsdPath = XsdPath; }));

                        // A new XmlIR is built for each parse, holding only the current input text
                        // as its single input document.
                        XmlIR inputIR = new XmlIR(xsdPath) { CacheDocuments = false };
                        inputIR.AddXml(new BimlFile(XmlIRDocumentType.InputDocument, null, false, false) { StaticText = inputText });
                        // Only the first result of the workflow graph is used, and only if it is
                        // an AstIR. Otherwise no root item is produced.
                        AstIR outputIR = phaseWorkflow.ExecutePhaseWorkflowGraph(inputIR).FirstOrDefault() as AstIR;
                        if (outputIR != null)
                        {
                            outputRootItem = outputIR.RootItem;
                        }

                        // The output text is chosen in this order: the emitted XML of the root
                        // item, then the text of the single input file when exactly one exists,
                        // then an empty string. When errors were reported it stays null, but
                        // OutputRootItem still receives whatever root item was produced.
                        if (!validationReporter.HasErrors)
                        {
                            if (outputRootItem != null)
                            {
                                outputText = outputRootItem.EmitAllXml();
                            }
                            else if (inputIR.BimlFiles.Count == 1)
                            {
                                outputText = inputIR.BimlFiles[0].Text;
                            }
                            else
                            {
                                outputText = string.Empty;
                            }
                        }
                    }
                    catch (System.Xml.XmlException e)
                    {
                        // XML syntax errors are reported at the line and position carried by the
                        // exception, so the message points into the input.
                        validationReporter.Report(
                            "Unknown", 
                            "Unknown", 
                            e.LineNumber, 
                            e.LinePosition, 
                            Severity.Error, 
                            e, 
                            e.Message, 
                            string.Empty);
                    }
                    catch (Exception e)
                    {
                        validationReporter.Report("Unknown", "Unknown", 1, 1, Severity.Error, e, e.Message, string.Empty);
                    }

                    InParse = false;
                    // Invoke is synchronous, so the worker waits until the UI thread has applied
                    // this result before it checks for further edits.
                    Dispatcher.Invoke(_synchronizeOutputDelegate, outputRootItem, outputText, validationReporter);
                }
            }

            lock (_inputChangeTrackerLock)
            {
                _parserExited = true;
                if (_disposed)
                {
                    stopParserEvent.Dispose();
                }
            }
        }

        private void SynchronizeOutput(IRootItem outputRootItem, string outputText, ValidationReporter validationReporter)
        {
            // After errors, outputText is null and FormatXml returns it unchanged, so OutputText
            // is set to null.
            OutputText = FormatXml(outputText);
            OutputRootItem = outputRootItem;
            if (ValidationItemProvider != null)
            {
                // The provider's collection is rebuilt on each parse, so messages from earlier
                // parses never accumulate. Nothing is recorded when no provider is set.
                ValidationItemProvider.ValidationItems.Clear();
                foreach (ValidationItem validationItem in validationReporter.ValidationItems)
                {
                    ValidationItemProvider.ValidationItems.Add(new ValidationItemViewModel(validationItem));
                }
            }
        }

        /// <summary>
        /// Returns the input unchanged when it is null, empty or not well-formed XML. Otherwise the
        /// text is re-indented through XDocument, whose ToString leaves out any XML declaration.
        /// For example, "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;" becomes the same elements spread over three
        /// indented lines.
        /// </summary>
        public static string FormatXml(string input)
        {
            try
            {
                if (!string.IsNullOrEmpty(input))
                {
                    return System.Xml.Linq.XDocument.Parse(input).ToString();
                }
            }
            catch (System.Xml.XmlException) { }
            return input;
        }

        public void DestroyParser()
        {
            // Signals the worker to exit. It leaves at its next wait, once any parse in progress
            // and any further pending edits are done.
            _stopParserEvent.Set();
        }

        /// <summary>
        /// Signals the worker to exit. The stop event is released here if the worker has already
        /// exited, otherwise by the worker when it leaves its loop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _stopParserEvent != null)
                {
                    lock (_inputChangeTrackerLock)
                    {
                        _stopParserEvent.Set();
                        if (_parserExited)
                        {
                            _stopParserEvent.Dispose();
                        }

                        _disposed = true;
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Properties

        public Type RootItemType
        {
            get
            {
                return (Type)GetValue(RootItemTypeProperty);
            }
            set
            {
                SetValue(RootItemTypeProperty, value);
            }
        }

        public string PhaseWorkflowPath
        {
            get
            {
                return (string)GetValue(PhaseWorkflowPathProperty);
            }
            set
            {
                SetValue(PhaseWorkflowPathProperty, value);
            }
        }

        public string PhaseWorkflowName
        {
            get
            {
                return (string)GetValue(PhaseWorkflowNameProperty);
            }
            set
            {
                SetValue(PhaseWorkflowNameProperty, value);
            }
        }

        public string XsdPath
        {
            get
            {
                return (string)GetValue(XsdPathProperty);
            }
            set
            {
                SetValue(XsdPathProperty, value);
            }
        }

        public bool IsProcessing
        {
            get
            {
                return (bool)GetValue(IsProcessingProperty);
            }
            set
            {
                SetValue(IsProcessingProperty, value);
            }
        }

        public string InputText
        {
            get
            {
                return (string)GetValue(InputTextProperty);
            }
            set
            {
                SetValue(InputTextProperty, value);
            }
        }

        public string OutputText
        {
            get
            {
                return (string)GetValue(OutputTextProperty);
            }
            set
            {
                SetValue(OutputTextProperty, value);
            }
        }

        public IValidationItemProvider ValidationItemProvider
        {
            get
            {
                return (IValidationItemProvider)GetValue(ValidationItemProviderProperty);
            }
            set
            {
                SetValue(ValidationItemProviderProperty, value);
            }
        }

        public IRootItem InputRootItem
        {
            get
            {
                return (IRootItem)GetValue(InputRootItemProperty);
            }
            set
            {
                SetValue(InputRootItemProperty, value);
            }
        }

        public IRootItem OutputRootItem
        {
            get
            {
                return (IRootItem)GetValue(OutputRootItemProperty);
            }
            set
            {
                SetValue(OutputRootItemProperty, value);
            }
        }

        #endregion

        #region Dependency Properties
        
        public static readonly DependencyProperty RootItemTypeProperty =
            DependencyProperty.Register("RootItemType", typeof(Type), typeof(ParserManager));
        
        public static readonly DependencyProperty PhaseWorkflowPathProperty =
            DependencyProperty.Register("PhaseWorkflowPath", typeof(string), typeof(ParserManager));

        public static readonly DependencyProperty PhaseWorkflowNameProperty =
            DependencyProperty.Register("PhaseWorkflowName", typeof(string), typeof(ParserManager));

        public static readonly DependencyProperty XsdPathProperty =
            DependencyProperty.Register("XsdPath", typeof(string), typeof(ParserManager));

        public static readonly DependencyProperty IsProcessingProperty =
            DependencyProperty.Register("IsProcessing", typeof(bool), typeof(ParserManager));

        /// <summary>
        /// Only InputText has a change callback. Edits to the other properties are picked up at the
        /// next parse, which reads them afresh.
        /// </summary>
        public static readonly DependencyProperty InputTextProperty =
            DependencyProperty.Register(
                "InputText", 
                typeof(string), 
                typeof(ParserManager),
                new FrameworkPropertyMetadata(OnInputTextChanged));

        public static readonly DependencyProperty OutputTextProperty =
            DependencyProperty.Register("OutputText", typeof(string), typeof(ParserManager));

        public static readonly DependencyProperty ValidationItemProviderProperty =
                    DependencyProperty.Register("ValidationItemProvider", typeof(IValidationItemProvider), typeof(ParserManager));        
        
        public static readonly DependencyProperty InputRootItemProperty =
            DependencyProperty.Register("InputRootItem", typeof(IRootItem), typeof(ParserManager));
        
        public static readonly DependencyProperty OutputRootItemProperty =
            DependencyProperty.Register("OutputRootItem", typeof(IRootItem), typeof(ParserManager));

        #endregion
        #region Fields
        
        /// <summary>
        /// Set by the worker around each parse. Like the pending flag, every change schedules an
        /// IsProcessing update.
        /// </summary>
        private bool InParse
        {
            get
            {
                return _inParse;
            }
            set
            {
                if (_inParse != value)
                {
                    _inParse = value;
                    OnIsProcessingComponentChanged();
                }
            }
        }
        private bool _inParse;

        /// <summary>
        /// Set by the UI thread on every edit and cleared by the worker, both under
        /// _inputChangeTrackerLock.
        /// </summary>
        private bool HasPendingInputChanges
        {
            get
            {
                return _hasPendingChanges;
            }
            set
            {
                if (_hasPendingChanges != value)
                {
                    _hasPendingChanges = value;
                    OnIsProcessingComponentChanged();
                }
            }
        }
        private bool _hasPendingChanges; 

        private bool _disposed;
        private bool _parserExited;
        private readonly SynchronizeOutputDelegate _synchronizeOutputDelegate;
        private readonly Thread _parserThread;
        private ManualResetEvent _stopParserEvent;
        private readonly DelegateCommand _expandTemplatesCommand;
        private readonly DelegateCommand _formatInputCommand;

        private void OnIsProcessingComponentChanged()
        {
            // These setters can run on the worker thread, so the IsProcessing dependency property
            // is updated asynchronously on the UI thread. Both flags are read at the moment the
            // queued action runs, not when it was queued.
            Dispatcher.BeginInvoke(
                new Action(
                    delegate
                    {
                        IsProcessing = HasPendingInputChanges || InParse;
                    }));
        }

        /// <summary>
        /// Lets the worker pass its three results to Dispatcher.Invoke as separate arguments.
        /// </summary>
        private delegate void SynchronizeOutputDelegate(IRootItem outputRootItem, string outputText, ValidationReporter validationReporter);

        #endregion
    }
}
