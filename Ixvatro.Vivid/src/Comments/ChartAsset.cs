/*
 * An asset for a chart on a worksheet. At run time it keeps the live Excel chart; for
 * serialization it keeps the chart's name and its worksheet name. After deserialization, the sheet
 * is found by name in the active workbook and the chart by name among the sheet's chart objects.
 * The comment glyph of a chart asset is placed on the chart area by CommentGlyph itself.
 */
using System;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Comments
{
    [Serializable]
    public class ChartAsset : Asset
    {
        [NonSerialized]
        private Chart _chart;

        public ChartAsset(Chart chart)
        {
            this.Chart = chart;
        }

        /// <summary>
        /// Saved with the asset, and used to find the chart again after loading.
        /// </summary>
        private string chartName { get; set; }

        public Chart Chart
        {
            get
            {
                return this._chart;
            }
            set
            {
                this._chart = value;
            }
        }

        /// <summary>
        /// The setter discards any value, so the type text is always "Chart".
        /// </summary>
        public override String AssetType
        {
            get { return "Chart"; }
            set { }
        }

        /// <summary>
        /// Returns the chart's name; without a chart it falls back to the type name.
        /// </summary>
        public override string ToString()
        {
            return this._chart != null ? this._chart.Name : base.ToString();
        }

        /// <summary>
        /// Called from Asset's OnSerializing callback; it fills the name that MakeChartFromStrings
        /// uses after loading.
        /// </summary>
        public void MakeStringsFromChart()
        {
            if (this.Chart != null)
            {
                this.chartName = this.Chart.Name;
            }
        }

        /// <summary>
        /// Searches the active workbook for the sheet named WorksheetName and, on it, the chart
        /// named as when saved. If either is missing, Worksheet or Chart stays null.
        /// </summary>
        public void MakeChartFromStrings()
        {
            this.Worksheet = Helper.GetWorksheet(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, this.WorksheetName);
            this.Chart = null;

            if (this.Worksheet == null)
                return;

            foreach (object chartObject in this.Worksheet.ChartObjects())
            {
                var typedChartObject = chartObject as ChartObject;
                if (typedChartObject != null && typedChartObject.Chart.Name == this.chartName)
                {
                    this.Chart = typedChartObject.Chart;
                    break;
                }
            }
        }
    }
}
