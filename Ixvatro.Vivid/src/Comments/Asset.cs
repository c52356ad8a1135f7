/*
 * Serializable base for the worksheet items a comment can point at, holding a worksheet and a
 * glyph control that are not serialized. Serialization callbacks dispatch on the runtime type.
 * Before writing, they turn a CellRangeAsset's or ChartAsset's live Excel objects into strings;
 * after reading, they rebuild those objects from the strings. Other subclasses get no conversion.
 * The glyph methods and Dispose(bool) do nothing here and are meant to be overridden.
 */
using System;
using System.Linq;
using System.Windows;
using Ixvatro.Vivid.Utility;
using System.Runtime.Serialization;
using Ixvatro.Vivid.Properties;
using System.Threading;
using Ixvatro.ReportInterface;

namespace Ixvatro.Vivid.Comments
{
    /// <summary>
    /// This Asset class describes a block of cells in an Excel worksheet. 
    /// When an asset is added to a comment, it also has a visual info manifested in a <see cref="CommentGlyph"/> bullet. 
    /// In Excel, the Asset information manifests as a range, either as a range of cells, chart object, 
    /// or certain object types within Excel that need to behave as a single unit.
    /// </summary>
    [Serializable]
    public class Asset : IDisposable
    {

        /// <summary>
        /// COM references are marked NonSerialized, so deserialization leaves them null; the
        /// worksheet is found again from WorksheetName.
        /// </summary>
        [NonSerialized]
        private Worksheet _worksheet;
        [NonSerialized]
        private ControlSite _glyph;

        public virtual string AssetType { get; set; }

        /// <summary>
        /// A method to add the visual notation (Glyph) for this Asset.
        /// </summary>
        public virtual void AddGlyph()
        {
        }

        /// <summary>
        /// Remove the Glyph from this Asset.
        /// </summary>
        public virtual void RemoveGlyph()
        {
        }


        /// <summary>
        /// Implements IDisposable pattern
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Follows the dispose pattern: the finalizer calls Dispose(false), and SuppressFinalize
        /// stops an asset that was already disposed from being finalized.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Asset()
        {
            Dispose(false);
        }

        
        /// <summary>
        /// Stored as a plain string so that it survives serialization and lets the worksheet be
        /// looked up by name afterwards.
        /// </summary>
        public string WorksheetName { get; set; }

        public Worksheet Worksheet
        {
            get
            {
                return this._worksheet;
            }
            set
            {
                this._worksheet = value;
            }
        }

        /// <summary>
        /// A reference to a <see cref="CommentGlyph"/>.
        /// </summary>
        protected ControlSite Glyph
        {
            get
            {
                return _glyph;
            }
            set
            {
                _glyph = value;
            }
        }


        #region Serialization Event Handlers

        [OnSerializing]
        void MakeStringsFromComObjects(StreamingContext context)
        {
            var cellRange = this as CellRangeAsset;
            var chart = this as ChartAsset;
            if (cellRange != null)
            {
                cellRange.MakeStringsFromCellRange();
            }
            else if (chart != null)
            {
                chart.MakeStringsFromChart();
            }
        }

        [OnDeserialized]
        void MakeComObjectsFromStrings(StreamingContext context)
        {
            // When the application domain's friendly name does not contain "Vivid.vsto", Worksheet
            // and CellRange stay null after loading.
            if (Thread.GetDomain().FriendlyName.Contains("Vivid.vsto") == false)
            {
                // This is a load operation from outside the add-in, which can't instantiate COM objects, so don't
                return;
            }

            var cellRange = this as CellRangeAsset;
            var chart = this as ChartAsset;
            if (cellRange != null)
            {
                cellRange.MakeCellRangeFromStrings();
            }
            else if (chart != null)
            {
                chart.MakeChartFromStrings();
            }
        }
        #endregion
    }
}
