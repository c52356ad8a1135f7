/*
 * Stand-in for Office interop: a button of an in-memory command bar. Execute plays a click: it
 * raises Click while the button is enabled.
 */
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// A command bar button.
    /// </summary>
    public class OfficeCommandBarButton : OfficeCommandBarControl, CommandBarButton
    {
        public OfficeCommandBarButton(OfficeCommandBarControls owner)
            : base(owner)
        {
        }

        public override MsoControlType Type
        {
            get { return MsoControlType.msoControlButton; }
        }

        public string TooltipText { get; set; }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>
        /// Clicks the button. Returns true when a handler cancelled Office's own action.
        /// </summary>
        public bool Press()
        {
            bool cancelDefault = false;
            if (Enabled && Click != null) Click(this, ref cancelDefault);
            return cancelDefault;
        }

        public void Execute()
        {
            Press();
        }
    }
}
