/*
 * Stand-in for the add-in runtime's factory of an Excel add-in: it hands out the ribbon factory
 * and the task pane collection, and the one host item (with its controls) that stands for each of
 * the host's worksheets.
 */
using System.Runtime.CompilerServices;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools.Excel
{
    /// <summary>
    /// Creates the runtime's objects for an Excel add-in.
    /// </summary>
    public class ApplicationFactory
    {
        private readonly RibbonFactory _ribbonFactory = new RibbonFactory();

        /// <summary>
        /// Host items by the host's worksheet object, compared by identity, so that controls added
        /// through one lookup are found through the next.
        /// </summary>
        private readonly ConditionalWeakTable<Microsoft.Office.Interop.Excel.Worksheet, Worksheet> _worksheets = new ConditionalWeakTable<Microsoft.Office.Interop.Excel.Worksheet, Worksheet>();

        public RibbonFactory GetRibbonFactory()
        {
            return _ribbonFactory;
        }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection()
        {
            return new CustomTaskPaneCollection();
        }

        /// <summary>
        /// Returns the host item that stands for the host's worksheet, creating it on first use.
        /// </summary>
        public Worksheet GetVstoObject(Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            return _worksheets.GetValue(worksheet, key => new HostWorksheet());
        }
    }
}
