/*
 * Hosts Windows Forms controls on a sheet. AddControl places a control at a position and size and
 * returns its site; Remove takes either the name given there or the control object.
 */
using System.Collections;
using System.Windows.Forms;

namespace Ixvatro.ReportInterface
{
    public abstract class ControlCollection : IEnumerable
    {
        public abstract void Remove(string name);
        public abstract void Remove(object control);
        public abstract ControlSite AddControl(Control control, double left, double top, double width, double height, string name);
        public abstract IEnumerator GetEnumerator();
    }
}
