/*
 * Stand-in for the add-in runtime's ribbon toggle button: a click flips Checked before Click is
 * raised, so handlers read the new state.
 */
namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A button on a ribbon that stays pressed or released.
    /// </summary>
    public class RibbonToggleButton : RibbonControl
    {
        /// <summary>
        /// Whether the button is pressed.
        /// </summary>
        public bool Checked { get; set; }

        /// <summary>
        /// Raised when the button is clicked, after Checked has changed.
        /// </summary>
        public event RibbonControlEventHandler Click;

        /// <summary>
        /// Clicks the button: an enabled button flips Checked, then raises Click.
        /// </summary>
        public void PerformClick()
        {
            if (Enabled)
            {
                Checked = !Checked;
                Raise(Click);
            }
        }
    }
}
