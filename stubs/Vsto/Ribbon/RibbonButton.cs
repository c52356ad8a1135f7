/*
 * Stand-in for the add-in runtime's ribbon button: it holds its properties and raises Click when
 * PerformClick plays the user's click.
 */
namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A push button on a ribbon or in a ribbon menu.
    /// </summary>
    public class RibbonButton : RibbonControl
    {
        /// <summary>
        /// The text shown under the label in a menu.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The name of the built-in Office image shown on the button.
        /// </summary>
        public string OfficeImageId { get; set; }

        /// <summary>
        /// Raised when the button is clicked.
        /// </summary>
        public event RibbonControlEventHandler Click;

        /// <summary>
        /// Clicks the button.
        /// </summary>
        public void PerformClick()
        {
            Raise(Click);
        }
    }
}
