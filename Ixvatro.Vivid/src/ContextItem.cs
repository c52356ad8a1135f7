/*
 * Holds the add-in's shared editing context: the open report, workbook, service connector, current
 * cube and current pivot table. It raises change events so listeners can react when the user moves
 * between reports or pivot tables. The Report and CurrentPivotTable setters raise their events
 * synchronously, so handlers run before the setter returns. IsDifferentPivotTable lets a caller
 * compare a candidate pivot table with the current one before reassigning it.
 */
using System.ComponentModel;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Properties;
using Ixvatro.Vivid.DataContracts;
using System;
using System.Windows.Interop;

namespace Ixvatro.Vivid
{
    // This is a class that represents the context of editor: a pivot, a measure, a member, etc.
    // Place global context related infomation here.
    public class ContextItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ServiceConnectorChanged;

        public event EventHandler ReportChanged;

        public event EventHandler CurrentPivotTableChanged;

        public event EventHandler CurrentCubeChanged;

        private Report _report;
        private PivotTableManager _currentPivotTable;

        public bool IsOpening { get; set; }

        public ServiceConnector ServiceConnector { get; set; }

        public Report Report
        {
            get { return _report; }
            set
            {
                // ReportChanged fires on every assignment, including assigning the same report
                // again or assigning null.
                _report = value;
                OnReportChanged();
            }
        }

        public PivotTableManager CurrentPivotTable
        {
            get { return _currentPivotTable; }
            set
            {
                // The whole condition is true whenever either the old or the new value is
                // non-null, so only null replacing null is ignored. Replacing a table with one of
                // the same name still raises CurrentPivotTableChanged.
                if (_currentPivotTable != null || value != null || ((_currentPivotTable != null && value != null) && _currentPivotTable.PivotTableName == value.PivotTableName))
                {
                    _currentPivotTable = value;
                    OnCurrentPivotTableChanged();
                }
            }
        }

        public bool IsDifferentPivotTable(PivotTableManager newPivotTable)
        {
            try
            {
                // A missing table on either side counts as different, so the first table after
                // none is always reported as new.
                if (_currentPivotTable == null || newPivotTable == null)
                {
                    return true;
                }
                // A table matches only when the pivot, worksheet and workbook names all agree. For
                // example, "PivotTable1" on Sheet1 and "PivotTable1" on Sheet2 of the same
                // workbook count as different.
                return _currentPivotTable.PivotTableName != newPivotTable.PivotTableName || _currentPivotTable.Worksheet.Name != newPivotTable.Worksheet.Name || _currentPivotTable.Workbook.Name != newPivotTable.Workbook.Name;
            }
            catch (Exception)
            {
                // Any exception while reading the names is treated as a different table.
                return true;
            }
        }

        public CubeSearcher CurrentCube { get; set; }

        public Workbook Workbook { get; set; }

        public bool IsPivotTableActive
        {
            get
            {
                return CurrentPivotTable != null;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a call on null.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        // Create the OnServiceConnectorChanged method to raise the event
        protected void OnServiceConnectorChanged()
        {
            var handler = ServiceConnectorChanged;
            if (handler != null) handler(this, new EventArgs());
        }

        // Create the OnReportChanged method to raise the event
        protected void OnReportChanged()
        {
            var handler = ReportChanged;
            if (handler != null) handler(this, new EventArgs());
        }

        // Create the OnCurrentPivotTableChanged method to raise the event
        protected void OnCurrentPivotTableChanged()
        {
            var handler = CurrentPivotTableChanged;
            if (handler != null) handler(this, new EventArgs());
        }

        // Create the OnCurrentCubeChanged method to raise the event
        protected void OnCurrentCubeChanged()
        {
            var handler = CurrentCubeChanged;
            if (handler != null) handler(this, new EventArgs());
        }
    }
}
