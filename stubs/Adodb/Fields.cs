/*
 * Stand-in for the ADODB interop collection Fields (ActiveX Data Objects, a COM library that no
 * registry serves): the ordered fields of an in-memory RecordsetClass, found by ordinal or name.
 */
using System;
using System.Collections.Generic;

namespace ADODB
{
    /// <summary>
    /// The fields of a recordset, in the order they were appended.
    /// </summary>
    public class Fields
    {
        private readonly RecordsetClass _recordset;
        private readonly List<Field> _fields = new List<Field>();

        internal Fields(RecordsetClass recordset)
        {
            _recordset = recordset;
        }

        /// <summary>
        /// Gets the number of fields.
        /// </summary>
        internal int Count
        {
            get { return _fields.Count; }
        }

        /// <summary>
        /// Gets a field by its zero-based ordinal (an integer) or by its name (a string, compared
        /// without regard to case).
        /// </summary>
        public Field this[object Index]
        {
            get
            {
                string name = Index as string;
                if (name != null)
                {
                    Field field = _fields.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (field == null)
                    {
                        throw new ArgumentException("No field is named " + name + ".", "Index");
                    }

                    return field;
                }

                return _fields[Convert.ToInt32(Index, System.Globalization.CultureInfo.InvariantCulture)];
            }
        }

        /// <summary>
        /// Appends a field to a closed recordset. The type, defined size and attributes describe
        /// the field; values are held as they are given. A closed recordset has no record to take
        /// an initial value, so FieldValue must be null.
        /// </summary>
        public void Append(string Name, DataTypeEnum Type, int DefinedSize, FieldAttributeEnum Attrib, object FieldValue)
        {
            if (_recordset.IsOpen)
            {
                throw new InvalidOperationException("Operation is not allowed when the object is open.");
            }

            if (FieldValue != null)
            {
                throw new NotSupportedException("A field appended to a recordset has no initial value.");
            }

            _fields.Add(new Field(_recordset, Name, _fields.Count));
        }
    }
}
