/*
 * Stand-in for the add-in runtime's control collection of a worksheet: AddControl places a Windows
 * Forms control at a position in points under a name and returns its site; Remove takes a control
 * off by name, by instance or by site; enumerating yields the placed controls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.Tools.Excel
{
    /// <summary>
    /// The Windows Forms controls on one worksheet.
    /// </summary>
    internal sealed class HostControlCollection : ControlCollection
    {
        private readonly List<HostControlSite> _sites = new List<HostControlSite>();

        /// <summary>
        /// Places the control on the worksheet and returns the site that holds it.
        /// </summary>
        public ControlSite AddControl(Control control, double left, double top, double width, double height, string name)
        {
            control.Name = name;
            HostControlSite site = new HostControlSite(this, control)
                {
                    Left = left,
                    Top = top,
                    Width = width,
                    Height = height
                };
            _sites.Add(site);
            return site;
        }

        /// <summary>
        /// Takes the control with the given name off the worksheet.
        /// </summary>
        public void Remove(string name)
        {
            _sites.RemoveAll(site => site.Control.Name == name);
        }

        /// <summary>
        /// Takes the given control, or the control of the given site, off the worksheet.
        /// </summary>
        public void Remove(object control)
        {
            _sites.RemoveAll(site => ReferenceEquals(site, control) || ReferenceEquals(site.Control, control));
        }

        /// <summary>
        /// Yields the placed controls in the order they were added.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (HostControlSite site in _sites.ToArray())
            {
                yield return site.Control;
            }
        }
    }
}
