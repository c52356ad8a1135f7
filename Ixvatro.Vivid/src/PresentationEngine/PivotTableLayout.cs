/*
 * Keeps the five layout regions (rows, columns, filters, measures, slicers) of one pivot table in
 * step with that table, in both directions, and applies cube-browsing transforms to them. Sync
 * pushes the regions into the table when the updatee is PivotTable, and otherwise rebuilds the
 * regions from the table's row, column, page and data fields. The static InSync flag and the
 * regions' partial-sync state stop a second sync from starting while one runs. Each transform
 * first clones the source manager's layout when it is not this one, edits region items with
 * notifications off, and always ends in SynchronizeAfterTransform, which turns notifications back
 * on and runs a full sync to the table. Turning IsDeferLayoutOn off also triggers a full sync
 * unless NoSyncDeferLayoutOn is set.
 */
namespace Ixvatro.Vivid.PresentationEngine
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Ixvatro.ReportInterface;
    using Ixvatro.Vivid.Model;
    using Ixvatro.Vivid.Utility;
    using Ixvatro.Vivid.ViewModel;

    public class PivotTableLayout : PivotTableLayoutBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when layout synchronized from source (table).
        /// </summary>
        public event EventHandler UpdatedFromSource;

        /// <summary>
        /// Occurs when sync from layout to table occurs.
        /// </summary>
        public static event EventHandler SyncComplete;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The sigma source name.
        /// </summary>
        private const string SigmaSourceName = "-2146826246";

        /// <summary>
        /// The _pivot table.
        /// </summary>
        private PivotTable _pivotTable;

        /// <summary>
        /// The _no sync defer layout on.
        /// </summary>
        private bool _noSyncDeferLayoutOn;

        /// <summary>
        /// The _is defer layout on.
        /// </summary>
        private bool _isDeferLayoutOn;

        /// <summary>
        /// Initializes a new instance of the PivotTableLayout class.
        /// </summary>
        /// <param name="pivotTable">
        /// Pivot table reference.
        /// </param>
        /// <param name="pivotTableManager">
        /// Pivot table manager.
        /// </param>
        public PivotTableLayout(PivotTable pivotTable, PivotTableManager pivotTableManager)
            : base(pivotTableManager)
        {
            this.IsDeferLayoutOn = false;
            this.DisableFullReverseSync = false;
            this._pivotTable = pivotTable;

            // Region notifications start enabled. Transforms turn them off while they rearrange
            // items, and SynchronizeAfterTransform turns them back on.
            this.TurnOnCollectionChangedNotifications();
        }

        /// <summary>
        /// Gets the constructed hierarchies.
        /// </summary>
        /// <value>
        /// The constructed hierarchies.
        /// </value>
        public Dictionary<string, ConstructedHierarchyCache> ConstructedHierarchies { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether disable full reverse sync.
        /// </summary>
        public bool DisableFullReverseSync { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether row column changed on stack.
        /// </summary>
        public static bool IsRowColumnChangedOnStack { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether in reentrant sigma.
        /// </summary>
        public bool InReentrantSigma { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether in sync.
        /// </summary>
        public static bool InSync { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether no sync defer layout on.
        /// </summary>
        public bool NoSyncDeferLayoutOn
        {
            get
            {
                return this._noSyncDeferLayoutOn;
            }

            set
            {
                // Writes are ignored while deferral is on, so the flag must be set before
                // IsDeferLayoutOn becomes true if it is to suppress the sync that ending deferral
                // would cause.
                if (!this.IsDeferLayoutOn)
                {
                    this._noSyncDeferLayoutOn = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is defer layout on.
        /// </summary>
        public bool IsDeferLayoutOn
        {
            get
            {
                return this._isDeferLayoutOn;
            }

            set
            {
                // Assigning the current value does nothing: no property-changed notice, no protect
                // or unprotect, and no sync.
                if (this._isDeferLayoutOn != value)
                {
                    this._isDeferLayoutOn = value;
                    this.OnPropertyChanged("IsDeferLayoutOn");
                    // Leaving deferral with NoSyncDeferLayoutOn false unprotects the table's sheet
                    // and runs a full, not partial, sync from the layout into the table.
                    if (!this.IsDeferLayoutOn && !this.NoSyncDeferLayoutOn)
                    {
                        this._pivotTable.Parent.Unprotect("<sheet-protection-password>");
                        this.Sync(this._pivotTable, PivotTableUpdatee.PivotTable, false);
                    }
                    else if (!this.NoSyncDeferLayoutOn)
                    {
                        // Entering deferral protects the sheet, unless NoSyncDeferLayoutOn is set,
                        // in which case protection is left as it is.
                        this._pivotTable.Parent.Protect("<sheet-protection-password>");
                    }

                    // NoSyncDeferLayoutOn is reset whenever deferral ends. This works only because
                    // _isDeferLayoutOn was cleared above, since the setter ignores writes while
                    // deferral is on.
                    if (!this.IsDeferLayoutOn)
                    {
                        this.NoSyncDeferLayoutOn = false;
                    }
                }
            }
        }

        /// <summary>
        /// Turns off collection changed notifications.
        /// </summary>
        public void TurnOffCollectionChangedNotifications()
        {
            // All five regions are switched off together. Transforms call this before editing
            // region item collections and rely on SynchronizeAfterTransform to turn notifications
            // back on.
            this.MeasuresRegion.TurnOffNotifications();
            this.RowsRegion.TurnOffNotifications();
            this.ColumnsRegion.TurnOffNotifications();
            this.FiltersRegion.TurnOffNotifications();
            this.SlicersRegion.TurnOffNotifications();
        }

        /// <summary>
        /// Turns the on collection changed notifications.
        /// </summary>
        public void TurnOnCollectionChangedNotifications()
        {
            this.MeasuresRegion.TurnOnNotifications();
            this.RowsRegion.TurnOnNotifications();
            this.ColumnsRegion.TurnOnNotifications();
            this.FiltersRegion.TurnOnNotifications();
            this.SlicersRegion.TurnOnNotifications();
        }

        /// <summary>
        /// Synchronizes specified target table.
        /// </summary>
        /// <param name="targetTable">
        /// Target table.
        /// </param>
        /// <param name="updatee">
        /// Update enumerator.
        /// </param>
        public void Sync(PivotTable targetTable, PivotTableUpdatee updatee)
        {
            // Always performs a full sync rather than a partial one.
            this.Sync(targetTable, updatee, false);
        }

        /// <summary>
        /// The is in partial sync.
        /// </summary>
        /// <returns>
        /// True if in partial sync.
        /// </returns>
        public bool InPartialSync()
        {
            // True when any region reports a partial sync in progress. Sync treats this like the
            // static InSync flag when deciding whether it may start.
            return this.RowsRegion.InPartialSync || this.ColumnsRegion.InPartialSync || this.FiltersRegion.InPartialSync || this.MeasuresRegion.InPartialSync || this.SlicersRegion.InPartialSync;
        }

        /// <summary>
        /// Synchronizes the specified target table.
        /// </summary>
        /// <param name="targetTable">
        /// Target table.
        /// </param>
        /// <param name="updatee">
        /// Update enumerator.
        /// </param>
        /// <param name="partialUpdate">
        /// Partial update boolean.
        /// </param>
        /// <exception cref="Exception">
        /// If cannot update the manual update of the excel table with the passed boolean.
        /// </exception>
        public void Sync(PivotTable targetTable, PivotTableUpdatee updatee, bool partialUpdate)
        {
            // Without a manager or cube cache there is nothing to map fields against, so the call
            // does nothing in either direction.
            if (this.PivotTableManager == null || this.PivotTableManager.CubeCache == null)
            {
                return;
            }

            // DisableFullReverseSync blocks only the table-to-layout direction; pushes into the
            // table still run.
            if (updatee == PivotTableUpdatee.CubeCacheList && this.DisableFullReverseSync)
            {
                return;
            }

            // ManualUpdate is captured before any change so the finally block can restore it after
            // a push to the table.
            bool currentManualUpdate = targetTable.ManualUpdate;

            // A call arriving while another sync runs is dropped, except a reverse sync. That may
            // re-enter once, as a nested sigma pass, when the table holds more row or column cube
            // fields than the layout.
            if (InSync || this.InPartialSync())
            {
                if (updatee == PivotTableUpdatee.CubeCacheList)
                {
                    var rowFields = targetTable.GetRowFields;
                    var columnFields = targetTable.GetColumnFields;

                    // Without both field lists the counts cannot be compared, so the nested pass
                    // is skipped.
                    if (rowFields == null || columnFields == null)
                    {
                        return;
                    }

                    // If neither count exceeds the layout's items, nothing new has appeared and
                    // the call returns. For example, 2 row fields against 3 layout rows and 1
                    // column field against 1 layout column.
                    if (Helper.CubeFieldCount(rowFields) <= this.RowsRegion.Items.Count && Helper.CubeFieldCount(columnFields) <= this.ColumnsRegion.Items.Count)
                    {
                        return;
                    }

                    // A row or column change already flagged elsewhere also blocks the nested
                    // pass.
                    if (IsRowColumnChangedOnStack)
                    {
                        return;
                    }

                    // Marks this call as the nested pass. It skips rebuilding measures, and in
                    // finally it neither raises SyncComplete nor clears InSync, leaving both to
                    // the outer call.
                    this.InReentrantSigma = true;
                }
                else
                {
                    // Any other overlapping call, including every push to the table, is dropped
                    // silently.
                    return;
                }
            }

            try
            {
                // Set before any work so a Sync call made while this one runs is caught by the
                // check above. Only the outer call clears it, in finally.
                InSync = true;

                if (updatee == PivotTableUpdatee.PivotTable)
                {                   
                    // Screen updating is suspended for the push and restored in finally unless a
                    // drag and drop is in progress.
                    VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = false;
                    
                    // A partial sync holds the table in manual update and lets each region push
                    // only its own changes. Filters and slicers go first and rows last.
                    if (partialUpdate)
                    {
                        targetTable.ManualUpdate = true;
                        this.FiltersRegion.PartialSync();
                        this.SlicersRegion.PartialSync();
                        this.MeasuresRegion.PartialSync();
                        this.ColumnsRegion.PartialSync();
                        this.RowsRegion.PartialSync();                       
                    }
                    else
                    {
                        // A full sync first hides every field in the table, then each region
                        // re-adds its items from scratch.
                        ClearFieldsInPivotTable(targetTable);

                        this.FiltersRegion.FullSync();
                        this.SlicersRegion.FullSync();
                        this.MeasuresRegion.FullSync();
                        this.RowsRegion.FullSync();
                        this.ColumnsRegion.FullSync();                       
                    }
                }
                else
                {
                    // Reverse direction: the row, column and filter regions are emptied and
                    // rebuilt from the table's current fields.
                    this.RowsRegion.Clear();
                    this.ColumnsRegion.Clear();
                    this.FiltersRegion.Clear();

                    // Measures are cleared and rebuilt from the data fields only on the outer
                    // call; a nested pass leaves them untouched.
                    if (!this.InReentrantSigma)
                    {
                        var dataFields = targetTable.GetDataFields;
                        this.MeasuresRegion.Clear();
                        this.MeasuresRegion.ReverseSync(dataFields);
                    }

                    // Constructed hierarchies are refreshed from the cube cache before the row and
                    // column regions read the table's fields.
                    this.ConstructedHierarchies = this.PivotTableManager.CubeCache.CubeCache.ConstructedHierarchyCaches;

                    var rowFields = targetTable.GetRowFields;
                    this.RowsRegion.ReverseSync(rowFields);

                    var columnFields = targetTable.GetColumnFields;
                    this.ColumnsRegion.ReverseSync(columnFields);

                    var pageFields = targetTable.GetPageFields;
                    this.FiltersRegion.ReverseSync(pageFields);

                    // Slicers are reverse-synced with no field list, unlike the other regions.
                    this.SlicersRegion.ReverseSync(null);                  
                }

                // Reached only when the sync body did not throw. An exception is logged, and
                // rethrown for a full push to the table, so in that case listeners are not told.
                this.OnUpdatedFromSource();               
            }
            catch (Exception e)
            {
                Helper.LogMessage(Helper.ExceptionToMessage(e));
                if (updatee == PivotTableUpdatee.PivotTable && !partialUpdate)
                {
                    throw;
                }
            }
            finally
            {
                // Only a push to the table turns events back on, restores the saved ManualUpdate
                // value and calls Update, so the table refreshes once with all region changes. A
                // failure here is logged rather than thrown.
                if (updatee == PivotTableUpdatee.PivotTable)
                {    
                    VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = true;
                    try
                    {
                        targetTable.ManualUpdate = currentManualUpdate;
                        targetTable.Update();
                    }
                    catch (Exception e)
                    {
                        Helper.LogMessage(Helper.ExceptionToMessage(e));
                    }
                }              

                // Dimension and measure change notices are raised on the cube cache after every
                // sync, whatever the direction or outcome.
                if (this.PivotTableManager != null && this.PivotTableManager.CubeCache != null)
                {
                    this.PivotTableManager.CubeCache.ChangeNotifyDimensions();
                    this.PivotTableManager.CubeCache.ChangeNotifyMeasures();
                }

                // A nested pass clears only its own flag. The outer call raises SyncComplete and
                // clears InSync, so InSync stays set across the nested pass.
                if (this.InReentrantSigma)
                {
                    this.InReentrantSigma = false;
                }
                else
                {
                    OnSyncComplete();
                    InSync = false;
                }

                // Screen updating stays off during a drag and drop.
                if (!DragDropHelper.InDragDrop)
                {
                    VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = true;
                }
            }
        }

        /// <summary>
        /// The clear fields in pivot table.
        /// </summary>
        /// <param name="targetTable">
        /// The target table.
        /// </param>
        private static void ClearFieldsInPivotTable(PivotTable targetTable)
        {
            // Hides every cube field so a full sync can rebuild the table from the regions. With
            // no PivotFields collection it changes nothing, leaving ManualUpdate, events and
            // screen updating as they were.
            var fields = targetTable.PivotFields;
            if (fields == null)
            {
                return;
            }

            // Events and screen updating are still off when this returns. Sync's finally block
            // turns events back on and restores screen updating.
            targetTable.ManualUpdate = true;
            VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = false;
            VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = false;

            foreach (PivotField field in fields)
            {
                try
                {
                    // Fields whose SourceName equals SigmaSourceName are skipped and keep their
                    // orientation.
                    if (field.SourceName.Equals(SigmaSourceName))
                    {
                        continue;
                    }

                    // ManualUpdate is set again around each orientation change. A field that
                    // throws is skipped, and the loop goes on with the next one.
                    targetTable.ManualUpdate = true;
                    field.CubeField.Orientation = PivotFieldOrientation.Hidden;
                    targetTable.ManualUpdate = true;
                }
                catch (Exception)
                {
                    // Ignore this as some transforms (i.e. MaM) have two OOTB fields that cannot be changed.
                }
            }
        }

        /// <summary>
        /// Synchronize after transform.
        /// </summary>
        /// <remarks>
        /// Explicit boolean for collection notification methods (turning them on and off) is to prevent data points from showing in the measure dimension when setting swapping the rows and columns.
        /// </remarks>
        private void SynchronizeAfterTransform()
        {
            // Notifications must be back on before the sync. The cube cache raises its dimension
            // and measure notices, then the whole layout is pushed to the manager's Excel table
            // with a full sync.
            TurnOnCollectionChangedNotifications();
            this.PivotTableManager.CubeCache.ChangeNotifyDimensions();
            this.PivotTableManager.CubeCache.ChangeNotifyMeasures();

            this.Sync(this.PivotTableManager.PivotTableExcel, PivotTableUpdatee.PivotTable);
        }

        /// <summary>
        /// Swap dimensions from the source pivot table.
        /// </summary>
        /// <param name="sourcePivotTableManager">
        /// Source pivot table manager.
        /// </param>
        public void SwapDimensions(PivotTableManager sourcePivotTableManager)
        {
            // Every transform has this shape: clone when the source layout is another instance,
            // edit items with notifications off, and always sync in finally, even if the edit
            // throws.
            try
            {
                if (sourcePivotTableManager.CurrentLayout != this)
                {
                    this.CloneLayout(sourcePivotTableManager);
                }

                this.TurnOffCollectionChangedNotifications();

                // Copies are taken first because both collections are cleared before refilling.
                // For example, rows [A, B] and columns [C] become rows [C] and columns [A, B],
                // with order kept.
                var cloneColumns = new List<DimensionItemCacheViewModel>(this.ColumnsRegion.Items);
                var cloneRows = new List<DimensionItemCacheViewModel>(this.RowsRegion.Items);

                this.ColumnsRegion.Items.Clear();
                this.RowsRegion.Items.Clear();

                foreach (var columnItem in cloneColumns)
                {
                    this.RowsRegion.Items.Add(columnItem);
                }

                foreach (var rowItem in cloneRows)
                {
                    this.ColumnsRegion.Items.Add(rowItem);
                }
            }
            finally
            {
                this.SynchronizeAfterTransform();
            }
        }

        /// <summary>
        /// Isolate selected row or column from the source pivot table.
        /// </summary>
        /// <param name="sourcePivotTableManager">
        /// Source pivot table manager.
        /// </param>
        public void IsolateRowOrColumn(PivotTableManager sourcePivotTableManager)
        {
            // Labels are read from the source manager before cloning. IsColumnHeader decides
            // whether the selected column labels or row labels move to the filter region.
            PivotTableLabels pivotTableLabels = sourcePivotTableManager.PivotTableLabels;

            try
            {
                // Cloning copies the source manager's regions into this layout so the transform
                // edits a copy when the source is another table.
                if (sourcePivotTableManager.CurrentLayout != this)
                {
                    this.CloneLayout(sourcePivotTableManager);
                }

                this.TurnOffCollectionChangedNotifications();

                if (pivotTableLabels.IsColumnHeader)
                {
                    this.PushLabelsToFilter(pivotTableLabels.ColumnLabels, this.ColumnsRegion.Items);
                }
                else
                {
                    this.PushLabelsToFilter(pivotTableLabels.RowLabels, this.RowsRegion.Items);
                }
            }
            finally
            {
                this.SynchronizeAfterTransform();
            }
        }

        /// <summary>
        /// Isolate cell from the source pivot table.
        /// </summary>
        /// <param name="sourcePivotTableManager">
        /// Source pivot table manager.
        /// </param>
        public void IsolateCell(PivotTableManager sourcePivotTableManager)
        {
            // When the selection is a column header, both column and row labels move to filters.
            // Otherwise no items change and only the sync in finally runs.
            PivotTableLabels pivotTableLabels = sourcePivotTableManager.PivotTableLabels;
            try
            {
                if (sourcePivotTableManager.CurrentLayout != this)
                {
                    this.CloneLayout(sourcePivotTableManager);
                }

                this.TurnOffCollectionChangedNotifications();

                if (pivotTableLabels.IsColumnHeader)
                {
                    this.PushLabelsToFilter(pivotTableLabels.ColumnLabels, this.ColumnsRegion.Items);
                    this.PushLabelsToFilter(pivotTableLabels.RowLabels, this.RowsRegion.Items);
                }
            }
            finally
            {
                this.SynchronizeAfterTransform();
            }
        }

        /// <summary>
        /// Push the selected row or column to the filter from the source pivot table.
        /// </summary>
        /// <param name="sourcePivotTableManager">
        /// Source pivot table manager.
        /// </param>
        public void PushToFilter(PivotTableManager sourcePivotTableManager)
        {
            // Moves the selected header side's labels out of rows or columns and into the filter
            // region, each showing only the selected item.
            PivotTableLabels pivotTableLabels = sourcePivotTableManager.PivotTableLabels;
            try
            {
                if (sourcePivotTableManager.CurrentLayout != this)
                {
                    this.CloneLayout(sourcePivotTableManager);
                }

                this.TurnOffCollectionChangedNotifications();

                if (pivotTableLabels.IsColumnHeader)
                {
                    this.PushLabelsToFilter(pivotTableLabels.ColumnLabels, this.ColumnsRegion.Items);
                }
                else
                {
                    this.PushLabelsToFilter(pivotTableLabels.RowLabels, this.RowsRegion.Items);
                }
            }
            finally
            {
                this.SynchronizeAfterTransform();
            }
        }

        /// <summary>
        /// Drill into the source pivot table.
        /// </summary>
        /// <param name="sourcePivotTableManager">
        /// Source pivot table manager.
        /// </param>
        public void DrillInto(PivotTableManager sourcePivotTableManager)
        {
            PivotTableLabels pivotTableLabels = sourcePivotTableManager.PivotTableLabels;

            try
            {
                if (sourcePivotTableManager.CurrentLayout != this)
                {
                    this.CloneLayout(sourcePivotTableManager);
                }

                // Row labels are used when the selection is a row header, column labels otherwise.
                Dictionary<string, PivotItem> targetLabels = pivotTableLabels.IsRowHeader ? pivotTableLabels.RowLabels : pivotTableLabels.ColumnLabels;

                // The drilled member is the pivot item under Excel's active cell. Its name gives
                // the hierarchy path, which is looked up first in rows, then in columns.
                PivotItem drillHeader = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell.PivotCell.PivotItem;
                string drillHeaderName = drillHeader.Name;
                string hierarchyPath = Helper.GetHierarchyPath(drillHeaderName);

                var hierarchyViewModel = this.RowsRegion.GetItem(hierarchyPath) as HierarchyCacheViewModel ?? this.ColumnsRegion.GetItem(hierarchyPath) as HierarchyCacheViewModel;

                // If neither region holds that hierarchy, no items change, but the finally block
                // still turns notifications on and runs a full sync.
                if (hierarchyViewModel == null)
                {
                    return;
                }

                this.TurnOffCollectionChangedNotifications();

                FilterAllButSelected(targetLabels, hierarchyViewModel.HierarchyCache, drillHeaderName);
            }
            finally
            {
                this.SynchronizeAfterTransform();
            }
        }

        /// <summary>
        /// Cross drill the selected row or column element from the source pivot table.
        /// </summary>
        /// <param name="sourcePivotTableManager">
        /// Source pivot table manager.
        /// </param>
        /// <param name="crossDrillItem">
        /// Cross drill item.
        /// </param>
        public void CrossDrill(PivotTableManager sourcePivotTableManager, string crossDrillItem)
        {
            PivotTableLabels pivotTableLabels = sourcePivotTableManager.PivotTableLabels;

            try
            {
                if (sourcePivotTableManager.CurrentLayout != this)
                {
                    this.CloneLayout(sourcePivotTableManager);
                }

                this.TurnOffCollectionChangedNotifications();

                // Labels from the selected header side move to filters, and crossDrillItem is then
                // added to that same side.
                if (pivotTableLabels.IsColumnHeader)
                {
                    this.CrossDrillAddMoveRowColumnPage(pivotTableLabels.ColumnLabels, this.ColumnsRegion.Items, crossDrillItem);
                }
                else
                {
                    this.CrossDrillAddMoveRowColumnPage(pivotTableLabels.RowLabels, this.RowsRegion.Items, crossDrillItem);
                }
            }
            finally
            {
                this.SynchronizeAfterTransform();
            }
        }

        /// <summary>
        /// Clone the layout from the source pivot table.
        /// </summary>
        /// <param name="sourcePivotTableManager">
        /// Source pivot table manager.
        /// </param>
        /// <remarks>
        /// One issue with the cube browser is that deleting all of the rows or columns (by choice) causes a new measure dimension to be added (or, MDM). The best behavior is to keep existing
        /// elements around if possible during the cloning operation--or, in the case of this function, to not delete them. The conquence is that it is possible that user generated rows or columns
        /// will not be cleared on the sheet. This is slightly different behavior than perhaps Excel as part of the overall design where Vivid-generated PivotTables are supported by Vivid
        /// commands (sort, drill, cross drill, isolate, etc.). The rest should be application generated.
        /// </remarks>
        public void CloneLayout(PivotTableManager sourcePivotTableManager)
        {
            // Filters, rows, columns and measures are copied from the source manager's current
            // layout while notifications are off. Notifications are switched off and on again at
            // the end.
            this.TurnOffCollectionChangedNotifications();
            try
            {
                this.FiltersRegion.CopyToMe(sourcePivotTableManager.CurrentLayout.FiltersRegion.Items);
                this.RowsRegion.CopyToMe(sourcePivotTableManager.CurrentLayout.RowsRegion.Items);
                this.ColumnsRegion.CopyToMe(sourcePivotTableManager.CurrentLayout.ColumnsRegion.Items);
                this.MeasuresRegion.CopyToMe(sourcePivotTableManager.CurrentLayout.MeasuresRegion.Items);

                // Do not clone the slicers region, it can cause unexpected behavior when marked as dirty.
            }
            finally
            {
                this.TurnOffCollectionChangedNotifications();
                this.TurnOnCollectionChangedNotifications();
            }
        }

        /// <summary>
        /// Cross drill page, row, column or filter dimension elements.
        /// </summary>
        /// <param name="pivotLabels">
        /// Pivot labels.
        /// </param>
        /// <param name="rowOrColLayout">
        /// Row or column layout.
        /// </param>
        /// <param name="crossDrillItem">
        /// Cross drill item.
        /// </param>
        public void CrossDrillAddMoveRowColumnPage(Dictionary<string, PivotItem> pivotLabels, ObservableCollection<DimensionItemCacheViewModel> rowOrColLayout, string crossDrillItem)
        {
            // The selected labels go to the filter region first. The cross-drill attribute is then
            // looked up by name in the cube's symbol table; an unknown name leaves only the filter
            // push done.
            this.PushLabelsToFilter(pivotLabels, rowOrColLayout);

            var cacheAttribute = this.PivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(DimensionItemCache), crossDrillItem] as DimensionItemCache;
            if (cacheAttribute == null)
            {
                return;
            }

            // Handles cross drill when the dimension does not exist in the browser's tree, and
            // keeps the attribute icon showing on the dimension in the cube browser.
            var treeItem = this.PivotTableManager.CubeCache.FindInDimensionsChildren(cacheAttribute.Name) as DimensionItemCacheViewModel ?? new DimensionItemCacheViewModel(cacheAttribute, null, null);
            // The browser's existing tree item is reused when one is found; otherwise a new view
            // model is built from the cache attribute. Either way it goes at the end of the row or
            // column collection.
            rowOrColLayout.Add(treeItem);
        }

        /// <summary>
        /// The filter all but selected.
        /// </summary>
        /// <param name="pivotLabels">
        /// The pivot labels.
        /// </param>
        /// <param name="hierarchy">
        /// The hierarchy.
        /// </param>
        /// <param name="memberName">
        /// The member name.
        /// </param>
        public static void FilterAllButSelected(
            Dictionary<string, PivotItem> pivotLabels,
            HierarchyCache hierarchy,            
            string memberName)
        {
            // A null label set or hierarchy leaves every level unchanged.
            if (pivotLabels == null || hierarchy == null)
            {
                return;
            }

            // The member's level is resolved from its name, and levels at indexes 0 to
            // LevelDepth-1 lose their visible items. For example, at depth 2, levels 0 and 1 are
            // cleared.
            string memberLevel = Helper.GetLevelWithHierarchyName(memberName);
            LevelCache memberLevelCache = hierarchy.GetLevelCache(memberLevel);

            for (var i = 0; i < memberLevelCache.LevelDepth; i++)
            {
                hierarchy.Levels[i].VisibleLevelItems.Clear();
            }

            // The member's own level then shows only that member, and the member is recorded as
            // drilled down.
            memberLevelCache.VisibleLevelItems.Clear();
            memberLevelCache.VisibleLevelItems.Add(memberName);

            memberLevelCache.DrilledDownMembers.Add(memberName);
        }

        /// <summary>
        /// Push labels to filter region.
        /// </summary>
        /// <param name="pivotLabels">
        /// Pivot labels.
        /// </param>
        /// <param name="rowOrColLayout">
        /// Row or column layout.
        /// </param>
        public void PushLabelsToFilter(Dictionary<string, PivotItem> pivotLabels, ObservableCollection<DimensionItemCacheViewModel> rowOrColLayout)
        {
            // Each dimension is removed from the row or column collection, with its visible items
            // narrowed to the label. It is then added once to the filter region.
            var itemsPushedToFilter = new List<DimensionItemCache>();
           
            foreach (var pivotLabel in pivotLabels.Values)
            {
                // Labels whose name does not resolve to a cube attribute are skipped.
                DimensionItemCache dimension = this.GetAttribute(pivotLabel.Name);
                if (dimension == null)
                {
                    continue;
                }

                var hierarchySelected = dimension as HierarchyCache;

                // A plain attribute is narrowed to show only the label's name.
                if (hierarchySelected == null)
                {
                    Helper.FindAndRemove(rowOrColLayout, dimension);
                    dimension.VisibleItems.Clear();
                    dimension.VisibleItems.Add(pivotLabel.Name);
                }
                else
                {
                    // For a hierarchy, the label's parent names the level, and that level is
                    // narrowed to the label.
                    var pivotLevel = pivotLabel.Parent;
                    Helper.FindAndRemove(rowOrColLayout, dimension);
                    var hierarchyLevel = hierarchySelected.GetLevelCache(pivotLevel.Name);
                    hierarchyLevel.VisibleLevelItems.Clear();
                    hierarchyLevel.VisibleLevelItems.Add(pivotLabel.Name);

                    // Keeps cross-drilling through the leaf level of a parent-child hierarchy from throwing.
                    var alreadyCrossedOnLeaf = true;
                    // Walking from the deepest level up, levels are kept until the first one with
                    // visible items, and every level above it is cleared. For example, with levels
                    // 0 to 3 where only level 2 has items, levels 3 and 2 are kept and levels 1
                    // and 0 are cleared.
                    for (var j = hierarchySelected.Levels.Count - 1; j >= 0; j--)
                    {
                        var level = hierarchySelected.Levels[j];
                        if (!alreadyCrossedOnLeaf)
                        {
                            level.VisibleLevelItems.Clear();
                        }
                        else if (level.VisibleLevelItems.Count > 0)
                        {
                            alreadyCrossedOnLeaf = false;
                        }
                    }
                }

                // Remove duplicates from being added to filter
                if (itemsPushedToFilter.Contains(dimension))
                {
                    // Removing before re-adding lists each dimension once, placed by its last
                    // label. For example, labels from A, B, A give [B, A].
                    itemsPushedToFilter.Remove(dimension);
                }

                itemsPushedToFilter.Add(dimension);
            }

            foreach (var item in itemsPushedToFilter)
            {
                // Filter items allow multiple page items. The browser's existing tree item is
                // reused when there is one.
                item.EnableMultiplePageItems = true;
                var treeItem = this.PivotTableManager.CubeCache.FindInDimensionsChildren(item.Name) as DimensionItemCacheViewModel ?? new DimensionItemCacheViewModel(item, null, null);
                this.FiltersRegion.Items.Add(treeItem);
            }
        }

        /// <summary>
        /// Gets the attribute.
        /// </summary>
        /// <param name="itemName">
        /// Item name.
        /// </param>
        /// <returns>
        /// The dimension cache.
        /// </returns>
        public DimensionItemCache GetAttribute(string itemName)
        {
            // The name from Helper.GetAttributeNameAfterStrippingAmpersand is looked up whole. If
            // that fails, the part after the last dot is dropped and the rest is tried; for
            // example, "[A].[B].[C]" falls back to "[A].[B]". A name with no dot, or a failed
            // second lookup, gives null.
            var attributeName = Helper.GetAttributeNameAfterStrippingAmpersand(itemName);

            var attributeCache = this.PivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(DimensionItemCache), attributeName] as DimensionItemCache;

            if (attributeCache == null)
            {
                var lastDelimiterPosition = attributeName.LastIndexOf('.');

                if (lastDelimiterPosition == -1)
                {
                    return null;
                }

                var attributePath = attributeName.Substring(0, lastDelimiterPosition);

                attributeCache = this.PivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(DimensionItemCache), attributePath] as DimensionItemCache;
                if (attributeCache == null)
                {
                    return attributeCache;
                }
            }

            return attributeCache;
        }

        /// <summary>
        /// Occurs when the source is updated.
        /// </summary>
        public void OnUpdatedFromSource()
        {
            // Raised on this instance after a sync body completes without an exception.
            if (this.UpdatedFromSource != null)
            {
                this.UpdatedFromSource(this, new EventArgs());
            }
        }

        /// <summary>
        /// On Sync Complete (from layout to table).
        /// </summary>
        protected static void OnSyncComplete()
        {
            // Static event raised with a null sender, so handlers cannot tell which layout
            // finished.
            if (SyncComplete != null)
            {
                SyncComplete(null, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="propertyName">
        /// Name of the changed property.
        /// </param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
