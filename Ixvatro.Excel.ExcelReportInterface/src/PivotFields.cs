/*
 * Adapts an interop pivot field collection to the report interface. The collection can be supplied
 * either through the constructor or through Initialize. A missing collection is handled without
 * throwing everywhere: Count returns -1, both indexers return null, and enumeration yields
 * nothing. Every field returned is a new PivotField wrapper.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class PivotFields : Ixvatro.ReportInterface.PivotFields
    {
        // PivotField _PivotFields 

        private Microsoft.Office.Interop.Excel.PivotFields _pivotFields;

        public PivotFields(Microsoft.Office.Interop.Excel.PivotFields pivotFields)
        {
            _pivotFields = pivotFields;
        }

        /// <summary>
        ///     Used to initialize a PivotFields object with the object set so that additional binders aren't needed.
        /// </summary>
        /// <param name="pivotFields">The PivotFields to use</param>
        /// <returns>Returns the current PivotFields object</returns>
        public sealed override Ixvatro.ReportInterface.PivotFields Initialize(object pivotFields)
        {
            // An argument that is not an interop PivotFields turns into null through the as-cast
            // and clears the wrapped collection. Returning this lets a caller initialize and use
            // the object in one expression.
            _pivotFields = pivotFields as Microsoft.Office.Interop.Excel.PivotFields;
            return this;
        }

        /// <summary>
        ///     Returns the number of <see cref="Microsoft.Office.Interop.Excel.PivotField" /> in the collection.
        /// </summary>
        public override int Count
        {
            // int
            get
            {
                // Returns -1 so callers can tell "no collection" apart from an empty one, which
                // returns 0.
                if (_pivotFields == null) return -1;
                return _pivotFields.Count;
            }
        }

        /// <summary>
        ///     Returns the <see cref="Microsoft.Office.Interop.Excel.PivotField" /> by the specified index.
        /// </summary>
        /// <param name="index">The index of the specified object.</param>
        /// <returns><see cref="Microsoft.Office.Interop.Excel.PivotField" /></returns>
        public override Ixvatro.ReportInterface.PivotField this[int index]
        {
            get
            {
                if (_pivotFields == null) return null;
                // If Item returns something that is not a PivotField, the as-cast passes null into
                // the wrapper rather than throwing.
                return new PivotField(_pivotFields.Item(index) as Microsoft.Office.Interop.Excel.PivotField);
            }
        }

        /// <summary>
        ///     Returns the <see cref="Microsoft.Office.Interop.Excel.PivotField" /> by the specified index.
        /// </summary>
        /// <param name="index">The index of the specified object.</param>
        /// <returns><see cref="Microsoft.Office.Interop.Excel.PivotField" /></returns>
        public override Ixvatro.ReportInterface.PivotField this[string index]
        {
            get
            {
                if (_pivotFields == null) return null;
                // The name lookup goes through the same Item call and as-cast as the integer
                // indexer.
                return new PivotField(_pivotFields.Item(index) as Microsoft.Office.Interop.Excel.PivotField);
            }
        }

        /// <summary>
        ///     Returns an enumerator that can iterate through a collection.
        /// </summary>
        /// <returns>An <see cref="IEnumerator" /> object that can be used to iterate through the collection.</returns>
        public override IEnumerator GetEnumerator()
        {
            // A missing collection enumerates as empty.
            if (_pivotFields == null)
            {
                yield break;
            }

            foreach (Microsoft.Office.Interop.Excel.PivotField pivotField in _pivotFields)
            {
                yield return new PivotField(pivotField);
            }
        }
    }
}
