/*
 * Stand-in for Office interop: what every control of an in-memory command bar holds (caption,
 * tag, id, grouping, enabled and visible state) and its removal from its bar.
 */
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// A control on a command bar.
    /// </summary>
    public abstract class OfficeCommandBarControl : CommandBarControl
    {
        private readonly OfficeCommandBarControls _owner;

        protected OfficeCommandBarControl(OfficeCommandBarControls owner)
        {
            _owner = owner;
            Enabled = true;
            Visible = true;
        }

        public abstract MsoControlType Type { get; }

        public int Id { get; set; }

        public string Parameter { get; set; }

        /// <summary>
        /// True for a control that lasts only until the application closes.
        /// </summary>
        public bool Temporary { get; set; }

        public bool BeginGroup { get; set; }

        public string Caption { get; set; }

        public bool Enabled { get; set; }

        public string Tag { get; set; }

        public bool Visible { get; set; }

        public void Delete(object Temporary)
        {
            _owner.Remove(this);
        }
    }
}
