/*
 * Stand-in for Office interop: a command bar (a menu or context menu) of the in-memory Excel and
 * its controls.
 */
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// A named command bar.
    /// </summary>
    public class OfficeCommandBar : CommandBar
    {
        private readonly OfficeCommandBarControls _controls = new OfficeCommandBarControls();

        public OfficeCommandBar(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public CommandBarControls Controls
        {
            get { return _controls; }
        }
    }
}
