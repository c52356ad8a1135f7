/*
 * Wraps a host chart for the report interface and exposes its pivot layout, chart area, name and
 * parent sheet as adapters built new on each read. The constructor goes through Initialize. The
 * two before-double-click methods pass the host's arguments and cancel flag on, one to the base
 * class's raise method and the other to the stored delegate.
 */
using System;
using System.Collections.Generic;
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public partial class Chart : Ixvatro.ReportInterface.Chart
    {
        #region Private Data
        private static Dictionary<Excel.Chart, Chart> _charts = new Dictionary<Excel.Chart, Chart>();

        private Excel.Chart _chart;
        private ChartBeforeDoubleClickEventHandler _doubleClickHandler;
        #endregion

        #region Constructor

        public Chart(Excel.Chart chart)
        {
            Initialize(chart);
        }

        #endregion

        #region Event handlers

        void ChartBeforeDoubleClick(int elementId, int arg1, int arg2, ref bool cancel)
        {
            // Passing cancel by reference lets the base handler's choice reach the host.
            base.OnBeforeDoubleClick(elementId, arg1, arg2, ref cancel);
        }

        void ChartBeforeDoubleClickHandler(int elementId, int arg1, int arg2, ref bool cancel)
        {
            _doubleClickHandler(elementId, arg1, arg2, ref cancel);
        }

        public override ReportInterface.PivotLayout PivotLayout
        {
            get
            {
                if (_chart == null) { return null; }
                return new ExcelReportInterface.PivotLayout(_chart.PivotLayout);
            }
        }

        public override ReportInterface.ChartArea ChartArea
        {
            get
            {
                if (_chart == null) { return null; }
                return new ExcelReportInterface.ChartArea(_chart.ChartArea);
            }
        }

        public override string Name
        {
            get
            {
                // Reading the name of an unloaded adapter throws, while setting it is ignored.
                if (_chart == null) { throw new ArgumentException("Chart"); }
                return _chart.Name;
            }
            set
            {
                if (_chart != null) { _chart.Name = value; }
            }
        }

        public override object Parent
        {
            get
            {
                if (_chart == null) { throw new ArgumentException("Worksheet"); }
                // The parent is cast to a worksheet, so a chart whose parent is not a worksheet
                // yields a Worksheet adapter around null.
                return new ExcelReportInterface.Worksheet(_chart.Parent as Excel.Worksheet);
            }
        }
        #endregion
    }
}
