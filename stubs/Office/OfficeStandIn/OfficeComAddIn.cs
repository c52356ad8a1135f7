/*
 * Stand-in for Office interop: a COM add-in registered with the in-memory Excel, and whether it is
 * connected (loaded).
 */
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// A COM add-in.
    /// </summary>
    public class OfficeComAddIn : COMAddIn
    {
        public OfficeComAddIn(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }

        public bool Connect { get; set; }
    }
}
