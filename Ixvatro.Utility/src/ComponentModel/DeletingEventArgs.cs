/*
 * Arguments of the ItemDeleting event, raised just before an item is deleted.
 */
using System;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// Arguments of an ItemDeleting event.
    /// </summary>
    public class DeletingEventArgs : EventArgs
    {
    }
}
