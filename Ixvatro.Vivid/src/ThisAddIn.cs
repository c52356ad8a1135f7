/*
 * The add-in's entry class, which the add-in runtime creates, initialises and starts. Its
 * generated part takes the host's Excel application, makes the task pane collection and the
 * ribbon, and hooks start-up and shut-down. Start-up installs Windows Forms' synchronization
 * context when the thread has none, runs VividAddIn's start-up over the host's Excel (the licence
 * check comes first; without an active licence the add-in hides its tab and stops there), hands
 * it the host's command bars with edit-mode detection on their updates, and hosts the add-in's
 * panes in task panes that are shown and hidden with the ribbon's visibility properties and
 * report back when the user closes them. Shut-down releases the add-in. The COM API object is
 * handed to the runtime on request.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Ixvatro.Vivid.ComObjectModel;
using Ixvatro.Vivid.Dialogs;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;

namespace Ixvatro.Vivid
{
    /// <summary>
    /// The add-in as the add-in runtime sees it.
    /// </summary>
    public sealed class ThisAddIn : AddInBase
    {
        /// <summary>
        /// The host's Excel application.
        /// </summary>
        internal Microsoft.Office.Interop.Excel.Application Application;

        /// <summary>
        /// The add-in's task panes.
        /// </summary>
        internal CustomTaskPaneCollection CustomTaskPanes;

        /// <summary>
        /// Task panes shown and hidden through the ribbon's visibility properties. The
        /// administration pane is made only once the user is known to be an administrator.
        /// </summary>
        private CustomTaskPane _pivotTableEditorTaskPane;
        private CustomTaskPane _mdxQueryTaskPane;
        private CustomTaskPane _publishTaskPane;
        private CustomTaskPane _membershipTaskPane;
        private CustomTaskPane _dataMappingEditorTaskPane;
        private CustomTaskPane _administrationTaskPane;
        private CustomTaskPane _worksheetCommitTaskPane;

        #region Generated code

        /// <summary>
        /// Called by the runtime, which hands in its factory and the host's objects.
        /// </summary>
        public ThisAddIn(Microsoft.Office.Tools.Excel.ApplicationFactory factory, IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            Globals.Factory = factory;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Excel.Application>();
            Globals.ThisAddIn = this;
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection();
            this.InternalStartup();
        }

        protected override IRibbonExtension[] CreateRibbonObjects()
        {
            return new IRibbonExtension[] { new VividRibbon() };
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            this.CustomTaskPanes.Dispose();
        }

        private void InternalStartup()
        {
            this.Startup += new EventHandler(this.ThisAddIn_Startup);
            this.Shutdown += new EventHandler(this.ThisAddIn_Shutdown);
        }

        #endregion

        /// <summary>
        /// Gets the add-in's ribbon.
        /// </summary>
        public static VividRibbon Ribbon
        {
            get
            {
                return Globals.Ribbons.VividRibbon;
            }
        }

        /// <summary>
        /// Gets the task pane that shows the workbook's comments.
        /// </summary>
        public CustomTaskPane CommentsTaskPane { get; private set; }

        /// <summary>
        /// Gets the task pane that shows the background task queue.
        /// </summary>
        public CustomTaskPane TaskQueuePane { get; private set; }

        /// <summary>
        /// Gets the object that other programs reach through the add-in's COM entry; it raises the
        /// drillthrough event.
        /// </summary>
        public AddInUtilities AddInUtilitiesCom { get; private set; }

        /// <summary>
        /// Makes the administration pane, once; the service connector calls it after every sync
        /// that finds the user to be an administrator.
        /// </summary>
        public void InitializeAdminTaskPane()
        {
            if (_administrationTaskPane != null)
            {
                return;
            }

            VividGlobals.VividAddIn.Administration = new Administration(new AdministrationViewModel());
            _administrationTaskPane = AddTaskPane(VividGlobals.VividAddIn.Administration, "Vivid Administration");
            _administrationTaskPane.VisibleChanged += (sender, e) => Ribbon.AdministrationVisibility = _administrationTaskPane.Visible;
        }

        /// <summary>
        /// Shows or hides the pane of the commentary worksheet.
        /// </summary>
        public void WorksheetCommentaryVisibilityChange(bool visible)
        {
            _worksheetCommitTaskPane.Visible = visible;
        }

        protected override object RequestComAddInAutomationService()
        {
            if (AddInUtilitiesCom == null)
            {
                AddInUtilitiesCom = new AddInUtilities();
            }

            return AddInUtilitiesCom;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Excel's thread has no synchronization context when an add-in starts; the parts made
            // below capture it to post their changes back to this thread.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
            }

            VividAddIn addIn = VividGlobals.VividAddIn;
            Ixvatro.Excel.ExcelReportInterface.Factory factory = new Ixvatro.Excel.ExcelReportInterface.Factory();
            if (!addIn.Startup(factory.GetApplication().Initialize(this.Application), factory))
            {
                // Refused by the licence: the add-in's tab is not shown, so none of its commands runs.
                Ribbon.Tabs[0].Visible = false;
                return;
            }

            // Excel updates its command bars when cell editing starts or ends, among other times;
            // the add-in then looks at the save control to tell whether a cell is being edited.
            Ixvatro.Excel.ExcelReportInterface.CommandBars commandBars = new Ixvatro.Excel.ExcelReportInterface.CommandBars(this.Application.CommandBars);
            this.Application.CommandBars.OnUpdate += commandBars.CommandBarsOnUpdate;
            addIn.CommandBars = commandBars;
            commandBars.Update += addIn.CommandBars_OnUpdate;

            InitializeTaskPanes(addIn);
            Ribbon.PropertyChanged += Ribbon_PropertyChanged;
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            VividGlobals.VividAddIn.Dispose();
        }

        /// <summary>
        /// Hosts each of the add-in's panes in a hidden task pane. A pane that the user closes sets
        /// its ribbon visibility property (and the editors' toggles), or the task queue toggle, back
        /// in step.
        /// </summary>
        private void InitializeTaskPanes(VividAddIn addIn)
        {
            _pivotTableEditorTaskPane = AddTaskPane(addIn.PivotTableEditor, "Pivot Table Editor");
            _pivotTableEditorTaskPane.VisibleChanged += (sender, e) =>
            {
                // The toggle follows the pane. A pane the user closed is out of step with the ribbon:
                // the toggle's command then sets the ribbon and the editor's stored choice.
                Ribbon.PivotTableEditorToggle.Checked = _pivotTableEditorTaskPane.Visible;
                if (Ribbon.PivotTableEditorVisibility != _pivotTableEditorTaskPane.Visible)
                {
                    VividRibbonCommands.PivotTableEditorPaneToggleCommand.Execute(_pivotTableEditorTaskPane.Visible);
                }
            };

            _mdxQueryTaskPane = AddTaskPane(addIn.MdxQuery, "MDX Query");
            _mdxQueryTaskPane.VisibleChanged += (sender, e) => Ribbon.MdxQueryVisibility = _mdxQueryTaskPane.Visible;

            _publishTaskPane = AddTaskPane(addIn.Publish, "Publish Report");
            _publishTaskPane.VisibleChanged += (sender, e) => Ribbon.PublishVisibility = _publishTaskPane.Visible;

            _membershipTaskPane = AddTaskPane(addIn.Membership, "Membership");
            _membershipTaskPane.VisibleChanged += (sender, e) => Ribbon.MembershipVisibility = _membershipTaskPane.Visible;

            _dataMappingEditorTaskPane = AddTaskPane(addIn.DataMappingEditor, "Data Mapping Editor");
            _dataMappingEditorTaskPane.VisibleChanged += (sender, e) =>
            {
                Ribbon.DataMappingEditorToggle.Checked = _dataMappingEditorTaskPane.Visible;
                Ribbon.DataMappingEditorVisibility = _dataMappingEditorTaskPane.Visible;
            };

            TaskQueuePane = AddTaskPane(addIn.TaskQueue, "Task Queue");
            TaskQueuePane.VisibleChanged += (sender, e) => Ribbon.TaskQueueToggleButton.Checked = TaskQueuePane.Visible;

            CommentsTaskPane = AddTaskPane(addIn.CommentsPane, "Vivid Comments");
            _worksheetCommitTaskPane = AddTaskPane(addIn.WorksheetCommit, "Commentary Worksheet");
        }

        private CustomTaskPane AddTaskPane(FrameworkElement pane, string title)
        {
            return CustomTaskPanes.Add(new WpfHostControl(pane), title);
        }

        /// <summary>
        /// Shows or hides the task pane whose ribbon visibility property changed.
        /// </summary>
        private void Ribbon_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PivotTableEditorVisibility":
                    _pivotTableEditorTaskPane.Visible = Ribbon.PivotTableEditorVisibility;
                    break;
                case "MdxQueryVisibility":
                    _mdxQueryTaskPane.Visible = Ribbon.MdxQueryVisibility;
                    break;
                case "PublishVisibility":
                    _publishTaskPane.Visible = Ribbon.PublishVisibility;
                    break;
                case "MembershipVisibility":
                    _membershipTaskPane.Visible = Ribbon.MembershipVisibility;
                    break;
                case "DataMappingEditorVisibility":
                    _dataMappingEditorTaskPane.Visible = Ribbon.DataMappingEditorVisibility;
                    break;
                case "AdministrationVisibility":
                    if (_administrationTaskPane != null)
                    {
                        _administrationTaskPane.Visible = Ribbon.AdministrationVisibility;
                    }
                    break;
            }
        }
    }
}
