/*
 * Abstract wrapper for a cell range, bound by Initialize. It gives the pivot cell and pivot table
 * under the range, its address, position, row and column, value and formula, conditional formats
 * and worksheet. Item, Cells and GetOffset all return new Range wrappers relative to this one, so
 * reporting code can move across a sheet without touching native ranges.
 */
using System;

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// A cell range object.
    /// </summary>
    public abstract class Range
    {
        #region Public properties

        /// <summary>
        /// Gets the pivot cell.
        /// </summary>
        /// <value>
        /// The pivot cell.
        /// </value>
        public abstract PivotCell PivotCell { get; }

        /// <summary>
        /// Gets the pivot table.
        /// </summary>
        /// <value>
        /// The pivot table.
        /// </value>
        public abstract PivotTable PivotTable { get; }

        #endregion



        /// <summary>
        /// Initializes the specified band using a native object.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        public abstract Range Initialize(object range);

        #region Public methods
		/// <summary>
		/// All five arguments are required here, so callers must pass external and relativeTo even
		/// when they have nothing to give for them.
		/// </summary>
		public abstract string GetAddress(bool rowAbsolute, bool columnAbsolute, ReferenceStyle referenceStyle, String external, String relativeTo);

		public abstract double Left { get; }
		public abstract double Top { get; }

		/// <summary>
		/// The two overloads pick a sub-range by number or by string. Because Cells also returns a
		/// Range, a call such as Cells.Item(3) chains down to a single cell.
		/// </summary>
		public abstract Range Item(int index);
		public abstract Range Item(string index);

        /// <summary>
        /// Selects this instance.
        /// </summary>
        public abstract void Select();

        #endregion

        #region Layout properties

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        /// <exception cref="System.ArgumentNullException">The value set was null.</exception>
        public abstract string Value
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Gets the worksheet.
        /// </summary>
        /// <value>
        /// The worksheet.
        /// </value>
        public abstract Worksheet Worksheet { get; }

        /// <summary>
        /// Gets the format conditions.
        /// </summary>
        /// <value>
        /// The format conditions.
        /// </value>
        public abstract FormatConditions FormatConditions { get; }

        /// <summary>
        /// Gets the <see cref="Ixvatro.ReportInterface.Range"/> at the specified offset.
        /// </summary>
        /// <value>
        /// The <see cref="Ixvatro.ReportInterface.Range"/>.
        /// </value>
        public abstract Range GetOffset(int rowOffset, int columnOffset);

        public abstract void ClearContents();

        public abstract Range Cells { get; }

        public abstract object Formula { get; set; }

        public abstract long Row { get; }

        public abstract long Column { get; }
    }
}
