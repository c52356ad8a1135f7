/*
 * Describes the attachment menu of the rich text box as three parallel lists matched by index:
 * Headers[i] names a first-level item, MenuFunctions[i] (or null) makes its submenu entries each
 * time the menu opens, and ClickHandlers[i] handles clicks on the item or its entries.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// The attachment menu's items, submenu makers and click handlers.
    /// </summary>
    public class AttachmentList
    {
        /// <summary>
        /// Gets or sets the first-level menu headers.
        /// </summary>
        public Collection<string> Headers { get; set; }

        /// <summary>
        /// Gets or sets the submenu makers; a null entry means the item has no submenu.
        /// </summary>
        public Collection<MakeMenuItems> MenuFunctions { get; set; }

        /// <summary>
        /// Gets or sets the click handlers.
        /// </summary>
        public Collection<RoutedEventHandler> ClickHandlers { get; set; }
    }
}
