/*
 * Stand-in for Office interop: a popup (submenu) of an in-memory command bar, holding its own
 * controls.
 */
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// A command bar popup.
    /// </summary>
    public class OfficeCommandBarPopup : OfficeCommandBarControl, CommandBarPopup
    {
        private readonly OfficeCommandBarControls _controls = new OfficeCommandBarControls();

        public OfficeCommandBarPopup(OfficeCommandBarControls owner)
            : base(owner)
        {
        }

        public override MsoControlType Type
        {
            get { return MsoControlType.msoControlPopup; }
        }

        public CommandBarControls Controls
        {
            get { return _controls; }
        }
    }
}
