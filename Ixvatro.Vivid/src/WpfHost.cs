/*
 * Shows a WPF element inside a Windows Forms window that can be dragged, made transparent and
 * sized to its content. Every constructor overload fills in defaults and ends at the last one,
 * which takes a WpfHostControl. The overloads that take a FrameworkElement first wrap it in a new
 * WpfHostControl. That last constructor applies the transparency settings, the icon and the form
 * layout. It also disposes the form when the hosted control raises Finished, and hands the form to
 * children that implement IOwnerForm. Dragging is driven by the mouse handlers: the button-down
 * handler records the cursor offset and claims a static slot, and FollowMouse repositions the
 * form from that offset.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace Ixvatro.Vivid
{
    public class WpfHost : Form
    {        
        readonly ContextManager _contextManager;
        readonly bool _showTitleBar;                
        readonly string _windowName;
        readonly string _windowTitle;        

        /// <summary>
        /// The offset from the cursor to the form's top-left corner, recorded when the mouse button
        /// goes down and reused by FollowMouse.
        /// </summary>
        private int _deltaX;
        private int _deltaY;

        public WpfHostControl HostUserControl { get; set; }

        /// <summary>
        /// This is static and so shared by all hosts, which means at most one form owns a drag at a
        /// time. It is cleared on mouse-up.
        /// </summary>
        public static WpfHost DraggedHost { get; set; }

        /// <summary>
        /// The name-only overload uses the name as the title and hides the title bar, while the
        /// three-argument overload below shows it. Unless given, opacity is 1, the background is
        /// opaque, "Vivid " is prefixed, the min and max buttons are shown and there is no icon.
        /// </summary>
        public WpfHost(
            string windowName,            
            FrameworkElement wpfChild
            )
            : this(windowName, windowName, wpfChild, false)
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,            
            FrameworkElement wpfChild
            )
            : this(windowName, windowTitle, wpfChild, true)
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,            
            FrameworkElement wpfChild,
            bool showTitleBar
            )
            : this(windowName, windowTitle, wpfChild, showTitleBar, 1)
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,            
            FrameworkElement wpfChild,
            bool showTitleBar,
            double opacity
            )
            : this(windowName, windowTitle, wpfChild, showTitleBar, opacity, false)
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,            
            FrameworkElement wpfChild,
            bool showTitleBar,
            double opacity,
            ContextManager contextManager
            )
            : this(windowName, windowTitle, wpfChild, showTitleBar, opacity, false, contextManager)
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,            
            FrameworkElement wpfChild,
            bool showTitleBar,
            double opacity,
            bool isBackgroundTransparent
            )
            : this(windowName, windowTitle, new WpfHostControl(wpfChild, isBackgroundTransparent), showTitleBar, opacity, null)
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,
            FrameworkElement wpfChild,
            bool showTitleBar,
            double opacity,
            bool isBackgroundTransparent,
            ContextManager contextManager
            )
            : this(windowName, windowTitle, new WpfHostControl(wpfChild, isBackgroundTransparent), showTitleBar, opacity, contextManager)
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,
            FrameworkElement wpfChild,
            bool showTitleBar,
            double opacity,
            bool isBackgroundTransparent,
            ContextManager contextManager,
            bool addVividToName
            )
            : this(windowName, windowTitle, new WpfHostControl(wpfChild, isBackgroundTransparent), showTitleBar, opacity, contextManager, addVividToName, true)
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,
            FrameworkElement wpfChild,
            bool showTitleBar,
            double opacity,
            bool isBackgroundTransparent,
            ContextManager contextManager,
            bool addVividToName,
            bool showMinMaxButtons
            )
            : this(windowName, windowTitle, new WpfHostControl(wpfChild, isBackgroundTransparent), showTitleBar, opacity, contextManager, addVividToName, showMinMaxButtons
            )
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,
            FrameworkElement wpfChild,
            bool showTitleBar,
            double opacity,
            bool isBackgroundTransparent,
            ContextManager contextManager,
            bool addVividToName,
            bool showMinMaxButtons,
            Icon icon
            )
            : this(windowName, windowTitle, new WpfHostControl(wpfChild, isBackgroundTransparent), showTitleBar, opacity, contextManager, addVividToName, showMinMaxButtons, icon
            )
        {
        }

        public WpfHost(
            string windowName,            
            string windowTitle,
            WpfHostControl hostUserControl,
            bool showTitleBar
            )
            : this(windowName, windowTitle, hostUserControl, showTitleBar, 1, null)
        {
        }

        public WpfHost(
            string windowName,           
            string windowTitle,
            WpfHostControl hostUserControl,
            bool showTitleBar,
            double opacity,
            ContextManager contextManager
            )
            : this(windowName, windowTitle, hostUserControl, showTitleBar, opacity, contextManager, true)
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,
            WpfHostControl hostUserControl,
            bool showTitleBar,
            double opacity,
            ContextManager contextManager,
            bool addVividToName
            )
            : this(windowName, windowTitle, hostUserControl, showTitleBar, opacity, contextManager, addVividToName, true)
        {
        }

        public WpfHost(
            string windowName,
            string windowTitle,
            WpfHostControl hostUserControl,
            bool showTitleBar,
            double opacity,
            ContextManager contextManager,
            bool addVividToName,
            bool showMinMaxButtons
            )
            : this(windowName, windowTitle, hostUserControl, showTitleBar, opacity, contextManager, addVividToName, showMinMaxButtons, null
            )
        {
        }

        public WpfHost(
            string windowName,            
            string windowTitle,            
            WpfHostControl hostUserControl,
            bool showTitleBar,
            double opacity,
            ContextManager contextManager,
            bool addVividToName,
            bool showMinMaxButtons,
            Icon icon
            )            
        {
            // Activated is subscribed only when a context manager is given, so hosts without one
            // never report activation.
            _contextManager = contextManager;

            if (_contextManager != null)
            {
                Activated += WpfHost_Activated;
            }
            // The title-bar flag, the names and HostUserControl must all be set before
            // InitializeComponent, which reads them to pick the border and set the size, name and
            // text.
            _showTitleBar = showTitleBar;
            ShowInTaskbar = false;
            string prefix = addVividToName ? "Vivid " : string.Empty;
            _windowName = prefix + windowName;
            _windowTitle = prefix + windowTitle;

            HostUserControl = hostUserControl;

            // All transparency is skipped unless the user setting allows it, even when the caller
            // asks for a transparent background or opacity.
            if (Properties.Settings.Default.UseTransparency)
            {
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                if (hostUserControl.ElementHost.BackColorTransparent)
                {
                    // Setting TransparencyKey equal to BackColor makes the form's background
                    // pixels see-through.
                    BackColor = Color.FromArgb(0, 254, 254, 254);
                    TransparencyKey = BackColor;    
                }
                // Opacity changes only when both the caller's value and the setting are below 1.
                // For example, an opacity of 0.5 with a setting of 0.72 gives 0.72/.90 = 0.8, then
                // (0.5 + 0.8) / 2 = 0.65.
                if (opacity < 1 && Properties.Settings.Default.Opacity < 1)
                {                    
                    Opacity = (opacity + (Properties.Settings.Default.Opacity/.90))/2;
                }
            }

            if (icon != null)
            {
                ShowIcon = true;
                Icon = icon;
            }

            InitializeComponent();

            // This runs after InitializeComponent, so it overrides whatever that method leaves in
            // place.
            if (!showMinMaxButtons)
            {
                MinimizeBox = false;
                MaximizeBox = false;
            }

            // When the hosted control signals it is finished, the form disposes itself, and that
            // also closes the window.
            hostUserControl.Finished += ChildFinished;
            
            // Gives the WPF child a reference to this form, so the child can reach its host
            // window.
            if (hostUserControl.WpfChild is IOwnerForm)
            {
                IOwnerForm child = (IOwnerForm) hostUserControl.WpfChild;
                child.OwnerForm = this;
            }

            // Handle resizeable windows
            Resize += WpfHost_Resize;

            // CenterParent takes effect only when the form is shown with an owner, for example as
            // a dialog.
            StartPosition = FormStartPosition.CenterParent;
        }

        void WpfHost_Resize(object sender, EventArgs e)
        {
            // InitializeComponent sets either FixedDialog or None, so this resize only happens if
            // FormBorderStyle is later changed to Sizable.
            if (FormBorderStyle == FormBorderStyle.Sizable)
            {
                HostUserControl.Size = ClientSize;
            }
        }

        void WpfHost_Activated(object sender, EventArgs e)
        {
            // Records this host as the most recently activated one, so the context manager can
            // find it.
            if (_contextManager != null)
            {
                _contextManager.LastActivatedWpfHostControl = HostUserControl;
            }
        }

        void ChildFinished(object sender, EventArgs evt)
        {           
            // Close the window                        
            Dispose();
        }

        /// <summary>
        /// A borderless host grows and shrinks automatically with its content, while a host with a
        /// title bar uses a fixed dialog border at the control's initial size.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            // 
            // WpfHost
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            FormBorderStyle = _showTitleBar
                                  ? FormBorderStyle.FixedDialog
                                  : FormBorderStyle.None;

            if (!_showTitleBar)
            {
                AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;
            }

            ClientSize = HostUserControl.Size;
            Controls.Add(HostUserControl);
            Name = _windowName;
            Text = _windowTitle;
            ResumeLayout(false);
        }

        #region Drag Handing

        internal void MouseLeftButtonDown(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {                        
            var pMyPosition = MousePosition;
            
            // Example: with the form at (100,200) and the cursor at (130,210), the deltas are
            // (-30,-10).
            _deltaX = Location.X - pMyPosition.X;
            _deltaY = Location.Y - pMyPosition.Y;

            // A second press while another host is already dragging does not take over the slot or
            // set the hook again.
            if (DraggedHost == null)
            {
                DraggedHost = this;
                Utility.MouseHook.SetMouseHookThumb();
            }
        }

        internal void MouseLeftButtonUp(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {            
            DraggedHost = null;
        }

        /// <summary>
        /// Continuing the example, a cursor at (180,260) moves the form to (150,250), so the grab
        /// point stays under the cursor. It relies on the offsets saved by MouseLeftButtonDown.
        /// </summary>
        public void FollowMouse()
        {
            System.Drawing.Point pMousePosition = MousePosition;
            Location = new System.Drawing.Point(pMousePosition.X + _deltaX, pMousePosition.Y + _deltaY);
        }

        #endregion       
        
    }
}
