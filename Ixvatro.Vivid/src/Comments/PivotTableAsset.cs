/*
 * A cell-range asset that also carries a pivot table name, which it returns as its text and which
 * is serialized with it. Its type text is always "Pivot Table"; range, glyph and serialization
 * handling are inherited.
 */
using System;
using Ixvatro.ReportInterface;

namespace Ixvatro.Vivid.Comments
{
    [Serializable]
    public class PivotTableAsset : CellRangeAsset
    {
        public PivotTableAsset()
            : this(null)
        {
        }

        public PivotTableAsset(string name)
            : this(name, null)
        {
        }

        public PivotTableAsset(string name, Range cellRange)
            : base(cellRange)
        {
            this.TableName = name;
        }

        public string TableName { get; set; }

        public override string ToString()
        {
            return TableName;
        }

        public override String AssetType
        {
            get
            {
                return "Pivot Table";
            }
        }

    }
}
