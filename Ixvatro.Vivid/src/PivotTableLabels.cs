/*
 * Holds one pivot-table value together with the row and column labels that locate it, each kept in
 * a dictionary from a string key to a PivotItem, plus flags marking the entry as a row or column
 * header. The class only stores these; no member checks or combines them.
 */
namespace Ixvatro.Vivid
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    using Ixvatro.ReportInterface;

    #endregion Using Directives

    public class PivotTableLabels
    {
        #region Constructors

        public PivotTableLabels()
        {
            RowLabels = new Dictionary<String, PivotItem>();
            ColumnLabels = new Dictionary<String, PivotItem>();
        }

        #endregion Constructors

        #region Properties

        public Dictionary<String, PivotItem> RowLabels { get; private set; }
        public Dictionary<String, PivotItem> ColumnLabels { get; private set; }
        public Double Value { get; set; }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Both header flags start false and are set independently, so an entry can be marked as a
        /// row header, a column header, both or neither.
        /// </summary>
        private bool _isColumnHeader = false;

        public bool IsColumnHeader
        {
            get { return _isColumnHeader; }
            set { _isColumnHeader = value; }
        }

        private bool _isRowHeader = false;

        public bool IsRowHeader
        {
            get { return _isRowHeader; }
            set { _isRowHeader = value; }
        }

        #endregion Fields
    }
}
