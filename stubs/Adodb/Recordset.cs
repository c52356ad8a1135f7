/*
 * Stand-in for the ADODB interop interface Recordset (ActiveX Data Objects, a COM library that no
 * registry serves). Holds only the members the add-in calls; RecordsetClass implements it in memory.
 */
namespace ADODB
{
    /// <summary>
    /// A set of records with named fields, of which one record at a time is current.
    /// </summary>
    public interface Recordset
    {
        /// <summary>
        /// Gets or sets where the cursor lives; an in-memory recordset is always client side.
        /// </summary>
        CursorLocationEnum CursorLocation { get; set; }

        /// <summary>
        /// Gets the fields, which read and write the current record.
        /// </summary>
        Fields Fields { get; }

        /// <summary>
        /// Opens the recordset over the fields appended so far.
        /// </summary>
        void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options);

        /// <summary>
        /// Adds an empty record at the end and makes it the current record.
        /// </summary>
        void AddNew(object FieldList, object Values);
    }
}
