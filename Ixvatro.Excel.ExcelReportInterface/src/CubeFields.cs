/*
 * Wraps the spreadsheet's cube field collection so report code can look fields up by position or
 * name, read a count, add a set through AddSet, and enumerate the fields. Each field is returned
 * in this layer's CubeField wrapper. The Office collection comes from the constructor and can
 * later be replaced by Initialize. Lookups, AddSet and Count throw ArgumentException when no
 * collection is held, whereas enumeration then simply yields nothing.
 */
using System;
using System.Collections;

namespace Ixvatro.Excel.ExcelReportInterface
{
    /// <summary>
    /// Represents cube fields objects.
    /// </summary>
    public class CubeFields : Ixvatro.ReportInterface.CubeFields, IEnumerable
    {
        /// <summary>
        /// Not readonly, because Initialize may replace what the constructor stored; a
        /// non-CubeFields argument to Initialize leaves it null.
        /// </summary>
        private Microsoft.Office.Interop.Excel.CubeFields _cubeFields;

        /// <summary>
        ///  Initializes a new instance of the CubeFields class with the specified excel CubeFields.
        /// </summary>
        /// <param name="cubeFields">An Excel.CubeFields object used to create a new cube fields.</param>
        public CubeFields(Microsoft.Office.Interop.Excel.CubeFields cubeFields)
        {
            _cubeFields = cubeFields;
        }

        /// <summary>
        /// Initializes the cube fields wrapper with the specified
        /// excel cube fields.
        /// </summary>
        /// <param name="cubeFields">An Excel.CubeFields object used to initialize the wrapper.</param>
        /// <returns>A cube fields.</returns>
        public sealed override Ixvatro.ReportInterface.CubeFields Initialize(object cubeFields)
        {
            _cubeFields = cubeFields as Microsoft.Office.Interop.Excel.CubeFields;
            return this;
        }

        /// <summary>
        /// Gets a cube field with the specified index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        /// <returns>A cube field.</returns>
        public override Ixvatro.ReportInterface.CubeField this[int index]
        {
            get
            {
                if (_cubeFields == null)
                {
                    throw new ArgumentException("CubeFields");
                }
                // The int goes straight to the Office indexer, so its base and valid range come
                // from that collection. A new CubeField wrapper is made on every access.
                return new CubeField(_cubeFields[index]);
            }
        }

        /// <summary>
        /// Gets a cube field with the specified index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        /// <returns>A cube field.</returns>
        public override Ixvatro.ReportInterface.CubeField this[string index]
        {
            get
            {
                if (_cubeFields == null)
                {
                    throw new ArgumentException("CubeFields");
                }
                // The string overload looks the field up by name through the same Office indexer
                // and wraps the result the same way.
                return new CubeField(_cubeFields[index]);
            }
        }

        /// <summary>
        /// Adds a calculated member to a cube field in a specified pivot field.
        /// </summary>
        /// <param name="name">A String expression that specifies the name of the new calculated member. If the pivot field is based on an OLAP data source, the name is passed to the server. Otherwise, the name is treated as the source field name.</param>
        /// <param name="caption">A String expression that specifies the caption text displayed for the calculated member in the PivotTable view. If the value is an empty string, the identifier of the calculated field is used as the caption text.</param>
        /// <returns>Returns a CubeField object that represents the newly added calculated member.</returns>
        public override Ixvatro.ReportInterface.CubeField AddSet(string name, string caption)
        {
            if (_cubeFields == null)
            {
                throw new ArgumentException("CubeFields");
            }
            // name and caption reach Office unchanged, and the field Office creates is returned
            // wrapped.
            return new CubeField(_cubeFields.AddSet(name, caption));
        }

        /// <summary>
        /// Gets the number of objects in the collection
        /// </summary>
        /// <value>
        /// The number of objects in the collection
        /// </value>
        public override int Count
        {
            get
            {
                if (_cubeFields == null)
                {
                    throw new ArgumentException("CubeFields");
                }
                return _cubeFields.Count;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A System.Collections.IEnumerator object that can be used to iterate through the collection.</returns>
        public override IEnumerator GetEnumerator()
        {
            if (_cubeFields == null)
                yield break;

            // Each Office field is wrapped lazily as the caller advances through the loop.
            foreach (Microsoft.Office.Interop.Excel.CubeField cubeField in _cubeFields)
            {
                yield return new CubeField(cubeField);
            }
        }


        /// <summary>
        /// This is the explicit implementation of the IEnumerable that the class also declares. It
        /// repeats the public enumerator's logic, so both paths yield the same kind of wrappers and
        /// both are empty for an unset collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            if (_cubeFields == null)
                yield break;

            foreach (Microsoft.Office.Interop.Excel.CubeField cubeField in _cubeFields)
            {
                yield return new CubeField(cubeField);
            }
        }
    }
}
