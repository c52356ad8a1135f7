/*
 * Stand-in for the add-in runtime's worksheet host item: the controls placed on one worksheet.
 */
namespace Microsoft.Office.Tools.Excel
{
    /// <summary>
    /// A worksheet as the add-in runtime extends it.
    /// </summary>
    public class Worksheet
    {
        internal Worksheet()
        {
            Controls = new ControlCollection();
        }

        /// <summary>
        /// The Windows Forms controls placed on the worksheet.
        /// </summary>
        public ControlCollection Controls { get; private set; }
    }
}
