/*
 * Makes the entries of an attachment submenu; each returned object becomes one menu item header.
 */
using System.Collections.ObjectModel;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// Returns the submenu entries.
    /// </summary>
    public delegate Collection<object> MakeMenuItems();
}
