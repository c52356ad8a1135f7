/*
 * Stand-in for Excel interop: one cell of an in-memory worksheet, holding a value (text, number
 * or boolean) and the text of a formula. No formula is calculated.
 */
namespace OfficeStandIn
{
    /// <summary>
    /// A stored cell.
    /// </summary>
    public class ExcelCell
    {
        public ExcelCell(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; private set; }

        public int Column { get; private set; }

        public object Value { get; set; }

        /// <summary>
        /// The formula text, such as "=SUM(A1:A3)", or null when the cell holds a constant.
        /// </summary>
        public string Formula { get; set; }
    }
}
