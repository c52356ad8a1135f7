/*
 * Extends the base grid so that every change of cell selection updates two sorted maps, one
 * counting selected cells per row index and one per column index, and derives everything else from
 * these counts. From the counts it flags selected row and column headers, picks SelectedColumn and
 * computes a bounding box of the selection in row index and column display order. When
 * DisplaySelectionBorders is set on the grid, it also draws a selection adorner on each selected
 * cell, with the sides that lie on the box edge. Event handlers are attached on Loaded and
 * detached on Unloaded. Removing rows or columns shifts the map keys, while sorting, adding items
 * or a new data context clears the selection. A cell's error state attached property separately
 * adds a warning or error adorner to that cell.
 */
namespace Ixvatro.Windows.Controls.DataGrid
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;

    public class SelectingDataGrid : BaseDataGrid
    {
        /// <summary>
        /// Edges of the current selection: Top and Bottom are row indexes into Items, and Left and
        /// Right are column DisplayIndex values. UpdateSelectionBoundingBox rebuilds it and
        /// UpdateSelectedCellBorders reads it, so it must be recomputed before borders are redrawn.
        /// </summary>
        private DataGridSelectionBox _selectionBox;

        /// <summary>
        /// Handler delegates are created once in the constructor and kept in fields, so Loaded and
        /// Unloaded attach and detach the same instances.
        /// </summary>
        private NotifyCollectionChangedEventHandler _columnsCollectionChangedEventHandler;

        private EventHandler<DataGridColumnEventArgs> _columnReorderedEventHandler;

        private DependencyPropertyChangedEventHandler _dataContextChangedEventHandler;

        private EventHandler _itemContainerGeneratorStatusChangedEventHandler;

        private NotifyCollectionChangedEventHandler _itemsCollectionChangedEventHandler;

        private SelectedCellsChangedEventHandler _selectedCellsChangedEventHandler;

        private DataGridSortingEventHandler _sortingEventHandler;

        public SelectingDataGrid()
        {
            this.RowToSelectionCountMap = new SortedDictionary<int, int>();
            this.ColumnToSelectionCountMap = new SortedDictionary<int, int>();

            // This only creates the handlers; they are attached in SelectingDataGrid_Loaded, so
            // selection changes made before the first Loaded are not counted.
            CreateEventHandlers();
        }

        /// <summary>
        /// Key is a row index into Items and value is the number of selected cells in that row.
        /// Keys whose count drops to zero are kept, so readers test for a count above zero. Sorted
        /// order lets the bounding box take the first and last selected rows directly.
        /// </summary>
        private SortedDictionary<int, int> RowToSelectionCountMap { get; set; }

        /// <summary>
        /// Same scheme per column index in Columns, not display order. Keys can outlive their
        /// columns, which is why readers compare them against Columns.Count.
        /// </summary>
        private SortedDictionary<int, int> ColumnToSelectionCountMap { get; set; }

        #region Attached Properties

        /// <summary>
        /// Read from the grid itself. While it is false, which is the default, no selection
        /// adorners are drawn, and sorting or adding items leaves the selection alone.
        /// </summary>
        public static readonly DependencyProperty DisplaySelectionBordersProperty =
            DependencyProperty.RegisterAttached(
            "DisplaySelectionBorders",
            typeof(bool),
            typeof(SelectingDataGrid),
            new PropertyMetadata(false));

        public static void SetDisplaySelectionBorders(DependencyObject element, bool value)
        {
            element.SetValue(DisplaySelectionBordersProperty, value);
        }

        public static bool GetDisplaySelectionBorders(DependencyObject element)
        {
            return (bool)element.GetValue(DisplaySelectionBordersProperty);
        }

        /// <summary>
        /// UpdateSelectedHeaders sets this on each DataGridColumn to mark a column with at least
        /// one selected cell, so header styles can bind to it.
        /// </summary>
        public static readonly DependencyProperty IsColumnSelectedProperty =
            DependencyProperty.RegisterAttached(
            "IsColumnSelected",
            typeof(bool),
            typeof(DataGridColumn),
            new PropertyMetadata(false));

        public static void SetIsColumnSelected(DependencyObject element, bool value)
        {
            element.SetValue(IsColumnSelectedProperty, value);
        }

        public static bool GetIsColumnSelected(DependencyObject element)
        {
            return (bool)element.GetValue(IsColumnSelectedProperty);
        }

        /// <summary>
        /// UpdateSelectedHeaders sets this on DataGridRow containers whose row holds at least one
        /// selected cell, and resets it when the count returns to zero.
        /// </summary>
        public static readonly DependencyProperty IsRowSelectedProperty =
            DependencyProperty.Register(
            "IsRowSelected",
            typeof(bool),
            typeof(DataGridRow),
            new PropertyMetadata(false));

        public static void SetIsRowSelected(DependencyObject element, bool value)
        {
            element.SetValue(IsRowSelectedProperty, value);
        }

        public static bool GetIsRowSelected(DependencyObject element)
        {
            return (bool)element.GetValue(IsRowSelectedProperty);
        }

        /// <summary>
        /// When true on the grid, UpdateSelectedHeaders stops writing IsColumnSelected to columns,
        /// though SelectedColumn is still updated.
        /// </summary>
        public static readonly DependencyProperty OverrideColumnHeaderStyleProperty =
            DependencyProperty.RegisterAttached(
            "OverrideColumnHeaderStyle",
            typeof(bool),
            typeof(SelectingDataGrid),
            new PropertyMetadata(false));

        public static void SetOverrideColumnHeaderStyle(DependencyObject element, bool value)
        {
            element.SetValue(OverrideColumnHeaderStyleProperty, value);
        }

        public static bool GetOverrideColumnHeaderStyle(DependencyObject element)
        {
            return (bool)element.GetValue(OverrideColumnHeaderStyleProperty);
        }

        /// <summary>
        /// Holds the selection adorner currently placed on a cell, so it can be found and removed
        /// before a new one is added.
        /// </summary>
        public static readonly DependencyProperty DataGridCellSelectionAdornerProperty =
            DependencyProperty.RegisterAttached(
                "DataGridCellSelectionAdorner",
                typeof(DataGridCellSelectionAdorner),
                typeof(DataGridCell));

        public static void SetDataGridCellSelectionAdorner(DependencyObject element, Adorner value)
        {
            element.SetValue(DataGridCellSelectionAdornerProperty, value);
        }

        public static DataGridCellSelectionAdorner GetDataGridCellSelectionAdorner(DependencyObject element)
        {
            return (DataGridCellSelectionAdorner)element.GetValue(DataGridCellSelectionAdornerProperty);
        }

        /// <summary>
        /// Holds the cell's error adorner, so a change of error state can remove the adorner it
        /// added before.
        /// </summary>
        public static readonly DependencyProperty DataGridCellErrorAdornerProperty =
            DependencyProperty.RegisterAttached(
                "DataGridCellErrorAdorner",
                typeof(DataGridCellErrorAdorner),
                typeof(DataGridCell));

        public static void SetDataGridCellErrorAdorner(DependencyObject element, Adorner value)
        {
            element.SetValue(DataGridCellErrorAdornerProperty, value);
        }

        public static DataGridCellErrorAdorner GetDataGridCellErrorAdorner(DependencyObject element)
        {
            return (DataGridCellErrorAdorner)element.GetValue(DataGridCellErrorAdornerProperty);
        }

        /// <summary>
        /// Changing this value on a DataGridCell replaces its error adorner through
        /// OnDataGridCellErrorStateChanged; None removes the old adorner without adding another.
        /// </summary>
        public static readonly DependencyProperty DataGridCellErrorStateProperty =
            DependencyProperty.RegisterAttached(
                "DataGridCellErrorState",
                typeof(CellErrorState),
                typeof(DataGridCell),
                new PropertyMetadata(CellErrorState.None, OnDataGridCellErrorStateChanged));

        public static void SetDataGridCellErrorState(DependencyObject element, CellErrorState value)
        {
            element.SetValue(DataGridCellErrorStateProperty, value);
        }

        public static CellErrorState GetDataGridCellErrorState(DependencyObject element)
        {
            return (CellErrorState)element.GetValue(DataGridCellErrorStateProperty);
        }

        static void OnDataGridCellErrorStateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataGridCell cell = o as DataGridCell;
            CellErrorState newState = (CellErrorState)e.NewValue;

            if(cell != null)
            {
                // The adorner layer can be missing when the cell has no adorner layer above it;
                // the state is then stored but no adorner is drawn.
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(cell);

                if(adornerLayer != null)
                {
                    // Removing the previous adorner first keeps at most one error adorner from
                    // this property on the cell.
                    DataGridCellErrorAdorner oldAdorner = GetDataGridCellErrorAdorner(cell);

                    if(oldAdorner != null)
                    {
                        adornerLayer.Remove(oldAdorner);
                    }

                    if(newState != CellErrorState.None)
                    {
                        // Warning uses the cellWarningPen key and every other non-None state uses
                        // cellErrorPen; the key is passed to the adorner.
                        string penKey = newState == CellErrorState.Warning ? "cellWarningPen" : "cellErrorPen";
                        DataGridCellErrorAdorner newAdorner = new DataGridCellErrorAdorner(cell, penKey);
                        SetDataGridCellErrorAdorner(cell, newAdorner);
                        adornerLayer.Add(newAdorner);
                    }
                }
            }
        }

        #endregion //Attached Properties

        #region Dependency Properties

        /// <summary>
        /// The column holding the highest-indexed selected cell, or a new empty DataGridTextColumn
        /// when no existing column has one. UpdateSelectedHeaders sets it after every selection
        /// change, so that path never leaves it null.
        /// </summary>
        public static readonly DependencyProperty SelectedColumnProperty =
            DependencyProperty.Register(
            "SelectedColumn",
            typeof(DataGridColumn),
            typeof(SelectingDataGrid));

        public DataGridColumn SelectedColumn
        {
            get { return (DataGridColumn)GetValue(SelectedColumnProperty); }
            set { SetValue(SelectedColumnProperty, value); }
        }

        #endregion //Dependency Properties

        #region Events

        private void CreateEventHandlers()
        {
            _columnsCollectionChangedEventHandler = new NotifyCollectionChangedEventHandler(Columns_CollectionChanged);
            _columnReorderedEventHandler = new EventHandler<DataGridColumnEventArgs>(DataGrid_ColumnReordered);
            _dataContextChangedEventHandler = new DependencyPropertyChangedEventHandler(SelectingDataGrid_DataContextChanged);
            _itemContainerGeneratorStatusChangedEventHandler = new EventHandler(ItemContainerGenerator_StatusChanged);
            _itemsCollectionChangedEventHandler = new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            _selectedCellsChangedEventHandler = new SelectedCellsChangedEventHandler(DataGrid_SelectedCellsChanged);
            _sortingEventHandler = new DataGridSortingEventHandler(SelectingDataGrid_Sorting);
            // Loaded and Unloaded stay subscribed for the life of the control, so a grid that is
            // unloaded and loaded again re-attaches each of the other handlers once.
            this.Loaded += new RoutedEventHandler(SelectingDataGrid_Loaded);
            this.Unloaded += new RoutedEventHandler(SelectingDataGrid_Unloaded);
        }

        private void SelectingDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The Items collection is reached through INotifyCollectionChanged because
            // ItemCollection exposes that event only through the interface.
            this.Columns.CollectionChanged += _columnsCollectionChangedEventHandler;
            this.ColumnReordered += _columnReorderedEventHandler;
            this.DataContextChanged += _dataContextChangedEventHandler;
            this.ItemContainerGenerator.StatusChanged += _itemContainerGeneratorStatusChangedEventHandler;
            ((INotifyCollectionChanged)(this.Items)).CollectionChanged += _itemsCollectionChangedEventHandler;
            this.SelectedCellsChanged += _selectedCellsChangedEventHandler;
            this.Sorting += _sortingEventHandler;
        }

        private void SelectingDataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Columns.CollectionChanged -= _columnsCollectionChangedEventHandler;
            this.ColumnReordered -= _columnReorderedEventHandler;
            this.DataContextChanged -= _dataContextChangedEventHandler;
            this.ItemContainerGenerator.StatusChanged -= _itemContainerGeneratorStatusChangedEventHandler;
            ((INotifyCollectionChanged)(this.Items)).CollectionChanged -= _itemsCollectionChangedEventHandler;
            this.SelectedCellsChanged -= _selectedCellsChangedEventHandler;
            this.Sorting -= _sortingEventHandler;
        }

        private void SelectingDataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clearing the selection raises SelectedCellsChanged, whose handler decrements the
            // counts for every removed cell, so all counts return to zero for the new data.
            UnselectAllCells();
        }

        #region Collections

        /// <summary>
        /// We need to account for the fact that when a column is removed
        /// from a DataGrid, the column doesn't get removed from the 
        /// DataGrid.Columns collection until the visual tree is erased, 
        /// either in the Begin EndEdit or the OnSelectedCellsChanged.
        /// Since we determine bounding box in OnSelectedCellsChanged,
        /// we need to account for a selected column being removed from
        /// the Columns collection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals are handled; added, moved or replaced columns and resets leave the
            // count maps as they are. OldStartingIndex is the index in Columns, which matches the
            // map keys.
            if(e.Action == NotifyCollectionChangedAction.Remove)
            {
                UpdateSelectedCellsOnColumnRemoval(e.OldStartingIndex);
            }
        }

        private void UpdateSelectedCellsOnColumnRemoval(int columnIndexRemoved)
        {
            // Keys are shifted before headers, box and borders are rebuilt, since all three read
            // the maps.
            UpdateSelectionCountMapsOnColumnRemoval(columnIndexRemoved);

            UpdateSelectedHeaders();
            UpdateSelectionBoundingBox();
            UpdateSelectedCellBorders();
        }

        private void UpdateSelectionCountMapsOnColumnRemoval(int columnIndexRemoved)
        {
            bool columnWasSelected = false;

            // A column absent from the map had no selection recorded, so it has no key to
            // remove, but the keys above it still shift down.
            if(this.ColumnToSelectionCountMap.ContainsKey(columnIndexRemoved))
            {
                columnWasSelected = this.ColumnToSelectionCountMap[columnIndexRemoved] > 0;

                this.ColumnToSelectionCountMap.Remove(columnIndexRemoved);
            }

            // The loop iterates a copy so it can move keys in the live map, which cannot be
            // changed while it is being enumerated. Ascending order means each lower slot is
            // vacated before a higher key moves into it. Example: removing column 1 from {1:2,
            // 3:1, 4:5} deletes key 1, then key 3 becomes 2 and key 4 becomes 3, giving {2:1,
            // 3:5}.
            SortedDictionary<int, int> updatedMap = new SortedDictionary<int, int>(this.ColumnToSelectionCountMap);
            foreach(KeyValuePair<int, int> kvp in updatedMap)
            {
                if(kvp.Key > columnIndexRemoved)
                {
                    if(this.ColumnToSelectionCountMap.ContainsKey(kvp.Key - 1))
                    {
                        this.ColumnToSelectionCountMap[kvp.Key - 1] = this.ColumnToSelectionCountMap[kvp.Key];
                    }
                    else
                    {
                        this.ColumnToSelectionCountMap.Add(kvp.Key - 1, this.ColumnToSelectionCountMap[kvp.Key]);
                    }
                    this.ColumnToSelectionCountMap.Remove(kvp.Key);
                }
            }

            // When the removed column had selected cells, every row with a positive count loses
            // one. The keys are copied to an array first so values can be written during the loop.
            if(columnWasSelected)
            {
                int[] keys = new int[RowToSelectionCountMap.Keys.Count];
                RowToSelectionCountMap.Keys.CopyTo(keys, 0);

                foreach(int rowIndex in keys)
                {
                    if(this.RowToSelectionCountMap[rowIndex] > 0)
                    {
                        this.RowToSelectionCountMap[rowIndex]--;
                    }
                }

            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A newly added item can shift the row indexes the maps rely on, so with borders
            // displayed the selection is cleared instead of remapped.
            if (e.Action == NotifyCollectionChangedAction.Add && SelectingDataGrid.GetDisplaySelectionBorders(this))
            {
                UnselectAllCells();
            }

            // Removals shift the row keys down; all other actions are ignored here.
            if(e.Action == NotifyCollectionChangedAction.Remove)
            {
                UpdateSelectedCellsOnItemRemoval(e.OldStartingIndex);
            }
        }

        private void UpdateSelectedCellsOnItemRemoval(int rowIndexRemoved)
        {
            UpdateSelectionCountMapsOnRowRemoval(rowIndexRemoved);

            UpdateSelectedHeaders();
            UpdateSelectionBoundingBox();
            UpdateSelectedCellBorders();
        }

        private void UpdateSelectionCountMapsOnRowRemoval(int rowIndexRemoved)
        {
            bool rowWasSelected = false;

            // This applies the same key shift as for columns to row indexes: removing row 0 from
            // {0:1, 2:3} leaves {1:3}.
            if(RowToSelectionCountMap.ContainsKey(rowIndexRemoved))
            {
                rowWasSelected = this.RowToSelectionCountMap[rowIndexRemoved] > 0;

                this.RowToSelectionCountMap.Remove(rowIndexRemoved);
            }

            SortedDictionary<int, int> updatedMap = new SortedDictionary<int, int>(this.RowToSelectionCountMap);
            foreach(KeyValuePair<int, int> kvp in updatedMap)
            {
                if(kvp.Key > rowIndexRemoved)
                {
                    if(this.RowToSelectionCountMap.ContainsKey(kvp.Key - 1))
                    {
                        this.RowToSelectionCountMap[kvp.Key - 1] = this.RowToSelectionCountMap[kvp.Key];
                    }
                    else
                    {
                        this.RowToSelectionCountMap.Add(kvp.Key - 1, this.RowToSelectionCountMap[kvp.Key]);
                    }
                    this.RowToSelectionCountMap.Remove(kvp.Key);
                }
            }

            // Column counts are decremented only when the removed index is at or past the new end
            // of Items, and only if that row had selected cells; each positive column count then
            // loses one.
            if(rowIndexRemoved >= this.Items.Count)
            {
                if(rowWasSelected)
                {
                    int[] keys = new int[ColumnToSelectionCountMap.Keys.Count];
                    ColumnToSelectionCountMap.Keys.CopyTo(keys, 0);

                    foreach(int column in keys)
                    {
                        if(this.ColumnToSelectionCountMap[column] > 0)
                        {
                            this.ColumnToSelectionCountMap[column]--;
                        }
                    }
                }
            }
        }

        #endregion //Collections

        #region Selection

        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Counts are updated first because headers, box and borders all derive from them.
            // Borders come last since they read the box.
            UpdateSelectionCountMaps(e.AddedCells, e.RemovedCells);

            UpdateSelectedHeaders();
            UpdateSelectionBoundingBox();
            UpdateCellBorders(e.RemovedCells);
        }

        private void UpdateSelectedHeaders()
        {
            // Rows whose count fell to zero are still keys, so they are reset to false here. Rows
            // for which GetRow returns null are skipped.
            foreach(int rowIndex in RowToSelectionCountMap.Keys)
            {
                DataGridRow row = GetRow(rowIndex);
                if(row != null)
                {
                    SelectingDataGrid.SetIsRowSelected(row, RowToSelectionCountMap[rowIndex] > 0);
                }
            }

            // Keys are visited in ascending order, so selectedColumn ends as the highest column
            // index with a selected cell, or -1 when there is none.
            int selectedColumn = -1;
            foreach(int columnIndex in ColumnToSelectionCountMap.Keys)
            {
                bool isSelected = ColumnToSelectionCountMap[columnIndex] > 0;
                // Keys can refer to columns that no longer exist, so only indexes below
                // Columns.Count are used.
                if(columnIndex < this.Columns.Count)
                {
                    if(isSelected)
                    {
                        selectedColumn = columnIndex;
                    }
                    if(!SelectingDataGrid.GetOverrideColumnHeaderStyle(this))
                    {
                        SelectingDataGrid.SetIsColumnSelected(Columns[columnIndex], isSelected);
                    }
                }
            }

            SelectedColumn = 0 <= selectedColumn && selectedColumn < Columns.Count ? Columns[selectedColumn] : new DataGridTextColumn();
        }

        private void UpdateSelectionCountMaps(IList<DataGridCellInfo> addedCells, IList<DataGridCellInfo> removedCells)
        {
            // Removals are applied before additions. A count already at zero, or a key never
            // added, is left unchanged, so no count goes negative.
            foreach(DataGridCellInfo dataGridCellInfo in removedCells)
            {
                int rowIndex = this.Items.IndexOf(dataGridCellInfo.Item);

                if(RowToSelectionCountMap.ContainsKey(rowIndex) && 
                    RowToSelectionCountMap[rowIndex] > 0)
                {
                    this.RowToSelectionCountMap[rowIndex]--;
                }
                int columnIndex = this.Columns.IndexOf(dataGridCellInfo.Column);

                if(this.ColumnToSelectionCountMap.ContainsKey(columnIndex) && 
                    this.ColumnToSelectionCountMap[columnIndex] > 0)
                {
                    this.ColumnToSelectionCountMap[columnIndex]--;
                }
            }

            foreach(DataGridCellInfo dataGridCellInfo in addedCells)
            {
                int rowIndex = this.Items.IndexOf(dataGridCellInfo.Item);

                // Rows for which IsRowAGroupItem is true are not counted, and neither are their
                // columns.
                if (!IsRowAGroupItem(rowIndex))
                {
                    // The first selected cell in a row or column creates its key with a count of
                    // 1. Example: selecting two cells in row 3, columns 0 and 2, gives rows {3:2}
                    // and columns {0:1, 2:1}.
                    if (this.RowToSelectionCountMap.ContainsKey(rowIndex))
                    {
                        this.RowToSelectionCountMap[rowIndex]++;
                    }
                    else
                    {
                        this.RowToSelectionCountMap.Add(rowIndex, 1);
                    }

                    int columnIndex = this.Columns.IndexOf(dataGridCellInfo.Column);

                    if (this.ColumnToSelectionCountMap.ContainsKey(columnIndex))
                    {
                        this.ColumnToSelectionCountMap[columnIndex]++;
                    }
                    else
                    {
                        this.ColumnToSelectionCountMap.Add(columnIndex, 1);
                    }
                }
            }
        }

        private void UpdateCellBorders(IList<DataGridCellInfo> removedCells)
        {
            // Deselected cells lose their adorner first. Then every selected cell is redrawn,
            // since the box edges, and with them each cell's sides, may have moved.
            if(SelectingDataGrid.GetDisplaySelectionBorders(this))
            {
                foreach(DataGridCellInfo dataGridCellInfo in removedCells)
                {
                    int rowIndex = this.Items.IndexOf(dataGridCellInfo.Item);
                    int columnIndex = this.Columns.IndexOf(dataGridCellInfo.Column);
                    // A null result means there is no cell container, so there is no adorner to
                    // remove.
                    DataGridCell cell = this.GetCell(rowIndex, columnIndex);
                    if(cell != null)
                    {
                        RemoveSelectedCellAdorner(cell);
                    }
                }
                UpdateSelectedCellBorders();
            }
        }

        /// <summary>
        /// Requires the box computed by UpdateSelectionBoundingBox. Columns are compared by
        /// DisplayIndex, so edges follow the on-screen order after reordering.
        /// </summary>
        private void UpdateSelectedCellBorders()
        {
            if (SelectingDataGrid.GetDisplaySelectionBorders(this))
            {
                int left = _selectionBox.Left;
                int right = _selectionBox.Right;
                int top = _selectionBox.Top;
                int bottom = _selectionBox.Bottom;

                foreach (DataGridCellInfo selectedCell in this.SelectedCells)
                {
                    int rowIndex = this.Items.IndexOf(selectedCell.Item);

                    if (!IsRowAGroupItem(rowIndex))
                    {
                        int columnIndex = this.Columns.IndexOf(selectedCell.Column);
                        int displayIndex = selectedCell.Column.DisplayIndex;
                        DataGridCell cell = this.GetCell(rowIndex, columnIndex);

                        if (cell != null)
                        {
                            // A side is drawn where the cell lies on that edge of the box.
                            // Example: with Left 1, Right 3, Top 2 and Bottom 4, the cell at
                            // display index 1 in row 2 gets Left and Top. An inner cell gets None
                            // but still receives an adorner.
                            Sides selectedSides = Sides.None;

                            if (displayIndex == left && top <= rowIndex && rowIndex <= bottom)
                            {
                                selectedSides |= Sides.Left;
                            }
                            if (rowIndex == top && left <= displayIndex && displayIndex <= right)
                            {
                                selectedSides |= Sides.Top;
                            }
                            if (displayIndex == right && top <= rowIndex && rowIndex <= bottom)
                            {
                                selectedSides |= Sides.Right;
                            }
                            if (rowIndex == bottom && left <= displayIndex && displayIndex <= right)
                            {
                                selectedSides |= Sides.Bottom;
                            }

                            UpdateSelectedCellAdorner(cell, selectedSides);
                        }
                    }
                }
            }
        }

        private void UpdateSelectionBoundingBox()
        {
            // Left starts at the highest display index and Right at 0, so the loop can narrow them
            // to the minimum and maximum. Top and Bottom stay -1 when no row has a selection.
            _selectionBox.Left = Columns.Count - 1;
            _selectionBox.Right = 0;
            _selectionBox.Top = -1;
            _selectionBox.Bottom = -1;

            // Keys are ascending, so the first positive row becomes Top and the last becomes
            // Bottom. Example: {2:1, 5:0, 7:3} gives Top 2 and Bottom 7; row 5 lies inside the box
            // even though it has no selection.
            foreach (int rowIndex in RowToSelectionCountMap.Keys)
            {
                if (RowToSelectionCountMap[rowIndex] > 0)
                {
                    if (_selectionBox.Top == -1)
                    {
                        _selectionBox.Top = rowIndex;
                    }
                    _selectionBox.Bottom = rowIndex;
                }
            }
            foreach (int columnIndex in ColumnToSelectionCountMap.Keys)
            {
                if (ColumnToSelectionCountMap[columnIndex] > 0 && columnIndex < Columns.Count)
                {
                    int displayIndex = Columns[columnIndex].DisplayIndex;
                    if (_selectionBox.Left > displayIndex)
                    {
                        _selectionBox.Left = displayIndex;
                    }
                    if (_selectionBox.Right < displayIndex)
                    {
                        _selectionBox.Right = displayIndex;
                    }
                }
            }
            // This is also true when nothing is selected, because both edges are then -1.
            HasSelectedSingleRow = _selectionBox.Bottom == _selectionBox.Top;
        }

        #endregion //Selection

        #region Maintain Selection Borders

        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            UpdateSelectedCellBorders();
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Runs once row containers have been generated, so cells that had no container during
            // the last update now get their borders.
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                UpdateSelectedCellBorders();
            }
        }

        private void SelectingDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Sorting reorders items and so the row indexes in the maps; with borders displayed,
            // the selection is cleared instead.
            if(SelectingDataGrid.GetDisplaySelectionBorders(this))
            {
                UnselectAllCells();
            }
        }

        private static void UpdateSelectedCellAdorner(DataGridCell cell, Sides selectedSides)
        {
            // Removing first keeps at most one selection adorner per cell before the new one is
            // added.
            RemoveSelectedCellAdorner(cell);

            int desiredZOrder = GetDesiredAdornerZOrder(cell);
            AddSelectedCellAdorner(cell, desiredZOrder, selectedSides);
        }

        private static int GetDesiredAdornerZOrder(DataGridCell cell)
        {
            // Reads the non-public static DefaultZOrder field of AdornerLayer through reflection;
            // for a static field, the layer instance passed to GetValue is ignored.
            FieldInfo defaultZOrderField = typeof(AdornerLayer).GetField("DefaultZOrder", BindingFlags.NonPublic | BindingFlags.Static);
            int defaultZOrder = (int)defaultZOrderField.GetValue(AdornerLayer.GetAdornerLayer(cell));

            // A cell with a warning or error state gets its selection adorner one below the
            // default order, so it ranks under adorners placed at the default order.
            return (SelectingDataGrid.GetDataGridCellErrorState(cell) == CellErrorState.None) ? defaultZOrder : defaultZOrder - 1;
        }

        private static void AddSelectedCellAdorner(DataGridCell cell, int zorder, Sides selectedSides)
        {
            DataGridCellSelectionAdorner adorner = new DataGridCellSelectionAdorner(cell, selectedSides);
            // The adorner is recorded on the cell before it is added, so RemoveSelectedCellAdorner
            // can find it later.
            SelectingDataGrid.SetDataGridCellSelectionAdorner(cell, adorner);

            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(cell);
            // AdornerLayer's non-public Add is looked up by reflection and invoked with the
            // adorner and z-order. When the method is not found, the adorner is recorded on the
            // cell but not added to the layer.
            MethodInfo method = typeof(AdornerLayer).GetMethod("Add", BindingFlags.NonPublic | BindingFlags.Instance);
            if(method != null)
            {
                method.Invoke(adornerLayer, new object[] { adorner, zorder });
            }
        }

        private static void RemoveSelectedCellAdorner(DataGridCell cell)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(cell);
            // Cells that never had a selection adorner return null here and are left alone.
            DataGridCellSelectionAdorner oldAdorner = SelectingDataGrid.GetDataGridCellSelectionAdorner(cell);
            if(oldAdorner != null)
            {
                adornerLayer.Remove(oldAdorner);
            }
        }

        #endregion //Maintain Selection Borders

        #endregion //Event

    }
}
