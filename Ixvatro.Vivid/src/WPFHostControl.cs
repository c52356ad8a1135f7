/*
 * Wraps a WPF element in a Windows Forms user control through an ElementHost so it can sit as a
 * control on an Excel worksheet. The constructor sizes the host from the element and hooks the
 * element's Finished and Select events when it implements IFinishable or ISelectable.
 * AddToExcelContainer places the control once, free floating and printable, and selects it. When
 * the child finishes, the control disposes itself and raises its own Finished. When the child is
 * selected, its worksheet object is selected and the context manager records it as the last
 * activated host.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms.Integration;
using Ixvatro.Vivid.Visualizers;
using Ixvatro.ReportInterface;

namespace Ixvatro.Vivid
{
    public class WpfHostControl : System.Windows.Forms.UserControl, IFinishable
    {
        public ElementHost ElementHost { get; set; }

        public FrameworkElement WpfChild { get; set; }

        public WpfHostControl(FrameworkElement wpfChild)
            : this(wpfChild,false)
        {
            
        }

        public Ixvatro.ReportInterface.ControlCollection ExcelControlCollection
        {
            get;
            private set;
        }

        public ControlSite ExcelOleObject
        {
            get;
            private set;
        }

        private readonly ContextManager _contextManager;

        public WpfHostControl(FrameworkElement wpfChild, bool isBackgroundTransparent)
            : this(wpfChild,isBackgroundTransparent, null)
        {
            
        }

        public WpfHostControl(FrameworkElement wpfChild, bool isBackgroundTransparent, ContextManager contextManager)
        {
            // WpfChild has to be set before InitializeComponent, which reads its size and makes it
            // the ElementHost's child.
            WpfChild = wpfChild;

            InitializeComponent();

            ElementHost.BackColorTransparent = isBackgroundTransparent;

            if (isBackgroundTransparent)
            {
                BackColor = Color.Transparent;
            }

            // Both subscriptions are optional: a child that implements neither IFinishable nor
            // ISelectable never finishes or selects this host.
            IFinishable finishableChild = wpfChild as IFinishable;
            if (finishableChild != null)
            {
                finishableChild.Finished += ChildFinished;
            }
            
            ISelectable selectableChild = wpfChild as ISelectable;
            if (selectableChild != null)
            {
                selectableChild.Select += ChildSelected;
            }

            _contextManager = contextManager;
        }

        /// <summary>
        /// ExcelOleObject stays null until AddToExcelContainer runs, so a selection before
        /// placement only records this host in the context manager.
        /// </summary>
        private void ChildSelected(object sender, EventArgs e)
        {
            if (ExcelOleObject != null)
            {
                ExcelOleObject.Select(true);
            }

            if (_contextManager != null)
            {
                _contextManager.LastActivatedWpfHostControl = this;
            }
        }

        /// <summary>
        /// A fresh GUID string becomes the control name, keeping names unique when the caller does
        /// not need a particular one.
        /// </summary>
        public ControlSite AddToExcelContainer(Worksheet excelWorksheet, double left, double top, double width, double height)
        {
            return AddToExcelContainer(excelWorksheet, left, top, width, height, Guid.NewGuid().ToString());
        }

        public ControlSite AddToExcelContainer(Worksheet excelWorksheet, double left, double top, double width, double height, string name)
        {
            //hack to enable workign in worksheets in the ribbon
            Worksheet vstoExcelWorksheet = excelWorksheet.GetVstoObject(Globals.Factory);

            // The VSTO worksheet's Controls collection is the container handed to the overload
            // below.
            return AddToExcelContainer(vstoExcelWorksheet.Controls, left, top, width, height, name);
        }

        /// <summary>
        /// A control can be placed once: ExcelControlCollection has no other setter, so a second
        /// call throws, even with the same collection.
        /// </summary>
        public ControlSite AddToExcelContainer(Ixvatro.ReportInterface.ControlCollection excelControlCollection, double left, double top, double width, double height, string name)
        {
            if (ExcelControlCollection != null)
            {
                throw new InvalidOperationException("Cannot add a single WPF control to multiple Excel containers.");
            }

            ExcelControlCollection = excelControlCollection;

            ExcelOleObject = excelControlCollection.AddControl(this, left, top, width, height, name);
            // Free floating keeps the control's position and size independent of the cells beneath
            // it, and PrintObject includes it when the sheet is printed.
            ExcelOleObject.Placement = Placement.FreeFloating;
            ExcelOleObject.PrintObject = true;

            ExcelOleObject.Select(true);

            if (_contextManager != null)
            {
                _contextManager.LastActivatedWpfHostControl = this;
            }

            return ExcelOleObject;
        }

        /// <summary>
        /// Disposes before raising Finished, so listeners receive an already disposed control as
        /// the sender.
        /// </summary>
        private void ChildFinished(object sender, EventArgs evt)
        {
            Dispose();

            OnFinished();
        }

        public void OnFinished()
        {
            if (Finished != null)
            {
                Finished(this, new EventArgs());
            }
        }

        /// <summary>
        /// The starting size comes from the child's Width (its measured desired width when unset)
        /// and Height truncated to whole pixels, and a height below 1 becomes 450. For example, a
        /// child 300 wide and 0.5 tall starts at 300 by 450.
        /// </summary>
        private void InitializeComponent()
        {
            ElementHost = new ElementHost();
            SuspendLayout();
            double childWidth = WpfChild.Width;
            if (double.IsNaN(childWidth))
            {
                WpfChild.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                childWidth = WpfChild.DesiredSize.Width;
            }
            System.Drawing.Size size = new System.Drawing.Size((int)childWidth, (int)WpfChild.Height);
            if (size.Height < 1)
            {
                size.Height = 450;
            }

            ElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            ElementHost.Location = new System.Drawing.Point(0, 0);
            ElementHost.Name = "ElementHost";
            ElementHost.Size = size;
            ElementHost.TabIndex = 0;
            ElementHost.Text = "ElementHost";
            ElementHost.Child = WpfChild;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = size;
            
            Controls.Add(ElementHost);
            ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        public event EventHandler Finished;
    }
}
