/*
 * Stand-in for the add-in runtime's worksheet host item: the controls placed on one worksheet.
 * The interface it implements is declared with the Office stand-in.
 */
namespace Microsoft.Office.Tools.Excel
{
    /// <summary>
    /// A worksheet as the add-in runtime extends it.
    /// </summary>
    internal sealed class HostWorksheet : Worksheet
    {
        private readonly HostControlCollection _controls = new HostControlCollection();

        /// <summary>
        /// The Windows Forms controls placed on the worksheet.
        /// </summary>
        public ControlCollection Controls
        {
            get { return _controls; }
        }
    }
}
