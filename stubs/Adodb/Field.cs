/*
 * Stand-in for the ADODB interop interface Field (ActiveX Data Objects, a COM library that no
 * registry serves): one column of an in-memory RecordsetClass, reading and writing the current
 * record.
 */
namespace ADODB
{
    /// <summary>
    /// A named field of a recordset.
    /// </summary>
    public class Field
    {
        private readonly RecordsetClass _recordset;
        private readonly int _ordinal;

        internal Field(RecordsetClass recordset, string name, int ordinal)
        {
            _recordset = recordset;
            Name = name;
            _ordinal = ordinal;
        }

        /// <summary>
        /// Gets the field's name.
        /// </summary>
        internal string Name { get; private set; }

        /// <summary>
        /// Gets or sets the field's value in the current record; without a current record this
        /// throws InvalidOperationException.
        /// </summary>
        public object Value
        {
            get { return _recordset.CurrentRecord[_ordinal]; }
            set { _recordset.CurrentRecord[_ordinal] = value; }
        }
    }
}
