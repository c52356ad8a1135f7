/*
 * Contains routines that can be called repeatedly. Each one always returns 0 and swallows errors,
 * so callers get no failure signal. CheckIfNewChartAdded attaches ChartBeforeDoubleClick to every
 * chart on the active sheet. On a double-click, that handler collects the pivot items behind the
 * clicked point into a PivotTableLabels object on the matching PivotTableManager and records the
 * request on the workbook's hidden sheet. CheckConnectionStrings takes a snapshot of all managers
 * under a read lock and writes a ConnectionChanged entry for every pivot table whose cache has
 * been updated.
 */
using System;
using System.Collections.Generic;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid
{
    /// <summary>
    /// Polling methods.
    /// </summary>
    public static class PollingMethods
    {
        /// <summary>
        /// Check if new chart added
        /// </summary>
        /// <returns></returns>
        public static int CheckIfNewChartAdded()
        {
            // Any failure while reading the active sheet or its charts is swallowed, and 0 is
            // still returned.
            try
            {
                var ws = VividGlobals.VividAddIn.ApplicationInterface.ActiveSheet;
                ChartObject cObj;
                // ChartObjects items arrive as object; items that do not cast to ChartObject are
                // skipped. The handler is attached to every chart present on each call, not only
                // to newly added ones; a chart runs it once however often it is attached.
                foreach (object chartObjDyn in ws.ChartObjects())
                {
                    cObj = chartObjDyn as ChartObject;
                    
                    if (cObj != null)
                    {
                        cObj.Chart.AddBeforeDoubleClickEventHandler(ChartBeforeDoubleClick);             
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Charts the before double click.
        /// </summary>
        /// <param name="elementId">The element id.</param>
        /// <param name="arg1">The arg1.</param>
        /// <param name="arg2">The arg2.</param>
        /// <param name="cancel">if set to <c>true</c> then cancel.</param>
        public static void ChartBeforeDoubleClick(int elementId,int arg1, int arg2, ref bool cancel)
        {
            // Only a pivot chart is handled, because its PivotLayout supplies the pivot table name
            // used to find the manager; the layout of any other chart holds no pivot table.
            var chart = VividGlobals.VividAddIn.ApplicationInterface.ActiveChart;
            if (chart == null || chart.PivotLayout == null || chart.PivotLayout.PivotTable == null)
            {
                return;
            }
            // Managers are keyed by the workbook paired with "SheetName!PivotTableName", for
            // example "Sales!PivotTable1". The pivot table's own sheet is used, so the chart may
            // sit on another sheet than its pivot table.
            var pivotTableManager = VividGlobals.VividAddIn.ContextManager.PivotTableManagers[new System.Collections.Generic.KeyValuePair<Workbook, string>(
                   VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook,
                   chart.PivotLayout.PivotTable.Parent.Name + "!" +
                   chart.PivotLayout.PivotTable.Name)];
            var pl = chart.PivotLayout;
            var prows = pl.PivotTable.PivotRowAxis;
            var pCols = pl.PivotTable.PivotColumnAxis;
         
                // The point's position is taken from arg2 unless arg2 is below 1. For example,
                // arg1=3 and arg2=0 give row position 3 and colPos -1, while arg1=2 and arg2=5
                // give row position 5 and column position 2.
                int pivotPosition = arg2 < 1 ? arg1 : arg2;
                int colPos = arg2 < 1 ? -1 : arg1;

                //get row and column
                PivotLineCells pivotRowCells = Helper.GetChartPivotLineCells(prows, pivotPosition);                
                PivotLineCells pivotColumnCells = null;
                // Column cells are fetched only for a positive column position, so a double-click
                // without a series position leaves the column labels empty.
                if (colPos > 0)//Means this is a series one..but that too does have a dimension
                {                 
                        pivotColumnCells = Helper.GetChartPivotLineCells(pCols, colPos);
                }
                // Each label is added under its pivot item's name, with the row labels first and
                // then the column labels.
                PivotTableLabels pLabels = new PivotTableLabels();

                if (pivotRowCells != null)
                {
                    foreach (object pivotDyn in pivotRowCells)
                    {
                        PivotCell pv = pivotDyn as PivotCell;
                        if (pv != null)
                        {
                            PivotItem pi = pv.PivotItem;
                            pLabels.RowLabels.Add(pi.Name, pi);                            
                        }
                    }
                }
                
                if (pivotColumnCells != null)
                {
                    foreach (object pivotDyn in pivotColumnCells)
                    {
                        PivotCell pv = pivotDyn as PivotCell;
                        if (pv != null)
                        {
                            PivotItem pi = pv.PivotItem;
                            pLabels.ColumnLabels.Add(pi.Name, pi);
                        }
                    }

                }
                
                // The header flag is always set to true here, whichever axes supplied labels.
                pLabels.IsRowHeader = true;
                                
                // Assigning the labels to the manager makes them available to code that later acts
                // on the hidden-sheet entry.
                pivotTableManager.PivotTableLabels = pLabels;
                // The entry stores "SheetName!PivotTableName" under DoIsolateRowOrColumn. The
                // cancel flag is never set, so Excel's own double-click action still runs.
                VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.WriteValueOnHiddenSheet("DoIsolateRowOrColumn", pivotTableManager.Worksheet.Name + "!" + pivotTableManager.PivotTableExcel.Name);
           
        }

        /// <summary>
        /// Checks the connection strings.
        /// </summary>
        /// <returns></returns>
        public static int CheckConnectionStrings()
        {
            // The managers and their lock are shared with other code, so the collection is only
            // read under the lock.
            var pivotTableManagers = VividGlobals.VividAddIn.ContextManager.PivotTableManagers;
            var pivotTableManagersLock = VividGlobals.VividAddIn.ContextManager.PivotTableManagersLock;

            if (pivotTableManagers == null)
            {
                return 0;
            }

            // The values are copied under a read lock, and the lock is released before any Excel
            // calls. This keeps the lock from being held during slow work and keeps the loop safe
            // from changes made to the live collection meanwhile.
            List<PivotTableManager> pivotTableManagersCopy = new List<PivotTableManager>();

            pivotTableManagersLock.EnterReadLock();
            try
            {
                pivotTableManagersCopy.AddRange(pivotTableManagers.Values);
            }
            finally
            {
                pivotTableManagersLock.ExitReadLock();
            }

            foreach (PivotTableManager pivotTableManager in pivotTableManagersCopy)
            {
                // Each manager has its own try block, so one failing pivot table does not stop the
                // others from being checked.
                try
                {

                    if (pivotTableManager.HasPivotCacheBeenUpdated())
                    {
                        // Flags the pivot table as "SheetName!PivotTableName" under
                        // ConnectionChanged in its own workbook's hidden sheet. Nothing is written
                        // when the cache has not been updated.
                        pivotTableManager.Workbook.WriteValueOnHiddenSheet("ConnectionChanged",
                                                                pivotTableManager.Worksheet.Name + "!" +
                                                                pivotTableManager.PivotTableExcel.Name);
                    }
                }
                catch(Exception)
                {
                }
            }

            return 0;
        }
    }
}
