/*
 * Stand-in for the add-in runtime's ribbon event data; the ribbon's load carries no data here.
 */
using System;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Data of an event raised by a ribbon.
    /// </summary>
    public class RibbonUIEventArgs : EventArgs
    {
    }
}
