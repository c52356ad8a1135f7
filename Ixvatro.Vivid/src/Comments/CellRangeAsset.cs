/*
 * An asset for a block of cells. At run time it keeps a live Excel Range; for serialization it
 * keeps the range's absolute A1 address and its worksheet name. After deserialization, the sheet
 * is found by name in the active workbook and the range is rebuilt from the address. AddGlyph puts
 * a WPF comment glyph at the range's top-left corner, and RemoveGlyph takes it away; Dispose(true)
 * calls RemoveGlyph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ixvatro.Vivid.Utility;
using Ixvatro.ReportInterface;

namespace Ixvatro.Vivid.Comments
{
    [Serializable]
    public class CellRangeAsset : Asset
    {

        [NonSerialized]
        private Range cellRange;

        public CellRangeAsset()
            : this(null)
        {
        }

        public CellRangeAsset(Range range)
        {
            this.CellRange = range;
        }

        /// <summary>
        /// The backing field of this private auto-property is serialized with the object, so the
        /// absolute address, for example $B$2:$D$5, is what gets saved.
        /// </summary>
        private string cellRangeString { get; set; }

        public Range CellRange
        {
            get
            {
                return this.cellRange;
            }
            set
            {
                this.cellRange = value;
            }
        }

        /// <summary>
        /// Returns a relative address without the sheet name, for example B2:D5. Without a range it
        /// falls back to the type name.
        /// </summary>
        public override string ToString()
        {
            if (this.cellRange != null)
                return this.cellRange.GetAddress(false, false, ReferenceStyle.XlA1, null, null);
            else
                return base.ToString();
        }

        /// <summary>
        /// The setter discards any value, so the type text is always "Cell(s)".
        /// </summary>
        public override String AssetType
        {
            get { return "Cell(s)"; }
            set { }
        }

        /// <summary>
        /// A method to add the visual notation (Glyph) for this Asset.
        /// </summary>
        public override void AddGlyph()
        {
            // When no worksheet is stored, the glyph is hosted on the active sheet of the active
            // workbook.
            Worksheet parent;

            if (this.Worksheet == null)
                parent = Vivid.VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.ActiveSheet;
            else
                parent = this.Worksheet;

            CommentGlyph glyph = new CommentGlyph(this);

            double height = glyph.Height;
            double width = glyph.Width;

            WpfHostControl wHost = new WpfHostControl(glyph, true);

            // The glyph's top-left corner is placed at the range's Left and Top, sized to the
            // glyph control's own Width and Height.
            Glyph = wHost.AddToExcelContainer(parent, CellRange.Left, CellRange.Top, width, height);
            CellRange.Select();
        }

        /// <summary>
        /// Called from Asset's OnSerializing callback; it fills the two strings that
        /// MakeCellRangeFromStrings uses after loading. Without a range, or when the range still
        /// can't be read after the retries, the strings keep the values they had.
        /// </summary>
        public void MakeStringsFromCellRange(int retries = 5)
        {
            if (this.CellRange == null)
                return;

            try
            {
                this.cellRangeString = this.CellRange.GetAddress(true, true, ReferenceStyle.XlA1, null, null);
                this.WorksheetName = this.CellRange.Worksheet.Name;
            }
            catch (Exception)
            {
                //After a save, the worksheet name may not be available yet; wait and retry
                if (retries == 0)
                    return;
                System.Threading.Thread.Sleep(2000);
                this.MakeStringsFromCellRange(retries - 1);
            }
        }

        /// <summary>
        /// Searches only the active workbook and matches sheet names case-sensitively. If no sheet
        /// matches, or WorksheetName is null, Worksheet stays null and CellRange keeps its current
        /// value.
        /// </summary>
        public void MakeCellRangeFromStrings()
        {
            this.Worksheet = null;

            foreach (Worksheet worksheet in VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.Worksheets)
            {
                if (this.WorksheetName != null && this.WorksheetName.Equals(worksheet.Name))
                {
                    this.Worksheet = worksheet;
                    break;
                }
            }

            if (this.Worksheet != null)
                this.CellRange = this.Worksheet.GetRange(this.cellRangeString, Type.Missing);
        }

        /// <summary>
        /// Remove the visual notation (Glyph) from this Asset.
        /// </summary>
        public override void RemoveGlyph()
        {
            if (Glyph == null)
                return;

            try
            {
                Worksheet parent;

                if (this.Worksheet == null)
                    parent = Vivid.VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.ActiveSheet;
                else
                    parent = this.Worksheet;

                // The control site is removed from the VSTO host worksheet's Controls collection
                // before it is deleted.
                Worksheet worksheet = parent.GetVstoObject(Globals.Factory);
                worksheet.Controls.Remove(Glyph);
                Glyph.Delete();
            }
            catch (Exception)
            {
                //It is quite possible the comment wants to be removed but the 
                //comments workbook is not open.  In this case, we will swallow 
                //up the exception because the comment is removed without being 
                //deserialized
            }
        }

        /// <summary>
        /// Only the explicit Dispose() path removes the glyph; the finalizer's Dispose(false)
        /// leaves it in place.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    RemoveGlyph();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Two assets are equal when their absolute addresses and worksheet names match. A null or
        /// non-CellRangeAsset argument throws when c is used, and the catch turns that into false.
        /// An asset without a range is never equal to anything.
        /// </summary>
        public override bool Equals(object obj)
        {
            CellRangeAsset c = obj as CellRangeAsset;

            if (cellRange == null)
                return false;

            try
            {
                return c.CellRange.GetAddress(true, true, ReferenceStyle.XlA1, null, null).Equals(this.CellRange.GetAddress(true, true, ReferenceStyle.XlA1, null, null)) && c.CellRange.Worksheet.Name.Equals(this.CellRange.Worksheet.Name);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Taken from the absolute address that Equals compares, so equal assets hash alike
        /// whichever range objects they hold. Without a range, or when the address can't be read,
        /// the asset is equal to nothing and hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                return this.cellRange.GetAddress(true, true, ReferenceStyle.XlA1, null, null).GetHashCode();
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
