/*
 * Source of the ItemDeleting event, raised by an item before it is deleted so that those holding it
 * can let it go.
 */
using System;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// An item that announces its deletion.
    /// </summary>
    public interface INotifyItemDeleting
    {
        /// <summary>
        /// Raised before the item is deleted.
        /// </summary>
        event EventHandler<DeletingEventArgs> ItemDeleting;
    }
}
