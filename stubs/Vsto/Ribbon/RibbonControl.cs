/*
 * Stand-in for the add-in runtime's ribbon control base: the properties that every control holds.
 * The stand-in draws nothing; the values are kept for the code and for whoever plays the user.
 */
namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A control on a ribbon, or a tab or group holding controls.
    /// </summary>
    public abstract class RibbonControl
    {
        protected RibbonControl()
        {
            Enabled = true;
            Visible = true;
        }

        /// <summary>
        /// The control's name in its ribbon.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The text shown on the control.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Any value the add-in keeps with the control.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Whether the control takes clicks and input; true for a new control.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Whether the control is shown; true for a new control.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// The tooltip's heading.
        /// </summary>
        public string ScreenTip { get; set; }

        /// <summary>
        /// The tooltip's text.
        /// </summary>
        public string SuperTip { get; set; }

        /// <summary>
        /// Raises one of the control's events when the control is enabled, as Office only lets an
        /// enabled control be used.
        /// </summary>
        protected void Raise(RibbonControlEventHandler handler)
        {
            if (Enabled && handler != null)
            {
                handler(this, new RibbonControlEventArgs(this));
            }
        }
    }
}
