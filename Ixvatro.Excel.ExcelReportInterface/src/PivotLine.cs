/*
 * Read-only wrapper that exposes an interop pivot line's position and cells through the report
 * interface's PivotLine. The wrapped line is fixed at construction, Initialize and the Position
 * setter throw NotSupportedException, and a null line gives -1 or null instead of an error.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    using System;

    /// <summary>
    /// Type Library : Microsoft Excel 11.0 Object Library
    /// </summary>
    public class PivotLine : global::Ixvatro.ReportInterface.PivotLine
    {
        /// <summary>
        /// Readonly, so the constructor is the only place it can be bound; this is why Initialize
        /// cannot rebind it.
        /// </summary>
        private readonly global::Microsoft.Office.Interop.Excel.PivotLine _pivotLine;

        public PivotLine(global::Microsoft.Office.Interop.Excel.PivotLine pivotLine)
        {
            _pivotLine = pivotLine;
        }

        /// <summary>
        /// Initializes the specified pivot line.
        /// </summary>
        /// <param name="pivotLine">The pivot line.</param>
        public override global::Ixvatro.ReportInterface.PivotLine Initialize(object pivotLine)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the pivot line cells.
        /// </summary>
        /// <value>
        /// The pivot line cells.
        /// </value>
        public override global::Ixvatro.ReportInterface.PivotLineCells PivotLineCells
        {
            // A new PivotLineCells wrapper is built on every read, so repeated reads return
            // distinct objects.
            get { return _pivotLine == null ? null : new PivotLineCells(_pivotLine.PivotLineCells); }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public override int Position
        {
            get
            {
                // -1 marks the absence of a wrapped line, so callers can tell it apart from a real
                // position.
                if (_pivotLine == null)
                    return -1;

                return _pivotLine.Position;
            }
            set
            {
                // Position can only be read through this wrapper.
                throw new NotSupportedException();
            }
        }
    }

}
