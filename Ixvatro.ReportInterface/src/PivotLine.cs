namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class PivotLine
    {
        /// <summary>
        /// Initializes the specified pivot line.
        /// </summary>
        /// <param name="pivotLine">The pivot line.</param>
        /// <returns></returns>
        public abstract PivotLine Initialize(object pivotLine);

        /// <summary>
        /// Gets a pivot line cells.
        /// </summary>
        /// <value>
        /// The pivot line cells.
        /// </value>
        public abstract PivotLineCells PivotLineCells { get; }


        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public abstract int Position { get; set; }
    }
}
