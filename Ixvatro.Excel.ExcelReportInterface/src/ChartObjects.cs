/*
 * Adapts the host's embedded chart containers. ChartObjects enumerates them and wraps each one in
 * a ChartObject, and ChartObject gives access to its chart through the Chart adapter. Both
 * constructors go through Initialize, which can also point an existing adapter at another host
 * object.
 */
using System.Collections;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class ChartObjects : Ixvatro.ReportInterface.ChartObjects
    {
        #region Private Data
        private Excel.ChartObjects _chartObjects;
        #endregion

        #region Constructor
        public ChartObjects(Excel.ChartObjects chartObjects)
        {
            // Initialize is sealed, so calling it from the constructor cannot run a subclass
            // override on a partly built object.
            Initialize(chartObjects);
        }
        #endregion

        public sealed override ReportInterface.ChartObjects Initialize(object chartObjects)
        {
            // Anything that is not a host ChartObjects collection becomes null, and enumeration
            // then yields nothing.
            this._chartObjects = chartObjects as Excel.ChartObjects;

            return this;
        }

        public override IEnumerator GetEnumerator()
        {
            if (_chartObjects == null) { yield break; }

            foreach (Excel.ChartObject chartObject in _chartObjects)
            {
                yield return new ExcelReportInterface.ChartObject(chartObject);
            }
        }
    }

    public class ChartObject : Ixvatro.ReportInterface.ChartObject
    {
        #region Private Data
        private Excel.ChartObject _chartObject;
        #endregion

        #region Constructor
        public ChartObject(Excel.ChartObject chartObject)
        {
            Initialize(chartObject);
        }
        #endregion

        public sealed override ReportInterface.ChartObject Initialize(object chartObject)
        {
            // Anything that is not a host ChartObject becomes null, and Chart then returns null.
            this._chartObject = chartObject as Excel.ChartObject;

            return this;
        }

        public override ReportInterface.Chart Chart
        {
            get
            {
                if (_chartObject == null) { return null; }
                return new ExcelReportInterface.Chart(_chartObject.Chart);
            }
        }
    }
}
