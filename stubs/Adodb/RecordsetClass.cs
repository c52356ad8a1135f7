/*
 * Stand-in for the ADODB interop class RecordsetClass (ActiveX Data Objects, a COM library that no
 * registry serves): a disconnected recordset held in memory. Fields are appended while it is
 * closed; Open without a source or connection opens it empty; AddNew appends a record and makes it
 * current, and the fields then read and write that record.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ADODB
{
    /// <summary>
    /// An in-memory recordset.
    /// </summary>
    public class RecordsetClass : Recordset
    {
        private readonly List<object[]> _records = new List<object[]>();
        private int _currentRecord = -1;

        /// <summary>
        /// Creates a closed recordset with no fields.
        /// </summary>
        public RecordsetClass()
        {
            Fields = new Fields(this);
            CursorLocation = CursorLocationEnum.adUseClient;
        }

        /// <summary>
        /// Gets or sets the cursor location. Only a client-side cursor exists here, so the value
        /// is kept but changes nothing.
        /// </summary>
        public CursorLocationEnum CursorLocation { get; set; }

        /// <summary>
        /// Gets the fields of this recordset.
        /// </summary>
        public Fields Fields { get; private set; }

        /// <summary>
        /// Gets whether the recordset is open.
        /// </summary>
        internal bool IsOpen { get; private set; }

        /// <summary>
        /// Gets the values of the current record, in field order.
        /// </summary>
        internal object[] CurrentRecord
        {
            get
            {
                if (_currentRecord < 0)
                {
                    throw new InvalidOperationException("There is no current record.");
                }

                return _records[_currentRecord];
            }
        }

        /// <summary>
        /// Opens the recordset empty over its appended fields. Only a disconnected open is
        /// possible here: Source and ActiveConnection must be missing or null. The cursor type,
        /// lock type and options are accepted as given.
        /// </summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
        {
            if (IsOpen)
            {
                throw new InvalidOperationException("Operation is not allowed when the object is open.");
            }

            if (!IsMissing(Source) || !IsMissing(ActiveConnection))
            {
                throw new NotSupportedException("Only a disconnected recordset without a source can be opened.");
            }

            IsOpen = true;
        }

        /// <summary>
        /// Appends a record whose values are all null and makes it current. The caller fills it
        /// through Fields; FieldList and Values must be missing or null.
        /// </summary>
        public void AddNew(object FieldList, object Values)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("Operation is not allowed when the object is closed.");
            }

            if (!IsMissing(FieldList) || !IsMissing(Values))
            {
                throw new NotSupportedException("Values are set through Fields after AddNew.");
            }

            _records.Add(new object[Fields.Count]);
            _currentRecord = _records.Count - 1;
        }

        private static bool IsMissing(object value)
        {
            return value == null || value is Missing;
        }
    }
}
