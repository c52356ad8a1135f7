/*
 * Lets report code place Windows Forms controls on a worksheet's host control collection, remove
 * them by name or by instance, and enumerate them. The wrapped collection is fixed at
 * construction. When no collection is held, Remove throws ArgumentException, AddControl returns
 * null and enumeration yields nothing.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Ixvatro.Excel.ExcelReportInterface
{
    /// <summary>
    /// Represents the contained 2007 Excel controls.
    /// </summary>
    /// <seealso cref="Ixvatro.ReportInterface.ControlCollection"/>
    public class ControlCollection : Ixvatro.ReportInterface.ControlCollection
    {
        private readonly Microsoft.Office.Tools.Excel.ControlCollection _controlCollection;

        /// <summary>
        /// Initializes a new instance of the ControlCollection class.
        /// </summary>
        /// <param name="controlCollection">An Excel.ControlCollection object used to create a control collection.</param>
        public ControlCollection(Microsoft.Office.Tools.Excel.ControlCollection controlCollection)
        {
            _controlCollection = controlCollection;
        }


        /// <summary>
        /// Removes the control with the specified name.
        /// </summary>
        /// <param name="name">The name of the control to remove.</param>
        public override void Remove(string name)
        {
            if (_controlCollection == null)
            {
                throw new ArgumentException("ControlCollection");
            }

            // How the name is looked up, and what happens for an unknown name, are decided by the
            // wrapped collection.
            _controlCollection.Remove(name);
        }

        /// <summary>
        /// Removes a specific control.
        /// </summary>
        /// <param name="control">A Windows form control contained in a ControlCollection.</param>
        public override void Remove(object control)
        {
            if (_controlCollection == null)
            {
                throw new ArgumentException("ControlCollection");
            }

            // The object is forwarded unchanged, and the wrapped collection decides what counts as
            // a match.
            _controlCollection.Remove(control);
        }

        /// <summary>
        /// Adds a control to the collection.
        /// </summary>
        /// <param name="control">A new control.</param>
        /// <param name="left">The distance0, in points, between the left side of the control and the left edge of its container.</param>
        /// <param name="top">The distance, in points, between the top of the control and the top of its container.</param>
        /// <param name="width">The width of the control, in points.</param>
        /// <param name="height">The height of the control, in points.</param>
        /// <param name="name">The name of the control. This value is used as an identifier.</param>
        /// <returns>The control site for the new control.</returns>
        public override Ixvatro.ReportInterface.ControlSite AddControl(Control control, double left, double top, double width, double height, string name)
        {
            // Position and size in points are forwarded unchanged. The site the tool collection
            // returns is wrapped in this layer's ControlSite, so callers reach the placed control
            // through that wrapper.
            return _controlCollection == null ? null : new ControlSite(_controlCollection.AddControl(control, left, top, width, height, name));
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A System.Collections.IEnumerator object that can be used to iterate through the collection.</returns>
        public override IEnumerator GetEnumerator()
        {
            if (_controlCollection == null)
                yield break;

            // Unlike the other collections here, items are yielded unwrapped, exactly as the
            // underlying collection enumerates them.
            foreach (object control in _controlCollection)
            {
                yield return control;
            }
        }
    }
}
